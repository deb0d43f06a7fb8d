/*
 * An event type with no data, handled through the Controller by its type.
 */
using DRIVE.Metagame.Core;

namespace DRIVE.Metagame.Events
{
	public class OpenWishlistNowPopupEvent : IEvent
	{
	}
}
