/*
 * Drives one car by mapping acceleration and steering input onto its VehicleController. It also
 * resets the car onto a transform with an optional checkpoint penalty, shifts gears, toggles the
 * differential lock and switches its sound groups.
 */
using DRIVE.CarSetups.Definitions;
using DRIVE.CarSetups.Presets;
using DRIVE.Checkpoints;
using DRIVE.Rally.Camera;
using NWH.VehiclePhysics2;
using UnityEngine;

namespace DRIVE.Rally.Car
{
	public class CarController : MonoBehaviour
	{
		[SerializeField] private VehicleController vehicle;
		[SerializeField] private CarSetupDefinition carSetup;
		[SerializeField] private CameraSetup cameraSetup = new CameraSetup();
		[SerializeField] private GameObject outsideSounds;
		[SerializeField] private GameObject insideSounds;
		[SerializeField] private GameObject wheelSounds;

		public CarSetupDefinition CarSetup => carSetup;
		public CameraSetup CameraSetup => cameraSetup;

		// A preset brings its car setup; without one the car keeps the setup it was built with.
		public void Init(PresetConfig presetConfig)
		{
			if (presetConfig != null) carSetup = presetConfig.carSetupDefinition;
			Debug.Log($"[Car] {carSetup.carName} ready");
		}

		public void ResetCar(Transform target, bool penalty = false)
		{
			transform.position = target.position;
			transform.rotation = target.rotation;
			// Input is set to zero throttle and steering with the handbrake on, so the reset car
			// doesn't carry the previous input.
			SetInput(0f, 0f, true);
			if (penalty) CheckpointsManager.Get.AddPenalty();
		}

		// Negative acceleration is braking.
		public void SetInput(float acceleration, float steering, bool handbrake)
		{
			// An acceleration of 0.6 gives throttle 0.6 and no brake; -0.4 gives no throttle and
			// brake 0.4.
			vehicle.throttle = Mathf.Max(acceleration, 0f);
			vehicle.brakes = Mathf.Max(-acceleration, 0f);
			vehicle.steering = steering;
			vehicle.handbrake = handbrake ? 1f : 0f;
		}

		public void GearUp()
		{
			vehicle.ShiftUp();
		}

		public void GearDown()
		{
			vehicle.ShiftDown();
		}

		public void ChangeDiff()
		{
			// Each call flips the lock.
			vehicle.differentialLocked = !vehicle.differentialLocked;
		}

		public void ChangeSounds(bool inside)
		{
			// Exactly one of the inside and outside groups stays active.
			insideSounds.SetActive(inside);
			outsideSounds.SetActive(!inside);
		}

		public void HandleWheelSounds(bool paused)
		{
			wheelSounds.SetActive(!paused);
		}
	}

	public class GhostCarPlayback : MonoBehaviour
	{
	}
}
