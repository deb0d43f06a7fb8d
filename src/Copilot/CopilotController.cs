using UnityEngine;

namespace DRIVE.Copilot
{
	public enum VoiceOverTypeEnum { WrongWay, OffRoad }

	public enum CopilotMoodEnum { Neutral }

	public class CopilotController : MonoBehaviour
	{
		public static CopilotController Instance { get; private set; }

		[SerializeField] private float lineLength = 2f;
		[SerializeField] private bool uiVisible;
		[SerializeField] private string line;
		private int linePriority;
		private float busyUntil;

		void Awake()
		{
			Instance = this;
		}

		public void ToggleUI(bool visible)
		{
			uiVisible = visible;
		}

		// While a line is playing, a reaction of the same or lower priority is dropped, so calls made
		// every frame do not restart it. Pacenotes always play.
		public void PlayReaction(VoiceOverTypeEnum type, int priority, CopilotMoodEnum mood)
		{
			if (Time.time < busyUntil && priority <= linePriority) return;
			Say($"{type} ({mood})", priority);
		}

		public void PlayPacenote(string note)
		{
			Say(note, int.MaxValue);
		}

		private void Say(string text, int priority)
		{
			line = text;
			linePriority = priority;
			busyUntil = Time.time + lineLength;
			Debug.Log($"[Copilot] {text}");
		}
	}
}
