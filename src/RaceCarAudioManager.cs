/*
 * Plays race-car sounds for one car. Once loading completes, it subscribes to the car's painting,
 * boosting and lap events and creates an AudioEngine. Each frame it then copies throttle, forward
 * speed, drift, boost, paint and ground state into that engine. Awake disables the component, so
 * Update cannot run before OnLoaded has built the engine; OnUnload removes the same listeners,
 * clears the engine and disables the component again. The paint and boost one-shots sound only for
 * the locally controlled human car with at most one local human playing, while the lap sound needs
 * only the local human car.
 */
using UnityEngine;

[DisallowMultipleComponent]
[AddComponentMenu("Trails/RaceCarAudioManager")]
public class RaceCarAudioManager : RaceCarCosmeticBehaviour, ILoadingEvents
{
    [System.NonSerialized]
    public int currentGear;
    [System.NonSerialized]
    public float adjustedEngineForce;

    private float timeOfLastBoosterTick;

    [System.NonSerialized]
    public AudioEngine audioEngine;

    /// <summary>
    /// True only when this machine has authority over the car and the car's player is human; it is
    /// worked out on every read, not cached.
    /// </summary>
    private bool isLocalPlayer
    {
        get
        {
            return (owner.raceCar.playerController.hasAuthority && owner.raceCar.playerController.state.isHuman);
        }
    }

    public void Awake()
    {
        enabled = false;
    }

    /// <summary>
    /// Inactive objects are skipped and stay disabled. The engine is created before enabled is set,
    /// so Update never sees a null audioEngine.
    /// </summary>
    public void OnLoaded()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        owner.raceCar.painting.onPaintingBegin.AddListener(OnPaintBegin);
        owner.raceCar.painting.onPaintDepleted.AddListener(OnPaintDepleted);
        owner.raceCar.painting.onPaintCharged.AddListener(OnPaintCharged);
        owner.raceCar.painting.onPaintingEnd.AddListener(OnPaintEnd);
        owner.raceCar.painting.onPaintPuckFired.AddListener(OnPaintAttack);

        owner.raceCar.boosting.onBoostBegin.AddListener(OnBoostBegin);
        owner.raceCar.boosting.onBoostEnd.AddListener(OnBoostEnd);
        owner.raceCar.boosting.onBoostLevelUp.AddListener(OnBoostLevelUp);
        owner.raceCar.boosting.onBoostLevelDown.AddListener(OnBoostLevelDown);
        
        owner.raceCar.playerController.state.OnLapFinished.AddListener(OnLapFinished);

        audioEngine = new AudioEngine();
        audioEngine.Init(owner.raceCar, isLocalPlayer);

        enabled = true;
    }

    /// <summary>
    /// Must detach exactly the delegates OnLoaded attached, so every AddListener there needs a
    /// matching RemoveListener here.
    /// </summary>
    public void OnUnload()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        owner.raceCar.painting.onPaintingBegin.RemoveListener(OnPaintBegin);
        owner.raceCar.painting.onPaintDepleted.RemoveListener(OnPaintDepleted);
        owner.raceCar.painting.onPaintCharged.RemoveListener(OnPaintCharged);
        owner.raceCar.painting.onPaintingEnd.RemoveListener(OnPaintEnd);
        owner.raceCar.painting.onPaintPuckFired.RemoveListener(OnPaintAttack);

        owner.raceCar.boosting.onBoostBegin.RemoveListener(OnBoostBegin);
        owner.raceCar.boosting.onBoostEnd.RemoveListener(OnBoostEnd);
        owner.raceCar.boosting.onBoostLevelUp.RemoveListener(OnBoostLevelUp);
        owner.raceCar.boosting.onBoostLevelDown.RemoveListener(OnBoostLevelDown);

        owner.raceCar.playerController.state.OnLapFinished.RemoveListener(OnLapFinished);

        audioEngine.Clear();
        enabled = false;
    }

    private void Update()
    {
        // Engine values stop updating outside backend states, from the results state onward, or
        // once this car has finished; the engine keeps whatever it last received.
        if (!GlobalGameState.IsInAnyBackendState || GlobalGameState.current >= GameState.RaceResults || owner.raceCar.playerController.state.hasFinishedRace)
        {
            return;
        }

        // Drives the engine for the local human's car, or for every car when fewer than two local
        // humans are playing; with two or more local humans, only their own cars get updates.
        if (isLocalPlayer || (TrailsPlayerController.localHumanPlayerControllers.Count < 2))
        {
            RaceCarAudioSettings raceCarAudioSettings = TrailsSettings.raceCarAudio;

            audioEngine.inGear = true;
            // Only positive throttle counts as engine force; zero or negative input gives 0.
            audioEngine.force = owner.raceCar.driver.throttleInput > 0 ? owner.raceCar.driver.throttleInput : 0;
            // Signed speed along the car's facing. For example, velocity (0,0,10) with forward
            // (0,0,1) gives 10, while moving backwards gives a negative value.
            audioEngine.speed = Vector3.Dot(owner.raceCar.rigidbodyRef.velocity, owner.raceCar.transform.forward);

            audioEngine.boosting = owner.raceCar.boosting.isCurrentlyBoosting;
            audioEngine.painting = owner.raceCar.painting.isCurrentlyPainting;
            audioEngine.isDrifting = owner.raceCar.movement.drifting;
            audioEngine.driftAmount = owner.raceCar.movement.driftLevel;
            audioEngine.paintRecharging = owner.raceCar.painting.isCurrentlyRecharging;

            audioEngine.offroad = owner.raceCar.ground.groundSurfaceType == TrackSurfaceType.Offroad;
            audioEngine.grounded = !owner.raceCar.ground.airbourne;

            audioEngine.Update();
        }
    }

    public void NotifyImpactSoundPlayed()
    {
        audioEngine.NotifyImpactSoundPlayed();
    }

    /// <summary>
    /// Plays one lap sound for the local car: the finish sound if this player has finished the
    /// race, otherwise a winning or losing sound depending on whether the player's team is the
    /// current winning team. A car mismatch is only logged, and the finish check still reads the
    /// car passed in.
    /// </summary>
    private void OnLapFinished(RaceCar raceCar)
    {
        if (raceCar != owner.raceCar)
        {
            Debug.LogError("Unexpected race car lap finished event");
        }

        if (!isLocalPlayer)
        {
            return;
        }

        int winningTeamIndex = RaceController.instance.getWinningTeamIndex();
        bool didPlayerWinRace = owner.raceCar.playerController.state.teamIndex == winningTeamIndex;

        TrailsPlayerState playerState = raceCar.playerController.state;

        if (playerState.hasFinishedRace)
        {
            Effect.PlayOneShot(TrailsSettings.ui.finishRaceEffect, owner.raceCar);
        }
        else if (didPlayerWinRace)
        {
            Effect.PlayOneShot(TrailsSettings.ui.lapWinningEffect, owner.raceCar);
        }
        else
        {
            Effect.PlayOneShot(TrailsSettings.ui.lapLosingEffect, owner.raceCar);
        }
    }

    /// <summary>
    /// Each paint and boost handler plays only for the local human car and stays silent when more
    /// than one local human shares the machine.
    /// </summary>
    private void OnPaintBegin()
    {
        if (!isLocalPlayer || TrailsPlayerController.localHumanPlayerControllers.Count > 1)
        {
            return;
        }
        Effect.PlayOneShot(TrailsSettings.raceCarAudio.paintEngage, owner.raceCar);
    }

    private void OnPaintAttack(float puckPower)
    {
        if (!isLocalPlayer || TrailsPlayerController.localHumanPlayerControllers.Count > 1)
        {
            return;
        }
        Effect.PlayOneShot(TrailsSettings.raceCarAudio.paintAttack, owner.raceCar);
    }

    private void OnPaintDepleted()
    {
        if (!isLocalPlayer || TrailsPlayerController.localHumanPlayerControllers.Count > 1)
        {
            return;
        }
        Effect.PlayOneShot(TrailsSettings.raceCarAudio.paintEmpty, owner.raceCar);
    }

    private void OnPaintCharged()
    {
        if (!isLocalPlayer || TrailsPlayerController.localHumanPlayerControllers.Count > 1)
        {
            return;
        }
        Effect.PlayOneShot(TrailsSettings.raceCarAudio.paintFilled, owner.raceCar);
    }

    private void OnPaintEnd()
    {
        if (!isLocalPlayer || TrailsPlayerController.localHumanPlayerControllers.Count > 1)
        {
            return;
        }
        Effect.PlayOneShot(TrailsSettings.raceCarAudio.paintDisengage, owner.raceCar);
    }

    private void OnBoostBegin()
    {
        if (!isLocalPlayer || TrailsPlayerController.localHumanPlayerControllers.Count > 1)
        {
            return;
        }
        Effect.PlayOneShot(TrailsSettings.raceCarAudio.boostEngage, owner.raceCar);
    }

    private void OnBoostEnd()
    {
        if (!isLocalPlayer || TrailsPlayerController.localHumanPlayerControllers.Count > 1)
        {
            return;
        }
        Effect.PlayOneShot(TrailsSettings.raceCarAudio.boostDisengage, owner.raceCar);
    }

    private void OnBoostLevelUp()
    {
        if (!isLocalPlayer || TrailsPlayerController.localHumanPlayerControllers.Count > 1)
        {
            return;
        }

        // The new level's integer value picks the sound from boostLevelUp; a value outside the
        // array plays nothing.
        int index = (int)owner.raceCar.boosting.currentBoostLevel;

        if (index >= 0 && index < TrailsSettings.raceCarAudio.boostLevelUp.Length)
        {
            // This event fires from inside setBoostLevel right after it sets progress to
            // boostLevelUpInitialProgress, so the max sound needs that starting value above 0.9 at
            // an integer level of 2 or more.
            bool isMaxBoost = ((int)owner.raceCar.boosting.currentBoostLevel >= 2 && owner.raceCar.boosting.progressTowardNextLevel > 0.9f);
            EffectConfig levelUpEffect = TrailsSettings.raceCarAudio.boostLevelUp[index];
            if (isMaxBoost)
            {
                levelUpEffect = TrailsSettings.raceCarAudio.boostLevelMax; //Use the special max-boost sound
            }
            Effect.PlayOneShot(levelUpEffect, owner.raceCar);
        }
    }

    private void OnBoostLevelDown()
    {
        if (!isLocalPlayer || TrailsPlayerController.localHumanPlayerControllers.Count > 1)
        {
            return;
        }

        // Uses the slot one above the new level. For a single step down, falling to integer level
        // 0 plays boostLevelDown[1].
        int index = (int)owner.raceCar.boosting.currentBoostLevel + 1;

        if (index >= 0 && index < TrailsSettings.raceCarAudio.boostLevelDown.Length)
        {
            Effect.PlayOneShot(TrailsSettings.raceCarAudio.boostLevelDown[index], owner.raceCar);
        }
    }
}
