/*
 * Holds the sound setup for race cars as a Unity asset: effect references and tuning numbers for
 * engine, boost, drift, brake, painting, collision and scoring sounds, plus an "Others" group.
 * Designers can set the effect references in the Inspector. LinkReferencesFromAssetBundles then
 * fills every reference still empty by loading a fixed-named EffectConfig from the "effects"
 * bundle through LoadingController.instance, one load at a time and in the order written. Array
 * slots are filled by index, so each effect array it touches must already hold at least three
 * entries. The numeric fields are plain data that this class never reads.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Adds a "Trails/RaceCarAudioSettings" entry to Unity's Assets &gt; Create menu, so instances
/// exist as asset files rather than scene objects.
/// </summary>
[CreateAssetMenu(menuName = "Trails/RaceCarAudioSettings")]
public class RaceCarAudioSettings : TrailsSettingsBase
{
    #region Inspector Fields: Engine
    [Header("Engine")]
    public EffectConfig engineGearUp;
    public EffectConfig engineGearDown;
    /// <summary>
    /// LinkReferencesFromAssetBundles fills slots 0 to 2 when they are empty, loading
    /// "fx_car_engine_loop_gear_1" to "_gear_3". The array must therefore be at least three long,
    /// or the index check throws.
    /// </summary>
    public EffectConfig[] engineGearLoops;

    public EffectConfig engineIdleLoop;

    /// <summary>
    /// Tuning data only; nothing in this class evaluates the curve or reads the speeds, hysteresis,
    /// dip or bias values.
    /// </summary>
    public AnimationCurve enginePitchCurve;
    public float[] engineGearSpeeds;
    public float engineGearDownHysterisis;
    public float engineGearDipLength;
    public float engineMaxPitchBias;
    public float enginePitchBiasRate;
    #endregion Inspector Fields: Engine

    #region Inspector Fields: Boosting
    [Header("Boosting")]
    public EffectConfig boostEngage;
    public EffectConfig boostDisengage;
    /// <summary>
    /// Slots 0 to 2 are filled from "fx_car_boost_up_1" to "_3" when empty, so the array needs at
    /// least three entries.
    /// </summary>
    public EffectConfig[] boostLevelUp;
    /// <summary>
    /// Slots 0 to 2 are filled from "fx_car_boost_down_1" to "_3" when empty, so the array needs at
    /// least three entries.
    /// </summary>
    public EffectConfig[] boostLevelDown;
    public EffectConfig boostLoop;
    public EffectConfig boostLevelMax;
    public float boostingDipStrength;
    #endregion Inspector Fields: Boosting

    #region Inspector Fields: Drifting
    [Header("Drifting")]
    public EffectConfig driftLoop;
    public EffectConfig offroadLoop;
    public float driftPitchMinimum;
    public float driftPitchMultiplier;
    public float driftPitchChangeSpeed;
    #endregion Inspector Fields: Drifting

    #region Inspector Fields: Braking
    [Header("Braking")]
    public EffectConfig brakeEngage;
    public EffectConfig brakeLoop;
    #endregion Inspector Fields: Braking

    #region Inspector Fields: Others
    [Header("Others")]
    public EffectConfig[] otherEngineLoops;
    public EffectConfig otherEngineIdleLoop;
    public EffectConfig otherBoostLoop;
    public EffectConfig otherBoostEngage;
    public EffectConfig otherBoostDisengage;
    public EffectConfig otherPaintingLoop;
    public EffectConfig otherPaintingRechargeLoop;
    #endregion Inspector Fields: Others

    #region Inspector Fields: Painting
    [Header("Painting")]
    public EffectConfig paintEngage;
    public EffectConfig paintDisengage;
    public EffectConfig paintEmpty;
    public EffectConfig paintEmptyWarning;
    public EffectConfig paintFilled;
    public EffectConfig paintingLoop;
    public EffectConfig paintingRechargeLoop;
    public EffectConfig paintingRechargeStart;
    public EffectConfig paintAttack;
    public EffectConfig paintAttackHitPlayer;
    public EffectConfig paintAttackHitOpponent;
    #endregion Inspector Fields: Painting

    #region Inspector Fields: Collisions
    [Header("Collisions")]
    public EffectConfig[] impactBarrier;
    /// <summary>
    /// These thresholds are only stored here. The loader fills impactBarrier without ever reading
    /// this array.
    /// </summary>
    public float[] impactBarrierMinVelocities;
    /// <summary>
    /// Slots 0 to 2 are filled from the car impact assets with the suffixes small, medium and
    /// large. The array must be at least three long.
    /// </summary>
    public EffectConfig[] impactCar;
    public float[] impactCarMinVelocities;
    public EffectConfig otherImpact;
    public float otherImpactMinVelocity;
    public float collisionDipStrength;
    public float collisionDipLength;

    /// <summary>
    /// The scrape min/max pairs are stored as-is. No code here checks that each minimum is below
    /// its maximum.
    /// </summary>
    public EffectConfig scrapeBarrier;
    public float scrapeBarrierMinVelocity;
    public float scrapeBarrierMaxVelocity;
    public float scrapeBarrierMinPitch;
    public float scrapeBarrierMaxPitch;
    public float scrapeBarrierMinVolume;
    public float scrapeBarrierMaxVolume;

    public EffectConfig scrapeCar;
    public float scrapeCarMinVelocity;
    public float scrapeCarMaxVelocity;
    public float scrapeCarMinPitch;
    public float scrapeCarMaxPitch;
    public float scrapeCarMinVolume;
    public float scrapeCarMaxVolume;
    #endregion Inspector Fields: Collisions

    #region Inspector Fields: Scoring
    [Header("Scoring")]
    public EffectConfig bankPoints;
    #endregion Inspector Fields: Scoring

    /// <summary>
    /// An empty override, so this asset checks none of its references here.
    /// </summary>
    protected override void ValidateReferences()
    {
    }

    /// <summary>
    /// A coroutine that runs each bundle load to completion before starting the next, because each
    /// StartCoroutine is yielded. Only slots that test empty are requested, so Inspector-assigned
    /// effects are never replaced. A slot changes only when the loader invokes the delegate, so its
    /// value after this method depends on that callback.
    /// </summary>
    protected override IEnumerator LinkReferencesFromAssetBundles()
    {
        // This is the pattern for every single reference below: test it, and if it is empty,
        // request the named asset and assign it in the delegate.
        if (!engineGearUp)
        {
            string assetName = "fx_car_engine_gear_up";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { engineGearUp = result; }, false
            ));
        }

        if (!engineGearDown)
        {
            string assetName = "fx_car_engine_gear_down";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { engineGearDown = result; }, false
            ));
        }

        // The loop always covers indexes 0, 1 and 2, whatever the array length. A null array or
        // one with fewer than three entries throws here.
        for (int i = 0; i < 3; i++)
        {
            if (engineGearLoops[i])
                continue;

            // The suffix is one-based: index 0 loads "fx_car_engine_loop_gear_1" and index 2 loads
            // "fx_car_engine_loop_gear_3".
            string assetName = "fx_car_engine_loop_gear_" + (i + 1);

            // Copies the index so the delegate captures this pass's value. A for-loop variable is
            // shared across passes, so capturing i directly would write to a later slot if the
            // callback ran after the increment.
            int value = i;
            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { engineGearLoops[value] = result; }, false
            ));
        }

        if (!engineIdleLoop)
        {
            string assetName = "fx_car_engine_loop_idle";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { engineIdleLoop = result; }, false
            ));
        }

        if (!boostEngage)
        {
            string assetName = "fx_car_boost_engage";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { boostEngage = result; }, false
            ));
        }

        if (!boostDisengage)
        {
            string assetName = "fx_car_boost_disengage";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { boostDisengage = result; }, false
            ));
        }

        for (int i = 0; i < 3; i++)
        {
            if (boostLevelUp[i])
                continue;

            string assetName = "fx_car_boost_up_" + (i + 1);

            int value = i;
            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { boostLevelUp[value] = result; }, false
            ));
        }

        for (int i = 0; i < 3; i++)
        {
            if (boostLevelDown[i])
                continue;

            string assetName = "fx_car_boost_down_" + (i + 1);

            int value = i;
            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { boostLevelDown[value] = result; }, false
            ));
        }

        if (!boostLoop)
        {
            // Only one asset is loaded for boostLoop, even though its name ends in "_1".
            string assetName = "fx_car_boost_jet_loop_1";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { boostLoop = result; }, false
            ));
        }

        if (!boostLevelMax)
        {
            string assetName = "fx_car_boost_level_max";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { boostLevelMax = result; }, false
            ));
        }

        if (!driftLoop)
        {
            string assetName = "fx_car_drift_magnet_loop";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { driftLoop = result; }, false
            ));
        }

        if (!offroadLoop)
        {
            string assetName = "fx_car_drift_terrain_offroad_loop";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { offroadLoop = result; }, false
            ));
        }

        if (!brakeEngage)
        {
            string assetName = "fx_car_brake_engage";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { brakeEngage = result; }, false
            ));
        }

        if (!brakeLoop)
        {
            string assetName = "fx_car_brake_loop";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { brakeLoop = result; }, false
            ));
        }

        for (int i = 0; i < 3; i++)
        {
            if (otherEngineLoops[i])
                continue;

            // The suffix here is i itself, not i + 1, so index 0 loads
            // "fx_car_others_engine_loop_var_0".
            string assetName = "fx_car_others_engine_loop_var_" + i;

            int value = i;
            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { otherEngineLoops[value] = result; }, false
            ));
        }

        if (!otherEngineIdleLoop)
        {
            string assetName = "fx_car_others_engine_loop_idle";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { otherEngineIdleLoop = result; }, false
            ));
        }

        if (!otherBoostLoop)
        {
            string assetName = "fx_car_others_boost_jet_loop";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { otherBoostLoop = result; }, false
            ));
        }

        if (!otherBoostEngage)
        {
            string assetName = "fx_car_others_boost_engage";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { otherBoostEngage = result; }, false
            ));
        }

        if (!otherBoostDisengage)
        {
            string assetName = "fx_car_others_boost_disengage";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { otherBoostDisengage = result; }, false
            ));
        }

        if (!otherPaintingLoop)
        {
            string assetName = "fx_car_others_painting_loop";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { otherPaintingLoop = result; }, false
            ));
        }

        if (!otherPaintingRechargeLoop)
        {
            string assetName = "fx_car_others_painting_refilling_loop";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { otherPaintingRechargeLoop = result; }, false
            ));
        }

        if (!paintEngage)
        {
            string assetName = "fx_car_paint_engage";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { paintEngage = result; }, false
            ));
        }

        if (!paintDisengage)
        {
            string assetName = "fx_car_paint_disengage";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { paintDisengage = result; }, false
            ));
        }

        if (!paintEmpty)
        {
            string assetName = "fx_car_paint_empty";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { paintEmpty = result; }, false
            ));
        }

        if (!paintEmptyWarning)
        {
            string assetName = "fx_car_paint_empty_warning";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { paintEmptyWarning = result; }, false
            ));
        }

        if (!paintFilled)
        {
            string assetName = "fx_car_paint_filled";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { paintFilled = result; }, false
            ));
        }

        if (!paintingLoop)
        {
            string assetName = "fx_car_paint_painting_loop";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { paintingLoop = result; }, false
            ));
        }

        if (!paintingRechargeLoop)
        {
            string assetName = "fx_car_paint_refilling_loop";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { paintingRechargeLoop = result; }, false
            ));
        }

        if (!paintingRechargeStart)
        {
            string assetName = "fx_car_paint_refilling_start";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { paintingRechargeStart = result; }, false
            ));
        }

        if (!paintAttack)
        {
            string assetName = "fx_car_paint_attack";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { paintAttack = result; }, false
            ));
        }

        if (!paintAttackHitPlayer)
        {
            // The paint-attack hit fields load assets with "spinout" in their names, so search for
            // that word when tracing these effects.
            string assetName = "fx_car_paint_spinout_player";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { paintAttackHitPlayer = result; }, false
            ));
        }

        if (!paintAttackHitOpponent)
        {
            string assetName = "fx_car_paint_spinout_opponent";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { paintAttackHitOpponent = result; }, false
            ));
        }

        // Maps an index to a size word for both impact arrays: 0 is "small", 1 is "medium" and 2
        // is "large". It must keep at least three entries to match the loops.
        string[] collisionPostfix = { "small", "medium", "large" };

        for (int i = 0; i < 3; i++)
        {
            if (impactBarrier[i])
                continue;

            // For example, i = 2 requests "fx_collision_impact_barrier_large" and stores it in
            // impactBarrier[2].
            string assetName = "fx_collision_impact_barrier_" + collisionPostfix[i];

            int value = i;
            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate(EffectConfig result) { impactBarrier[value] = result; }, false
            ));
        }

        for (int i = 0; i < 3; i++)
        {
            if (impactCar[i])
                continue;

            string assetName = "fx_collision_impact_car_" + collisionPostfix[i];

            // This copy has the same role as in the earlier loops: the delegate writes to slot
            // value, not to the live loop variable.
            int value = i;
            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate(EffectConfig result) { impactCar[value] = result; }, false
            ));
        }

        if (!otherImpact)
        {
            string assetName = "fx_collision_otherimpact";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { otherImpact = result; }, false
            ));
        }

        if (!scrapeBarrier)
        {
            string assetName = "fx_collision_scrape_barrier";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { scrapeBarrier = result; }, false
            ));
        }

        if (!scrapeCar)
        {
            string assetName = "fx_collision_scrape_car";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { scrapeCar = result; }, false
            ));
        }

        // The last load. The coroutine ends once this request finishes, or at once if bankPoints
        // is already set.
        if (!bankPoints)
        {
            string assetName = "fx_ui_bank_points";

            yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>("effects", assetName,
                delegate (EffectConfig result) { bankPoints = result; }, false
            ));
        }
    }
}
