/*
 * Keeps itself and a dummy camera alive across scene loads, and turns that camera on only while
 * the global game state is any loading state.
 */
using UnityEngine;

public class LoadingUI : MonoBehaviour {

	public Camera dummyCamera;

	void Awake () {
		DontDestroyOnLoad(this);
		DontDestroyOnLoad(dummyCamera.gameObject);
	}

	void OnEnable() {
		GlobalGameState.OnStateChanged.AddListener (OnGlobalStateChanged);
	}

	void OnDisable() {
		GlobalGameState.OnStateChanged.RemoveListener (OnGlobalStateChanged);
	}

	void OnGlobalStateChanged() {
		dummyCamera.enabled = GlobalGameState.IsInAnyLoadingState;
	}
}
