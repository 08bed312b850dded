/*
 * Runs a spinning pickup that adds paint to a car whose store is not full, then shrinks to nothing
 * and, after the respawn time, grows back at a new random spot along its parent VolumeController.
 */
using UnityEngine;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;

public class PaintRefillBox : MonoBehaviour
{
    [ReadOnly] public VolumeController parentVolumeController;
    [ReadOnly] public float timeOfLastTrigger;

    Vector3 startingScale;

    void Start ()
    {
        // With this at 0, the first frame where Time.time reaches the respawn time also counts as
        // a respawn and moves the box.
        timeOfLastTrigger = 0;
        startingScale = transform.localScale;
    }

    // Update is called once per frame
    void Update ()
    {
        // Spinning animation
        transform.Rotate(Vector3.up, TrailsSettings.interactiveTrackElement.paintRefillBoxRotationSpeed);

        // Animaing between starting scale and zero!
        bool inactive = Time.time - timeOfLastTrigger >= TrailsSettings.interactiveTrackElement.paintRefillBoxRespawnTime;
        Vector3 scaleTarget = inactive ? startingScale : Vector3.zero;
        transform.localScale = Vector3.Lerp(transform.localScale, scaleTarget, Time.deltaTime * 12.0f);

        // Alert the volume controller that we just respawned
        bool shouldRespawn = Time.time - timeOfLastTrigger - Time.deltaTime >= TrailsSettings.interactiveTrackElement.paintRefillBoxRespawnTime;
        if (!shouldRespawn && inactive && parentVolumeController.IsInitialized)
        {
            // Respawn
            parentVolumeController.InitialPosition = Random.Range(0.0f, 1.0f);
            // Cross position is kept within 0.05..0.95 of the cross range, never at its ends.
            parentVolumeController.CrossInitialPosition = parentVolumeController.CrossPosition = Random.Range(0.05f, 0.95f);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Ignores cars while the box is shrunk or regrowing.
        if (Time.time - timeOfLastTrigger < TrailsSettings.interactiveTrackElement.paintRefillBoxRespawnTime)
            return;

        if (other.transform.parent == null)
            return;

        RaceCar raceCar = other.transform.parent.GetComponent<RaceCar>();
        // Needs a painting component with less than a full store; a full car leaves the box in
        // place.
        if (raceCar && raceCar.painting && raceCar.painting.currentPaintRemaining < 1.0f)
        {
            raceCar.painting.addToPaintStore(TrailsSettings.interactiveTrackElement.paintRefillBoxRechargeAmount);
            // Restarting the timer is what hides the box and schedules its respawn.
            timeOfLastTrigger = Time.time;
        }
    }
}
