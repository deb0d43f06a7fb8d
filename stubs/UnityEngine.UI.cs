// Stand-in for Unity's UI, EventSystems, Events and Audio modules (not rebuilt): plain data holders; clicks come from Engine.Click, selection sends OnSelect.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public abstract class UnityEventBase
	{
		internal object Copy() => MemberwiseClone();
	}

	public class UnityEvent : UnityEventBase
	{
		UnityAction a;
		public void AddListener(UnityAction c) => a += c;
		public void Invoke() => a?.Invoke();
	}
}

namespace UnityEngine.UI
{
	public class Selectable : MonoBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new();
	}

	public class Text : MonoBehaviour
	{
		public string text { get; set; } = "";
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current { get; set; }
		public GameObject currentSelectedGameObject { get; private set; }
		public void SetSelectedGameObject(GameObject g)
		{
			if (g == currentSelectedGameObject) return;
			currentSelectedGameObject = g;
			// No OnDeselect goes to the old selection, unlike Unity's event system.
			if (g != null) foreach (var h in g.GetComponents<ISelectHandler>()) h.OnSelect(new BaseEventData());
		}

		void OnEnable() => current = this;
	}

	public class BaseRaycaster : MonoBehaviour { }

	public class BaseEventData { }

	public interface ISelectHandler
	{
		void OnSelect(BaseEventData eventData);
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> v = new();
		/// <summary>
		/// Always returns true; Unity's mixer returns false for a name that is not an exposed
		/// parameter.
		/// </summary>
		public bool SetFloat(string n, float x) { v[n] = x; return true; }
		public bool GetFloat(string n, out float x) => v.TryGetValue(n, out x);
	}

	public class AudioMixerGroup : Object { }
}
