/*
 * Stores boost tuning as a Unity asset: general rules for when painted track counts toward boost,
 * fill and idle-drain speeds for each of the three levels, start-grid boost, and the new-leader
 * boost for the Follow The Leader mode. Every value is plain serialized data, and the class reads
 * none of it itself. The base-class hooks do nothing here, because this asset references nothing
 * that must be loaded from a bundle.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Trails/RaceCarBoostSettings")]
public class RaceCarBoostSettings : TrailsSettingsBase
{
    #region InspectorFields - General Boost Settings
    [Header("General Boost Settings")]
    [FormerlySerializedAs("shouldPaintingImmediatelyCancelBoostLevel")]
    public bool shouldPaintingImmediatelyDrainAllBoostLevel;
    [Tooltip("How large is the detection zone under the car.")]
    public float boostRadius;
    [Tooltip("What percentage of the detection zone under the car needs to be painted before it is considered active?")]
    [Range(0.0f, 1.0f)]
    public float minPaintedPercentageBeforeBoostRadiusIsActive;
    public bool doNotDrainBoostWhilePainting;
    [Tooltip("The amount of boost that is auto-given to the user at the moment they level up (to avoid immediately decaying to the previous level)")]
    [Range(0.0f, 1.0f)]
    public float boostLevelUpInitialProgress;
    public bool shouldBoostOnUnpaintableTrackSurface;
    [Tooltip("The minimum speed requred to accumulate boost points")]
    public float minimumCarSpeedBeforeBoostPointAccumulation;
    #endregion InspectorFields - General Boost Settings

    #region InspectorFields - Boost Timing
    [Header("Boost Timing")]
    [Tooltip("Speed at which boost fills up at level 1")]
    public float boostFillSpeedLv1;
    [Tooltip("Speed at which boost drains at level 1 whilst not boosting")]
    public float boostIdleDrainSpeedLv1;
    [Tooltip("Speed at which boost fills up at level 2")]
    public float boostFillSpeedLv2;
    [Tooltip("Speed at which boost drains at level 2 whilst not boosting")]
    public float boostIdleDrainSpeedLv2;
    [Tooltip("Speed at which boost fills up at level 3")]
    public float boostFillSpeedLv3;
    [Tooltip("Speed at which boost drains at level 3 whilst not boosting")]
    public float boostIdleDrainSpeedLv3;
    public float timeBeforeBoostStartsDraining;
    public float timeBeforeNewPaintCanBeBoostedOn;
    #endregion InspectorFields - Boost Timing

    #region InspectorFields - Start Grid Boost
    [Header("Start Grid Boost")]
    public bool startGridBoostEnabled;
    public BoostLevel startGridBoostLevel;
    public BoostLevel startGridMinimumBoostLevel;
    public float startGridBoostDuration;
    public float startGridMinimumBoostDuration;
    [MinMaxRangeAttribute(0.0f, 1.0f)]
    public MinMaxRange startGridBoostTiming;
    public bool startGridStaggerEnabled;
    [Range(0.0f, 1.0f)]
    public float startGridStaggerTiming;
    #endregion InspectorFields - Start Grid Boost

    #region InspectorFields - Follow The Leader Game Mode
    [Header("Follow The Leader Game Mode")]
    public BoostLevel followTheLeaderNewLeaderBoostLevel;
    public float followTheLeaderNewLeaderBoostDuration;
    public float followTheLeaderTimeBeforeNewLeaderBoost;
    #endregion InspectorFields - Follow The Leader Game Mode

    protected override void ValidateReferences()
    {
    }

    protected override IEnumerator LinkReferencesFromAssetBundles()
    {
        // Ends the coroutine at once, because this asset has no bundle references to link.
        yield break;
    }
}
