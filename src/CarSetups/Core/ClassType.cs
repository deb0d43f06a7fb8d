/*
 * The car classes that presets, race classes and track times belong to.
 */
namespace DRIVE.CarSetups.Core
{
	public enum ClassType { CL, RS, XR }
}
