// The HUD on a chase camera's canvas (the ChaseCameraUI prefabs): the three panels ChaseCameraUI switches between by
// state (countdown, mid-race, waiting for the end of the race) and on the mid-race panel the widgets, each with the
// references its code looks up; and the prefabs the widgets clone (name tag, rear indicator, points row).
using System;
using Calnelia.ImageEffects;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CinematicEffects;
using UnityStandardAssets.ImageEffects;

public static partial class Scenes
{
    /// <summary>
    /// The canvas is sized to 1920 by 1080. The panels are added in list order countdown (0),
    /// mid-race (1), waiting for the end of the race (2).
    /// </summary>
    static void AddChaseCameraPanels(ChaseCameraUI ui)
    {
        ((RectTransform)ui.transform).sizeDelta = new Vector2(1920f, 1080f);
        ui.panels.Add(CountdownPanel(ui));
        ui.panels.Add(MidRacePanel(ui));
        ui.panels.Add(WaitingForEndOfRacePanel(ui));
    }

    /// <summary>
    /// Every panel object gets a CanvasGroup and an Animator, then the extra component types in the
    /// order given, and only after those the panel component T. parentCameraUI links the panel back
    /// to the HUD that holds it.
    /// </summary>
    static T Panel<T>(ChaseCameraUI ui, string name, params Type[] components) where T : CameraPanelBase
    {
        var go = UIChild(ui.gameObject, name, typeof(CanvasGroup), typeof(Animator));
        foreach (var c in components) go.AddComponent(c);
        var panel = go.AddComponent<T>();
        panel.parentCameraUI = ui;
        return panel;
    }

    /// <summary>
    /// The widget's own object carries the CanvasGroup stored in widget.canvasGroup, and
    /// parentPanel points back at the panel it was built under.
    /// </summary>
    static T Widget<T>(CameraPanelBase panel, string name) where T : ChaseCameraWidgetBase
    {
        var go = UIChild(panel.gameObject, name, typeof(CanvasGroup));
        var widget = go.AddComponent<T>();
        widget.parentPanel = panel;
        widget.canvasGroup = go.GetComponent<CanvasGroup>();
        return widget;
    }

    // The chase camera's image effects, which its quality manager switches by the quality level, and the track's settings
    // for them.
    static void AddCameraEffects(GameObject camera)
    {
        // Thirteen component types are added in array order, with CameraQualityManager last.
        // DepthOfField and Bloom are taken from CinematicEffects and MotionBlur from ImageEffects,
        // as written with their namespaces.
        foreach (var effect in new[] { typeof(EdgeDetection), typeof(EdgeDetailOutliner), typeof(ScreenOverlay), typeof(AmbientOcclusion),
            typeof(SunShafts), typeof(LensAberrations), typeof(UnityStandardAssets.CinematicEffects.DepthOfField),
            typeof(UnityStandardAssets.CinematicEffects.Bloom), typeof(VignetteAndChromaticAberration), typeof(UnityStandardAssets.ImageEffects.MotionBlur),
            typeof(PostProcessingController), typeof(CameraLevelProperties), typeof(CameraQualityManager) })
            camera.AddComponent(effect);
    }

    // 3, 2, 1, GO on a canvas of its own, played by the panel's animator.
    static CameraPanelBase CountdownPanel(ChaseCameraUI ui)
    {
        // Only the countdown panel passes Canvas, so it is the one panel with a canvas of its own;
        // panel.canvas refers to that component.
        var panel = Panel<CountdownCameraPanel>(ui, "CountdownCameraPanel", typeof(Canvas));
        panel.canvas = panel.GetComponent<Canvas>();
        // An empty clip with only a name and a length of 4 is set here.
        panel.countdownAnimationClip = new AnimationClip { name = "Countdown", length = 4f };
        // Loaded from Resources as fx_ui_countdown_3, _2, _1 and _go, in the same order as the
        // labels below; a name with no resource leaves a null entry.
        panel.countdownEffects = Array.ConvertAll(new[] { "3", "2", "1", "go" }, n => Resources.Load<EffectConfig>("fx_ui_countdown_" + n));
        var container = UIChild(panel.gameObject, "CountdownContainer");
        panel.countdownContainer = container.transform;
        // Labels Countdown3Label, Countdown2Label, Countdown1Label and CountdownGOLabel; index i
        // here matches index i of countdownEffects.
        panel.countdownLabels = Array.ConvertAll(new[] { "3", "2", "1", "GO" }, n => Label(container, "Countdown" + n + "Label"));
        // An empty array, not null, so any loop over this panel's widgets finds none.
        panel.widgets = new ChaseCameraWidgetBase[0];
        return panel;
    }

    static CameraPanelBase MidRacePanel(ChaseCameraUI ui)
    {
        var panel = Panel<MidRaceCameraPanel>(ui, "MidRaceCameraPanel");
        // The tag prefab is its own root object, outside the HUD hierarchy; the panel only holds a
        // reference to it.
        panel.raceCarWidgetPrefab = RaceCarWidgetPrefab();

        var boost = Widget<BoostLevelWidget>(panel, "BoostLevelWidget");
        // The bar's images and label are children of ShakeContainer, so moving that RectTransform
        // moves them together; the tutorial animator is added to the widget object and sits
        // outside it.
        var shake = UIChild(boost.gameObject, "ShakeContainer");
        boost.shakeContainer = (RectTransform)shake.transform;
        boost.bgImage = UIImage(shake, "Bg");
        boost.fillImage = UIImage(shake, "Fill");
        boost.boostIcon = UIImage(shake, "BoostIcon");
        boost.boostLevelLabel = Label(shake, "BoostLevelLabel");
        boost.tutorialAnimator = UIAnimator(boost.gameObject, "Tutorial");

        var trail = Widget<TrailBarWidget>(panel, "TrailBarWidget");
        // The trail bar follows the same layout as the boost bar: every bar part sits under its
        // own ShakeContainer, and both tutorial animators sit outside it.
        var bar = UIChild(trail.gameObject, "ShakeContainer");
        trail.shakeContainer = (RectTransform)bar.transform;
        // All three backgrounds (normal, time trial, tutorial) are built as separate images.
        trail.trailBarBg = UIImage(bar, "TrailBarBg");
        trail.trailBarBgTimeTrial = UIImage(bar, "TrailBarBgTimeTrial");
        trail.trailBarBgTutorial = UIImage(bar, "TrailBarBgTutorial");
        trail.trailBarFg = UIImage(bar, "TrailBarFg");
        trail.trailBarNotches = UIImage(bar, "TrailBarNotches");
        trail.lockIcon = UIImage(bar, "LockIcon");
        trail.rechargingIconBg = UIImage(bar, "RechargingIconBg");
        trail.rechargingIcon = UIImage(bar, "RechargingIcon");
        trail.trailEnergyLabel = Label(bar, "TrailEnergyLabel");
        trail.tutorialAnimator = UIAnimator(trail.gameObject, "Tutorial");
        // Each tutorial label is a child of its own animator's object.
        trail.tutorialLabel = Label(trail.tutorialAnimator.gameObject, "TutorialLabel");
        trail.attackTutorialAnimator = UIAnimator(trail.gameObject, "AttackTutorial");
        trail.attackTutorialLabel = Label(trail.attackTutorialAnimator.gameObject, "AttackTutorialLabel");

        var lapCount = Widget<LapCountWidget>(panel, "LapCountWidget");
        lapCount.lapInfoLabel = Label(lapCount.gameObject, "LapInfoLabel");
        lapCount.lapLabel = Label(lapCount.gameObject, "LapLabel");

        var lapComplete = Widget<LapCompleteWidget>(panel, "LapCompleteWidget");
        lapComplete.lapContainerAnimator = UIAnimator(lapComplete.gameObject, "LapContainer");
        // Two pages sit under the LapContainer animator, each with a CanvasGroup stored on the
        // widget.
        var page0 = UIChild(lapComplete.lapContainerAnimator.gameObject, "Page0", typeof(CanvasGroup));
        lapComplete.page0Container = page0.GetComponent<CanvasGroup>();
        lapComplete.lapsRemainingCountLabel = Label(page0, "LapsRemainingCountLabel");
        lapComplete.lapsRemainingLabel = Label(page0, "LapsRemainingLabel");
        lapComplete.finalLapLabel = Label(page0, "FinalLapLabel");
        var page1 = UIChild(lapComplete.lapContainerAnimator.gameObject, "Page1", typeof(CanvasGroup));
        lapComplete.page1Container = page1.GetComponent<CanvasGroup>();
        lapComplete.versusLabel = Label(page1, "VersusLabel");
        // A score bar for each team a race can have.
        int teams = 6;
        // Three arrays of six that stay index-aligned: entry i of each is TeamScoreBg i,
        // TeamScoreFg i and TeamScoreLabel i, all on page 1.
        lapComplete.teamScoreBgs = new Image[teams];
        lapComplete.teamScoreFgs = new Image[teams];
        lapComplete.teamScoreLabels = new TextMeshProUGUI[teams];
        for (int i = 0; i < teams; i++)
        {
            lapComplete.teamScoreBgs[i] = UIImage(page1, "TeamScoreBg" + i);
            lapComplete.teamScoreFgs[i] = UIImage(page1, "TeamScoreFg" + i);
            lapComplete.teamScoreLabels[i] = Label(page1, "TeamScoreLabel" + i);
        }

        var position = Widget<RacePositionWidget>(panel, "RacePositionWidget");
        position.racePositionText = Label(position.gameObject, "RacePositionText");

        var points = Widget<RacePointsWidget>(panel, "RacePointsWidget");
        points.stashLabel = Label(points.gameObject, "StashLabel");
        points.pointsLabel = Label(points.gameObject, "PointsLabel");

        var earned = Widget<RacePointsEarnedWidget>(panel, "RacePointsEarnedWidget");
        // The row prefab is a separate root object; racePointsEarnedStack is an empty child
        // transform of the widget.
        earned.racePointsEarnedContainerPrefab = RacePointsEarnedContainerPrefab();
        earned.bgImage = UIImage(earned.gameObject, "Bg");
        earned.racePointsEarnedStack = UIChild(earned.gameObject, "RacePointsEarnedStack").transform;
        // The multiplier container is stored as an Animator, and its label is a child of that same
        // object.
        earned.multiplierContainer = UIAnimator(earned.gameObject, "MultiplierContainer");
        earned.multiplierLabel = Label(earned.multiplierContainer.gameObject, "MultiplierLabel");

        var wrongWay = Widget<WrongWayWidget>(panel, "WrongWayWidget");
        wrongWay.wrongWayLabel = Label(wrongWay.gameObject, "WrongWayLabel");

        var timeTrial = Widget<TimeTrialWidget>(panel, "TimeTrialWidget");
        timeTrial.raceTimeLabel = Label(timeTrial.gameObject, "RaceTimeLabel");

        var tutorial = Widget<TutorialWidget>(panel, "TutorialWidget");
        // Each prompt has its own CanvasGroup container holding its label.
        var paintPrompt = UIChild(tutorial.gameObject, "PaintPrompt", typeof(CanvasGroup));
        tutorial.paintPromptContainer = paintPrompt.GetComponent<CanvasGroup>();
        tutorial.paintPromptLabel = Label(paintPrompt, "PaintPromptLabel");
        var attackPrompt = UIChild(tutorial.gameObject, "PaintAttackPrompt", typeof(CanvasGroup));
        tutorial.paintAttackPromptContainer = attackPrompt.GetComponent<CanvasGroup>();
        tutorial.paintAttackPromptLabel = Label(attackPrompt, "PaintAttackPromptLabel");

        var rear = Widget<RearIndicatorWidget>(panel, "RearIndicatorWidget");
        // The indicator icon prefab is a separate root object as well.
        rear.indicatorPrefab = RearIndicatorIconPrefab();

        // Eleven widgets, each built above, in this order; one that is built but left out of this
        // array is not in panel.widgets.
        panel.widgets = new ChaseCameraWidgetBase[] { boost, trail, lapCount, lapComplete, position, points, earned, wrongWay, timeTrial, tutorial, rear };
        return panel;
    }

    // The player's card, score, finishing place and time once the car is over the line.
    static CameraPanelBase WaitingForEndOfRacePanel(ChaseCameraUI ui)
    {
        // Unlike the countdown panel, this one gets no Canvas of its own.
        var panel = Panel<WaitingForEndOfRaceCameraPanel>(ui, "WaitingForEndOfRaceCameraPanel");
        // The counter has the same parts as a lobby player row's counter (name background, short
        // and full name labels, character icon) but no Animator or Button.
        var counter = UIChild(panel.gameObject, "PlayerCounter", typeof(CanvasGroup), typeof(PlayerCounter)).GetComponent<PlayerCounter>();
        counter.canvasGroup = counter.GetComponent<CanvasGroup>();
        counter.profileNameBg = UIImage(counter.gameObject, "ProfileNameBg");
        counter.profileNameLabel = Label(counter.gameObject, "ProfileNameLabel");
        counter.profileNameLabelFull = Label(counter.gameObject, "ProfileNameLabelFull");
        counter.characterIcon = UIImage(counter.gameObject, "CharacterIcon");
        panel.playerCounter = counter;
        // Three stat slots, RaceStat0 to RaceStat2. Every slot's children are named TitleLabel and
        // Label, so only the parent tells them apart; both arrays stay index-aligned.
        panel.raceStatTitleLabels = new TextMeshProUGUI[3];
        panel.raceStatLabels = new TextMeshProUGUI[3];
        for (int i = 0; i < 3; i++)
        {
            var stat = UIChild(panel.gameObject, "RaceStat" + i);
            panel.raceStatTitleLabels[i] = Label(stat, "TitleLabel");
            panel.raceStatLabels[i] = Label(stat, "Label");
        }
        // No widgets on this panel either; the array is empty, not null.
        panel.widgets = new ChaseCameraWidgetBase[0];
        return panel;
    }

    // The tag over another car: its name and place, shown (through the container's group) while it is in view.
    static RaceCarWidget RaceCarWidgetPrefab()
    {
        // The root has a CanvasGroup of its own, but widget.canvasGroup is set to the container's
        // group.
        var go = new GameObject("RaceCarWidget", typeof(RectTransform), typeof(CanvasGroup));
        var widget = go.AddComponent<RaceCarWidget>();
        var container = UIChild(go, "RaceCarInfoContainer", typeof(CanvasGroup));
        widget.raceCarInfoContainer = (RectTransform)container.transform;
        // The container's group, not the root's, is the one stored on the widget.
        widget.canvasGroup = container.GetComponent<CanvasGroup>();
        widget.playerNameBg = UIImage(container, "PlayerNameBg");
        widget.positionTextBg = UIImage(container, "PositionTextBg");
        widget.characterIcon = UIImage(container, "CharacterIcon");
        widget.playerNameText = Label(container, "PlayerNameText");
        widget.positionText = Label(container, "PositionText");
        return widget;
    }

    // The arrow at the screen's edge pointing at a car close behind.
    static RearIndicatorIcon RearIndicatorIconPrefab()
    {
        // The Image is on the root itself; no references are assigned on RearIndicatorIcon here.
        var go = new GameObject("RearIndicatorIcon", typeof(RectTransform), typeof(CanvasGroup), typeof(Image));
        return go.AddComponent<RearIndicatorIcon>();
    }

    // One row of the points feed: the combo's label and the line that crosses it out when it is cancelled.
    static RacePointsEarnedContainer RacePointsEarnedContainerPrefab()
    {
        var go = new GameObject("RacePointsEarnedContainer", typeof(RectTransform), typeof(CanvasGroup));
        var row = go.AddComponent<RacePointsEarnedContainer>();
        // This row keeps its root's CanvasGroup, unlike the car tag.
        row.canvasGroup = go.GetComponent<CanvasGroup>();
        row.label = Label(go, "Label");
        // A child image named CrossedOutLine, beside the label.
        row.crossedOutLine = UIImage(go, "CrossedOutLine");
        return row;
    }
}
