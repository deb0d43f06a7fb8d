// The stage scene: the car, ghost and camera, the road, timing, copilot, sound, driving input and the HUD.
using System.Linq;
using DRIVE.CarSetups.Definitions;
using DRIVE.CarSetups.Presets;
using DRIVE.Checkpoints;
using DRIVE.Copilot;
using DRIVE.Managers;
using DRIVE.Pacenotes;
using DRIVE.Rally.Camera;
using DRIVE.Rally.Car;
using DRIVE.Rally.Input;
using DRIVE.Rally.Managers;
using DRIVE.TrackPaths;
using DRIVE.UI.Windows.Gameplay;
using NWH.VehiclePhysics2;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Z_Plugins.NWH.Vehicle_Physics_2.Scripts.OptionalPackages.Input.DefaultInput;

public static partial class Scene
{
	/// <summary>
	/// Builds the stage scene. It creates the presets filled from Data, the ghost prefab, the sound
	/// mixer groups, and the camera, timing, pacenotes and copilot objects. It then adds the
	/// GameplayManager with its cars, ghost, mixer and track path, the driving input with its
	/// curves, and the inactive HUD.
	/// </summary>
	static partial void BuildStage()
	{
		var presets = new GameObject("CarPresetsManager").AddComponent<CarPresetsManager>();
		JsonUtility.FromJsonOverwrite(Data, presets);
		var ghost = Engine.Prefab("Ghost");
		new GameObject("GhostBody").transform.SetParent(ghost.transform);
		var sound = new GameObject("SoundManager").AddComponent<SoundManager>();
		sound.sfxMixer = new AudioMixerGroup { name = "SFX" };
		sound.voiceOversMixer = new AudioMixerGroup { name = "VoiceOvers" };
		new GameObject("Camera").AddComponent<CameraCarFollower>();
		new GameObject("CheckpointsManager").AddComponent<CheckpointsManager>();
		new GameObject("PacenotesManager").AddComponent<PacenotesManager>();
		new GameObject("Copilot").AddComponent<CopilotController>();
		// The scene's car list: one car per car setup of the presets; a preset start takes the plain car.
		new GameObject("GameplayManager").AddComponent<GameplayManager>()
			.Set("availableCars", presets.presets.Select(p => p.carSetupDefinition).GroupBy(s => s.name).Select(g => Car(g.Key, g.First())).ToArray())
			.Set("carControllerPrefab", Car("Car", null))
			.Set("ghostCarPlaybackPrefab", ghost.AddComponent<GhostCarPlayback>())
			.Set("mixer", new AudioMixer { name = "Mixer" })
			.trackPathController = new GameObject("TrackPath").AddComponent<TrackPathController>();
		var input = new GameObject("GameplayInputManager");
		input.AddComponent<GameplayInputManager>()
			.Set("defaultInput", input.AddComponent<DefaultInputProvider>())
			.Set("inputSteeringCurve", AnimationCurve.Linear(0, 0, 1, 1))
			.Set("inputJoyCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 0.3f), new Keyframe(1, 1)))
			.Set("inputSteeringWheelCurve", AnimationCurve.Linear(0, 0, 1, 1));
		var hud = new GameObject("GameplayWindow");
		hud.SetActive(false);
		hud.AddComponent<GameplayWindow>().Set("message", hud.AddComponent<Text>());
	}

	/// <summary>
	/// Makes a car prefab named name, with a CarController holding a new VehicleController and the
	/// given setup, a Body child, and one child per sound group set into the field of the same
	/// name.
	/// </summary>
	static CarController Car(string name, CarSetupDefinition setup)
	{
		var prefab = Engine.Prefab(name);
		var car = prefab.AddComponent<CarController>().Set("vehicle", prefab.AddComponent<VehicleController>()).Set("carSetup", setup);
		new GameObject("Body").transform.SetParent(prefab.transform);
		foreach (var sounds in new[] { "outsideSounds", "insideSounds", "wheelSounds" })
		{
			var child = new GameObject(sounds);
			child.transform.SetParent(prefab.transform);
			// Inside sounds start off, matching ChangeSounds(false), which keeps the inside and
			// outside groups opposite.
			child.SetActive(sounds != "insideSounds");
			car.Set(sounds, child);
		}
		return car;
	}
}
