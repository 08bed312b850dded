/*
 * Drives the in-game screen. While enabled it turns chase cameras on and keeps UI selection empty.
 * It follows the global game state to play the first local player's ready sound 2.25 seconds into
 * the pre-race intro. The pause button switches to the paused state during racing.
 */
using UnityEngine;
using System.Collections;

public class InGameScreen : UIScreenBase
{
	private bool hasShownTutorial;

    protected InGameScreen() : base(UIScreen.InGameScreen)
    {
    }

    protected override void setupLocalisation()
    {}

    protected override GameObject getInitiallySelectedGameObject()
    {
        return null;
    }

    public override void OnEnable()
    {
        base.OnEnable();

        ChaseCamera.setAllCamerasEnabled(true);

        GlobalGameState.OnStateChanged.AddListener(OnGlobalStateDidChange);
        // Called once directly so a state that is already current at enable time is handled, not
        // only later changes.
        OnGlobalStateDidChange();
    }

    public override void OnDisable()
    {
        base.OnDisable();

        GlobalGameState.OnStateChanged.RemoveListener(OnGlobalStateDidChange);
    }

    void Update()
    {
        if (UIScreenManager.activeScreen != screenType) return;

        if (PersistentObjects.eventSystem.currentSelectedGameObject != null)
        {
            PersistentObjects.eventSystem.SetSelectedGameObject(null);
        }
    }

    void OnGlobalStateDidChange()
    {
        if (GlobalGameState.current == GameState.RacingPreRaceIntro)
        {
            StartCoroutine(playCharacterSFXAfterDelay());
        }
    }

    System.Collections.IEnumerator playCharacterSFXAfterDelay()
    {
        yield return new WaitForSeconds(2.25f);

        var firstLocalHumanPlayer = TrailsPlayerController.localHumanPlayerControllers[0];
        Effect.PlayOneShot(firstLocalHumanPlayer.state.characterProfile.readyEffect);
    }

    public void PauseButtonPressed()
	{
		// Ignored outside the Racing state, so pressing it while paused or during the intro does
		// nothing.
		if (!areScreenButtonsEnabled || GlobalGameState.current != GameState.Racing) return;

		GameObject sel = PersistentObjects.eventSystem.currentSelectedGameObject;
		if (sel)
		{
			sel.GetComponent<AudioSource>().Play();
		}

		GlobalGameState.ChangeState(GameState.RacingPaused, false);
	}
}
