/*
 * During racing states, forces a full garbage collection whenever the configured interval has
 * passed since the previous one.
 */
using UnityEngine;

public class ForcedGarbageCollector : MonoBehaviour
{
    float timeOfLastGC = 0.0f;
    
    void Start()
    {
        timeOfLastGC = Time.time;
    }

    void Update()
    {
        if(GlobalGameState.current < GameState.RacingPreRaceIntro ||
           GlobalGameState.current > GameState.RaceResults ||
           GlobalGameState.IsInAnyLoadingState)
            return;

        // An interval of zero or less disables it. With 30 and a last collection at 100 s, the
        // next one runs on the first frame after 130 s.
        if(TrailsSettings.game && TrailsSettings.game.timeBetweenForcedGarbageCollections > 0.0f)
        {
            if(Time.time - timeOfLastGC > TrailsSettings.game.timeBetweenForcedGarbageCollections)
            {
                Debug.Log("About to force a manual garbage collection...");
                timeOfLastGC = Time.time;

                float gcStart = Time.realtimeSinceStartup;
                System.GC.Collect();

                float timeTaken = Time.realtimeSinceStartup - gcStart;
                Debug.Log("Garbage collected, took " + timeTaken + " secs");
            }
        }
    }
}
