/*
 * Tracks how far a race car has travelled round the track and times its race and laps. OnLoaded
 * resets the lap counters and timers and places the car on the starting segment. Update then
 * follows the car from segment to segment by testing crossings between the last recorded and
 * current positions, turns the current segment into lap progress, and counts a new lap, or takes
 * one back, when the car crosses the starting segment. A global-state listener starts the race
 * clock on leaving the countdown and freezes it when human players finish. setNewLapStarted
 * records lap times and positions and announces each completed lap, locally or across the network.
 */
using UnityEngine;

using Calnelia;

/// <summary>
///     The RaceCarProgress class will track the total progression the car has made. This is used for
///     ranking purposes, live position updates, and calculating position along the track.
///     
///     Race Cars travel along Track Segments within the scene. Each segment can have 1-n primary
///     forwards and 1-n primary backwards segments. If a car makes progress forwards or backwards,
///     the current track segment the car is on is set to the new current segment and progress is
///     the calculated from the segment started points and status of travel.
/// </summary>
[AddComponentMenu("")]
[DisallowMultipleComponent]
public class RaceCarProgress : RaceCarBehaviour, ILoadingEvents
{
    #region Properties.
    public float currentLapTime
    {
        get
        {
            // currentLapStartTime is -1 from OnLoaded until the race starts, so this reads 0
            // before then.
            if (this.currentLapStartTime > 0)
                return Time.time - this.currentLapStartTime;
            else
                return 0.0f;
        }
    }

    [System.NonSerialized]
    public float currentLapStartTime;

    public float elapsedRaceTime
    {
        get
        {
            // Returns -1 outside racing states or before the race clock starts. Once raceEndTime
            // is set above 0 the result stops growing; resetLapTimer sets raceEndTime to 0 so the
            // timer runs live.
            if (GlobalGameState.IsInAnyRacingState && raceStartTime > 0)
            {
                float raceTimerEnd = raceEndTime > 0 ? raceEndTime : Time.time;
                return raceTimerEnd - raceStartTime;
            }
            else
            {
                return - 1;
            }
        }
    }

    [System.NonSerialized]
    public float raceStartTime;

    [System.NonSerialized]
    public float raceEndTime;
    
    public TrackProgressSegment currentTrackSegment { get; private set; }

    public TrackProgressSegment startingTrackSegment { get; private set; }

    public float currentSegmentProgress { get; private set; }

    private Vector3 lastRecordedPosition;

    private Vector3 lastRecordedForwardsOnSpline;

	public float currentLapProgress { get; private set; }

    private float _furthestTravelledForward = 0f;
    
    public bool isGoingWrongWay { get; private set; }

    public bool isFacingWrongWay
    {
        get
        {
            // Compares the car's current forward with the segment forward recorded at the last
            // counted movement; a negative dot product means the car points more than 90 degrees
            // away from it.
            var dot = Vector3.Dot(transform.forward, lastRecordedForwardsOnSpline);
            return dot < 0;
        }
    }

    public float currentTotalDistance
    {
        get
        {
            // Whole laps plus the fraction of the current lap, so lap 2 at lap progress 0.4 gives
            // 2.4. The lap number starts at -1 after OnLoaded.
            float progress = (float)this.owner.playerController.state.currentLapNum + this.currentLapProgress;
            return progress;
        }
    }

    public float furthestTravelledDistance
    {
        get
        {
            // Reading this property also raises the stored maximum to the current distance, so it
            // is a running high-water mark that is only updated when read.
            if (currentTotalDistance > _furthestTravelledForward)
                _furthestTravelledForward = currentTotalDistance;

            return _furthestTravelledForward;
        }
    }

    public bool isMakingNewForwardProgress
    {
        get
        {
            // True when the car is at, or within 0.01 of, its best distance. Because the property
            // read on the right first raises the maximum, a car setting a new best passes.
            return currentTotalDistance >= furthestTravelledDistance - 0.01f;
        }
    }
    #endregion
    #region Functions
    public void Awake()
    {
        enabled = false;
    }

    /// <summary>
    ///     Called after all scene specific objects have Awoke and Started. 
    /// </summary>
    public void OnLoaded()
    {
        if(!gameObject.activeSelf)
            return;
            
        // With -1 in both lap fields, the first crossing of the start line only brings the car to
        // lap 0 and records no lap time; see setNewLapStarted.
        this.owner.playerController.state.currentLapNum = -1;
        this.owner.playerController.state.highestLapNumRecorded = -1;
        this.currentLapStartTime = this.raceStartTime = this.raceEndTime = -1; 
        currentLapProgress = 0;
        
        GlobalGameState.OnStateChanged.AddListener(OnGlobalStateDidChange);

        startingTrackSegment    = TrackProgressAnalyser.instance.startingSector.startSegment;
        currentTrackSegment     = startingTrackSegment;
        currentSegmentProgress  = 0;
        
        lastRecordedForwardsOnSpline   = transform.forward;
        lastRecordedPosition           = transform.position;
        
        enabled = true;
    }

    /// <summary>
    ///     Called before a scene is closed/changes.
    /// </summary>
    public void OnUnload()
    {
        if (!gameObject.activeSelf)
            return;

        enabled = false;

        GlobalGameState.OnStateChanged.RemoveListener(OnGlobalStateDidChange);
    }

    private void OnGlobalStateDidChange()
    {
        if (!owner.playerController.hasAuthority && !RaceController.instance.hasAuthority)
            return;
        
        switch(GlobalGameState.current)
        {
            case GameState.Racing:
                // The lap timer starts only on the countdown-to-racing transition, so entering
                // Racing from any other state, such as RacingPaused, does not restart it.
                if(GlobalGameState.previous == GameState.RacingCountdown)
                    resetLapTimer();
                break;
            case GameState.RacingHumanPlayersFinished:
                raceEndTime = Time.time;
                break;
        }
    }

    private void resetLapTimer()
    {
        raceStartTime = currentLapStartTime = Time.time;
        raceEndTime = 0.0f;

        this.owner.playerController.state.currentRaceLapTimes.Clear();
    }

    void Update()
    {
        // Clears the wrong-way flag once the car faces along the last recorded segment direction;
        // it is set again only by the backward crossings in iterateSegmentProgress.
        isGoingWrongWay &= isFacingWrongWay;

        Vector3 curPosition = this.transform.position;
        
        // Moves under about 0.32 units (squared distance 0.1) are skipped without updating
        // lastRecordedPosition. Slow motion therefore accumulates until it passes the threshold,
        // and the crossing tests see a real displacement.
        if((lastRecordedPosition - curPosition).sqrMagnitude < 0.1f)
        {
            return;
        }

        updateSegmentProgress(curPosition);
        updateRaceCarProgress(curPosition);

        // Recorded after progress is updated, so the next frame's crossing tests and facing check
        // use this frame's position and segment.
        lastRecordedForwardsOnSpline   = currentTrackSegment.forward;
        lastRecordedPosition           = curPosition;
    }

    void updateRaceCarProgress(Vector3 currentPosition)
    {
        // Lap progress is measured within the current segment, but the lap counter only changes
        // while the car is on the starting segment.
        currentLapProgress = currentTrackSegment.calculateProgressForwards(currentPosition);
        
        if (currentTrackSegment == startingTrackSegment)
        { 
            // On the forward side, a forward crossing starts a new lap; on the other side, a
            // backward crossing takes the lap count back by one.
            if(currentTrackSegment.onForwardSide(currentPosition))
            {
                if (currentTrackSegment.hasProgressedForward(currentPosition, lastRecordedPosition))
                {
                    setNewLapStarted(Time.time);
                }
            }
            else
            {
                if (currentTrackSegment.hasProgressedBackward(currentPosition, lastRecordedPosition))
                {
                    this.owner.playerController.state.currentLapNum--;                    
                }
            }
        }
    }
    
    void updateSegmentProgress(Vector3 currentPosition)
    {
        TrackProgressSegment lastTrackSegment = null;
        // Repeats single steps until the segment stops changing. A car that crossed several
        // segments since the last recorded position is carried through all of them in one Update.
        do
        {
            lastTrackSegment     = currentTrackSegment;        
            currentTrackSegment  = iterateSegmentProgress(currentPosition);
        }
        while (lastTrackSegment != currentTrackSegment);
    }
    
    TrackProgressSegment iterateSegmentProgress(Vector3 currentPosition)
    {
        // Primary links are tried first, forwards or backwards depending on which side of the
        // current segment the car is on. The first crossing found wins and sets the wrong-way
        // flag.
        if (currentTrackSegment.onForwardSide(currentPosition))
        {
            foreach (TrackProgressSegment nextTrackSegment in currentTrackSegment.primaryForwards)
            {
                if (nextTrackSegment.hasProgressedForward(currentPosition, lastRecordedPosition))
                {
                    isGoingWrongWay = false;
                    return nextTrackSegment;
                }
            }
        }
        else
        {
            foreach (TrackProgressSegment nextTrackSegment in currentTrackSegment.primaryBackwards)
            {
                if (nextTrackSegment.hasProgressedBackward(currentPosition, lastRecordedPosition))
                {
                    isGoingWrongWay = true;
                    return nextTrackSegment;
                }
            }            
        }

        // Alternate links are checked next, each list inside its own try block. An exception from
        // one list is logged with the segment's scene path, and the other list is still tried.
        try
        {
            foreach (TrackProgressSegment nextTrackSegment in currentTrackSegment.alternateForwards)
            {
                if (nextTrackSegment.hasProgressedBackward(currentPosition, lastRecordedPosition))
                {
                    isGoingWrongWay = true;
                    return nextTrackSegment;
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"{e}currentTrackSegment.alternateForwards: {TransformUtility.ToSceneString(currentTrackSegment.transform, true)}");
        }

        try
        {
            foreach (TrackProgressSegment nextTrackSegment in currentTrackSegment.alternateBackwards)
            {
                if (nextTrackSegment.hasProgressedForward(currentPosition, lastRecordedPosition))
                {
                    isGoingWrongWay = false;
                    return nextTrackSegment;
                }
            }
        }
        catch(System.Exception e)
        {
            Debug.LogError($"{e}currentTrackSegment.alternateBackwards: {TransformUtility.ToSceneString(currentTrackSegment.transform, true)}"); 
        }

        // When no crossing is found the car stays on its current segment, which also ends the loop
        // in updateSegmentProgress.
        return currentTrackSegment;
    }

        /// <summary>
        ///     Queries the navigational portals within the current track segment to determine which is closest.
        ///     This query can be used from anywhere to find the best nav portal to direct an AI controlled RC 
        ///     to re-enter the track. 
        /// </summary>
        internal TrackNavigationPortal findClosestPortal()
    {
        if (currentTrackSegment == null)
            return null;

        float closestPortalDistance = float.MaxValue;
        TrackNavigationPortal closestPortal = null;

        TrackNavigationPortal[] sceneNavigationalPortals = currentTrackSegment.navigationPortals;
        if (sceneNavigationalPortals != null)
        {
            for (int i = 0; i < sceneNavigationalPortals.Length; i++)
            {
                var potentialClosestPortal = sceneNavigationalPortals[i];

                // Portals with no forward links are skipped. Distance is measured from the last
                // recorded position to the nearest point on the portal's left-right line, and null
                // is returned when no portal qualifies.
                if (potentialClosestPortal.forwards == null || potentialClosestPortal.forwards.Length == 0)
                    continue;

                Vector3 closestPointOnPortal = Vectorx.calculateSegmentPoint(potentialClosestPortal.Left, potentialClosestPortal.Right, lastRecordedPosition);

                float distance = Vector3.Distance(lastRecordedPosition, closestPointOnPortal);

                if (distance < closestPortalDistance)
                {
                    closestPortalDistance = distance;
                    closestPortal = potentialClosestPortal;
                }
            }
        }

        return closestPortal;
    }

    public void setNewLapStarted(float lapFinishTime)
    {
        TrailsPlayerState playerState = this.owner.playerController.state;

        if (playerState.hasFinishedRace)
            return;

        if (GlobalGameState.IsInAnyFrontendState)
            return;
		
        // A lap is only recorded while the car is on its highest lap so far. After backing over
        // the line (lap 3 to 2, with highest 3), re-crossing makes lap 3 again without resetting
        // the timer or announcing the lap.
        bool resetTimer = owner.playerController.state.currentLapNum == owner.playerController.state.highestLapNumRecorded;

		playerState.currentLapNum++;
        currentLapProgress = 0;

        if (resetTimer)
        {
            // Lap 0 is the first crossing from the grid, so lap times and positions are recorded
            // from lap 1 on. Lap durations are stored only where the race controller has
            // authority.
            if (playerState.currentLapNum >= 1)
            {
                RaceController.instance.updateRaceCarRacePositionOrder();

                float currentLapDuration = lapFinishTime - this.currentLapStartTime;

                if(RaceController.instance.hasAuthority)
                    playerState.currentRaceLapTimes.Add(currentLapDuration);

                playerState.racePositionsAtEndOfLaps.Add(playerState.currentRacePosition);

                this.currentLapStartTime = lapFinishTime;
            }

            if (playerState.currentLapNum > playerState.highestLapNumRecorded)
            {
                playerState.highestLapNumRecorded = playerState.currentLapNum;
            }

            if (playerState.currentLapNum > 0)
            {
                owner.playerController.state.finishRacePosition = RaceController.instance.getFinishPositionForRaceCar(this.owner);

                owner.playerController.state.OnLapFinished.Invoke(this.owner);

                // A networked car with local authority tells all peers by RPC; otherwise, the race
                // controller handles the lap directly when it has authority.
                if (PlatformService.networking.IsConnectedToGame && owner.networkSync.hasLocalAuthority)
                {
                    RaceController.instance.networkSync.photonView.RPC("RpcRaceCarDidFinishLap", PhotonTargets.All, owner.networkSync.photonView.viewID);
                }
                else if (RaceController.instance.hasAuthority)
                {
                    RaceController.instance.RaceCarDidFinishLap(owner);
                }

                var isTournament = TournamentController.instance.isTournamentActive;
                var hasCondensedUI = isTournament && TournamentController.instance.currentRaceEvent.useCondensedMidRaceUI;

                if (GlobalGameState.current == GameState.Racing && owner.playerController.hasAuthority && owner.playerController.state.isHuman && !hasCondensedUI)
                {
                    // Position 0 is first place and plays the winning effect; the last index in
                    // the ordered car list plays the losing effect. No effect plays for non-human
                    // or non-authoritative cars, or in tournaments using the condensed mid-race
                    // UI.
                    if (owner.playerController.state.currentRacePosition == 0L)
                    {
                        Effect.PlayOneShot(owner.playerController.state.characterProfile.winningEffect);
                    }
                    else if (owner.playerController.state.currentRacePosition >= RaceCarService.Instance.raceCarsOrdered.Count - 1)
                    {
                        Effect.PlayOneShot(owner.playerController.state.characterProfile.losingEffect);
                    }
                }
            }
        }
    }
    #endregion
}
