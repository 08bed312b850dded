/*
 * Camera tuning asset for the race chase camera: four speed-line looks, framing presets that run
 * from a stationary pose to a top-speed pose, and rates for field-of-view and fisheye changes. It
 * also holds values for camera movement, the strategy and orbit cameras, shake, aberration, and
 * the stagger vignette and bloom. The class only holds data. Its loading coroutine fills the two
 * camera prefab references and the countdown whoosh effect from asset bundles when they are empty,
 * one after another.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.Serialization;

/// <summary>
/// One speed-line look. carSpeed, blendSpeed, speed, rotation and intensity are each min/max pairs
/// whose MinMaxRange attribute declares the bounds they are set within; for example, carSpeed lies
/// between 0 and 200.
/// </summary>
[Serializable]
public class SpeedLineSettings
{
	public Texture2D textureLines;
	public Texture2D textureGradient;

	[MinMaxRange(0.0f, 200.0f)]
	public MinMaxRange carSpeed;

	[MinMaxRange(0.0f, 30.0f)]
	public MinMaxRange blendSpeed;

	[MinMaxRange(0.0f, 16.0f)]
	public MinMaxRange speed;

	[MinMaxRange(0.0f, 16.0f)]
	public MinMaxRange rotation;

	[MinMaxRange(0.0f, 16.0f)]
	public MinMaxRange intensity;

	public float alphaCutoff;
}

/// <summary>
/// Framing preset with two ends, stationary and top speed, each giving a position offset, look
/// offset and field of view, plus field-of-view and fisheye values for three boost levels.
/// </summary>
[Serializable]
public class ChaseCameraPositionType
{
	public Vector3 stationaryPositionOffset;
	public Vector3 stationaryCameraLookOffset;
	public float stationaryFieldOfView;
	public Vector3 topSpeedPositionOffset;
	public Vector3 topSpeedCameraLookOffset;
	public float topSpeedFieldOfView;
	public float boostingFieldOfViewLv1;
	public float boostingFieldOfViewLv2;
	public float boostingFieldOfViewLv3;
	public float boostingFisheyeLv1;
	public float boostingFisheyeLv2;
	public float boostingFisheyeLv3;
}

[CreateAssetMenu(menuName="Trails/ChaseCameraSettings")]
public class ChaseCameraSettings : TrailsSettingsBase
{
    [Header("Object references")]
    public ChaseCamera chaseCameraPrefab;
    public TrackIntroCamera trackIntroCameraPrefab;

    [Header("Speed Lines")]
    public SpeedLineSettings speedLinesLv0;
    public SpeedLineSettings speedLinesLv1;
    public SpeedLineSettings speedLinesLv2;
    public SpeedLineSettings speedLinesLv3;

	[Header("Camera Types")]
	public ChaseCameraPositionType[] positionTypes;

	[Header("General Camera Stuff")]
    public float boostingFieldOfViewsLv3BlendRate;
    public float cameraTypeChangeSpeed;
    /// <summary>
    /// Field of view and fisheye each have separate rates for rising and for falling.
    /// </summary>
    public float cameraFieldOfViewChangeSpeedUp;
    public float cameraFieldOfViewChangeSpeedDown;
    public float cameraFisheyeChangeSpeedUp;
    public float cameraFisheyeChangeSpeedDown;
    public bool obliqueEnabled;

    /// <summary>
    /// The Range attribute limits both oblique values to -1 through 1 in the inspector.
    /// </summary>
    [Range(-1,1)]
    public float horizontalOblique;

    [Range(-1,1)]
    public float verticalOblique;

	[Header("Movement")]
    public float cameraCatchupTime;
    public float cameraWorldRotationSpeed;
    public float cameraMaxRollAngle;
    public float cameraRollAngleRotationSpeed;

	[Header("Strategy/Paint Camera")]
	public bool strategyCameraEnabled;
	public Vector3 strategyCameraPositionOffset;
	public float strategyCameraFieldOfView;
	public Vector3 strategyCameraLookOffset;

	[Header("Orbit Camera")]
	public Vector3 orbitCameraPositionOffset;

	[Tooltip("How far from the car should the orbit camera be locked at?")]
	public float orbitCameraDistance;

	[Tooltip("The look target Y offset, i.e. how far above the car should the orbit camera be looking at?")]
	public float orbitCameraYOffset;

	[Tooltip("The Y position that the orbit camera sits at, relative to the first camera position height")]
	public float orbitCameraHeight;

	[Tooltip("The enforced field of view setting when orbit cam is in effect")]
	public float orbitCameraFieldOfView;

	[Tooltip("How fast does the orbit cam rotate around the player on the PostRace screen?")]
	public float postRaceOrbitCamRotationSpeed;

	/// <summary>
	/// Limited to 0 through 1 in the inspector.
	/// </summary>
	[Range(0.0f, 1.0f)]
	public float orbitCameraDeadzone;

	[Header("Camera Shake")]
	[Tooltip("The amount of screen shake when the car collides with another car")]
	public float trailBoostCameraShakeLv1;

	/// <summary>
	/// Shake and aberration each have one value per trail boost level, Lv1 to Lv3, plus a single
	/// slowdown speed for shake.
	/// </summary>
	public float trailBoostCameraShakeLv2;
	public float trailBoostCameraShakeLv3;
	public float cameraShakeSlowdownSpeed;

	[Header("Aberration")]
	public float trailBoostCameraAberrationLv1;
	public float trailBoostCameraAberrationLv2;
	public float trailBoostCameraAberrationLv3;

	[Header("Stagger")]
    public float staggerVignetteIntensity;
    public float staggerVignetteIntensitySpeed;
    public float staggerVignetteSmoothness;
    public float staggerVignetteSmoothnessSpeed;
    public float staggerVignetteRoundness;
    public float staggerVignetteRoundnessSpeed;
    public float staggerVignetteBlur;
    public float staggerVignetteBlurSpeed;
    public float staggerVignetteDesaturate;
    public float staggerVignetteDesaturateSpeed;
    public float staggerVignetteColorSpeed;
    public float staggerVignettePulseSpeed;

    [Range(0.0f, 1.0f)]
    public float staggerVignetteIntensityPulseAmount;

    [Range(0.0f, 1.0f)]
    public float staggerVignetteColourPulseAmount;

    /// <summary>
    /// Bloom has an initial and a later value for both intensity and threshold, each with its own
    /// speed, and pulse amounts limited to 0 through 1.
    /// </summary>
    public float staggerBloomInitialIntensity;
    public float staggerBloomIntensity;
    public float staggerBloomIntensitySpeed;
    public float staggerBloomInitialThreshold;
    public float staggerBloomThreshold;
    public float staggerBloomThresholdSpeed;
    public float staggerBloomIntensityPulseSpeed;

    [Range(0.0f, 1.0f)]
    public float staggerBloomIntensityPulseAmount;

    [Range(0.0f, 1.0f)]
    public float staggerBloomThresholdPulseAmount;

    [Tooltip("How long does it take for the fade to kick in?")]
    public float trackProgressRotationOffsetSpeed;

	[Header("Countdown")]
	public EffectConfig cameraCountdownWhooshEffect;

	// Asset reference management
	protected override void ValidateReferences() {
	}

	/// <summary>
	/// Each reference loads only when empty. The camera prefabs come from the "prefabs" bundle as
	/// GameObjects, and the delegate keeps only their ChaseCamera or TrackIntroCamera component.
	/// The whoosh comes from "effects". Each yield waits for its load to finish before the next one
	/// begins.
	/// </summary>
	protected override IEnumerator LinkReferencesFromAssetBundles() {
		Debug.Log("Loading asset references for ChaseCameraSettings");

        if(!chaseCameraPrefab)					{ yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<GameObject>("prefabs", "ChaseCamera.prefab", delegate(GameObject result) { chaseCameraPrefab = result.GetComponent<ChaseCamera>(); } ));}
        if(!trackIntroCameraPrefab)				{ yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<GameObject>("prefabs", "TrackIntroCamera.prefab", delegate(GameObject result) { trackIntroCameraPrefab = result.GetComponent<TrackIntroCamera>(); } ));}
		if(!cameraCountdownWhooshEffect)		{ yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", "fx_ui_racetrack_introcam_whoosh", delegate(EffectConfig result) { cameraCountdownWhooshEffect = result; } ));}
	}
}
