/*
 * Base class for UI screens: each registers itself with UIScreenManager under its screenType in
 * Awake, and the manager shows or hides it by setting enabled, so OnEnable and OnDisable do the
 * show/hide work. That work covers the animator's isVisible bool, CanvasGroup and button
 * interactivity, fonts, localisation, selection and activation timestamps. While enabled, a
 * coroutine polls the event system every 0.1 real seconds to keep the selection inside this
 * screen, or cleared for mouse use. The timestamps block button sounds for half a second after
 * activation. The manager's Update turns off the animator and children of inactive screens once
 * their out-animation ends, and ChangeScreen turns them back on before enabling a screen.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Calnelia;
using System.Linq;


/// <summary>
/// toggleScreen fetches the CanvasGroup with GetComponent and uses it without a null check, so the
/// attribute keeps it present.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public abstract class UIScreenBase : MonoBehaviour {

    /// <summary>
    /// When true, OnEnable and the selection coroutine keep something selected for keyboard or
    /// gamepad navigation; when false, the selection is kept cleared.
    /// </summary>
    public bool isUGUINavigationEnabled = false;

    /// <summary>
    /// Makes highlightInitiallySelectedGameObject use getInitiallySelectedGameObject even when the
    /// remembered selection is still active.
    /// </summary>
    public bool dontRememberLastSelectedButton = false;

    public RectTransform rectTransform;
    public Animator animator;

    /// <summary>
    /// Filled in Awake with the direct children active at that moment; enableAnimatorAndChildren
    /// and disableAnimatorAndChildren toggle only these, so children inactive at Awake are never
    /// switched on by them.
    /// </summary>
    [System.NonSerialized]
    public System.Collections.Generic.List<GameObject> activeChildren;

    /// <summary>
    /// Start times are set in OnEnable and end times in OnDisable; OnEnable also sets the end
    /// times, so while enabled the "inactive" properties count from activation.
    /// </summary>
    private float screenStartTime, screenEndTime;
    private float unscaledScreenStartTime, unscaledScreenEndTime;
    private GameObject _lastSelectedObject;

    private int framerateCount = 0;

    /// <summary>
    /// Set only by the constructor; it is the key in UIScreenManager.screens and is compared
    /// against UIScreenManager.activeScreen.
    /// </summary>
    public UIScreen screenType { get; private set; }

    /// <summary>
    /// When true, animateIn and animateOut return at once, leaving both the animator and
    /// rectTransform position untouched.
    /// </summary>
    [System.NonSerialized]
    public bool animationDisabled = false;


    #region Property withers and deletors

    public float elapsedTimeSinceScreenBecameActive
    {
        get
        {
            return Time.time - this.screenStartTime;
        }
    }

    public float elapsedUnscaledTimeSinceScreenBecameActive
    {
        get
        {
            return Time.unscaledTime - this.unscaledScreenStartTime;
        }
    }

    public float elapsedTimeSinceScreenBecameInactive
    {
        get
        {
            return Time.time - this.screenEndTime;
        }
    }

    public float elapsedUnscaledTimeSinceScreenBecameInactive
    {
        get
        {
            return Time.unscaledTime - this.unscaledScreenEndTime;
        }
    }

    /// <summary>
    /// The setter ignores null and any object whose nearest UIScreenBase is another screen, so a
    /// foreign or empty selection never overwrites the remembered one.
    /// </summary>
    protected GameObject lastSelectedObject
    {
        get
        {
            return this._lastSelectedObject;
        }
        set
        {
            if (value != null && value.GetComponentInParent<UIScreenBase>() == this)
            {
                this._lastSelectedObject = value;
            }
        }
    }

    /// <summary>
    /// Running mean of frames per second, reset in OnEnable and fed by UIScreenManager.Update
    /// through updateAverageFramerate, which is skipped for the loading screen and during loading
    /// states.
    /// </summary>
    public float averageFramerate { get; private set; }

    #endregion

    protected UIScreenBase(UIScreen screenType)
    {
        this.screenType = screenType;
    }

    /// <summary>
    /// Only the screen the manager already treats as active stays enabled and on screen; the others
    /// are disabled here, so their OnEnable setup does not run, and they are parked at
    /// cOffscreenPos.
    /// </summary>
    public virtual void Awake()
    {
        bool isVisible = UIScreenManager.activeScreen == this.screenType;
        this.toggleScreen(isVisible);
        this.enabled = isVisible;
        this.rectTransform.localPosition = isVisible ? Vector3.zero : UIScreenManager.cOffscreenPos;

        // pause all animations when calling Awake - we will just bring each animator back to their final state
        // this will give us consistency if the screen was deactivated at the start of it's animation
        if (animator)
        {
            animator.Play(UIScreenManager.animateOutHash, 0, 1.0f);
        }

        activeChildren = new System.Collections.Generic.List<GameObject>();
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).gameObject.activeSelf == true)
            {
                activeChildren.Add(transform.GetChild(i).gameObject);
            }
        }

        // The manager logs an error for a second screen of the same type and keeps the first one.
        UIScreenManager.addNewScreenReference(screenType, this);
    }

    public virtual void OnDestroy()
    {
        UIScreenManager.removeScreenReference(screenType);
    }

    public virtual void OnEnable()
    {
        // In the demo flow, a screen not on this list changes the global state and returns before
        // any setup, so no selection coroutine is started.
        if (TrailsSettings.game != null && TrailsSettings.game.useDemoBuildFlow)
        {
            bool validDemoScreen = (screenType == UIScreen.TitleScreen ||
                                    screenType == UIScreen.CustomRaceSetupScreen ||
                                    screenType == UIScreen.CharacterSelectScreen ||
                                    screenType == UIScreen.LoadingScreen ||
                                    screenType == UIScreen.TrackIntroScreen ||
                                    screenType == UIScreen.InGameScreen ||
                                    screenType == UIScreen.AlertScreen ||
                                    screenType == UIScreen.PauseScreen ||
                                    screenType == UIScreen.RaceResultsScreen ||
                                    screenType == UIScreen.RaceFinishScreen);

            if (!validDemoScreen)
            {
                // go back to title screen as we then have the loading screen showing over the top already
                // if we don't do that, then the screens before title show briefly and its not a smooth transition
                if ((int)screenType < (int)UIScreen.LoadingScreen)
                {
                    GlobalGameState.ChangeState(GameState.TitleScreen);
                }
                else
                {
                    GlobalGameState.ChangeState(GameState.LoadingStartUnloadingToTitleScreen);
                }
                return;
            }
        }

        this.animateIn();
        this.toggleScreen(true);

        // Fonts are reapplied on every enable, because the current language is read afresh each
        // time.
        this.setupTextFonts();
        this.setupLocalisation();
        if (isUGUINavigationEnabled)
        {
            this.highlightInitiallySelectedGameObject();
        }
        else
        {
            // clear good measure for mouse users
            PersistentObjects.eventSystem.SetSelectedGameObject(null);
        }

        framerateCount = 0;
        this.averageFramerate = 0;

        // record screen activation times
        this.screenStartTime = Time.time;
        this.unscaledScreenStartTime = Time.unscaledTime;
        // End times are set to the activation time, so
        // elapsedUnscaledTimeSinceScreenBecameInactive does not report an earlier deactivation
        // while the screen is shown.
        screenEndTime = Time.time;
        unscaledScreenEndTime = Time.unscaledTime;

        // The handle is kept so OnDisable can stop the coroutine; the loop also ends by itself
        // once enabled is false.
        buttonSelectionChecker = StartCoroutine(CheckButtonSelectionIsValid());
    }

    public virtual void OnDisable()
    {
        this.screenEndTime = Time.time;
        this.unscaledScreenEndTime = Time.unscaledTime;

        this.animateOut();
        if (PersistentObjects.eventSystem)
        {
            // Stored only if the selection belongs to this screen (see the setter), and used by
            // highlightInitiallySelectedGameObject on the next enable.
            this.lastSelectedObject = PersistentObjects.eventSystem.currentSelectedGameObject;

            // clear good measure for mouse users
            PersistentObjects.eventSystem.SetSelectedGameObject(null);
        }

        if (this.buttonSelectionChecker != null)
        {
            StopCoroutine(this.buttonSelectionChecker);
            this.buttonSelectionChecker = null;
        }

        this.toggleScreen(false);
    }

    /// <summary>
    /// Called by UIScreenManager.ChangeScreen before it enables the new screen, undoing
    /// disableAnimatorAndChildren.
    /// </summary>
    public void enableAnimatorAndChildren()
    {
        if (animator)
        {
            animator.enabled = true;
        }
        for (int i = 0; i < activeChildren.Count; i++)
        {
            activeChildren[i].SetActive(true);
        }
    }

    /// <summary>
    /// Called from UIScreenManager.Update only when the animator exists and its out-animation has
    /// passed normalized time 1 outside a transition.
    /// </summary>
    public void disableAnimatorAndChildren()
    {
        for (int i = 0; i < activeChildren.Count; i++)
        {
            activeChildren[i].SetActive(false);
        }

        animator.enabled = false;
    }

    /// <summary>
    /// Prefers the remembered selection if it is still active and remembering is allowed. The
    /// selection is cleared first; if the chosen object is null or inactive, it stays cleared
    /// rather than keeping another screen's object.
    /// </summary>
    protected void highlightInitiallySelectedGameObject()
    {
        GameObject goToSelect = null;
        if (this.lastSelectedObject && this.lastSelectedObject.activeInHierarchy && !dontRememberLastSelectedButton)
        {
            goToSelect = this.lastSelectedObject;
        }
        else
        {
            goToSelect = this.getInitiallySelectedGameObject();
        }

        PersistentObjects.eventSystem.SetSelectedGameObject(null);
        if (goToSelect && goToSelect.activeInHierarchy)
        {
            PersistentObjects.eventSystem.firstSelectedGameObject = goToSelect;
            PersistentObjects.eventSystem.SetSelectedGameObject(goToSelect);
        }
    }

    protected abstract void setupLocalisation();

    protected abstract GameObject getInitiallySelectedGameObject();



    /// <summary>
    /// GetComponentsInChildren without includeInactive skips inactive objects, so buttons under
    /// inactive children keep their previous enabled state.
    /// </summary>
    protected void toggleScreen(bool isInteractable)
    {
        CanvasGroup canvasGroup = transform.GetComponent<CanvasGroup>();
        canvasGroup.interactable = canvasGroup.blocksRaycasts = isInteractable;

        {
            Button[] buttons = transform.GetComponentsInChildren<Button>();
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].enabled = isInteractable;
            }
        }
    }

    #region Animation
    /// <summary>
    /// With no animator the screen still moves to the origin, so it becomes visible without
    /// animation.
    /// </summary>
    protected void animateIn()
    {
        if (this.animationDisabled)
        {
            return;
        }

        if (animator)
        {
            animator.SetBool(UIScreenManager.isVisibleHash, true);
        }
        else
        {
            Debug.LogWarning("No animator found on UIScreen when trying to animate in: " + gameObject.name);
        }

        rectTransform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// With an animator the position is not changed here; only the animator-less case jumps off
    /// screen.
    /// </summary>
    protected void animateOut()
    {
        if (this.animationDisabled)
        {
            return;
        }

        if (animator)
        {
            animator.SetBool(UIScreenManager.isVisibleHash, false);
        }
        else
        {
            Debug.LogWarning("No animator found on UIScreen when trying to animate out: " + gameObject.name);
            rectTransform.localPosition = UIScreenManager.cOffscreenPos;
        }
    }
    #endregion

    #region Text fonts
    /// <summary>
    /// Classifies a label by whether its current material name contains a configured material's
    /// name, checked in the order Outlined, Title, Countdown. A label on the Japanese title
    /// material maps to Title and can then be switched to the Latin title material. Anything
    /// unmatched is Normal.
    /// </summary>
    private static FontStyleType getFontStyleType(TextMeshProUGUI label)
    {
        if (label.fontSharedMaterial.name.Contains(TrailsSettings.fonts.latinFontMaterialOutlined.name) ||
            label.fontSharedMaterial.name.Contains(TrailsSettings.fonts.japaneseFontMaterialOutlined.name))
        {
            return FontStyleType.Outlined;
        }
        else if (label.fontSharedMaterial.name.Contains(TrailsSettings.fonts.latinFontMaterialTitle.name) ||
            label.fontSharedMaterial.name.Contains(TrailsSettings.fonts.japaneseFontMaterialTitle.name))
        {
            return FontStyleType.Title;
        }
        else if (label.fontSharedMaterial.name.Contains(TrailsSettings.fonts.latinFontMaterialCountdown.name))
        {
            return FontStyleType.Countdown;
        }

        return FontStyleType.Normal;
    }

    public static void setupTextFontsUnderTransform(Transform transformToSearchUnder)
    {
        setupTextFontsForLabels(transformToSearchUnder.GetComponentsInChildren<TextMeshProUGUI>());
    }

    /// <summary>
    /// Filled once, on the first setupTextFonts; labels created under the screen later are not in
    /// the cache.
    /// </summary>
    private TextMeshProUGUI[] cachedTextComponents;
    public void setupTextFonts()
    {
        if (this.cachedTextComponents == null)
        {
            this.cachedTextComponents = this.transform.GetComponentsInChildren<TextMeshProUGUI>();
        }

        setupTextFontsForLabels(this.cachedTextComponents);
    }

    private static void setupTextFontsForLabels(TextMeshProUGUI[] labels)
    {
        // Without loaded font settings, no label is changed and only a warning is logged.
        if (!TrailsSettings.fonts)
        {
            Debug.LogWarning("Cannot setup text fonts for labels - font settings aren't loaded yet.");
            return;
        }

        // Uses the platform's language once PlatformService is initialized, otherwise the
        // operating system language.
        CalneliaSystemLanguage currentLanguage = PlatformService.isInitialized ? PlatformService.hardware.CurrentSystemLanguage : PlatformHardware.GetCalneliaSystemLanguageFromSystemLanguage();
        for (int i = 0; i < labels.Length; ++i)
        {
            Material material;
            FontStyleType fontStyle = getFontStyleType(labels[i]);
            switch (fontStyle)
            {
                default:
                case FontStyleType.Normal:
                    material = (currentLanguage == CalneliaSystemLanguage.Japanese) ? TrailsSettings.fonts.japaneseFontMaterialNormal : TrailsSettings.fonts.latinFontMaterialNormal;
                    break;

                case FontStyleType.Outlined:
                    material = (currentLanguage == CalneliaSystemLanguage.Japanese) ? TrailsSettings.fonts.japaneseFontMaterialOutlined : TrailsSettings.fonts.latinFontMaterialOutlined;
                    break;

                case FontStyleType.Title:
                    material = (currentLanguage == CalneliaSystemLanguage.Japanese) ? TrailsSettings.fonts.japaneseFontMaterialTitle : TrailsSettings.fonts.latinFontMaterialTitle;
                    break;

                case FontStyleType.Countdown:
                    material = TrailsSettings.fonts.latinFontMaterialCountdown;
                    break;
            }

            TMP_FontAsset newAsset = null;
            // Countdown labels always get the Latin asset and material, whatever the language.
            if (currentLanguage == CalneliaSystemLanguage.Japanese && fontStyle != FontStyleType.Countdown)
            {
                newAsset = TrailsSettings.fonts.japaneseFontAsset;
            }
            else
            {
                newAsset = TrailsSettings.fonts.latinFontAsset;
            }

            // The font is assigned only when it differs, but the material is always set and
            // UpdateFontAsset always runs.
            if (labels[i].font != newAsset)
            {
                labels[i].font = newAsset;
            }

            labels[i].fontSharedMaterial = material;
            labels[i].UpdateFontAsset();
        }
    }
    #endregion

    private Coroutine buttonSelectionChecker;
    /// <summary>
    /// Polls in real time (unaffected by timeScale) and acts only while this is the active screen
    /// and the event system is enabled. In mouse mode it clears any selection. In navigation mode
    /// it reselects when nothing is selected or the selection belongs to another screen.
    /// </summary>
    private IEnumerator CheckButtonSelectionIsValid()
    {
        while (this.enabled)
        {
            if (UIScreenManager.activeScreen == this.screenType && PersistentObjects.eventSystem.enabled)
            {
                if (!isUGUINavigationEnabled && PersistentObjects.eventSystem.currentSelectedGameObject != null)
                {
                    PersistentObjects.eventSystem.SetSelectedGameObject(null);
                }
                else if (isUGUINavigationEnabled && PersistentObjects.eventSystem.currentSelectedGameObject != null)
                {
                    UIScreenBase parentScreen = PersistentObjects.eventSystem.currentSelectedGameObject.transform.GetComponentInParent<UIScreenBase>();
                    if (parentScreen != this)
                    {
                        this.highlightInitiallySelectedGameObject();
                    }
                }
                else if (isUGUINavigationEnabled && PersistentObjects.eventSystem.currentSelectedGameObject == null)
                {
                    this.highlightInitiallySelectedGameObject();
                }

                // Records the selection each tick; the setter drops it if it is null or foreign.
                lastSelectedObject = PersistentObjects.eventSystem.currentSelectedGameObject;
            }
            yield return new WaitForSecondsRealtime(0.1f);
        }
    }

    /// <summary>
    /// Uses an inclusive 0.5 s bound, while PlayButtonSFX uses a strict one: at exactly 0.5 s this
    /// returns false but a sound still plays.
    /// </summary>
    protected bool areScreenButtonsEnabled
    {
        get
        {
            // check if this isn't the correct screen
            if (UIScreenManager.activeScreen != this.screenType)
            {
                return false;
            }

            // check if buttons have been disabled
            if (PersistentObjects.eventSystem.enabled == false)
            {
                return false;
            }

            // this is to make sure we have waited long enough so that conflict doesn't arrise with
            // buttons from different screens
            if (elapsedUnscaledTimeSinceScreenBecameActive <= 0.5f)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// SelectionChanged has no case of its own in PlayButtonSFX and falls to the default selected
    /// sound.
    /// </summary>
    public enum ButtonPressType
    {
        SubmitFired = 0,
        CancelFired = 1,
        SelectionChanged = 2,
        OptionsSelectionChanged = 3,
        DialogueSubmitFired = 4,
    }

    /// <summary>
    /// Only the half-second gate is checked here, not whether this screen is active;
    /// ButtonSelectionChanged adds that check.
    /// </summary>
    public void PlayButtonSFX(ButtonPressType buttonPressType)
    {
        // disable input to all screens for the first half second to solve problems where one
        // click triggers multiple screen change events due to bad button handling code
        if (elapsedUnscaledTimeSinceScreenBecameActive < 0.5f)
        {
            return;
        }

        switch (buttonPressType)
        {
            case ButtonPressType.SubmitFired:
                Effect.PlayOneShot(TrailsSettings.ui.buttonPressEffect);
                break;

            case ButtonPressType.CancelFired:
                Effect.PlayOneShot(TrailsSettings.ui.buttonBackEffect);
                break;

            case ButtonPressType.DialogueSubmitFired:
                Effect.PlayOneShot(TrailsSettings.ui.dialogueNextEffect);
                break;

            case ButtonPressType.OptionsSelectionChanged:
                Effect.PlayOneShot(TrailsSettings.ui.buttonSelectedOptionsEffect);
                break;

            default:
                Effect.PlayOneShot(TrailsSettings.ui.buttonSelectedEffect);
                break;
        }
    }

    public virtual void ButtonSelectionChanged()
    {
        if (elapsedUnscaledTimeSinceScreenBecameActive < 0.5f ||
            UIScreenManager.activeScreen != this.screenType)
        {
            return;
        }
        PlayButtonSFX(ButtonPressType.SelectionChanged);
    }

    /// <summary>
    /// Incremental mean avg += (x − avg) / n. For frames at 60 fps then 30 fps, the first gives 60
    /// and the second 60 + (30 − 60) / 2 = 45.
    /// </summary>
    public void updateAverageFramerate()
    {
        float fps = 1.0f / Time.deltaTime;
        framerateCount++;
        this.averageFramerate += (fps - this.averageFramerate) / framerateCount;
    }
}
