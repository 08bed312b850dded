/*
 * Holds cosmetic tuning for the car body as a Unity asset: body-offset and bounce amounts, idle
 * floating, steering pitch and animation speeds, painting display flags, and two jet prefabs. The
 * numeric fields are plain data. Only the prefab references are resolved here:
 * LinkReferencesFromAssetBundles loads each missing jet from the "racecars" bundle and keeps its
 * RaceCarJet component.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(menuName = "Trails/RaceCarCosmeticSettings")]
public class RaceCarCosmeticSettings : TrailsSettingsBase
{
    #region Inspector Fields: Body Offset
    [Header("Body Offset")]
    [Tooltip("The speed at which the body offset animation takes place")]
    public float offsetAnimSpeed;
    [Tooltip("Cosmetic effect of oversteer.")]
    public float lossOfGripAngle;
    public float lossOfTractionAngle;
    public float lossOfTractionSpeed;
    public float startGridThrottleBounciness;
    public float startGridThrottleBouncinessSpeed;
    public float offroadBounciness;
    public float offroadBouncinessSpeed;
    #endregion Inspector Fields: Body Offset

    #region Inspector Fields: Environmental
    [Header("Environmental")]
    [Tooltip("Extent of idle floatiness rotation on each axis")]
    public Vector3 idleFloatinessRotation;
    [Tooltip("Speed at which idle floatiness is applied")]
    public Vector3 idleFloatinessSpeed;
    [Tooltip("The amount of rough bounciness that is applied when a car drives on the wrong colour")]
    public float trailSlowdownBounciness;
    [Tooltip("The speed at which the rough bounciness is applied")]
    public float trailSlowdownBouncinessSpeed;
    #endregion Inspector Fields: Environmental

    #region Inspector Fields: Steering
    [Header("Steering")]
    [Tooltip("The player can change the pitch of their car whilst driving. Doesn't do anything, just looks cool. This sets the max pitch allowed.")]
    public float maxPitchAngle;
    [Tooltip("This is the speed at which the pitch angle changes. Lower numbers result in slower pitch change.")]
    public float pitchAngleChangeSpeed;
    [Tooltip("Speed at which the steering layer animation is blended to")]
    public float steeringAnimationSpeed;
    #endregion Inspector Fields: Steering

    #region Inspector Fields: Miscellaneous
    [Header("Miscellaneous")]
    public bool dontRollCarWhenPainting;
    /// <summary>
    /// The Inspector slider is limited to 0 to 1. Code or hand-edited asset values are not clamped.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float paintingIndicatorAlpha;
    #endregion Inspector Fields: Miscellaneous

    #region Inspector Fields: Prefabs
    [Header("Prefabs")]
    public RaceCarJet jetPrefabHighRes;
    public RaceCarJet jetPrefabLowRes;
    #endregion Inspector Fields: Prefabs

    /// <summary>
    /// An empty override, so this asset checks none of its references here.
    /// </summary>
    protected override void ValidateReferences()
    {
    }

    /// <summary>
    /// Loads the high-res jet and then the low-res jet, one after the other. Each is loaded only if
    /// its field is still empty.
    /// </summary>
    protected override IEnumerator LinkReferencesFromAssetBundles()
    {
        if (!jetPrefabHighRes)
        {
            // The bundle returns a GameObject, and only its RaceCarJet component is stored. If the
            // prefab has no such component, GetComponent returns null and the field is left empty.
            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<GameObject>("racecars", "RaceCarJet",
                delegate (GameObject result) { jetPrefabHighRes = result.GetComponent<RaceCarJet>(); }, false
            ));
        }

        if (!jetPrefabLowRes)
        {
            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<GameObject>("racecars", "RaceCarJetLoRes",
                delegate (GameObject result) { jetPrefabLowRes = result.GetComponent<RaceCarJet>(); }, false
            ));
        }
    }
}
