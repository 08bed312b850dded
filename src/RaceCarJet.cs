/*
 * Shows a race car jet's boost state. Each frame, Update reads the owning car's boosting component
 * and picks Firing, Available or Unavailable. Only when the state changes does it call applyState,
 * which shows or hides the indicator and plays or stops the particles. Awake looks in the parents
 * for the owner when none is set, then starts the jet as Unavailable.
 */
using UnityEngine;

/// <summary>
///     One of a race car's jets: available while the car can boost, firing while it boosts.
/// </summary>
public class RaceCarJet : RaceCarCosmeticBehaviour
{
    #region Fields
    public ParticleSystem[] firingParticles;
    public GameObject availableIndicator;

    public RaceCarJetState state { get; private set; }
    #endregion
    #region Functions
    void Awake()
    {
        if (owner == null)
        {
            owner = GetComponentInParent<RaceCarCosmetics>();
        }

        // This is applied directly because Update only applies a state that differs from the
        // current one.
        applyState(RaceCarJetState.Unavailable);
    }

    void Update()
    {
        // Without an owner or car, the jet keeps its last applied state.
        if (owner == null || owner.raceCar == null)
        {
            return;
        }

        RaceCarBoosting boosting = owner.raceCar.boosting;
        RaceCarJetState newState = RaceCarJetState.Unavailable;
        // Firing is checked first, so a car that is boosting and also able to boost shows Firing.
        if (boosting != null && boosting.isCurrentlyBoosting)
        {
            newState = RaceCarJetState.Firing;
        }
        else if (boosting != null && boosting.isAbleToBoost)
        {
            newState = RaceCarJetState.Available;
        }

        // Applying only on a change means the indicator and particles are touched only at
        // transitions.
        if (newState != state)
        {
            applyState(newState);
        }
    }

    void applyState(RaceCarJetState newState)
    {
        state = newState;

        if (availableIndicator != null)
        {
            availableIndicator.SetActive(state == RaceCarJetState.Available);
        }

        if (firingParticles == null)
        {
            return;
        }

        for (int i = 0; i < firingParticles.Length; i++)
        {
            if (firingParticles[i] == null)
            {
                continue;
            }

            if (state == RaceCarJetState.Firing)
            {
                // Passing false plays or stops only this system, not its child particle systems.
                firingParticles[i].Play(false);
            }
            else
            {
                firingParticles[i].Stop(false);
            }
        }
    }
    #endregion
}
