/*
 * Trigger sphere that, only during racing states, tells a car's RaceCarRespawn, found from the
 * collider upward, when it enters or leaves, passing itself as the volume.
 */
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
public class RespawnVolume : MonoBehaviour
{
    public SphereCollider sphereCollider;

    void Awake()
    {
    }

    void OnTriggerEnter(Collider other)
    {
        if (!GlobalGameState.IsInAnyRacingState)
            return;

        // GetComponentInParent also checks the collider's own object.
        RaceCarRespawn otherRespawn = other.GetComponentInParent<RaceCarRespawn>();
        if (otherRespawn != null)
        {
            otherRespawn.OnEnteredRespawnVolume(this);
        }
    }

    void OnTriggerExit(Collider other)
    {
        // An exit outside a racing state is dropped, so enter and exit calls may not pair up.
        if (!GlobalGameState.IsInAnyRacingState)
            return;

        RaceCarRespawn otherRespawn = other.GetComponentInParent<RaceCarRespawn>();
        if (otherRespawn != null)
        {
            otherRespawn.OnExitedRespawnVolume(this);
        }
    }
}
