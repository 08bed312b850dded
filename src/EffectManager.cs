/*
 * The sound effect pool. Effects are pooled per EffectConfig: the first allocation of a config
 * creates its minInstances instances (each a GameObject with an AudioSource and an Effect), and a
 * config with no free instance grows by one. Alloc hands out a free instance as a generation
 * counted Effect.Handle; Free stops it, bumps its counter so that old handles go invalid, and
 * parents it back under the manager. Each frame the allocated effects that asked for updates get
 * OnEffectUpdate, which is where finished one-shots free themselves. It also holds the shared 3D
 * falloff, the global SFX volume from the options, and the curve used for virtual listeners.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class EffectManager : MonoBehaviour
{
	public static EffectManager instance;

	public AudioMixerGroup defaultMixer;

	// default 3D falloff, used unless the config or the effect overrides it

	public float panFuncMinDistance = 1f;
	public float panFuncMaxDistance = 500f;
	public FallOffMode panFuncFallOff = FallOffMode.Logarithmic;

	// with more than one listener (split screen) the single real listener can't stand for everyone,
	// so effects mix their own attenuation over every virtual listener instead

	public bool useVirtualAudioListeners
	{
		get { return VirtualAudioListener.allListeners.Count > 1; }
	}

	public float globalSfxVolume { get; private set; } = 1f;

	Dictionary<EffectConfig, List<Effect>> pools = new Dictionary<EffectConfig, List<Effect>>();
	List<Effect> updating = new List<Effect>();

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	void Update()
	{
		// backwards, as an effect may free itself (and so leave the list) during its update
		for (int i = updating.Count - 1; i >= 0; i--)
		{
			if (i >= updating.Count)
				continue;

			Effect effect = updating[i];
			if (!effect)
			{
				// destroyed along with whatever it was parented to
				updating.RemoveAt(i);
				continue;
			}
			effect.OnEffectUpdate();
		}
	}

	//================================================================================

	public void SetGlobalSFXVolume(float volume)
	{
		float previousVolume = globalSfxVolume;
		globalSfxVolume = Mathf.Clamp01(volume);

		// effects already playing (engine loops etc) pick up the new level straight away, keeping their own config volume
		foreach (List<Effect> pool in pools.Values)
		{
			for (int i = 0; i < pool.Count; i++)
			{
				Effect effect = pool[i];
				if (effect && effect.isAllocated && effect.hasStartedPlaying && !effect.config.debugMute)
				{
					effect.baseVolume = previousVolume > 0f ? effect.baseVolume / previousVolume * globalSfxVolume : globalSfxVolume;
					effect.volume = effect.volume;
				}
			}
		}
	}

	// 1 at or inside min, 0 at or beyond max

	public static float EvaluatePanCurve(float distance, FallOffMode falloff, float min, float max)
	{
		if (distance <= min)
			return 1f;
		if (distance >= max)
			return 0f;

		if (falloff == FallOffMode.Logarithmic)
		{
			// inverse distance (as a logarithmic rolloff), rescaled so that it reaches 0 at max
			float atMax = min / max;
			return Mathf.Clamp01((min / distance - atMax) / (1f - atMax));
		}

		return 1f - (distance - min) / (max - min);
	}

	//================================================================================

	public Effect.Handle Alloc(EffectConfig config, bool needsUpdate)
	{
		if (!config)
			return new Effect.Handle();

		List<Effect> pool = GetPool(config);

		Effect effect = null;
		for (int i = pool.Count - 1; i >= 0; i--)
		{
			if (!pool[i])
			{
				pool.RemoveAt(i);
				continue;
			}
			if (!pool[i].isAllocated)
			{
				effect = pool[i];
				break;
			}
		}

		if (!effect)
		{
			effect = CreateInstance(config);
			pool.Add(effect);
		}

		effect.isAllocated = true;
		effect.config = config;
		effect.OnEffectAlloc();

		if (needsUpdate)
			updating.Add(effect);

		return new Effect.Handle(effect);
	}

	public void Free(Effect.Handle handle)
	{
		// stale or default handles are fine: their effect has already gone back to the pool
		if (handle.IsValid())
			Free(handle.effect);
	}

	public void Free(Effect effect)
	{
		if (!effect || !effect.isAllocated)
			return;

		effect.RequestStop();
		effect.isAllocated = false;
		effect.counter++;
		effect.OnEffectFree();

		updating.Remove(effect);

		// effects get parented to cars etc, bring it home so it outlives them
		effect.transform.SetParent(transform, false);
		effect.transform.localPosition = Vector3.zero;
		effect.transform.localRotation = Quaternion.identity;
	}

	//================================================================================

	List<Effect> GetPool(EffectConfig config)
	{
		List<Effect> pool;
		if (!pools.TryGetValue(config, out pool))
		{
			pool = new List<Effect>();
			pools.Add(config, pool);

			for (int i = 0; i < config.minInstances; i++)
				pool.Add(CreateInstance(config));
		}
		return pool;
	}

	Effect CreateInstance(EffectConfig config)
	{
		GameObject go = new GameObject(config.name);
		go.transform.SetParent(transform, false);
		go.AddComponent<AudioSource>();
		Effect effect = go.AddComponent<Effect>();
		effect.config = config;
		effect.OnEffectCreate();
		return effect;
	}
}
