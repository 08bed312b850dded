/*
 * On load, or when called directly, applies level look settings to this camera. It sets the
 * post-processing profile from TrackContainer and points the SunShafts at the first registered
 * cosmetics container's sun. It logs and stops when no container is registered.
 */
using UnityEngine;

using Calnelia.ScreenEffects;
using UnityEngine.PostProcessing;

// Attach this class to any camera that should have level-based features applied (post processing,
// sky haze, etc.)
[DisallowMultipleComponent]
public class CameraLevelProperties : MonoBehaviour, ILoadingEvents {
    public void OnLoaded() {
        ApplySettings();
    }

    public void OnUnload() {
        // do nothing
    }

    public void ApplySettings() {
        TrackCosmeticsContainer track = null;
        if(TrackCosmeticsContainer.instances != null && TrackCosmeticsContainer.instances.Count > 0) {
        	track = TrackCosmeticsContainer.instances[0];
        }
        if(track == null) {
        	Debug.Log("Couldnt find cosmetics on CameraLevelProperties object: " + gameObject.name);
        	return;
        }

        // post processing
        PostProcessingController behaviour = GetComponent<PostProcessingController>();
        if(behaviour) {
        	// The profile comes from TrackContainer.instance, not from the cosmetics container
        	// found above.
        	behaviour.sourceProfileAsset = TrackContainer.instance.postProcessingProfile;
        }

		var shafts = GetComponent<UnityStandardAssets.ImageEffects.SunShafts>();
		if(track.sunObject && shafts) {
			shafts.sunTransform = track.sunObject;
		}
    }
}
