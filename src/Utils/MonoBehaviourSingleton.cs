/*
 * Gives each subclass a static Get holding the latest instance whose Awake ran; an override of
 * Awake must call base to register.
 */
using UnityEngine;

namespace DRIVE.Utils
{
	public class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviourSingleton<T>
	{
		public static T Get { get; private set; }

		public virtual void Awake()
		{
			Get = (T)this;
		}

		protected virtual void OnEnable()
		{
		}
	}
}
