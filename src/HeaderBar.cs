/*
 * Shows a header with up to three breadcrumb levels that place the current screen within the menu
 * flow. Awake caches the animator parameter hash, jumps the animator to the end of the hide
 * animation and stores the static instance. OnEnable subscribes to game-state changes and picks
 * the header background for the system language. On each state change, screenDidChange decides
 * from UIScreenManager.activeScreen whether the header is visible. It then builds the breadcrumb
 * strings for that screen, using GlobalGameState.current for character select, and colours each
 * bar as empty, previous or current.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HeaderBar : MonoBehaviour
{
    //  Inspector

    public Image headerBg;
    public Animator animator;

    /// <summary>
    /// Both arrays are indexed from 0 to numOfBreadcrumbsLevels - 1, so each needs at least three
    /// entries.
    /// </summary>
    public Image[] breadCrumbsBars;
    public TextMeshProUGUI[] breadCrumbsScreenNames;

    [ReadOnly]
    public int isVisibleHash;

    //  Statics

    private const int numOfBreadcrumbsLevels = 3;
    public static HeaderBar instance;

    //  Monobehaviour Callbacks

    private void Awake()
    {
        isVisibleHash = Animator.StringToHash("isVisible");
        // Normalised time 1.0 starts the animator on the last frame of the animate-out state, so
        // the header begins hidden without playing the transition.
        animator.Play(UIScreenManager.animateOutHash, 0, 1.0f);

        // The static field points to the most recently awakened header.
        instance = this;
    }

    private void OnEnable()
    {
        // The listener is added here and removed in OnDisable, so a disabled header ignores state
        // changes.
        GlobalGameState.OnStateChanged.AddListener(screenDidChange);

        UIScreenBase.setupTextFontsUnderTransform(transform);
        setupLocalisation();
    }

    private void setupLocalisation()
    {
        // Japanese uses its own header background sprite, and every other language shares the
        // default one.
        if (PlatformService.hardware.CurrentSystemLanguage == CalneliaSystemLanguage.Japanese)
        {
            headerBg.sprite = TrailsSettings.ui.headerBgJapanese;
        }
        else
        {
            headerBg.sprite = TrailsSettings.ui.headerBg;
        }
    }

    private void OnDisable()
    {
        GlobalGameState.OnStateChanged.RemoveListener(screenDidChange);
    }

    private void screenDidChange()
    {
        // Relies on the numeric order of the UIScreen enum: the header is visible from TitleScreen
        // up to, but not including, TournamentTargetScreen, except on AlertScreen.
        var isVisible = UIScreenManager.activeScreen >= UIScreen.TitleScreen &&  // Valid screen
                        UIScreenManager.activeScreen != UIScreen.AlertScreen &&  // Not alert screen
                        UIScreenManager.activeScreen < UIScreen.TournamentTargetScreen; // Not any race start screens

        animator.SetBool(isVisibleHash, isVisible);

        // While hidden, the breadcrumb texts and colours keep their last values; only the animator
        // flag changes.
        if (isVisible == false) return;

        var currentLevel = 0;

        // Every slot starts as the empty string, which the final loop treats as an unused level.
        var stringsToDisplay = new string[numOfBreadcrumbsLevels];
        for(int i = 0; i < stringsToDisplay.Length; i++)
        {
            stringsToDisplay[i] = string.Empty;
        }

        switch (UIScreenManager.activeScreen)
        {
            case UIScreen.MainMenuScreen:
                {
                    currentLevel = 0;
                    stringsToDisplay[0] = StringUtility.getLocalisedString("UIScreenName_MainMenu");
                    break;
                }
            case UIScreen.CustomRaceSetupScreen:
                {
                    currentLevel = 1;
                    stringsToDisplay[0] = StringUtility.getLocalisedString("UIScreenName_MainMenu");
                    stringsToDisplay[1] = StringUtility.getLocalisedString("UIScreenName_CustomRace");
                    break;
                }
            case UIScreen.CharacterSelectScreen:
                {
                    // index is pre-incremented, so each label lands in the next slot after Main
                    // Menu.
                    var index = 0;

                    stringsToDisplay[index] = StringUtility.getLocalisedString("UIScreenName_MainMenu");

                    switch (GlobalGameState.current)
                    {
                        case GameState.TournamentCharacterSelect:
                            {
                                stringsToDisplay[++index] = StringUtility.getLocalisedString("UIScreenName_ChapterSelect");
                                stringsToDisplay[++index] = StringUtility.getLocalisedString("UIScreenName_RacerSelect");
                                currentLevel = index;
                                break;
                            }
                        case GameState.CustomRaceCharacterSelect:
                            {
                                stringsToDisplay[++index] = StringUtility.getLocalisedString("UIScreenName_CustomRace");
                                stringsToDisplay[++index] = StringUtility.getLocalisedString("UIScreenName_RacerSelect");
                                currentLevel = index;
                                break;
                            }
                        case GameState.LobbyCharacterSelect:
                            {
                                // Racer Select in slot 1 is marked current, yet slot 2 is still
                                // filled with Lobby, which then gets the previous-screen colour
                                // because it is not currentLevel.
                                stringsToDisplay[++index] = StringUtility.getLocalisedString("UIScreenName_RacerSelect");
                                currentLevel = index;
                                stringsToDisplay[++index] = StringUtility.getLocalisedString("UIScreenName_Lobby");
                                break;
                            }
                        case GameState.NetworkGameCharacterSelect:
                            {
                                stringsToDisplay[++index] = StringUtility.getLocalisedString("UIScreenName_RacerSelect");
                                currentLevel = index;
                                break;
                            }
                        default:
                            {
                                Debug.LogError("Uncaught game state in CharacterSelect HeaderBar");
                                break;
                            }
                    }
                    break;
                }
            case UIScreen.TournamentSelectScreen:
                {
                    currentLevel = 1;
                    stringsToDisplay[0] = StringUtility.getLocalisedString("UIScreenName_MainMenu");
                    stringsToDisplay[1] = StringUtility.getLocalisedString("UIScreenName_ChapterSelect");
                    break;
                }
            case UIScreen.TournamentConfirmScreen:
                {
                    currentLevel = 2;
                    stringsToDisplay[0] = StringUtility.getLocalisedString("UIScreenName_MainMenu");
                    stringsToDisplay[1] = StringUtility.getLocalisedString("UIScreenName_ChapterSelect");
                    stringsToDisplay[2] = StringUtility.getLocalisedString("UIScreenName_RacerInfo");
                    break;
                }
            case UIScreen.OptionsScreen:
                {
                    currentLevel = 1;
                    stringsToDisplay[0] = StringUtility.getLocalisedString("UIScreenName_MainMenu");
                    stringsToDisplay[1] = StringUtility.getLocalisedString("UIScreenName_Options");
                    break;
                }
            case UIScreen.CreditsScreen:
                {
                    currentLevel = 2;
                    stringsToDisplay[0] = StringUtility.getLocalisedString("UIScreenName_MainMenu");
                    stringsToDisplay[1] = StringUtility.getLocalisedString("UIScreenName_Options");
                    stringsToDisplay[2] = StringUtility.getLocalisedString("UIScreenName_Credits");
                    break;
                }
            case UIScreen.ConnectingToServerScreen:
                {
                    currentLevel = 2;
                    stringsToDisplay[0] = StringUtility.getLocalisedString("UIScreenName_MainMenu");
                    stringsToDisplay[1] = StringUtility.getLocalisedString("UIScreenName_RacerSelect");
                    stringsToDisplay[2] = StringUtility.getLocalisedString("UIScreenName_Connecting");
                    break;
                }
            case UIScreen.LobbyScreen:
                {
                    currentLevel = 2;
                    stringsToDisplay[0] = StringUtility.getLocalisedString("UIScreenName_MainMenu");
                    stringsToDisplay[1] = StringUtility.getLocalisedString("UIScreenName_RacerSelect");
                    stringsToDisplay[2] = StringUtility.getLocalisedString("UIScreenName_Lobby");
                    break;
                }
            case UIScreen.JoinRemoteSessionScreen:
            // These screens leave every slot empty, so all bars get the empty colour and no text
            // shows, even though currentLevel stays 0.
            case UIScreen.TitleScreen:
            case UIScreen.LoadingScreen:
                // Nothing to do
                break;
            default:
                Debug.LogWarning("Uncaught screen type in HeaderBar: " + UIScreenManager.activeScreen);
                // With currentLevel at -1 and all slots empty, every bar is drawn empty.
                currentLevel = -1;
                break;
        }

        for (var i = 0; i < numOfBreadcrumbsLevels; i++)
        {
            // An empty string hides the label and paints the bar with the empty colour, whatever
            // currentLevel is.
            var indexIsValid = stringsToDisplay[i] != string.Empty;

            breadCrumbsScreenNames[i].enabled = indexIsValid;

            if (indexIsValid == false)
            {
                breadCrumbsBars[i].color = TrailsSettings.ui.breadcrumbsBarEmptyColour;
            }
            else
            {
               breadCrumbsScreenNames[i].text = stringsToDisplay[i];

                // Example: on the options screen, slot 0 (Main Menu) gets the previous colour,
                // slot 1 (Options) gets the current colour, and slot 2 is empty.
                var levelIsCurrentScreen = (i == currentLevel);
                var colour = levelIsCurrentScreen ? TrailsSettings.ui.breadcrumbsBarCurrentScreenColour
                                                  : TrailsSettings.ui.breadcrumbsBarPreviousScreenColour;
                breadCrumbsBars[i].color = colour;
                breadCrumbsScreenNames[i].color = colour;
            }
        }
    }
}
