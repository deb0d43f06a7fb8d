/*
 * Holds the event type, with no data, for opening photo mode.
 */
using DRIVE.Metagame.Core;

namespace DRIVE.PhotoMode
{
	public class PhotoModeWindow
	{
		public class OpenPhotoModeEvent : IEvent { }
	}
}
