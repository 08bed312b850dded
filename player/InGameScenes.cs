// The race's UI: scene "InGameUI" (the in-race screens on their canvas: the track intro and the race screen) and the
// camera prefabs the settings name ("ChaseCamera" and "TrackIntroCamera" in ChaseCameraSettings, "ChaseCameraUI" and its
// split-screen forms in ChaseCameraUISettings), each the components and references the code looks up.
using System.Collections.Generic;
using Calnelia.ScreenEffects;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void BuildInGameUI()
    {
        var root = new GameObject("InGameUI", typeof(RectTransform), typeof(Canvas));

        var intro = Screen<TrackIntroScreen>(root, "TrackIntroScreen");
        var go = intro.gameObject;
        intro.welcomeLabel = Label(go, "WelcomeLabel");
        intro.trackNameLabel = Label(go, "TrackNameLabel");
        intro.trackIcon = UIImage(go, "TrackIcon");
        intro.gameModeLabel = Label(go, "GameModeLabel");
        intro.musicInfoLabel = Label(go, "MusicInfoLabel");
        intro.nextButton = LabelledButton(go, "NextButton");
        intro.nextButton.onClick.AddListener(intro.NextButtonPressed);
        intro.isUGUINavigationEnabled = true;

        Screen<InGameScreen>(root, "InGameScreen");
        BuildRaceScreens(root);
        BuildTournamentInGame(root);
        BuildLevelUp(root);
    }

    // The chase camera: the offset the camera follows the car with, the animated offset of its intro under it, and the
    // world camera with its lens effects and speed lines.
    static GameObject BuildChaseCameraPrefab()
    {
        var go = new GameObject("ChaseCamera", typeof(ChaseCamera));
        var chaseCamera = go.GetComponent<ChaseCamera>();
        chaseCamera.worldCameraWorldOffset = Child(go, "WorldCameraWorldOffset").transform;
        var animationOffset = Child(chaseCamera.worldCameraWorldOffset.gameObject, "WorldCameraAnimationOffset", typeof(Animator));
        chaseCamera.worldCameraAnimationOffset = animationOffset.GetComponent<Animator>();
        chaseCamera.introAnimationClip = new AnimationClip { name = "ChaseCameraIntro" };
        var world = Child(animationOffset, "ChaseCameraWorld", typeof(Camera), typeof(TrailsAberrations), typeof(ChaseCameraWorld)).GetComponent<ChaseCameraWorld>();
        world.chaseCamera = chaseCamera;
        world.worldCamera = world.GetComponent<Camera>();
        AddCameraEffects(world.gameObject);
        world.speedLinesL = Child(world.gameObject, "SpeedLinesL", typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        world.speedLinesR = Child(world.gameObject, "SpeedLinesR", typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        chaseCamera.chaseCameraWorld = world;
        return go;
    }

    // The fly-over camera of the track intro; the track gives its animation.
    static GameObject BuildTrackIntroCameraPrefab()
    {
        var go = new GameObject("TrackIntroCamera", typeof(Animator), typeof(Camera), typeof(TrackIntroCamera));
        var introCamera = go.GetComponent<TrackIntroCamera>();
        introCamera.animator = go.GetComponent<Animator>();
        introCamera.cameraRef = go.GetComponent<Camera>();
        return go;
    }

    // A chase camera's HUD: its canvas, and the panels the race shows on it.
    static GameObject BuildChaseCameraUIPrefab(string name)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Canvas), typeof(ChaseCameraUI));
        var ui = go.GetComponent<ChaseCameraUI>();
        ui.canvas = go.GetComponent<Canvas>();
        ui.panels = new List<CameraPanelBase>();
        AddChaseCameraPanels(ui);
        return go;
    }
}
