/*
 * Stagger state for a race car. Either DoStagger variant or DoCollisionStagger starts or refreshes
 * a timed stagger; Update ends it after staggerMaximumTime and toggles the electrified shell, and
 * CancelStagger ends it at once. The component stays disabled until OnLoaded enables it, so Update
 * runs only between loading and unloading.
 */
using UnityEngine;
using System;
using UnityEngine.Events;

[DisallowMultipleComponent]
[AddComponentMenu("")]
public class RaceCarStagger : RaceCarBehaviour, ILoadingEvents
{
    // Private
    private float timeOfStagger;
    private bool isElectrified;

    // Public members
    public bool isSpinningClockwise { get; private set; }
    /// <summary>
    /// Seconds since the latest stagger or refresh, or 0 when not staggered.
    /// </summary>
    public float timeSinceStagger
    {
        get
        {
            if(isCurrentlyStaggered)
            {
                return Time.time - timeOfStagger;
            }
            else return 0.0f;
        }
    }
    /// <summary>
    /// Falls linearly from 1 to 0 over staggerMaximumTime; with a maximum of 2 s, 0.5 s in gives 1
    /// - 0.25 = 0.75.
    /// </summary>
    public float staggerValue
    {
        get
        {
            if(isCurrentlyStaggered)
            {
                return Mathf.Clamp01(1.0f - (timeSinceStagger/TrailsSettings.raceCarStagger.staggerMaximumTime));
            }
            else return 0.0f;
        }
    }
    [NonSerialized] public bool isCurrentlyStaggered;
    [NonSerialized] public Color staggerColour;
    public bool isWarningLeft { get { return bWarningLeft; } }
    public bool isWarningRight { get { return bWarningRight; } }
    private bool bWarningLeft;
    private bool bWarningRight;
    
    // Events
    public UnityEvent onStagger;
    public UnityEvent onStaggerFinished;

    // Functions
    // Lifetime functions
    public void Awake()
    {
        // Don't enable until we're initialised - after loading
        this.enabled = false;
    }

    public void OnLoaded()
    {
        // An inactive object stays disabled after loading.
        if(!this.gameObject.activeSelf)
        {
            return;
        }
        
        this.enabled = true;
    }
    
    public void OnUnload()
    {
        this.enabled = false;
    }

    /// <summary>
    /// Uses the next team's emission colour, wrapping at the team count; team 2 of 3 gives (2 + 1)
    /// % 3 = 0.
    /// </summary>
    public void DoStagger()
    {
        // Calculate the stagger colour
        int teamIndex = owner.playerController.state.teamIndex;

        // Get the next team's colours
        int newTeamIndex = teamIndex + 1;

        int teamCount = RaceController.instance.state.raceMode.numOfTeams;
        newTeamIndex %= teamCount;
        TeamSettings nextTeamSettings = RaceController.instance.getTeamSettingsForTeamIndex(newTeamIndex);

        DoStagger(nextTeamSettings.emissionColour);
    }

    /// <summary>
    /// Every call restarts the timer, sets the colour and increments staggerCount. Spin direction,
    /// the electrified flag and onStagger are set only when a stagger starts, not on a refresh.
    /// </summary>
    public void DoStagger(Color colour)
    {
        timeOfStagger = Time.time;
        staggerColour = colour;    

        if(!isCurrentlyStaggered)
        {
            isElectrified = true;

            // Spin follows the steering direction. With no steering, Random.Range(0, 2) returns 0
            // or 1 for an even coin flip.
            if (owner.driver.steeringInput > 0.0f)
            {
                isSpinningClockwise = true;
            }
            else if (owner.driver.steeringInput < 0.0f)
            {
                isSpinningClockwise = false;
            }
            else
            {
                isSpinningClockwise = (UnityEngine.Random.Range(0, 2) == 0) ?  false : true;
            }
            
            isCurrentlyStaggered = true;

            onStagger.Invoke();
        }

        // Increment player stagger stat
        owner.playerController.state.staggerCount++;
    }

	/// <summary>
	/// Follows the same start-and-refresh rule as DoStagger(Color), but the colour is white, the
	/// stagger is not electrified and the spin is always clockwise.
	/// </summary>
	public void DoCollisionStagger(Collision collision)
    {
        timeOfStagger = Time.time;
        staggerColour = Color.white;    

        if(!isCurrentlyStaggered)
        {
            isElectrified = false;
            isSpinningClockwise = true;
            isCurrentlyStaggered = true;

            onStagger.Invoke();
        }

        // Increment player stagger stat
        owner.playerController.state.staggerCount++;
    }

    /// <summary>
    /// Ends the stagger immediately and fires onStaggerFinished whether or not a stagger was
    /// running.
    /// </summary>
    public void CancelStagger()
    {
		isCurrentlyStaggered = false;
    	onStaggerFinished.Invoke();
    }

	void Update()
	{
		if (isCurrentlyStaggered)
		{
			// Has the stagger just expired?
			if (Time.time - timeOfStagger > TrailsSettings.raceCarStagger.staggerMaximumTime)
			{
				isCurrentlyStaggered = false;

                onStaggerFinished.Invoke();
			}
		}

        // Update Electrified shell visibility
        if (owner.raceCarCosmetics != null) 
        {
            // The shell shows only for electrified staggers while staggerValue is above 0.5, which
            // is the first half of staggerMaximumTime.
            owner.raceCarCosmetics.electrifyShell.enabled = isElectrified && isCurrentlyStaggered && staggerValue > 0.5f;
        }
	}
}
