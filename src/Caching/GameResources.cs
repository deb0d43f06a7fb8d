/*
 * Declares an empty GameResources class with no members.
 */
namespace DRIVE.Caching
{
	public class GameResources { }
}
