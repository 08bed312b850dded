/*
 * Pooled expanding ring that spreads from a race car, fading as it grows. Depending on
 * TrailsSettings, it paints the track in the owner's team colour, destroys enemy pucks inside its
 * radius, and acts on cars it touches. addNewShockwave reuses an inactive pooled instance or
 * creates one, then doSetup resets colour, scale, position and brush. Update grows the ring each
 * frame and deactivates it at full radius, which returns it to the pool. The pool is a static list
 * shared by every shockwave.
 */
using System.Collections.Generic;
using UnityEngine;

public class PaintShockwave : MonoBehaviour
{
    [ReadOnly] public RaceCar owner;
    [ReadOnly] public TrackCaptureNode trackBrush;
    [Tooltip("Activate this to make shockwaves NOT affect cars. Useful for making an explosion which paints the track")]
    public bool carInteractionDisabled;
    public float radiusMultiplier;


    private Vector3 expansionSpeed;

    // Non-nested cache (otherwise the code gets pretty ugly):
    private static List<PaintShockwave> shockwaveCache;

    void Awake()
    {

    }

    //
    // Static shockwave methods
    //
    public static void clearCache()
    {
        if (shockwaveCache != null)
        {
            shockwaveCache.Clear();
        }
    }

    public static PaintShockwave addNewShockwave(RaceCar owner, bool carInteractionDisabled = false, float radiusMultiplier = 1.0f)
    {
        if (shockwaveCache == null)
        {
            shockwaveCache = new List<PaintShockwave>();
        }

        // Any inactive pooled instance is reused, so the pool grows only when every instance is
        // busy.
        for (int i = 0; i < shockwaveCache.Count; i++)
        {
            // activeInHierarchy is also false when a parent is inactive, so an instance under an
            // inactive parent would be reused too.
            if (!(shockwaveCache[i].gameObject.activeInHierarchy))
            {
                shockwaveCache[i].gameObject.SetActive(true);
                shockwaveCache[i].owner = owner;
                shockwaveCache[i].doSetup(carInteractionDisabled, radiusMultiplier);
                return shockwaveCache[i];
            }
        }

        // Do a temporary disable so that the instantiated copy's Awake() won't be called
        GameObject storedPrefab = TrailsSettings.raceCarPainting.shockwavePrefab.gameObject;
        storedPrefab.SetActive(false);
        GameObject newGameObject = Instantiate(storedPrefab);
        // The prefab is reactivated straight away so later callers see it unchanged.
        storedPrefab.SetActive(true);
        PaintShockwave comp = newGameObject.GetComponent<PaintShockwave>();

        shockwaveCache.Add(comp);
        comp.transform.SetParent(TrackContainer.instance.transform, true);
        comp.owner = owner;
        comp.doSetup(carInteractionDisabled, radiusMultiplier);
        // The copy is activated only after setup, so its first Update runs with owner and scale
        // already set.
        newGameObject.SetActive(true);
        return comp;
    }

    void doSetup(bool carInteractionDisabled, float radiusMultiplier)
    {
        // Reading .material gives this renderer its own material instance, so recolouring does not
        // affect other shockwaves.
        Material shockwaveMat = GetComponent<MeshRenderer>().material;
        // Make the emission the same colour as the car's team track colour:
        TeamSettings ts = RaceController.instance.getTeamSettingsForTeamIndex(owner.playerController.state.teamIndex);
        Color emissionColour = ts.trackColour;
        shockwaveMat.SetColor("_EmissionColor", emissionColour);
        // Only the main colour takes the alpha; the emission colour was set before the alpha
        // change.
        emissionColour.a = TrailsSettings.raceCarPainting.shockwaveAlpha;
        shockwaveMat.color = emissionColour;

        float height = TrailsSettings.raceCarPainting.shockwaveHeight;

        // Starts almost flat on x and z at the configured height. Update grows only x and z, and x
        // is later read as the current radius.
        transform.localScale = new Vector3(0.0001f, height, 0.0001f);
        float expandSpeed = TrailsSettings.raceCarPainting.shockwaveExpandSpeed;
        expansionSpeed = new Vector3(expandSpeed, 0.0f, expandSpeed);
        transform.SetParent(TrackContainer.instance.transform, true);
        transform.position = owner.transform.position;
        transform.rotation = owner.transform.rotation;
        this.name = "PaintShockwave_" + owner.name;
        if (TrailsSettings.raceCarPainting.shockwaveShouldPaintTrack)
        {
            // Change the nodes it can paint (ignore the details in the prefab's class; the properties of the owner's paint are all that should matter here)
            trackBrush.nodeTeam = owner.playerController.state.teamIndex;
            trackBrush.nodeType = TrackCaptureType.Captured;
            // Radius starts at zero and is grown in Update as the ring expands.
            trackBrush.nodeRadius = 0.0f;
        }

        this.carInteractionDisabled = carInteractionDisabled;
        this.radiusMultiplier = radiusMultiplier;
    }


    void Update()
    {
        // Growth per second is shockwaveExpandSpeed × radiusMultiplier. Example: speed 10,
        // multiplier 2 and shockwaveRadius 5 give a max of 10, reached after 0.5 s at 20 units per
        // second.
        transform.localScale = transform.localScale + expansionSpeed * Time.deltaTime * radiusMultiplier;
        float maxRadius = TrailsSettings.raceCarPainting.shockwaveRadius * radiusMultiplier;
        // Fraction of full size, where 1 or more means finished.
        float radiusFraction = transform.localScale.x / maxRadius;
        if (radiusFraction >= 1.0f)
        {
            this.name = "PaintShockwave_Inactive";
            // Deactivating returns the instance to the pool. The rest of Update still runs this
            // frame.
            this.gameObject.SetActive(false);
        }
        else
        {
            // Fade out as it expands:
            Material shockwaveMat = GetComponent<MeshRenderer>().material;
            Color fadeCol = shockwaveMat.color;
            // Alpha fades linearly; at fraction 0.25 it is 0.75 × shockwaveAlpha.
            fadeCol.a = (1.0f - Mathf.Clamp01(radiusFraction)) * TrailsSettings.raceCarPainting.shockwaveAlpha;
            shockwaveMat.color = fadeCol;
        }

        if (TrailsSettings.raceCarPainting.shockwaveShouldPaintTrack)
        {
            // The brush is switched off on the finishing frame so it stops painting.
            trackBrush.enabled = (radiusFraction < 1.0f);
            float paintableRadius = TrailsSettings.raceCarPainting.shockwavePaintRadius * radiusMultiplier;
            // The paint radius follows the ring's fraction; at 0.5 with shockwavePaintRadius 4 and
            // multiplier 1 it is 2.
            trackBrush.nodeRadius = Mathf.Lerp(0, paintableRadius, Mathf.Clamp01(radiusFraction));
        }

        if (TrailsSettings.raceCarPainting.canShockwavesDestroyEnemyPucks)
        {
            if (PaintPuck.puckCache != null)
            {
                int ownerTeam = owner.playerController.state.teamIndex;
                for (int i = 0; i < PaintPuck.puckCache.Count; i++)
                {
                    PaintPuck testPuck = PaintPuck.puckCache[i];
                    if (!(testPuck.isActiveAndEnabled))
                    {
                        continue;
                    }
                    float distToPuck = Vector3.Distance(this.transform.position, testPuck.transform.position);
                    int testPuckTeam = testPuck.owner.playerController.state.teamIndex;
                    bool isEnemyTeam = (ownerTeam != testPuckTeam);
                    // Uses the x scale as the radius, the same value used for the fade fraction.
                    bool pukTooClose = (distToPuck <= transform.localScale.x);
                    if (pukTooClose && isEnemyTeam)
                    {
                        testPuck.killMe();
                    }
                }
            }
        }
    }


    /// <summary>
    /// The trigger collider belongs to a child of the car, so the car is reached through
    /// other.transform.parent.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        // Skips contacts on a pooled instance that is inactive or disabled.
        if (!(isActiveAndEnabled))
        {
            return;
        }
        if (!(carInteractionDisabled) && (other.gameObject.layer == LayerMask.NameToLayer("RaceCar")) && (other.transform.parent.gameObject != owner.gameObject))
        {
            // Hit a racecar - Do some clever magic to this hit racer...
            RaceCar otherCar = other.transform.parent.GetComponent<RaceCar>();

            // Check which team is doing the attacking:
            bool isFriendlyCarHit = otherCar.playerController.state.teamIndex == owner.playerController.state.teamIndex;
            bool isEnemyCarHit = (otherCar.playerController.state.teamIndex != owner.playerController.state.teamIndex);

            // Consider whether the player the shockwave hit is doing a defensive paint attack - in which case, probably ignore this shockwave.
            bool isThisShockwaveDefensiveAgainstOtherRacer = TrailsSettings.raceCarPainting.paintingBackwardsIsDefenceAgainstPucks && otherCar.painting.isCurrentlyPainting;

            if ((TrailsSettings.raceCarPainting.shockwaveShouldStaggerEnemyCars && isEnemyCarHit) && (!isThisShockwaveDefensiveAgainstOtherRacer))
            {
                // A car already staggered gets neither a new stagger nor another push.
                if (!(otherCar.stagger.isCurrentlyStaggered))
                {
                    TeamSettings ts = RaceController.instance.getTeamSettingsForTeamIndex(owner.playerController.state.teamIndex);
                    otherCar.stagger.DoStagger(ts.emissionColour);

                    // Push the other car away from the owner:

                    Vector3 offsetFromOwnerToOtherCar = otherCar.transform.position - owner.transform.position;
                    // Direction runs from owner to target, so the push is away from the car that
                    // made the shockwave.
                    Vector3 liftForce = offsetFromOwnerToOtherCar.normalized * TrailsSettings.raceCarPainting.shockwavePushForce;

                    otherCar.rigidbodyRef.AddForce(liftForce, ForceMode.Impulse);
                }
            }

            if ((TrailsSettings.raceCarPainting.shockwaveShouldBoostFriendlyCars) && (isFriendlyCarHit))
            {
                BoostLevel forcedBoostLevel = TrailsSettings.raceCarPainting.shockwaveFriendlyBoostLevel;
                // Uses whichever boost level is higher, so this never lowers a car's current
                // boost.
                if (forcedBoostLevel < otherCar.boosting.currentBoostLevel)
                {
                    forcedBoostLevel = otherCar.boosting.currentBoostLevel;
                }
                otherCar.boosting.doForcedBoost(forcedBoostLevel, TrailsSettings.raceCarPainting.shockwaveFriendlyBoostDuration);
            }

            if ((TrailsSettings.raceCarPainting.shockwaveShouldRechargeFriendlyCarsPaint) && (isFriendlyCarHit))
            {
                // Passes the shortfall from 1.0, which tops the friendly car's paint up to full.
                otherCar.painting.addToPaintStore(1.0f - otherCar.painting.currentPaintRemaining);
            }

            if ((TrailsSettings.raceCarPainting.shockwaveShouldDrainEnemyCarsPaint) && (isEnemyCarHit))
            {
                // Passes the negative of what remains, emptying the enemy's paint.
                otherCar.painting.addToPaintStore(-otherCar.painting.currentPaintRemaining);
            }
        }
    }
}
