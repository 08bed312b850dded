/*
 * Drives one pooled sound effect through its AudioSource, from setup to playback to release.
 * EffectManager hands out instances as Handle values, and each handle holds the counter it saw
 * when it was made. Create places the effect and copies clip, volume, pitch, priority and mixer
 * from the EffectConfig. RequestPlay scales by the global volume, pushes settings to the
 * AudioSource and may trigger vibration or camera shake. OnEffectUpdate reapplies settings for
 * Looping3D effects and frees a finished effect if destroyWhenFinished is set. Falloff values come
 * from the manager, then the config override, then this effect's own override.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

// this object represents a playing (or queued to play) sound effect

[RequireComponent(typeof(AudioSource))]
public class Effect : MonoBehaviour
{
	// this is used to manage allocation of effect instances

	public bool isAllocated;
	/// <summary>
	/// A Handle stays valid only while this matches the value it captured, so any change here
	/// invalidates every handle taken earlier.
	/// </summary>
	public int counter; // enough instances would cause an overflow, but shouldn't be a problem

	// set by EffectManager when this effect is being played back

	public AudioSource audioSource;
	public EffectConfig config;
	bool destroyWhenFinished;
	public float baseVolume = 1f;
	float basePitch = 1f;
	bool looping;
	RaceCar owner;
	ChaseCamera chaseCamera;
	public bool _overrideFallOff;
	float _panFuncMaxDistance = 500f;
	float _panFuncMinDistance = 1f;
	FallOffMode _panFuncFallOff = FallOffMode.Logarithmic;
	/// <summary>
	/// Each of these setters stores the value and pushes it to the AudioSource only while playing;
	/// otherwise it takes effect at the next RequestPlay.
	/// </summary>
	public bool overrideFallOff
	{
		get { return _overrideFallOff; }
		set
		{
			_overrideFallOff = value;
			if (isPlaying)
				ApplyAudioArgs();
		}
	}
	public float panFuncMaxDistance
	{
		get { return _panFuncMaxDistance; }
		set
		{
			_panFuncMaxDistance = value;
			if (isPlaying)
				ApplyAudioArgs();
		}
	}
	public float panFuncMinDistance
	{
		get { return _panFuncMinDistance; }
		set
		{
			_panFuncMinDistance = value;
			if (isPlaying)
				ApplyAudioArgs();
		}
	}
	public FallOffMode panFuncFallOff
	{
		get { return _panFuncFallOff; }
		set
		{
			_panFuncFallOff = value;
			if (isPlaying)
				ApplyAudioArgs();
		}
	}
	public float volume
	{
		get { return _volume; }
		set
		{
			_volume = value;
			if (isPlaying)
				ApplyAudioArgs();
		}
	}
	public float pitch
	{
		get { return _pitch; }
		set
		{
			_pitch = value;
			if (isPlaying)
				ApplyAudioArgs();
		}
	}

	float _volume = 1f;
	float _pitch = 1f;

	/// <summary>
	/// Final pitch is basePitch times _pitch, and final volume is baseVolume times _volume times
	/// any distance factor, so the config's values and the caller's adjustments multiply rather
	/// than replace each other.
	/// </summary>
	private void ApplyAudioArgs()
	{
		audioSource.pitch = basePitch * _pitch;
		audioSource.loop = looping;

		if (config.spacialMode == SpacialMode.Not3D)
		{
			audioSource.spatialBlend = 0;
			audioSource.volume = baseVolume * _volume;
		}
		else
		{

			float min = EffectManager.instance.panFuncMinDistance;
			float max = EffectManager.instance.panFuncMaxDistance;
			FallOffMode falloff = EffectManager.instance.panFuncFallOff;

			// Later checks overwrite earlier ones, so a per-effect override beats the config
			// override, which beats the manager defaults.
			if (config.overrideFallOff)
			{
				min = config.panFuncMinDistance;
				max = config.panFuncMaxDistance;
				falloff = config.panFuncFallOff;
			}

			if (overrideFallOff)
			{
				min = panFuncMinDistance;
				max = panFuncMaxDistance;
				falloff = panFuncFallOff;
			}

			// Spatial blend is forced to 0 so the engine adds no 3D attenuation of its own;
			// distance is folded into volume from every virtual listener instead.
			if (EffectManager.instance.useVirtualAudioListeners)
			{
				// use our custom listener value stuff
				audioSource.spatialBlend = 0;

				List<VirtualAudioListener> listeners = VirtualAudioListener.allListeners;

				float sum = 0;
				float sumSq = 0;

				Vector3 pos = transform.position;

				// Each listener's curve value is a weight in sum and its square goes into sumSq,
				// so sumSq / sum is a mean weighted toward the nearest listeners.
				for (int i = 0; i < listeners.Count; i++)
				{
					float mul = EffectManager.EvaluatePanCurve((pos - listeners[i].transform.position).magnitude, falloff, min, max);
					sum += mul;
					sumSq += mul * mul;
				}

				if (sum > 0)
				{
					// Example: weights 1 and 0 give 1/1 = 1, while 0.5 and 0.5 give 0.5/1 = 0.5;
					// with spacialBlend 1 the factor is that ratio, and with 0 it stays 1.
					float b = Mathf.Lerp(1f, sumSq / sum, config.spacialBlend);
					audioSource.volume = baseVolume * _volume * b;
				}
				else
				{
					// With no listeners, or every weight at 0, volume fades toward 0 as
					// spacialBlend approaches 1.
					float b = Mathf.Lerp(1f, 0f, config.spacialBlend);
					audioSource.volume = baseVolume * _volume * b;
				}

			}
			else
			{
				// Without virtual listeners, Unity's own 3D rolloff does the attenuation using the
				// chosen min, max and falloff.
				audioSource.spatialBlend = config.spacialBlend;
				audioSource.volume = baseVolume * _volume;
				audioSource.minDistance = min;
				audioSource.maxDistance = max;
				if (falloff == FallOffMode.Logarithmic)
					audioSource.rolloffMode = AudioRolloffMode.Logarithmic;
				else
					audioSource.rolloffMode = AudioRolloffMode.Linear;
			}
		}
	}

	/// <summary>
	/// A struct that refers to a pooled effect and detects reuse; every accessor returns a default
	/// and every setter does nothing once the handle is invalid.
	/// </summary>
	[System.Serializable]
	public struct Handle
	{
		public int counter;
		public Effect effect;

		public Handle(Effect _effect)
		{
			effect = _effect;
			counter = effect.counter;
		}

		public EffectConfig config => IsValid() ? effect.config : null;
		public bool isPlaying => IsValid() ? effect.isPlaying : false;
		public bool looping { get => IsValid() ? effect.looping : false; set { if (IsValid()) effect.looping = value; } }
		public bool destroyWhenFinished { get => IsValid() ? effect.destroyWhenFinished : false; set { if (IsValid()) effect.destroyWhenFinished = value; } }
		public float volume { get => IsValid() ? effect.volume : 0; set { if (IsValid()) effect.volume = value; } }
		public float pitch { get => IsValid() ? effect.pitch : 0; set { if (IsValid()) effect.pitch = value; } }
		public bool overrideFallOff { get => IsValid() ? effect.overrideFallOff : false; set { if (IsValid()) effect.overrideFallOff = value; } }
		public float panFuncMaxDistance { get => IsValid() ? effect.panFuncMaxDistance : 0; set { if (IsValid()) effect.panFuncMaxDistance = value; } }
		public float panFuncMinDistance { get => IsValid() ? effect.panFuncMinDistance : 0; set { if (IsValid()) effect.panFuncMinDistance = value; } }
		public FallOffMode panFuncFallOff { get => IsValid() ? effect.panFuncFallOff : FallOffMode.Logarithmic; set { if (IsValid()) effect.panFuncFallOff = value; } }

		public bool IsValid()
		{
			// The effect check uses Unity's object truth test, so a destroyed effect also counts
			// as invalid.
			return effect && counter == effect.counter;
		}
		public static implicit operator bool(Handle h)
		{
			return h.IsValid();
		}
		public void Play()
		{
			if (IsValid())
				effect.RequestPlay();
		}
		public void Stop()
		{
			if (IsValid())
				effect.RequestStop();
		}
		public override string ToString()
		{
			return IsValid() ? effect.ToString() : "invalid";
		}
	}

	public override string ToString()
	{
		return config ? string.Format("{0} ({1})", config, isPlaying ? "playing" : "stopped") : "null";
	}

	//================================================================================

	public bool hasStartedPlaying { get; private set; }
	/// <summary>
	/// Read straight from the AudioSource, so it turns false as soon as the clip ends or Stop is
	/// called.
	/// </summary>
	public bool isPlaying => audioSource.isPlaying;

	//================================================================================

	public void RequestPlay()
	{ 
		// baseVolume is scaled in place, so each call multiplies it again unless Create or
		// OnEffectAlloc has reset it first.
		if (config.debugMute)
		{
			baseVolume = 0; // disable for muted sounds
		}
		else
		{
			baseVolume *= EffectManager.instance.globalSfxVolume;

		}
		hasStartedPlaying = true;
		ApplyAudioArgs();

		gameObject.SetActive(true); // fixes when going in and out of level eg oil slick effect

		audioSource.Play();

		// The check uses the per-effect volume, not the muted or scaled baseVolume, and effects
		// without an owner player or chase camera skip vibration and shake.
		if (!config.debugMute && volume > 0.05f)
		{
			// if we're not the local user then we don't apply these things

			if (config.vibrationLevel != VibrationLevel.None && owner && owner.player)
			{
				owner.player.RequestVibration(config.vibrationLevel, config.vibrationLength);
			}

			if (config.cameraShakeIntensity > 0 && chaseCamera)
			{
				chaseCamera.doCameraShake(config.cameraShakeIntensity, config.cameraShakeLength);
			}

		}
	}

	public void RequestStop()
	{
		audioSource.Stop();
	}

	public void OnEffectCreate()
	{
		audioSource = GetComponent<AudioSource>();
		audioSource.playOnAwake = false;
	}

	/// <summary>
	/// Resets per-use playback state so a reused instance starts unmuted at unit volume and pitch,
	/// not looping and not freed automatically.
	/// </summary>
	public void OnEffectAlloc()
	{
		hasStartedPlaying = false;
		destroyWhenFinished = false;

		_volume = 1;
		_pitch = 1;
		baseVolume = 1;
		basePitch = 1;
		looping = false;
	}

	public void OnEffectFree()
	{
	}

	public void OnEffectDebugUpdate()
	{

	}

	/// <summary>
	/// Looping3D effects reapply settings every update because positions and listeners move, and
	/// looping effects renew vibration and shake each update while audible.
	/// </summary>
	public void OnEffectUpdate()
	{
		if (isPlaying)
		{
			if (config.spacialMode == SpacialMode.Looping3D)
			{
				ApplyAudioArgs();
			}

			if (looping &&
				!config.debugMute &&
				volume > 0.05f)
			{
				// if we're not the local user then we don't apply these things

				if (config.vibrationLevel != VibrationLevel.None && owner && owner.player)
				{
					owner.player.RequestVibration(config.vibrationLevel, config.vibrationLength);
				}

				if (config.cameraShakeIntensity > 0 && chaseCamera)
				{
					chaseCamera.doCameraShake(config.cameraShakeIntensity, config.cameraShakeLength);
				}

			}	
		}
		else
		{
			// hasStartedPlaying keeps an allocated effect that has not played yet from being freed
			// just because it is silent.
			if (hasStartedPlaying)
			{
				if (destroyWhenFinished)
				{
					EffectManager.instance.Free(this);
				}
			}
		}
	}

	// helpers for basic usage

	public void SetCustomFallOff(FallOffMode mode, float minDist, float maxDist)
	{
		overrideFallOff = true;
		panFuncFallOff = mode;
		panFuncMinDistance = minDist;
		panFuncMaxDistance = maxDist;
	}

	//================================================================================

	public static Handle Alloc(EffectConfig config, bool needsUpdate)
	{
		return EffectManager.instance.Alloc(config, needsUpdate);
	}

	public static void Free(Handle handle)
	{
		EffectManager.instance.Free(handle);
	}

	/// <summary>
	/// Allocates with needsUpdate true; if GetPlayParams fails, the clip and base values are left
	/// untouched, so playback uses what the instance already holds.
	/// </summary>
	public static Handle Create(EffectConfig config, Transform parent, Vector3 localPos, Quaternion localRot, RaceCar owner)
	{
		Handle h = Alloc(config, true);
		if (h)
		{
			Effect effect = h.effect;
			if (parent)
			{
				effect.transform.SetParent(parent, false);
			}
			effect.transform.localPosition = localPos;
			effect.transform.localRotation = localRot;
			effect.owner = owner;
			effect.chaseCamera = ChaseCamera.getCameraForRaceCar(owner);

			var cfg = effect.config;
			AudioClip clip;
			float vol, pitch;
			if (cfg && cfg.GetPlayParams(out clip, out vol, out pitch))
			{
				effect.baseVolume = vol;
				effect.basePitch = pitch;

				effect.audioSource.clip = clip;
				effect.audioSource.priority = cfg.priority;
				effect.audioSource.outputAudioMixerGroup = cfg.mixer ? cfg.mixer : EffectManager.instance.defaultMixer;
			}
		}
		return h;
	}

	public static Handle PlayOneShot(EffectConfig config)
	{
		return PlayOneShot(config, null, Vector3.zero, Quaternion.identity, null);
	}
	public static Handle PlayOneShot(EffectConfig config, RaceCar owner)
	{
		return PlayOneShot(config, null, Vector3.zero, Quaternion.identity, owner);
	}
	public static Handle PlayOneShot(EffectConfig config, Vector3 worldPos, RaceCar owner)
	{
		return PlayOneShot(config, null, worldPos, Quaternion.identity, owner);
	}

	/// <summary>
	/// Marks the effect non-looping and destroyWhenFinished, so OnEffectUpdate returns it to the
	/// manager once the audio stops; the returned handle turns invalid after that reuse.
	/// </summary>
	public static Handle PlayOneShot(EffectConfig config, Transform parent, Vector3 localPos, Quaternion localRot, RaceCar owner)
	{
		Handle h = Create(config, parent, localPos, localRot, owner);
		if (h)
		{
			Effect effect = h.effect;
			effect.looping = false;
			effect.destroyWhenFinished = true;
			effect.gameObject.SetActive(true);
			effect.RequestPlay();
		}
		return h;
	}
}
