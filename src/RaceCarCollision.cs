/*
 * Sorts each collision into a hit on another race car or a hit on a barrier, which is anything
 * else. Car hits count towards the player's collisionCount and raise onCarCollision. Barrier hits
 * stamp the fixed time that isInBarrierCollision reads, check for a frontal impact and raise
 * onBarrierCollision; OnCollisionStay refreshes the stamp and OnCollisionExit clears it.
 */
using UnityEngine;

/// <summary>
///     Tells the car's collisions apart: other race cars, and everything else as a barrier.
///     A head-on hit into a barrier at speed staggers the car and throws it back.
/// </summary>
[DisallowMultipleComponent]
[AddComponentMenu("")]
public class RaceCarCollision : RaceCarBehaviour
{
    #region Fields
    public UnityEventWithCollision onBarrierCollision = new UnityEventWithCollision();
    public UnityEventWithCollision onCarCollision = new UnityEventWithCollision();

    /// <summary>
    /// -1 marks no barrier contact; otherwise the Time.fixedTime of the latest barrier contact.
    /// </summary>
    private float timeOfLastBarrierContact = -1.0f;
    #endregion
    #region Properties
    public bool isInBarrierCollision
    {
        // True for one fixed step after the last contact: with a 0.02 s step and a contact at
        // 10.00, it holds at 10.02 but not at 10.04.
        get { return timeOfLastBarrierContact >= 0.0f && Time.fixedTime - timeOfLastBarrierContact <= Time.fixedDeltaTime; }
    }
    #endregion
    #region Functions
    RaceCar getOtherRaceCar(Collision collision)
    {
        // The car is looked up on the attached rigidbody's object first, then among the collider's
        // parents.
        if (collision.rigidbody != null)
        {
            return collision.rigidbody.GetComponent<RaceCar>();
        }
        return collision.collider != null ? collision.collider.GetComponentInParent<RaceCar>() : null;
    }

    void OnCollisionEnter(Collision collision)
    {
        RaceCar otherRaceCar = getOtherRaceCar(collision);
        // Contacts that resolve to this same car are ignored.
        if (otherRaceCar == owner)
        {
            return;
        }

        if (otherRaceCar != null)
        {
            owner.playerController.state.collisionCount++;
            onCarCollision.Invoke(collision);
            return;
        }

        // The stamp is set before the impact check and the event, so listeners already see
        // isInBarrierCollision as true.
        timeOfLastBarrierContact = Time.fixedTime;
        checkForFrontalImpact(collision);
        onBarrierCollision.Invoke(collision);
    }

    void OnCollisionStay(Collision collision)
    {
        if (getOtherRaceCar(collision) == null)
        {
            timeOfLastBarrierContact = Time.fixedTime;
        }
    }

    void OnCollisionExit(Collision collision)
    {
        if (getOtherRaceCar(collision) == null)
        {
            // Any barrier's exit clears the contact; a barrier still touching sets it again on its
            // next OnCollisionStay.
            timeOfLastBarrierContact = -1.0f;
        }
    }

    void checkForFrontalImpact(Collision collision)
    {
        // Only the car's authoritative copy reacts, and only when there is a contact point to
        // judge.
        if (collision.contactCount == 0 || !owner.playerController.hasAuthority)
        {
            return;
        }

        RaceCarMovementSettings settings = TrailsSettings.raceCarMovement;
        ContactPoint contact = collision.GetContact(0);
        // In the car's local space z points forward and x to the side.
        Vector3 localContact = transform.InverseTransformPoint(contact.point);

        // Frontal means the contact is far enough forward, close enough to the centre line, the
        // relative speed is high enough, and the contact normal points back against the car's
        // forward direction (a dot product of 1 is straight back).
        bool isFrontalImpact = localContact.z >= settings.frontalImpactMinZ
            && Mathf.Abs(localContact.x) <= settings.frontalImpactMaxX
            && collision.relativeVelocity.magnitude >= settings.frontalImpactMinVel
            && Vector3.Dot(contact.normal, -transform.forward) >= settings.frontalImpactMinNormal;

        if (isFrontalImpact)
        {
            owner.stagger.DoCollisionStagger(collision);
            // VelocityChange ignores the car's mass and pushes it along the contact normal, away
            // from the barrier.
            owner.rigidbodyRef.AddForce(contact.normal * settings.frontalImpactForce, ForceMode.VelocityChange);
        }
    }
    #endregion
}
