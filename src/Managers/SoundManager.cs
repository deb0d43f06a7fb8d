/*
 * A singleton holding the mixer groups for sound effects and voice-overs.
 */
using DRIVE.Utils;
using UnityEngine.Audio;

namespace DRIVE.Managers
{
	public class SoundManager : MonoBehaviourSingleton<SoundManager>
	{
		public AudioMixerGroup sfxMixer;
		public AudioMixerGroup voiceOversMixer;
	}
}
