/*
 * A singleton holding the list of car presets. SelectedPreset falls back to the first preset while
 * none is set, so the list must not be empty when it is read unset.
 */
using System.Collections.Generic;
using DRIVE.CarSetups.Core;
using DRIVE.CarSetups.Definitions;
using DRIVE.Utils;

namespace DRIVE.CarSetups.Presets
{
	public class PresetConfig
	{
		public ClassType classType;
		public CarSetupDefinition carSetupDefinition;
	}

	public class CarPresetsManager : MonoBehaviourSingleton<CarPresetsManager>
	{
		public List<PresetConfig> presets = new List<PresetConfig>();
		private PresetConfig selectedPreset;

		public PresetConfig SelectedPreset
		{
			get => selectedPreset ?? presets[0];
			set => selectedPreset = value;
		}
	}
}
