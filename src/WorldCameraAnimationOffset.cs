/*
 * Plays the camera whoosh one-shot when called, but only during the pre-race intro or countdown
 * states.
 */
using UnityEngine;

public class WorldCameraAnimationOffset : MonoBehaviour {
    public void playCountdownWhoosh() {
        if(GlobalGameState.current == GameState.RacingPreRaceIntro || GlobalGameState.current == GameState.RacingCountdown) {
            Effect.PlayOneShot(TrailsSettings.chaseCamera.cameraCountdownWhooshEffect);
        }
    }
}
