/*
 * On a quality change, applies the current TrailsQualitySettings to this camera. It sets the far
 * clip plane and enables or disables each image effect component that is present, then reapplies
 * the level properties.
 */
using Calnelia.ImageEffects;
using UnityEngine;

using UnityStandardAssets.CinematicEffects;
using UnityStandardAssets.ImageEffects;

using Calnelia.ScreenEffects;

[DisallowMultipleComponent]
public class CameraQualityManager : BaseQualitySelector {
	/// <summary>
	/// Skips component types the camera lacks, so a camera only needs the effects it uses.
	/// </summary>
	void setEffect<ty>(bool enabled) where ty : MonoBehaviour
	{
		MonoBehaviour b = GetComponent<ty>();
		if(b) {
			b.enabled = enabled;
		}
	}

    public override void OnQualityChanged() {
    	var cam = GetComponent<Camera>();
    	if(cam == null) return;

    	// Grab the current quality override
    	TrailsQualitySettings quality = QualityManager.currentQuality;

    	// Modify the camera's far plane, permitting fog circles
    	cam.farClipPlane = quality.farClipPlane;

    	setEffect<EdgeDetection>(quality.fxEdgeDetection);
		setEffect<EdgeDetailOutliner>(quality.fxEdgeDetailOutliner);
		setEffect<ScreenOverlay>(quality.fxScreenOverlay);
		setEffect<AmbientOcclusion>(quality.fxAmbientOcclusion);
		setEffect<SunShafts>(quality.fxSunShafts);
		setEffect<TrailsAberrations>(quality.fxTrailsAberrations);
		setEffect<LensAberrations>(quality.fxLensAberrations);
		setEffect<UnityStandardAssets.CinematicEffects.DepthOfField>(quality.fxDepthOfField);
		setEffect<UnityStandardAssets.CinematicEffects.Bloom>(quality.fxBloom);
		setEffect<VignetteAndChromaticAberration>(quality.fxVignette);
		setEffect<UnityStandardAssets.ImageEffects.MotionBlur>(quality.fxMotionBlur);

		// Level settings such as the SunShafts sun transform are reapplied after the effects are
		// toggled.
		var cameraProps = GetComponent<CameraLevelProperties>();
		if(cameraProps) {
			cameraProps.ApplySettings();
		}
    }
}
