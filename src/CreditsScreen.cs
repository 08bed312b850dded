/*
 * The credits, opened from Options. After UISettings.creditsScreenTimeBeforeScrollingStarts the
 * credits content scrolls up at creditsScreenScrollSpeed until its end reaches the bottom of the
 * viewport; up and down scroll it by hand at creditsScreenUserScrollSpeed. Cancel goes back to
 * Options.
 */
using UnityEngine;

public class CreditsScreen : UIScreenBase
{
    public RectTransform creditsViewport;
    public RectTransform creditsContent;

    private float scrollPosition = 0f;

    protected CreditsScreen() : base(UIScreen.CreditsScreen) { }

    protected override void setupLocalisation() { }

    protected override GameObject getInitiallySelectedGameObject()
    {
        return null;
    }

    public override void OnEnable()
    {
        base.OnEnable();

        scrollPosition = 0f;
        applyScrollPosition();
    }

    void Update()
    {
        if (UIScreenManager.activeScreen != screenType) return;

        float userScroll = InputModuleActionAdapter.uiActions.menuMove.Y;
        if (Mathf.Abs(userScroll) > 0.1f)
        {
            // pushing up goes back towards the top
            scrollPosition -= userScroll * TrailsSettings.ui.creditsScreenUserScrollSpeed * Time.unscaledDeltaTime;
        }
        else if (elapsedUnscaledTimeSinceScreenBecameActive > TrailsSettings.ui.creditsScreenTimeBeforeScrollingStarts)
        {
            scrollPosition += TrailsSettings.ui.creditsScreenScrollSpeed * Time.unscaledDeltaTime;
        }
        applyScrollPosition();

        if (areScreenButtonsEnabled && InputModuleActionAdapter.uiActions.menuCancel.WasReleased)
        {
            BackButtonPressed();
        }
    }

    public void BackButtonPressed()
    {
        if (!areScreenButtonsEnabled) return;

        PlayButtonSFX(ButtonPressType.CancelFired);
        GlobalGameState.ChangeState(GameState.Options);
    }

    void applyScrollPosition()
    {
        if (!creditsContent) return;

        float maxScroll = creditsViewport ? Mathf.Max(0f, creditsContent.GetSize().y - creditsViewport.GetSize().y) : creditsContent.GetSize().y;
        scrollPosition = Mathf.Clamp(scrollPosition, 0f, maxScroll);
        creditsContent.anchoredPosition = new Vector2(creditsContent.anchoredPosition.x, scrollPosition);
    }
}
