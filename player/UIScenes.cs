// The UI scenes: "LoadingUI" (the screen manager, the game's EventSystem, the loading screen and the camera shown while
// loading) and "FrontendUI" (the frontend screens on their canvas: title, main menu, options, credits, custom race setup,
// character select, and the header bar's breadcrumbs over them).
using System.Collections.Generic;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    // A screen object: RectTransform, CanvasGroup, Animator and the screen component, its own references set.
    static T Screen<T>(GameObject canvas, string name) where T : UIScreenBase
    {
        // The CanvasGroup and Animator come with the object, so the screen component added next
        // can have its rectTransform and animator set straight away. The cast throws if the
        // object's transform is not a RectTransform.
        var go = UIChild(canvas, name, typeof(CanvasGroup), typeof(Animator));
        var screen = go.AddComponent<T>();
        screen.rectTransform = (RectTransform)go.transform;
        screen.animator = go.GetComponent<Animator>();
        return screen;
    }

    /// <summary>
    /// Each of these three helpers makes a named child with one component and returns that
    /// component, so callers can store it in a field in one step.
    /// </summary>
    static TextMeshProUGUI Label(GameObject parent, string name) => UIChild(parent, name, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();

    static Image UIImage(GameObject parent, string name) => UIChild(parent, name, typeof(Image)).GetComponent<Image>();

    static Animator UIAnimator(GameObject parent, string name) => UIChild(parent, name, typeof(Animator)).GetComponent<Animator>();

    static Button LabelledButton(GameObject parent, string name)
    {
        // The text is a child named "Label" and not on the button object itself. It is the only
        // TextMeshProUGUI under the button, so GetComponentInChildren on the button finds it, as
        // the alert screen does below.
        var button = UIChild(parent, name, typeof(Image), typeof(Button));
        Label(button, "Label");
        return button.GetComponent<Button>();
    }

    // "LoadingUI": kept across loads; its camera is on while the game is loading.
    static void BuildLoadingUI()
    {
        var root = new GameObject("LoadingUI", typeof(RectTransform), typeof(Canvas), typeof(LoadingUI));
        // The camera is its own root object, not parented under LoadingUI, so changes to the
        // LoadingUI hierarchy do not reach it. Only the dummyCamera reference links the two.
        root.GetComponent<LoadingUI>().dummyCamera = new GameObject("LoadingUICamera", typeof(Camera)).GetComponent<Camera>();
        root.AddComponent<UIScreenManager>();
        // The game's one EventSystem (PersistentObjects finds it), with its InControl input module and the UI actions that
        // drive it; the actions need PlatformService (OnEnable), loaded after PersistentObjects.
        UIChild(root, "EventSystem", typeof(EventSystem), typeof(InControlInputModule), typeof(InputModuleActionAdapter));

        var loading = Screen<LoadingScreen>(root, "LoadingScreen");
        loading.bgImage = UIImage(loading.gameObject, "Background");
        // The bar and the hints each get their own CanvasGroup, stored on the screen, so their
        // alpha and interactivity can be set apart from each other and from the screen's own
        // group.
        var bar = UIChild(loading.gameObject, "LoadingBar", typeof(CanvasGroup));
        loading.loadingBarContainer = bar.GetComponent<CanvasGroup>();
        loading.loadingIcon = UIImage(bar, "LoadingIcon");
        loading.loadingLabel = Label(bar, "LoadingLabel");
        var hints = UIChild(loading.gameObject, "Hints", typeof(CanvasGroup));
        loading.hintsContainer = hints.GetComponent<CanvasGroup>();
        loading.hintsLabel = Label(hints, "HintsLabel");
    }

    // A footer prompt: a transform whose child label the code fills with the button's name.
    static Transform FooterPrompt(GameObject parent, string name)
    {
        var prompt = UIChild(parent, name);
        // The child is named "Label" like a button's text, so a prompt's label is found the same
        // way as a labelled button's.
        Label(prompt, "Label");
        return prompt.transform;
    }

    // "SharedUI": the UI of both frontend and race: the alert screen, the saving notification and the prompt shown while
    // a player's controller is disconnected.
    static void BuildSharedUI()
    {
        // This root has only a Canvas. Unlike LoadingUI, it has no screen manager of its own.
        var root = new GameObject("SharedUI", typeof(RectTransform), typeof(Canvas));

        var alert = Screen<AlertScreen>(root, "AlertScreen");
        alert.promptLabel = Label(alert.gameObject, "PromptLabel");
        alert.yesButton = LabelledButton(alert.gameObject, "YesButton");
        // Each label is taken from its button's child as described for LabelledButton and stored
        // on the alert beside its button.
        alert.yesButtonLabel = alert.yesButton.GetComponentInChildren<TextMeshProUGUI>();
        alert.noButton = LabelledButton(alert.gameObject, "NoButton");
        alert.noButtonLabel = alert.noButton.GetComponentInChildren<TextMeshProUGUI>();
        alert.okButton = LabelledButton(alert.gameObject, "OkButton");
        alert.okButtonLabel = alert.okButton.GetComponentInChildren<TextMeshProUGUI>();
        alert.footerSelectPrompt = FooterPrompt(alert.gameObject, "FooterSelectPrompt");
        alert.footerBackPrompt = FooterPrompt(alert.gameObject, "FooterBackPrompt");
        alert.isUGUINavigationEnabled = true;
        alert.yesButton.onClick.AddListener(alert.YesButtonPressed);
        alert.noButton.onClick.AddListener(alert.NoButtonPressed);
        alert.okButton.onClick.AddListener(alert.OkButtonPressed);
        // Only yes and no are linked: yes gets no on its right, and no gets yes on its left. The
        // ok button is not passed to Row, so its navigation is left as it was.
        Row(alert.yesButton, alert.noButton);

        var saving = UIChild(root, "SavingNotification", typeof(CanvasGroup), typeof(SavingNotification)).GetComponent<SavingNotification>();
        saving.canvasGroup = saving.GetComponent<CanvasGroup>();
        saving.savingIcon = UIImage(saving.gameObject, "SavingIcon");
        saving.savingPrompt = Label(saving.gameObject, "SavingPrompt");

        // This object is made with its own Canvas, not through UIChild. It is parented with
        // worldPositionStays false, so its local position, rotation and scale stay as created. Its
        // own Canvas, not the SharedUI one, is stored on the notification.
        var disconnected = new GameObject("InputDeviceDisconnectedNotification", typeof(RectTransform), typeof(Canvas));
        disconnected.transform.SetParent(root.transform, false);
        var notification = disconnected.AddComponent<InputDeviceDisconnectedNotification>();
        notification.canvas = disconnected.GetComponent<Canvas>();
        notification.disconnectionPrompt = Label(disconnected, "DisconnectionPrompt");
        notification.footerBackPrompt = FooterPrompt(disconnected, "FooterBackPrompt");
    }

    // "FrontendUI": the frontend screens.
    static void BuildFrontendUI()
    {
        var root = new GameObject("FrontendUI", typeof(RectTransform), typeof(Canvas));

        var title = Screen<TitleScreen>(root, "TitleScreen");
        title.startButton = LabelledButton(title.gameObject, "StartButton");
        title.startButtonWide = LabelledButton(title.gameObject, "StartButtonWide");
        title.startButtonWide.gameObject.SetActive(false);
        title.progressIcon = UIImage(title.gameObject, "ProgressIcon");
        title.copyrightLabel = Label(title.gameObject, "CopyrightLabel");
        title.isUGUINavigationEnabled = true;
        title.startButton.onClick.AddListener(title.StartButtonPressed);

        // Every builder below adds its screen under this one canvas. BuildCustomRaceSetup and
        // BuildCharacterSelect read TrailsSettings.game for their item counts, so it must already
        // return the game settings when this runs.
        BuildMainMenu(root);
        BuildOptions(root);
        BuildCustomRaceSetup(root);
        BuildCharacterSelect(root);
        BuildTournamentFrontend(root);
        BuildOnlineScreens(root);
        var credits = Screen<CreditsScreen>(root, "CreditsScreen");
        // The content is made a child of the viewport, not of the screen, so moving it shifts it
        // within the viewport.
        credits.creditsViewport = (RectTransform)UIChild(credits.gameObject, "CreditsViewport").transform;
        credits.creditsContent = (RectTransform)UIChild(credits.creditsViewport.gameObject, "CreditsContent").transform;

        // The header over the screens: its background and three breadcrumbs, each a bar with a screen's name.
        var header = UIChild(root, "HeaderBar", typeof(Animator), typeof(HeaderBar)).GetComponent<HeaderBar>();
        // The header is built after all the screens as one more child of the same canvas, and its
        // Animator reference is set by hand, as Screen does.
        header.animator = header.GetComponent<Animator>();
        header.headerBg = UIImage(header.gameObject, "HeaderBg");
        // Both arrays hold three entries and are filled at the same index, so
        // breadCrumbsScreenNames[i] is the label on breadCrumbsBars[i]. Changing the count means
        // changing both sizes and the loop bound.
        header.breadCrumbsBars = new Image[3];
        header.breadCrumbsScreenNames = new TextMeshProUGUI[3];
        for (int i = 0; i < 3; i++)
        {
            header.breadCrumbsBars[i] = UIImage(header.gameObject, "BreadCrumbsBar" + i);
            header.breadCrumbsScreenNames[i] = Label(header.breadCrumbsBars[i].gameObject, "ScreenNameLabel");
        }
    }

    // Buttons that navigate to each other in the given order: down (Column) or right (Row).
    static void Column(params Selectable[] items) => Chain(items, false);
    static void Row(params Selectable[] items) => Chain(items, true);

    /// <summary>
    /// Links each item to its neighbours on one axis. For Column(a, b, c): a gets up null and down
    /// b, b gets up a and down c, and c gets up b and down null. The other axis keeps its copied
    /// values. An empty array does nothing, and a single item gets null at both ends.
    /// </summary>
    static void Chain(Selectable[] items, bool horizontal)
    {
        for (int i = 0; i < items.Length; i++)
        {
            // Navigation is a struct, so this is a copy. The edits take effect only when it is
            // assigned back at the end of the loop body.
            var navigation = items[i].navigation;
            navigation.mode = Navigation.Mode.Explicit;
            var previous = i > 0 ? items[i - 1] : null;
            var next = i < items.Length - 1 ? items[i + 1] : null;
            if (horizontal) { navigation.selectOnLeft = previous; navigation.selectOnRight = next; }
            else { navigation.selectOnUp = previous; navigation.selectOnDown = next; }
            items[i].navigation = navigation;
        }
    }

    /// <summary>
    /// This is a labelled button with an Animator added to its own object and the given handler
    /// wired to onClick.
    /// </summary>
    static Button MenuButton(GameObject parent, string name, UnityAction pressed)
    {
        var button = LabelledButton(parent, name);
        button.gameObject.AddComponent<Animator>();
        button.onClick.AddListener(pressed);
        return button;
    }

    // A fold-out of "Player 1..4" buttons: an animated container whose children are the buttons.
    static Animator PlayerButtons(GameObject parent, string name, out Button[] buttons, UnityAction<int> pressed)
    {
        var container = UIChild(parent, name, typeof(CanvasGroup), typeof(Animator));
        buttons = new Button[4];
        for (int i = 0; i < buttons.Length; i++)
        {
            // A fresh copy is made on each pass. Without it the lambda would capture the single
            // loop variable i, which ends at 4, so every button would call pressed(4). With the
            // copy, PlayerButton1 calls pressed(0) and PlayerButton4 calls pressed(3).
            int index = i;
            buttons[i] = LabelledButton(container, "PlayerButton" + (i + 1));
            buttons[i].onClick.AddListener(() => pressed(index));
        }
        // The four buttons are linked left and right among themselves only.
        Row(buttons);
        return container.GetComponent<Animator>();
    }

    static void BuildMainMenu(GameObject root)
    {
        var menu = Screen<MainMenuScreen>(root, "MainMenuScreen");
        menu.isUGUINavigationEnabled = true;
        var go = menu.gameObject;
        menu.tournamentModeButton = MenuButton(go, "TournamentModeButton", menu.CareerModeButtonPressed);
        var tutorial = UIChild(go, "TutorialContainer");
        menu.tutorialContainer = tutorial.transform;
        menu.tutorialLabel = Label(tutorial, "TutorialLabel");
        menu.customRaceButton = MenuButton(go, "CustomRaceButton", menu.CustomRaceButtonPressed);
        // The out argument writes the button array straight into the menu's field, and the
        // returned Animator becomes the fold-out container.
        menu.customRacePlayerButtonContainer = PlayerButtons(go, "CustomRacePlayerButtons", out menu.customRacePlayerButtons, menu.CustomRacePlayerButtonPressed);
        menu.playOnlineButton = MenuButton(go, "PlayOnlineButton", menu.PlayOnlineButtonPressed);
        menu.playOnlinePlayerButtonContainer = PlayerButtons(go, "PlayOnlinePlayerButtons", out menu.playOnlinePlayerButtons, menu.PlayOnlinePlayerButtonPressed);
        menu.optionsButton = MenuButton(go, "OptionsButton", menu.OptionsButtonPressed);
        menu.quitButton = MenuButton(go, "QuitButton", menu.QuitButtonPressed);
        // The column links only the five top-level buttons, top to bottom. The player rows get no
        // up or down links here.
        Column(menu.tournamentModeButton, menu.customRaceButton, menu.playOnlineButton, menu.optionsButton, menu.quitButton);
        menu.characterIdleImage = UIImage(go, "CharacterIdleImage");
        menu.footerSelectPrompt = FooterPrompt(go, "FooterSelectPrompt");
        menu.footerBackPrompt = FooterPrompt(go, "FooterBackPrompt");
        menu.changeProfilePrompt = FooterPrompt(go, "ChangeProfilePrompt");
        menu.crossPlatformPlayLabel = Label(go, "CrossPlatformPlayLabel");
    }

    // An options row: its label and a slider of count items (the row is what the screen hides), selected by its arrow button.
    static SliderSelectControl OptionSlider(GameObject parent, string name, int count, out TextMeshProUGUI label)
    {
        // The row is the control's parent, and CharacterSlider relies on this by reaching the row
        // through transform.parent. The label sits beside the control in the row and is returned
        // through the out argument, not kept on the slider.
        var row = UIChild(parent, name + "Row");
        label = Label(row, name + "Label");
        // The control is set to 400 by 60, and each item to 120 by 60 with 20 between items. So
        // three items and two gaps come to 3 × 120 + 2 × 20 = 400, and eleven items come to 1,520.
        var go = UIChild(row, name);
        ((RectTransform)go.transform).sizeDelta = new Vector2(400f, 60f);
        var slider = go.AddComponent<SliderSelectControl>();
        slider.rectTransform = (RectTransform)go.transform;
        var strip = UIChild(go, "Slider", typeof(HorizontalLayoutGroup));
        slider.slider = (RectTransform)strip.transform;
        slider.horizontalLayoutGroup = strip.GetComponent<HorizontalLayoutGroup>();
        slider.horizontalLayoutGroup.spacing = 20f;
        // Items are named Item0 upward, each with a Label child, and are added to content in
        // order, so content[i] is Item i. A count of zero leaves content empty.
        slider.content = new List<RectTransform>();
        for (int i = 0; i < count; i++)
        {
            var item = UIChild(strip, "Item" + i);
            ((RectTransform)item.transform).sizeDelta = new Vector2(120f, 60f);
            Label(item, "Label");
            slider.content.Add((RectTransform)item.transform);
        }
        slider.scrollSpeed = 10f;
        slider.unselectedSizeMultiplier = 0.75f;
        slider.areArrowsVisible = true;
        var arrows = UIChild(go, "ArrowButton", typeof(Image), typeof(Button), typeof(CanvasGroup));
        slider.arrowButton = arrows.GetComponent<Button>();
        slider.arrowButtonCanvasGroup = arrows.GetComponent<CanvasGroup>();
        // The event is created here because callers add listeners to it right after this returns,
        // and AddListener on a null event would throw a NullReferenceException.
        slider.currentSelectionDidChange = new UnityEvent();
        return slider;
    }

    static void BuildOptions(GameObject root)
    {
        var options = Screen<OptionsScreen>(root, "OptionsScreen");
        options.isUGUINavigationEnabled = true;
        // Its animator starts switched off, so the screen manager leaves its children on until it is first shown: the
        // main menu fills its sliders from the save before that, and finds their labels only while they are active.
        options.animator.enabled = false;
        // The scroll view holds Viewport, which holds ButtonContainer, and every option row and
        // button below is a child of that container.
        var scroll = UIChild(options.gameObject, "OptionsScrollView", typeof(ScrollRect));
        options.optionsScrollView = scroll.GetComponent<ScrollRect>();
        var viewport = UIChild(scroll, "Viewport");
        options.optionsScrollViewport = (RectTransform)viewport.transform;
        var buttons = UIChild(viewport, "ButtonContainer");
        options.buttonContainer = (RectTransform)buttons.transform;

        // The counts fix how many items each slider is built with: for example, a single item for
        // screen resolution and eleven, Item0 to Item10, for each volume slider.
        options.screenResolutionSlider = OptionSlider(buttons, "ScreenResolution", 1, out options.screenResolutionLabel);
        options.graphicsQualitySlider = OptionSlider(buttons, "GraphicsQuality", 3, out options.graphicsQualityLabel);
        options.runInWindowedModeSlider = OptionSlider(buttons, "RunInWindowedMode", 2, out options.runInWindowedModeLabel);
        options.sfxVolumeSlider = OptionSlider(buttons, "SfxVolume", 11, out options.sfxVolumeLabel);
        // All three volume sliders share the one VolumeSliderSelectionChanged handler.
        options.sfxVolumeSlider.currentSelectionDidChange.AddListener(options.VolumeSliderSelectionChanged);
        options.musicVolumeSlider = OptionSlider(buttons, "MusicVolume", 11, out options.musicVolumeLabel);
        options.musicVolumeSlider.currentSelectionDidChange.AddListener(options.VolumeSliderSelectionChanged);
        options.voiceCommsVolumeSlider = OptionSlider(buttons, "VoiceCommsVolume", 11, out options.voiceCommsVolumeLabel);
        options.voiceCommsVolumeSlider.currentSelectionDidChange.AddListener(options.VolumeSliderSelectionChanged);
        options.crossPlatformPlayTypeSlider = OptionSlider(buttons, "CrossPlatformPlayType", 3, out options.crossPlatformPlayTypeLabel);
        options.matchmakingRegionSlider = OptionSlider(buttons, "MatchmakingRegion", 13, out options.matchmakingRegionLabel);

        options.viewCreditsButton = LabelledButton(buttons, "ViewCreditsButton");
        options.viewCreditsButton.onClick.AddListener(options.ShowCreditsButtonPressed);
        options.resetCrossPlatformBlockListButton = LabelledButton(buttons, "ResetCrossPlatformBlockListButton");
        options.resetCrossPlatformBlockListButton.onClick.AddListener(options.ResetCrossPlatformBlockListButtonPressed);
        options.resetSaveGameButton = LabelledButton(buttons, "ResetSaveGameButton");
        options.resetSaveGameButton.onClick.AddListener(options.ResetSaveGameButtonPressed);
        options.footerBackPrompt = FooterPrompt(options.gameObject, "FooterBackPrompt");
        options.footerSelectPrompt = FooterPrompt(options.gameObject, "FooterSelectPrompt");

        // Down the page; the voice row is hidden where voice chat is not supported, so the chain passes it by.
        Column(options.screenResolutionSlider.arrowButton, options.graphicsQualitySlider.arrowButton, options.runInWindowedModeSlider.arrowButton,
            options.sfxVolumeSlider.arrowButton, options.musicVolumeSlider.arrowButton, options.crossPlatformPlayTypeSlider.arrowButton,
            options.matchmakingRegionSlider.arrowButton, options.viewCreditsButton, options.resetCrossPlatformBlockListButton, options.resetSaveGameButton);
    }

    static void BuildCustomRaceSetup(GameObject root)
    {
        var setup = Screen<CustomRaceSetupScreen>(root, "CustomRaceSetupScreen");
        setup.isUGUINavigationEnabled = true;
        var go = setup.gameObject;
        setup.footerSelectPrompt = FooterPrompt(go, "FooterSelectPrompt");
        setup.footerBackPrompt = FooterPrompt(go, "FooterBackPrompt");
        // A track item per track of the game, showing its icon and its name on a backing image.
        setup.raceTrackSlider = OptionSlider(go, "RaceTrack", TrailsSettings.game.allTracks.Count, out setup.raceTrackLabel);
        foreach (var item in setup.raceTrackSlider.content)
        {
            // On top of the Label that OptionSlider gave it, each track item gets an Image on
            // itself and a TextBg image child.
            item.gameObject.AddComponent<Image>();
            UIChild(item.gameObject, "TextBg", typeof(Image));
        }
        setup.raceTrackTypeSlider = OptionSlider(go, "RaceTrackType", 4, out setup.raceTrackTypeLabel);
        setup.gameModeSlider = OptionSlider(go, "GameMode", 3, out setup.gameModeLabel);
        // One to nine laps, then endless.
        setup.numOfLapsSlider = OptionSlider(go, "NumOfLaps", 10, out setup.numOfLapsLabel);
        setup.aiDriversSlider = OptionSlider(go, "AIDrivers", 4, out setup.aiDriversLabel);
        setup.numOfLocalPlayersLabel = Label(go, "NumOfLocalPlayersLabel");
        // Only the five arrow buttons are chained, top to bottom. The local players label is not a
        // Selectable and stays out of the chain.
        Column(setup.raceTrackSlider.arrowButton, setup.raceTrackTypeSlider.arrowButton, setup.gameModeSlider.arrowButton,
            setup.numOfLapsSlider.arrowButton, setup.aiDriversSlider.arrowButton);
    }

    // Character select: a slider per local player (the platform's most), each a card per character.
    static void BuildCharacterSelect(GameObject root)
    {
        var select = Screen<CharacterSelectScreen>(root, "CharacterSelectScreen");
        var go = select.gameObject;
        select.footerBackPrompt = FooterPrompt(go, "FooterBackPrompt");
        select.footerSelectPrompt = FooterPrompt(go, "FooterSelectPrompt");
        select.footerMovePrompt = FooterPrompt(go, "FooterMovePrompt");
        select.footerChangeGripPrompt = FooterPrompt(go, "FooterChangeGripPrompt");
        select.footerChangeTeamPrompt = FooterPrompt(go, "FooterChangeTeamPrompt");
        // Four sliders, CharacterSlider1 to CharacterSlider4, are built the same way. No Column or
        // Row links them, and isUGUINavigationEnabled is left unset here.
        select.characterSliders = new CharacterSelectSlider[4];
        for (int i = 0; i < select.characterSliders.Length; i++)
            select.characterSliders[i] = CharacterSlider(go, "CharacterSlider" + (i + 1));
    }

    static CharacterSelectSlider CharacterSlider(GameObject parent, string name)
    {
        // One item is built per character profile, and the row label from OptionSlider becomes the
        // join label.
        var sliderSelect = OptionSlider(parent, name, TrailsSettings.game.characterProfiles.Length, out var joinLabel);
        var row = sliderSelect.transform.parent.gameObject;
        // The CharacterSelectSlider goes on the row, not on the control, so the divider, team
        // label and player counter made next sit beside the control.
        var slider = row.AddComponent<CharacterSelectSlider>();
        slider.sliderSelectControl = sliderSelect;
        slider.arrowButton = sliderSelect.arrowButton;
        slider.joinLabel = joinLabel;
        slider.divider = UIImage(row, "Divider");
        slider.teamLabelBg = UIImage(row, "TeamLabelBg");
        slider.teamLabel = Label(row, "TeamLabel");

        // The counter is built like a screen: its CanvasGroup and Animator come with the object
        // and are handed to it by hand.
        var counter = UIChild(row, "PlayerCounter", typeof(CanvasGroup), typeof(Animator), typeof(PlayerCounter)).GetComponent<PlayerCounter>();
        counter.canvasGroup = counter.GetComponent<CanvasGroup>();
        counter.animator = counter.GetComponent<Animator>();
        counter.profileNameBg = UIImage(counter.gameObject, "ProfileNameBg");
        counter.profileNameLabel = Label(counter.gameObject, "ProfileNameLabel");
        counter.profileNameLabelFull = Label(counter.gameObject, "ProfileNameLabelFull");
        counter.characterIcon = UIImage(counter.gameObject, "CharacterIcon");
        counter.button = UIChild(counter.gameObject, "Button", typeof(Image), typeof(Button)).GetComponent<Button>();
        slider.playerCounter = counter;

        // Each item a card: the wrapper the screen slides away, and under it the art, name, descriptor and three rated stats.
        foreach (var item in sliderSelect.content)
        {
            var portrait = item.gameObject.AddComponent<CharacterSelectPortrait>();
            // The card is built under OffsetContainer, not on the item itself, so the container
            // can move while the item stays where the strip put it. The item's own Label from
            // OptionSlider stays outside the container.
            portrait.offsetContainer = (RectTransform)UIChild(item.gameObject, "OffsetContainer").transform;
            var card = portrait.offsetContainer.gameObject;
            portrait.characterInfoCard = UIImage(card, "CharacterInfoCard");
            portrait.characterNameLabel = Label(card, "CharacterNameLabel");
            portrait.characterInfoStatsTitle = Label(card, "CharacterInfoStatsTitle");
            portrait.raceCarStatsLabel0 = Label(card, "RaceCarStatsLabel0");
            portrait.raceCarStatsLabel1 = Label(card, "RaceCarStatsLabel1");
            portrait.raceCarStatsLabel2 = Label(card, "RaceCarStatsLabel2");
            // Three rows of five stars give fifteen star images per card. With four sliders and,
            // for example, 6 profiles, that is 24 cards and 360 stars.
            portrait.statsStars0 = Stars(card, "StatsStars0");
            portrait.statsStars1 = Stars(card, "StatsStars1");
            portrait.statsStars2 = Stars(card, "StatsStars2");
        }
        return slider;
    }

    static Image[] Stars(GameObject parent, string name)
    {
        // Star0 to Star4 are made as children of one row object and returned in order, so index 0
        // is the first star.
        var row = UIChild(parent, name);
        var stars = new Image[5];
        for (int i = 0; i < stars.Length; i++) stars[i] = UIImage(row, "Star" + i);
        return stars;
    }
}
