/*
 * Stores tuning values for on-track pieces: speed boosts, powered jump plates, paint refill boxes,
 * paint bombs, paint gates and the arrow barrier materials. Most fields are plain numbers set on
 * the asset. LinkReferencesFromAssetBundles fills only the object references that are still
 * unassigned, loading them from the "tracks/shared", "effects" and "materials" bundles and waiting
 * for each load to finish before starting the next.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Trails/InteractiveTrackElementSettings")]
public class InteractiveTrackElementSettings : TrailsSettingsBase
{
  [Header("On-Track Speed Boost")]

  [Range(0, 10)]
  public float speedBoostTimeToBoostFor;

  [Header("Powered Jump Plate")]

  public float jumpPlateLiftPower;

  /// <summary>
  /// The Range attribute only limits the inspector slider to 0 to 10; a value written from code is
  /// not clamped.
  /// </summary>
  [Range(0,10)]
  public float jumpPlateTimeToDisableMagnetismFor;

  [Range(0, 10)]
  public float jumpPlateTimeToBoostFor;

  [Header("Paint Refill Box")]

  public float paintRefillBoxRechargeAmount;
  public float paintRefillBoxRotationSpeed;
  public float paintRefillBoxRespawnTime;

  [Header("Paint Bomb")]
  public float paintBombRespawnTime;
  public float paintBombExplosionSpeed;
  public float paintBombExplosionRadius;
  public float paintBombIdlePulseSpeed;
  public float paintBombIdlePulseMinScale;
  public float paintBombIdlePulseMaxScale;
  public float paintBombPaintRadius;

  public bool paintBombsShouldNeverRespawn;

  [Header("Paint Gate")]

  public PaintGateTrigger switchTriggerPrefab;

  /// <summary>
  /// FormerlySerializedAs lets values saved under the trackCaptureSwitch field names load into
  /// these paint gate fields. Renaming a field again needs the same attribute to keep the data
  /// already stored on the asset.
  /// </summary>
  [FormerlySerializedAs("trackCaptureSwitchRespawnTime")]
  public float paintGateRespawnTime;

  [FormerlySerializedAs("trackCaptureSwitchAvailableColour")]
  public Color paintGateAvailableColour;

  [FormerlySerializedAs("trackCaptureSwitchUnavailableColour")]
  public Color paintGateUnavailableColour;

  [FormerlySerializedAs("trackCaptureSwitchesShouldNeverRespawn")]
  public bool paintGatesShouldNeverRespawn;
  
  [FormerlySerializedAs("trackCaptureSwitchScale")]
  public float paintGateScale;

  public float paintGateTimeAfterActivationBeforeFadingOut;

  [FormerlySerializedAs("trackCaptureSwitchMustNotBePainting")]
  public bool paintGateMustNotBePainting;
  
  [FormerlySerializedAs("trackCaptureSwitchParticleEmissionRate")]
  public float paintGateParticleEmissionRate;
  
  [FormerlySerializedAs("trackCaptureSwitchAnimationSpeed")]
  public float paintGateAnimationSpeed;

  [FormerlySerializedAs("trackCaptureSwitchPaintDrawSpeed")]
  public int paintGatePaintDrawSpeed;
  
  public EffectConfig paintGateRespawnEffect;
  public EffectConfig paintGateActivatedEffect;

  [Header("Cosmetic Barrier Settings")]
  public Material leftHandSideArrowBarrierMaterial;

  [Range(-10f, 10f)]
  public float forwardModeLeftSideShaderValue;

  public Material rightHandSideArrowBarrierMaterial;

  [Range(-10f, 10f)]
  public float forwardModeRightSideShaderValue;

  protected override void ValidateReferences()
  {
    
  }

  protected override IEnumerator LinkReferencesFromAssetBundles()
  {
    Debug.Log("Loading asset references for InteractiveTrackElementSettings");

    // The bundle yields a GameObject, so the PaintGateTrigger component is taken from it. If the
    // loaded object has no such component, GetComponent returns null and the field is set to null.
    if(!switchTriggerPrefab)
    {
      yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle("tracks/shared", "PaintGateTrigger", (GameObject result) =>
      {
        switchTriggerPrefab = result.GetComponent<PaintGateTrigger>();
      }, false));
    }

    // Effects are loaded directly as EffectConfig assets, with no component lookup.
    if(!paintGateRespawnEffect)
    {
      yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle("effects", "fx_racetrack_gate_recharged", (EffectConfig result) =>
      {
        paintGateRespawnEffect = result;
      }, false));
    }

    if(!paintGateActivatedEffect)
    {
      yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle("effects", "fx_racetrack_gate_activate", (EffectConfig result) =>
      {
        paintGateActivatedEffect = result;
      }, false));
    }

    // The left and right barriers use separate materials loaded from the same bundle; the right
    // one comes from the inverted asset.
    if(!leftHandSideArrowBarrierMaterial)
    {
      yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle("materials", "arrowSignAnimated", (Material result) =>
      {
        leftHandSideArrowBarrierMaterial = result;
      }, false));
    }

    if (!rightHandSideArrowBarrierMaterial)
    {
      yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle("materials", "arrowSignAnimated_Inverted", (Material result) =>
      {
        rightHandSideArrowBarrierMaterial = result;
      }, false));
    }
  }
}
