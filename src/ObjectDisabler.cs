/*
 * Hides its GameObject when the local player count or the system language is marked as disabled in
 * inspector bitmasks. The check runs in Awake and again in OnEnable. If the player-count mask
 * already disables the object, the language mask is not consulted. Once hidden, the object does
 * not check again until something else reactivates it.
 */
using UnityEngine;

public class ObjectDisabler : MonoBehaviour
{
    public bool drawDefaultInspector;

    [Header("Splitscreen disabled settings")]
    public SplitScreenDisabledMatrix standaloneDisabled;
    public SplitScreenDisabledMatrix ps4Disabled;
    public SplitScreenDisabledMatrix xboneDisabled;
    public SplitScreenDisabledMatrix switchDisabled;

    public LanguageDisabledMatrix languageDisabled;

    private void Awake()
    {
        this.checkAvailability();
    }

    private void OnEnable()
    {
        this.checkAvailability();
    }

    public void checkAvailability()
    {
        //SplitscreenDisabledMatrix
        SplitScreenDisabledMatrix disabledMatrix = standaloneDisabled;

        // Zero local human players is treated as one player.
        var humanPlayers = TrailsPlayerController.localHumanPlayerControllers.Count;
        if (humanPlayers < 1)
        {
            humanPlayers = 1;
        }

        bool disabled = false;

        switch (humanPlayers)
        {
            case 2:
                disabled = (disabledMatrix & SplitScreenDisabledMatrix.disabledOn2PlayerSplitScreen) == SplitScreenDisabledMatrix.disabledOn2PlayerSplitScreen;
                break;
            case 3:
                disabled = (disabledMatrix & SplitScreenDisabledMatrix.disabledOn3PlayerSplitScreen) == SplitScreenDisabledMatrix.disabledOn3PlayerSplitScreen;
                break;
            case 4:
                disabled = (disabledMatrix & SplitScreenDisabledMatrix.disabledOn4PlayerSplitScreen) == SplitScreenDisabledMatrix.disabledOn4PlayerSplitScreen;
                break;
            // Covers one player and any count above four.
            default:
                disabled = (disabledMatrix & SplitScreenDisabledMatrix.disabledOn1Player) == SplitScreenDisabledMatrix.disabledOn1Player;
                break;
        }

        // The language test runs only when split-screen has not already disabled the object.
        if (!disabled)
        {
            //Language settings
            var currentSystemLanguage = (PlatformService.isInitialized
                ? PlatformService.hardware.CurrentSystemLanguage
                : PlatformHardware.GetCalneliaSystemLanguageFromSystemLanguage());

            if (currentSystemLanguage != CalneliaSystemLanguage.Unknown)
            {
                int matrixMask = 1;

                // Builds a single-bit mask, 2 to the power of (language value minus 1). For
                // example, a language value of 3 doubles the mask twice, giving 4.
                for (int i = 0; i < (int)currentSystemLanguage - 1; i++)
                {
                    matrixMask *= 2;
                }

                LanguageDisabledMatrix testMatrix = (LanguageDisabledMatrix)matrixMask;
                // True only when that language's bit is set in languageDisabled.
                disabled = (languageDisabled & testMatrix) == testMatrix;
            }
        }

        // Deactivating here from OnEnable ends the object's activation immediately.
        this.gameObject.SetActive(!disabled);
    }
}
