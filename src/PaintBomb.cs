/*
 * Runs a track pickup that paints the track in a race car's team colour through a linked
 * TrackCaptureNode, then hides until it may be triggered again. A listener on the global state
 * event keeps the component enabled only in racing states, so Update only runs during a race.
 * triggerBomb stores the team, colour and starting node radius and sets isExploding. Update then
 * grows the scale and painted radius while fading the colour, and when the growth is complete it
 * falls through to the respawn timer and idle pulse.
 */
using FluffyUnderware.Curvy;
using UnityEngine;

public class PaintBomb : MonoBehaviour
{
    // Pointers
    [ReadOnly] public TrackCaptureNode trackCaptureNode;

    // State
    [ReadOnly] public bool isExploding;
    /// <summary>
    /// Set on trigger and recomputed in Update only when respawning is allowed; with
    /// paintBombsShouldNeverRespawn on it stays true after the first trigger, so the bomb shrinks
    /// to zero and ignores cars for good.
    /// </summary>
    [ReadOnly] public bool isWaitingForRespawn;
    float timeOfLastTrigger;

    // Visuals
    Material material;

    /// <summary>
    /// Team captured at trigger time, looked up every exploding frame to rebuild the fading livery
    /// colour.
    /// </summary>
    int currentTeamIndex;

    void Awake()
    {
        // Renderer.material gives this renderer its own material instance, so recolouring one bomb
        // leaves others sharing the asset untouched.
        material = GetComponent<MeshRenderer>().material;
        material.color = Color.white;
    }

    void Start()
    {
        GlobalGameState.OnStateChanged.AddListener(OnRaceStateChanged);

        enabled = false; // start with the bomb idle (no explosion happening yet)
    }

    void OnEnable()
    {
        // Enabling runs on every switch into a racing state, so the respawn timer restarts from
        // time zero and the bomb is available once Time.time exceeds the respawn time.
        timeOfLastTrigger = 0;
    }

    void OnDestroy()
    {
        GlobalGameState.OnStateChanged.RemoveListener(OnRaceStateChanged);
    }

    void OnRaceStateChanged()
    {
        enabled = GlobalGameState.IsInAnyRacingState;
    }

    void Update()
    {
        if (isExploding)
        {
            // Update the visual effect
            float endingRadius = TrailsSettings.interactiveTrackElement.paintBombExplosionRadius;
            // Exponential ease: each frame closes deltaTime*speed of the remaining gap, e.g.
            // 0.016*10 closes 16%.
            transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(endingRadius, endingRadius, endingRadius), Time.deltaTime * TrailsSettings.interactiveTrackElement.paintBombExplosionSpeed);
            // For a uniform scale s the magnitude is s*sqrt(3), so with radius 10 lerpAmount
            // clamps to 1 at s≈5.77, before the scale lerp converges.
            float lerpAmount = Mathf.Clamp01(transform.localScale.magnitude / endingRadius);

            // Growing the painted radius
            trackCaptureNode.nodeRadius = Mathf.Lerp(0, TrailsSettings.interactiveTrackElement.paintBombPaintRadius, lerpAmount);

            // Fading out
            TeamSettings teamSettings = RaceController.instance.getTeamSettingsForTeamIndex(currentTeamIndex);
            Color newColour = teamSettings.liveryColour;
            // Alpha falls from 1 to 0 as the explosion grows.
            newColour.a = 1 - lerpAmount;
            material.color = newColour;

            // Idle state
            if (Calnelia.Mathx.NearlyOne(lerpAmount, 0.0001f))
            {
                // The chained assignment clears both flags; turning off the capture node stops it
                // painting.
                isExploding = trackCaptureNode.enabled = false;
                material.color = Color.white;

                // Reset the scale to the minimal scale set up by the bomb's idle pulsing.
                float minScale = TrailsSettings.interactiveTrackElement.paintBombIdlePulseMinScale;
                // isWaitingForRespawn is still true here, so the pulse code below targets zero and
                // starts shrinking from this minimum in the same frame.
                transform.localScale = new Vector3(minScale, minScale, minScale);
            }
            else
            {
                // Skips the respawn and pulse code so its scale lerp doesn't fight the explosion.
                return;
            }
        }

        // Update the respawning state, now that we are in the idle state
        if (!TrailsSettings.interactiveTrackElement.paintBombsShouldNeverRespawn)
        {
            // E.g. triggered at 10 s with a 5 s respawn time: waiting until 15 s.
            isWaitingForRespawn = Time.time - timeOfLastTrigger < TrailsSettings.interactiveTrackElement.paintBombRespawnTime;
        }

        // Idle pulse
        Vector3 idlePulseTargetScale = new Vector3(0, 0, 0);
        if (!isWaitingForRespawn)
        {
            // Maps sin's -1..1 to 0..1, then below into the min..max pulse range.
            float scale = Mathf.Sin(Time.time * TrailsSettings.interactiveTrackElement.paintBombIdlePulseSpeed) * 0.5f + 0.5f;
            float difference = TrailsSettings.interactiveTrackElement.paintBombIdlePulseMaxScale - TrailsSettings.interactiveTrackElement.paintBombIdlePulseMinScale;
            scale *= difference;
            scale += TrailsSettings.interactiveTrackElement.paintBombIdlePulseMinScale;
            idlePulseTargetScale = new Vector3(scale, scale, scale);
        }
        // While waiting the target is zero, so the bomb shrinks out of sight.
        transform.localScale = Vector3.Lerp(transform.localScale, idlePulseTargetScale, Time.deltaTime * 20.0f);
    }

    /// <summary>
    /// Public entry point; unlike OnTriggerEnter it does not check isExploding or
    /// isWaitingForRespawn.
    /// </summary>
    public void triggerBomb(int teamIndex)
    {
        // Start the explosion
        trackCaptureNode.nodeRadius = 0.0001f; // it will animate from here
        // Team is stored on both this bomb and the node that paints.
        currentTeamIndex = trackCaptureNode.nodeTeam = teamIndex;

        // Set the material colour
        TeamSettings teamSettings = RaceController.instance.getTeamSettingsForTeamIndex(currentTeamIndex);
        material.color = teamSettings.liveryColour;

        // Start updating the track paint
        isExploding = trackCaptureNode.enabled = true;

        // Set timing data
        isWaitingForRespawn = true;
        // Starts the respawn window measured in Update and OnTriggerEnter.
        timeOfLastTrigger = Time.time;
    }

    void OnTriggerEnter(Collider other)
    {
        if (isExploding || isWaitingForRespawn)
            return;

        // Car colliders sit on a child of the RaceCar object; parentless colliders are ignored.
        if (other.transform.parent == null)
            return;

        RaceCar raceCar = other.transform.parent.GetComponent<RaceCar>();
        if (raceCar)
        {
            triggerBomb(raceCar.playerController.state.teamIndex);
        }
    }
}
