/*
 * Stores car movement tuning as a Unity asset: drag, thrust, drift and offroad multipliers,
 * reverse handling, roll and frontal-impact thresholds. The three getters choose between human and
 * AI values for a given car. A car uses the human values only when its player controller reports a
 * human and forceAIOverride is off. Turning torque then comes from that car's raceCarProfile
 * instead of this asset.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(menuName = "Trails/RaceCarMovementSettings")]
public class RaceCarMovementSettings : TrailsSettingsBase
{
    public float npLateralDrag;
    public float npLongitudinalDrag;
    public float npDriftLongitudinalDrag;
    public float npBrakingDrag;
    public float npThrust;
    public float[] npBoostThrusts;
    public float npMinDriftVelocity;
    public float npAITurningTorque;
    public float npAILateralDrag;
    public float npAILongitudinalDrag;
    public float npOffroadThrustMultiplier;
    public float npStaggeredThrustMultiplier;
    public float npOffroadLongitudinalDragMultiplier;
    public float npOffroadLateralDragMultiplier;
    public bool npAllowInAirControls;
    [Range(0.0f, 1.0f)]
    public float reverseSteeringResponsiveness;
    [Range(0.0f, 1.0f)]
    public float reverseThrustAmount;
    [Tooltip("Normal steering resistance")]
    public float angularDrag;
    [Tooltip("Speed at which the lateral roll of the car changes into turns")]
    public float turnRollRate;
    [Tooltip("The amount of lateral roll when reversing")]
    public float turnRollReverseMaxAngle;
    /// <summary>
    /// These defaults only apply to newly created assets. Serialized values on existing assets take
    /// precedence.
    /// </summary>
    public float frontalImpactMinZ = 2.5f;
    public float frontalImpactMaxX = 2.0f;
    public float frontalImpactMinVel = 35.0f;
    public float frontalImpactMinNormal = 0.8f;
    public float frontalImpactForce = 40.0f;
    public float groundNormalFiltering = 1.0f;

    /// <summary>
    /// The human test is a human player with forceAIOverride off; the profile torque is per car and
    /// the AI torque is shared. For example, a human car with forceAIOverride set gets
    /// npAITurningTorque.
    /// </summary>
    public float GetTurningTorqueForCar(RaceCar car)
    {
        return (car.playerController.state.isHuman && !car.state.forceAIOverride) ? car.raceCarProfile.npTurningTorque : npAITurningTorque;
    }

    /// <summary>
    /// Uses the same human-and-not-overridden test as the torque getter, but both drag values come
    /// from this asset rather than from the car's profile.
    /// </summary>
    public float GetLateralDragForCar(RaceCar car)
    {
        return (car.playerController.state.isHuman && !car.state.forceAIOverride) ? npLateralDrag : npAILateralDrag;
    }

    /// <summary>
    /// Same test again, so a car switched to AI control moves to npAILongitudinalDrag together with
    /// the AI lateral drag and torque.
    /// </summary>
    public float GetLongitudinalDragForCar(RaceCar car)
    {
        return (car.playerController.state.isHuman && !car.state.forceAIOverride) ? npLongitudinalDrag : npAILongitudinalDrag;
    }

    protected override void ValidateReferences()
    {
    }

    protected override IEnumerator LinkReferencesFromAssetBundles()
    {
        // Ends at once, because there is nothing to load from bundles.
        yield break;
    }
}
