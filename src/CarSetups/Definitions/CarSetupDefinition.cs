/*
 * A car setup, holding its name, its car's name and an icon color.
 */
using UnityEngine;

namespace DRIVE.CarSetups.Definitions
{
	public class CarSetupDefinition
	{
		public string name;
		public string carName;
		public Color iconColor;
	}
}
