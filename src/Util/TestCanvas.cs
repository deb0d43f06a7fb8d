/*
 * Declares an empty TestCanvas class with no members.
 */
namespace DRIVE.Util
{
	public class TestCanvas { }
}
