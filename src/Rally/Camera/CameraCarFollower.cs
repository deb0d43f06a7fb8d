using DRIVE.Rally.Car;
using UnityEngine;

namespace DRIVE.Rally.Camera
{
	public enum CameraType { Chase, Near, Bonnet, Inside }

	// The camera's offset from the car for each CameraType, in the car's frame.
	public class CameraSetup
	{
		public Vector3[] offsets = { new Vector3(0f, 3f, -7f), new Vector3(0f, 2f, -4.5f), new Vector3(0f, 1.3f, 1f), new Vector3(-0.4f, 1.1f, -0.2f) };
	}

	public class CameraCarFollower : MonoBehaviour
	{
		[SerializeField] private CameraType cameraType = CameraType.Chase;
		private CameraSetup setup;
		private CarController car;

		public void SetCameraPositions(CameraSetup cameraSetup)
		{
			setup = cameraSetup;
		}

		// Snaps to the car at once; null keeps following the current car.
		public void ResetCamera(CarController carController)
		{
			if (carController) car = carController;
			LateUpdate();
		}

		public CameraType ChangeCamera()
		{
			cameraType = (CameraType)(((int)cameraType + 1) % setup.offsets.Length);
			Debug.Log($"[Camera] {cameraType}");
			return cameraType;
		}

		void LateUpdate()
		{
			if (!car) return;
			transform.position = car.transform.position + car.transform.rotation * setup.offsets[(int)cameraType];
			transform.rotation = car.transform.rotation;
		}
	}
}
