using UnityEngine;

public class PoweredJumpPlate : MonoBehaviour
{
    void OnTriggerExit(Collider other)
    {
        if (other.transform.parent == null)
            return;

        // Drift onto the plate - then push the racecar up based on the speed it entered it with!
        RaceCar raceCar = other.transform.parent.GetComponent<RaceCar>();
        if (!raceCar)
            return;

        float speedMultiplier = raceCar.rigidbodyRef.velocity.magnitude / TrailsSettings.raceCarMovement.npThrust;
        speedMultiplier = Mathf.Clamp(speedMultiplier, 0.5f, 1.0f);
        raceCar.rigidbodyRef.AddForce(transform.up * speedMultiplier * TrailsSettings.interactiveTrackElement.jumpPlateLiftPower, ForceMode.VelocityChange);

        // Turn off magnetism
        raceCar.movement.temporarilyDeactivateMagnets(TrailsSettings.interactiveTrackElement.jumpPlateTimeToDisableMagnetismFor);

        // Boost level based on your current soft boosting level
        int boostLevel = Mathf.Clamp((int)raceCar.boosting.currentBoostLevel, 0, 2);
        raceCar.boosting.doForcedBoost((BoostLevel)boostLevel, TrailsSettings.interactiveTrackElement.jumpPlateTimeToBoostFor);
    }
}
