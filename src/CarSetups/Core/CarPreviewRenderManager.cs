/*
 * A singleton that only records which camera position, home or career, the car preview should look
 * at.
 */
using DRIVE.Utils;
using UnityEngine;

namespace DRIVE.CarSetups.Core
{
	public enum CarPreviewCameraPositionType { Home, Career }

	public class CarPreviewRenderManager : MonoBehaviourSingleton<CarPreviewRenderManager>
	{
		[SerializeField] private CarPreviewCameraPositionType lookAt;

		public void CustomUpdateLookAt(CarPreviewCameraPositionType type) => lookAt = type;
	}
}
