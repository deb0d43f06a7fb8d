/*
 * Shows or hides its game object by setting it active or inactive.
 */
using UnityEngine;

namespace DRIVE.Utils.UI
{
	public class Window3DElementsAnimator : MonoBehaviour
	{
		public void Show() => gameObject.SetActive(true);

		public void Hide() => gameObject.SetActive(false);
	}
}
