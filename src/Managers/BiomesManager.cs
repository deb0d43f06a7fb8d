/*
 * A static holder for the biome enum that career teams use.
 */
namespace DRIVE.Managers
{
	public static class BiomesManager
	{
		public enum BiomeEnum { Holzberg, Revontuli, DryCrumbs, VinhVang }
	}
}
