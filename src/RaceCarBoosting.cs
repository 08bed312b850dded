/*
 * Runs one car's boost state each frame: whether it is boosting, its level and fill toward the
 * next level, start-grid and forced boosts, and staggers from boosting on enemy trails. For cars
 * without authority here, it mirrors the level synced through networkReckoning and raises begin
 * and end events. On the authoritative machine, Update computes everything. Every level change
 * goes through setBoostLevel, which clamps the level, reseeds progress and fires the level up and
 * down events that the audio manager listens to. The component stays disabled until OnLoaded
 * resets progress and level.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
[AddComponentMenu("")]
public class RaceCarBoosting : RaceCarBehaviour, ILoadingEvents
{
    [NonSerialized]
    public BoostLevel highestBoostLevelAchieved;

    public BoostLevel currentBoostLevel { get; private set; }

    /// <summary>
    /// A negative value means no enemy-trail stagger timing is running; otherwise it holds the
    /// Time.time when timing began.
    /// </summary>
    public float staggerTimer { get; private set; }

    /// <summary>
    /// Fill toward the next level; rising above 1 steps up a level and falling below 0 steps down
    /// one.
    /// </summary>
    public float progressTowardNextLevel { get; private set; }

    public float currentBoostTime { get; private set; }
    public float currentMaxBoostTime { get; private set; }

    [NonSerialized]
    public float remainingForcedBoostingTime;

    private bool wasCountdownActiveLastFrame;
    private float timeOfLastBoostLevelIncrease;
    private bool hasPlayedMaxBoostSFX;

    public float boostRadius
    {
        get
        {
            return TrailsSettings.raceCarBoost.boostRadius;
        }
    }

    public float currentBoostTotalFraction
    {
        get
        {
            // Each level is a third of the bar. Integer level 1 with progress 0.5 gives 1/3 +
            // 0.5/3 = 0.5; negative totals clamp to 0 and totals past 1 clamp to 1.
            float oneLevelInTotal = 1 / 3f;
            float levelProgress = progressTowardNextLevel * oneLevelInTotal;
            float totalLevel = ((int)currentBoostLevel * oneLevelInTotal);
            return Mathf.Clamp01(totalLevel + levelProgress);
        }
    }

    public bool isAbleToBoost
    {
        get
        {
            // Needs boosting allowed by the race mode, no painting and no stagger. It then also
            // needs a friendly trail, an unpaintable surface when that option is on, or forced
            // boost time left.
            return !RaceController.instance.state.raceMode.isBoostingDisabled && !owner.painting.isCurrentlyPainting
                && !owner.stagger.isCurrentlyStaggered
                && (owner.ground.isRidingFriendlyTrail
                    || (TrailsSettings.raceCarBoost.shouldBoostOnUnpaintableTrackSurface && owner.ground.groundSurfaceType == TrackSurfaceType.Unpaintable)
                    || this.remainingForcedBoostingTime > 0);
        }
    }

    bool boostingDesired;
    public bool isBoostingDesired
    {
        get
        {
            return boostingDesired;
        }
    }

    private bool previousBoosting;
    private bool previousBoostingForLevelIncrease;

    [HeaderAttribute("Output Events")]
    public UnityEvent onBoostBegin;
    public UnityEvent onBoostEnd;

    public UnityEvent onBoostLevelUp;
    public UnityEvent onBoostLevelDown;

    [NonSerialized]
    public bool isCurrentlyBoosting;

    public void Awake()
    {
        enabled = false;
    }

    public void OnLoaded()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        staggerTimer = 0f;

        progressTowardNextLevel = 0f;

        highestBoostLevelAchieved = currentBoostLevel = BoostLevel.None;

        owner.painting.onPaintingBegin.AddListener(paintingDidStart);

        enabled = true;
    }

    public void OnUnload()
    {
        enabled = false;
    }

    public void cancelAnyExistingBoostLevel()
    {
        setBoostLevel(BoostLevel.None);
    }

    /// <summary>
    /// Acts only on the first frame after the countdown state ends, tracked through
    /// wasCountdownActiveLastFrame, so it fires once per countdown.
    /// </summary>
    private void checkForCountdownFinished()
    {
        var raceCountdownIsRunning = GlobalGameState.current == GameState.RacingCountdown;
        var countdownJustFinished = (!raceCountdownIsRunning) && wasCountdownActiveLastFrame;

        if (countdownJustFinished)
        {
            var countdownDuration = TrailsSettings.ui.preRaceCountdownDuration;

            if (TrailsSettings.raceCarBoost.startGridBoostEnabled)
            {
                // The timing fractions map to a throttle-hold window. With a 3 s countdown, min
                // 0.1 and max 0.3, the window is 2.1 to 2.7 s; holding inside it gives the full
                // start boost, and anything else gives the minimum one.
                var preferredBoostEnd = countdownDuration - TrailsSettings.raceCarBoost.startGridBoostTiming.min * countdownDuration;
                var preferredBoostStart = countdownDuration - TrailsSettings.raceCarBoost.startGridBoostTiming.max * countdownDuration;
                float throttleHeldTime = owner.driver.throttleHeldTime;

                bool holdingThrottleAtEndOfCountdown = (throttleHeldTime <= preferredBoostEnd) && (throttleHeldTime >= preferredBoostStart);

                if (holdingThrottleAtEndOfCountdown)
                {
                    doForcedBoost(TrailsSettings.raceCarBoost.startGridBoostLevel, TrailsSettings.raceCarBoost.startGridBoostDuration);
                }
                else
                {
                    doForcedBoost(TrailsSettings.raceCarBoost.startGridMinimumBoostLevel, TrailsSettings.raceCarBoost.startGridMinimumBoostDuration);
                }
            }

            if (TrailsSettings.raceCarBoost.startGridStaggerEnabled)
            {
                // Holding for longer than staggerTiming times the countdown (for example 0.8 × 3 =
                // 2.4 s) staggers the car in its own team colour.
                var tooEarlyTime = TrailsSettings.raceCarBoost.startGridStaggerTiming * countdownDuration;

                bool holdingThrottleTooEarly = (owner.driver.throttleHeldTime > tooEarlyTime);

                if (holdingThrottleTooEarly)
                {
                    TeamSettings teamSettings = RaceController.instance.getTeamSettingsForTeamIndex(owner.playerController.state.teamIndex);

                    owner.stagger.DoStagger(teamSettings.emissionColour);
                }
            }
        }

        wasCountdownActiveLastFrame = raceCountdownIsRunning;
    }

    private void paintingDidStart()
    {
        if (TrailsSettings.raceCarBoost.shouldPaintingImmediatelyDrainAllBoostLevel)
        {
            setBoostLevel(BoostLevel.None);
        }
    }

    private void Update()
    {
        if (!GlobalGameState.IsInAnyRacingState)
        {
            return;
        }

        // For remote cars, the synced value is both the level and the boost flag, with a negative
        // value meaning not boosting; begin and end events fire only when that flag changes.
        if (!owner.playerController.hasAuthority)
        {
            setBoostLevel((BoostLevel)owner.networkReckoning.targetSyncBoosting);

            bool targetIsBoosting = owner.networkReckoning.targetSyncBoosting >= 0;

            if (targetIsBoosting)
            {
                if (!owner.playerController.state.hasFinishedRace)
                {
                    owner.playerController.state.totalBoostDuration += Time.deltaTime;
                }
            }

            if (previousBoosting != targetIsBoosting)
            {
                previousBoosting = targetIsBoosting;
                isCurrentlyBoosting = targetIsBoosting;

                if (targetIsBoosting)
                {
                    onBoostBegin.Invoke();
                }
                else
                {
                    onBoostEnd.Invoke();
                }
            }

            return;
        }

        checkForCountdownFinished();

        if (!RaceController.instance.isRaceCarMovementAllowed)
        {
            return;
        }

        // Painting ends a forced boost by zeroing the timer exactly, which skips the drop to None
        // that happens when the timer runs out by itself.
        if (remainingForcedBoostingTime > 0 && owner.driver.bPainting)
        {
            remainingForcedBoostingTime = 0;
        }

        // Fill accrues only while boosting, not in a barrier collision, and at or above the
        // minimum speed.
        bool shouldIncreaseBoostLvl = isCurrentlyBoosting
            && !owner.collision.isInBarrierCollision
            && owner.cachedData.speed >= TrailsSettings.raceCarBoost.minimumCarSpeedBeforeBoostPointAccumulation;

        // While airborne and accumulating, boost desire and boost state keep their values from the
        // last grounded frame.
        bool canUpdateBoosting = owner.ground.grounded || !shouldIncreaseBoostLvl;

        if (canUpdateBoosting)
        {
            boostingDesired = owner.driver.throttleInput > 0f;
            bool bBoosting = boostingDesired && isAbleToBoost && !owner.stagger.isCurrentlyStaggered;
            if (bBoosting && !owner.playerController.state.hasFinishedRace)
            {
                owner.playerController.state.totalBoostDuration += Time.deltaTime;
            }

            // Events fire when either flag changes, so onBoostBegin fires again during a
            // continuing boost whenever accumulation starts or stops.
            if (previousBoosting != bBoosting || previousBoostingForLevelIncrease != shouldIncreaseBoostLvl)
            {
                previousBoosting = bBoosting;
                isCurrentlyBoosting = bBoosting;
                previousBoostingForLevelIncrease = shouldIncreaseBoostLvl;

                if (bBoosting)
                {
                    // Starting a boost with no level enters Level1, which fires onBoostLevelUp
                    // before onBoostBegin.
                    if (currentBoostLevel == BoostLevel.None)
                    {
                        setBoostLevel(BoostLevel.Level1);
                    }

                    onBoostBegin.Invoke();
                }
                else
                {
                    onBoostEnd.Invoke();
                }
            }
        }

        if (shouldIncreaseBoostLvl && owner.ground.isRidingFriendlyTrail
            && remainingForcedBoostingTime == 0)
        {
            staggerTimer = 0;

            // Any level not listed falls back to the Level1 fill speed.
            float boostFillMultiplier;
            switch (currentBoostLevel)
            {
                default:
                case BoostLevel.Level1:
                    boostFillMultiplier = TrailsSettings.raceCarBoost.boostFillSpeedLv1;
                    break;

                case BoostLevel.Level2:
                    boostFillMultiplier = TrailsSettings.raceCarBoost.boostFillSpeedLv2;
                    break;

                case BoostLevel.Level3:
                    boostFillMultiplier = TrailsSettings.raceCarBoost.boostFillSpeedLv3;
                    break;
            }

            // The guard lets progress pass 1 by at most one frame's step. With deltaTime 0.02,
            // fill speed 2 and a profile multiplier of 1.5, it gains 0.06 per frame, for example
            // from 0.98 to 1.04, and the level check below then steps up.
            if (progressTowardNextLevel <= 1)
            {
                progressTowardNextLevel += Time.deltaTime * boostFillMultiplier * owner.raceCarProfile.boostingFillSpeedMultiplier;
            }
        }
        else if (remainingForcedBoostingTime == 0 && canUpdateBoosting)
        {
            // Drain starts only after timeBeforeBoostStartsDraining seconds without accumulation,
            // because the timestamp is refreshed at the end of each accumulating frame.
            float timeSinceLastBoostLevelIncrease = Time.time - timeOfLastBoostLevelIncrease;
            if (currentBoostLevel != BoostLevel.None && timeSinceLastBoostLevelIncrease > TrailsSettings.raceCarBoost.timeBeforeBoostStartsDraining)
            {
                // DRAIN BOOST

                float boostLevelMultiplier = 0f;
                if (currentBoostLevel == BoostLevel.Level1)
                {
                    boostLevelMultiplier = TrailsSettings.raceCarBoost.boostIdleDrainSpeedLv1;
                }
                else if (currentBoostLevel == BoostLevel.Level2)
                {
                    boostLevelMultiplier = TrailsSettings.raceCarBoost.boostIdleDrainSpeedLv2;
                }
                else if (currentBoostLevel == BoostLevel.Level3)
                {
                    boostLevelMultiplier = TrailsSettings.raceCarBoost.boostIdleDrainSpeedLv3;
                }
                else
                {
                    Debug.LogError("Uncaught boost level in RaceCarBoosting.Update");
                }

                bool shouldDrainBoost = !owner.painting.isCurrentlyPainting || !TrailsSettings.raceCarBoost.doNotDrainBoostWhilePainting;
                if (shouldDrainBoost)
                {
                    progressTowardNextLevel -= Time.deltaTime * boostLevelMultiplier;
                }
            }
        }

        Vector3 carLocalVelocity = owner.transform.InverseTransformDirection(owner.rigidbodyRef.velocity);

        // Forward speed in the car's own space, compared against npThrust, decides whether
        // enemy-trail stagger timing applies.
        bool isBoosting = carLocalVelocity.z > TrailsSettings.raceCarMovement.npThrust;

        if (TrailsSettings.raceCarStagger.isStaggerEnabled
            && owner.driver.throttleInput > 0
            && isBoosting
            && owner.ground.isRidingEnemyTrail
            && !owner.painting.isCurrentlyPainting
            && !owner.stagger.isCurrentlyStaggered)
        {
            // The first qualifying frame starts the timer. Staying on an enemy trail for the
            // configured time staggers the car in that enemy team's colour and sets the timer back
            // to idle.
            if (staggerTimer < 0)
            {
                staggerTimer = Time.time;
            }
            else if (Time.time - staggerTimer >= TrailsSettings.raceCarStagger.timeSpentBoostingOnEnemyTrailBeforeStaggerOccurs)
            {
                staggerTimer = -1;

                int groundEnemyTeam = owner.ground.groundEnemyTeam;

                TeamSettings teamSettings = RaceController.instance.getTeamSettingsForTeamIndex(groundEnemyTeam);
                Color emissionColour = teamSettings.emissionColour;

                owner.stagger.DoStagger(emissionColour);
            }
        }
        else
        {
            staggerTimer = -1f;
        }

        // BOOST LEVELS
        if (progressTowardNextLevel > 1.0f && (int)currentBoostLevel < 2)
        {
            // Rises one level when fill passes 1 below integer level 2, at most one step per
            // frame; setBoostLevel then reseeds progress, so the next step needs fresh fill.
            setBoostLevel((BoostLevel)((int)currentBoostLevel + 1));
        }
        else if (progressTowardNextLevel < 0.0f && (int)currentBoostLevel > -1)
        {
            // Drops one level when fill goes below 0 and the integer level is above -1;
            // setBoostLevel refills progress to 1 minus the initial value.
            setBoostLevel((BoostLevel)((int)currentBoostLevel - 1));
        }

        // Counts the forced boost down. On the frame it reaches or passes below zero, the level
        // drops to None and the timer snaps to exactly 0.
        if (remainingForcedBoostingTime > 0)
        {
            remainingForcedBoostingTime -= Time.deltaTime;
        }
        else
        {
            if (remainingForcedBoostingTime != 0)
            {
                setBoostLevel(BoostLevel.None);
            }

            remainingForcedBoostingTime = 0;
        }

        // The current boost length resets with no level, during a forced boost, without throttle,
        // or off a friendly trail on a paintable surface. Otherwise it grows and updates the
        // longest-boost record until the race is finished.
        if (currentBoostLevel == BoostLevel.None || remainingForcedBoostingTime > 0 || owner.driver.throttleInput <= 0
            || (!owner.ground.isRidingFriendlyTrail && owner.ground.groundSurfaceType != TrackSurfaceType.Unpaintable))
        {
            currentBoostTime = owner.playerController.state.lengthOfLastBoost = 0f;
        }
        else
        {
            currentBoostTime += Time.deltaTime;
            owner.playerController.state.lengthOfLastBoost = currentBoostTime;

            if (!owner.playerController.state.hasFinishedRace && currentBoostTime > owner.playerController.state.longestSingleBoostDuration)
            {
                owner.playerController.state.longestSingleBoostDuration = currentBoostTime;
            }
        }

        // The max-boost sounds play once after 0.25 s continuously at Level3 above 0.9 progress,
        // and can play again only after that condition breaks.
        if (currentBoostLevel == BoostLevel.Level3 && progressTowardNextLevel > 0.9f && !owner.playerController.state.hasFinishedRace)
        {
            currentMaxBoostTime += Time.deltaTime;

            bool isLocalHumanPlayer = owner.playerController.state.isHuman && owner.playerController.hasAuthority;
            if (isLocalHumanPlayer && currentMaxBoostTime > 0.25f && !hasPlayedMaxBoostSFX && GlobalGameState.current == GameState.Racing)
            {
                Effect.PlayOneShot(owner.playerController.state.characterProfile.confidentEffect);
                Effect.PlayOneShot(TrailsSettings.raceCarAudio.boostLevelMax);
                hasPlayedMaxBoostSFX = true;
            }
        }
        else
        {
            currentMaxBoostTime = 0.0f;
            hasPlayedMaxBoostSFX = false;
        }

        if (shouldIncreaseBoostLvl)
        {
            timeOfLastBoostLevelIncrease = Time.time;
        }
    }

    /// <summary>
    /// Clamps the requested level to None..Level3 and records the highest level reached. Before
    /// firing its event, stepping down sets progress to 1 minus the initial progress and stepping
    /// up sets it to the initial progress. A request for None then zeroes progress after the event.
    /// </summary>
    private void setBoostLevel(BoostLevel newBoostLevel)
    {
        BoostLevel previousBoostLevel = currentBoostLevel;
        currentBoostLevel = (BoostLevel)Mathf.Clamp((int)newBoostLevel, (int)BoostLevel.None, (int)BoostLevel.Level3);

        if ((int)currentBoostLevel > (int)highestBoostLevelAchieved)
        {
            highestBoostLevelAchieved = currentBoostLevel;
        }

        if ((int)previousBoostLevel > (int)currentBoostLevel)
        {
            progressTowardNextLevel = 1.0f - TrailsSettings.raceCarBoost.boostLevelUpInitialProgress;
            onBoostLevelDown.Invoke();
        }
        else if ((int)previousBoostLevel < (int)currentBoostLevel)
        {
            progressTowardNextLevel = TrailsSettings.raceCarBoost.boostLevelUpInitialProgress;
            onBoostLevelUp.Invoke();
        }

        if (newBoostLevel == BoostLevel.None)
        {
            progressTowardNextLevel = 0;
        }
    }

    /// <summary>
    /// Setting progress to exactly 1 fills the bar, but the strict greater-than-1 check does not
    /// step the level up on the next frame.
    /// </summary>
    public void doForcedBoost(BoostLevel newBoostLevel, float timeToBoostFor)
    {
        setBoostLevel(newBoostLevel);
        progressTowardNextLevel = 1f;
        remainingForcedBoostingTime = timeToBoostFor;
    }
}
