/*
 * A listening point for split screen, one per player camera. Enabled listeners are kept in
 * allListeners; when there is more than one, effects work out their own 3D volume from the
 * distances to all of them (see EffectManager.useVirtualAudioListeners) rather than leaving it to
 * the single real AudioListener.
 */
using System.Collections.Generic;
using UnityEngine;

public class VirtualAudioListener : MonoBehaviour
{
	public static List<VirtualAudioListener> allListeners = new List<VirtualAudioListener>();

	void OnEnable()
	{
		if (!allListeners.Contains(this))
			allListeners.Add(this);
	}

	void OnDisable()
	{
		allListeners.Remove(this);
	}
}
