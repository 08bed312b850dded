/*
 * Stores the settings for one effect as an asset. GetPlayParams picks a clip and a volume and
 * pitch for each play, and the other fields control priority, mixing, 3D falloff, vibration and
 * camera shake.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

// configuration for an effect, including what clips to use, how to time and mix effect playback

[CreateAssetMenu(menuName = "Trails/Effect")]
public class EffectConfig : ScriptableObject
{
	public int minInstances = 1;
	public bool randomiseVolume = false;
	public bool randomisePitch = false;
	[Range(0, 1)]
	public float minVolume = 1;
	[Range(0, 1)]
	public float maxVolume = 1;
	[Range(0, 10)]
	public float minPitch = 1;
	[Range(0, 10)]
	public float maxPitch = 1;
	public int priority = 128;
	public List<AudioClip> clips = new List<AudioClip>();
	public AudioMixerGroup mixer;
	public SpacialMode spacialMode;
	public float spacialBlend = 1;
	public bool overrideFallOff = false;
	[Range(1, 500)]
	public float panFuncMaxDistance = 500;
	[Range(1, 500)]
	public float panFuncMinDistance = 1;
	public FallOffMode panFuncFallOff= FallOffMode.Logarithmic;
	public bool debugMute = false;
	public VibrationLevel vibrationLevel = VibrationLevel.None;
	public float vibrationLength = 0;
	[Range(0, 1)]
	public float cameraShakeIntensity;
	public float cameraShakeLength;

	/// <summary>
	/// Returns false with a null clip and zero volume and pitch when the list is empty.
	/// </summary>
	public bool GetPlayParams(out AudioClip clip, out float vol, out float pitch)
	{
		clip = null;
		vol = pitch = 0;
		if (clips.Count == 0)
			return false;
		// The integer Random.Range excludes its upper bound, so the index always falls in 0 to
		// Count - 1.
		clip = clips[Random.Range(0, clips.Count)];
		if (randomiseVolume)
			vol = Random.Range(minVolume, maxVolume);
		else
			vol = minVolume;
		if (randomisePitch)
			pitch = Random.Range(minPitch, maxPitch);
		else
			pitch = minPitch;

		return true;
	}

	public override string ToString()
	{
		// Shows the asset name, spacial mode and mixer name, or "default" when no mixer is set.
		return string.Format("{0} {1},{2}", name, spacialMode, mixer ? mixer.name : "default");
	}
}
