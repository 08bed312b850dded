// The package stand-ins as the game's scripts use them: menu input through the persistent EventSystem, refill boxes
// placed on a generated track surface, UI texts converted to TextMeshPro, and the AI's tasks run by the tree runner.
using System.Linq;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;
using Calnelia.Trails.Ai.Navigation;
using InControl;
using NodeCanvas.BehaviourTrees;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class PackageTests : GameTest
{
    [Fact]
    public void MenuInputReachesTheSelectedButtonAndThePersistentObjectsSurviveLoads()
    {
        // The persistent scenes as the boot loads them; the EventSystem, with the UI actions, is in LoadingUI.
        foreach (var scene in new[] { "PersistentObjects", "PlatformService", "TrailsSettings", "LoadingUI" })
            SceneManager.LoadScene(scene, LoadSceneMode.Additive);
        // The Menu scene is built from code: two buttons with Button1 placed 100 units below
        // Button0, so navigating down from Button0 selects Button1 by position.
        Engine.RegisterScene("Menu", () =>
        {
            for (int i = 0; i < 2; i++)
                new GameObject("Button" + i, typeof(Image), typeof(Button)).transform.localPosition = new Vector3(0, -100 * i, 0);
        });
        SceneManager.LoadScene("Menu", LoadSceneMode.Additive);
        var buttons = new[] { GameObject.Find("Button0"), GameObject.Find("Button1") };
        int clicks = 0;
        buttons[1].GetComponent<Button>().onClick.AddListener(() => clicks++);
        // Selecting Button0 first gives the pad's navigation a starting point; otherwise DPadDown
        // would have nothing to move from.
        PersistentObjects.eventSystem.SetSelectedGameObject(buttons[0]);
        var pad = new InputDevice("Pad 1");
        InputManager.AttachDevice(pad);
        Engine.Step();

        Tap(pad, InputControlType.DPadDown);
        Assert.Same(buttons[1], PersistentObjects.eventSystem.currentSelectedGameObject);
        Tap(pad, InputControlType.Action1);
        Assert.Equal(1, clicks);
        Assert.NotNull(PersistentObjects.inputModule);

        // A single (non-additive) load unloads Menu and the other loaded scenes. The persistent
        // instance and its EventSystem must outlive it, while Button0 is destroyed, so Unity's
        // overloaded bool reads false for it.
        SceneManager.LoadScene("Start");
        Engine.Step();
        Assert.True(PersistentObjects.instance);
        Assert.True(PersistentObjects.eventSystem);
        Assert.False(buttons[0]);
    }

    /// <summary>
    /// Holds the control for one step and releases it for the next, so the press and the release
    /// each land on their own frame.
    /// </summary>
    static void Tap(InputDevice pad, InputControlType control)
    {
        pad.SetControl(control, 1f);
        Engine.Step();
        pad.SetControl(control, 0f);
        Engine.Step();
    }

    [Fact]
    public void RefillBoxesArePlacedOnTheGeneratedTrackSurface()
    {
        var track = new GameObject("Track");
        var path = CurvySpline.Create();
        // A closed 100 by 100 square loop on the ground plane. The linear cross-section runs from
        // -6 to 6, so the extrusion is a flat ribbon 12 units wide around the loop.
        path.Closed = true;
        path.Add(new Vector3(0, 0, 0), new Vector3(100, 0, 0), new Vector3(100, 0, 100), new Vector3(0, 0, 100));
        var cross = CurvySpline.Create();
        cross.Interpolation = CurvyInterpolation.Linear;
        cross.Add(new Vector3(-6, 0, 0), new Vector3(6, 0, 0));
        var generator = CurvyGenerator.Create();
        generator.transform.SetParent(track.transform);
        var input = generator.AddModule<InputSplinePath>();
        input.Spline = path;
        var shape = generator.AddModule<InputSplineShape>();
        shape.Shape = cross;
        var extrusion = generator.AddModule<BuildShapeExtrusion>();
        var volumeMesh = generator.AddModule<BuildVolumeMesh>();
        var createMesh = generator.AddModule<CreateMesh>();
        // The mesh goes on the TrackSurface layer so the raycasts below can mask for it alone.
        createMesh.Layer = LayerMask.NameToLayer("TrackSurface");
        // Path and cross feed the extrusion, whose volume becomes a mesh and then an object;
        // Refresh builds it before the spawner looks for the surface.
        input.OutPath.LinkTo(extrusion.InPath);
        shape.OutShape.LinkTo(extrusion.InCross);
        extrusion.OutVolume.LinkTo(volumeMesh.InVolume);
        volumeMesh.OutVMesh.LinkTo(createMesh.InVMeshArray);
        generator.Refresh();

        var prefab = Engine.BuildAsset(() => new GameObject("PaintRefill", typeof(VolumeController)) { tag = "RuntimeControllers" });
        // With the track inactive, the spawner's Awake and OnEnable wait until reactivation, so
        // the cache size and prefab are set before it places boxes.
        track.SetActive(false);
        var spawner = track.AddComponent<PaintRefillSpawner>();
        spawner.maxNumOfPaintRefillsInCache = 6;
        spawner.paintRefillPrefab = prefab.GetComponent<VolumeController>();
        track.SetActive(true);
        Engine.Step();

        Assert.Equal(6, spawner.paintRefillBoxes.Count);
        foreach (var box in spawner.paintRefillBoxes)
        {
            // A ray from 5 units above, 10 units long, hits the surface within 5 units either
            // side, and the box's height must match the hit to 2 decimals.
            Assert.True(Physics.Raycast(box.transform.position + Vector3.up * 5f, Vector3.down, out var hit, 10f, 1 << createMesh.Layer));
            Assert.Equal(hit.point.y, box.transform.position.y, 2);
        }
        // At least two different positions, so the six boxes are spread out and not all at one
        // spot.
        Assert.True(spawner.paintRefillBoxes.Select(b => b.transform.position).Distinct().Count() > 1);
    }

    [Fact]
    public void UiTextsBecomeTextMeshProTextsWithTheirValues()
    {
        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(TextToTextMesh));
        var font = ScriptableObject.CreateInstance<TMP_FontAsset>();
        canvas.GetComponent<TextToTextMesh>().textMeshFont = font;
        var label = new GameObject("Label", typeof(Text));
        label.transform.SetParent(canvas.transform);
        var text = label.GetComponent<Text>();
        // The rich-text tags are not counted, leaving "Lap 2": L, a, p, space and 2 make 5
        // characters.
        text.text = "<color=#ff0000>Lap</color> 2";
        text.color = Color.green;
        // UpperRight is expected to arrive as TopRight.
        text.alignment = TextAnchor.UpperRight;

        canvas.GetComponent<TextToTextMesh>().replaceTextComponents();

        Assert.Null(label.GetComponent<Text>());
        var tmp = label.GetComponent<TextMeshProUGUI>();
        Assert.Equal("<color=#ff0000>Lap</color> 2", tmp.text);
        Assert.Equal(5, tmp.textInfo.characterCount);
        Assert.Equal(Color.green, tmp.color);
        Assert.Equal(TextAlignmentOptions.TopRight, tmp.alignment);
        Assert.Same(font, tmp.font);
    }

    [Fact]
    public void TheTreeRunnerTicksTheGamesTasksOnTheCar()
    {
        // Resources.Load reads the tree from a Data folder beside the test binaries; the path is
        // cleared at the end.
        Resources.assetsPath = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Data");
        var car = new GameObject("Car");
        // The car stays inactive while its components are added, so the runner has its tree before
        // it starts.
        car.SetActive(false);
        car.AddComponent<RaceCar>();
        var painting = car.AddComponent<RaceCarPainting>();
        // Painting is disabled so only the test changes the paint remaining.
        painting.enabled = false;
        var runner = car.AddComponent<BehaviourTreeOwner>();
        runner.behaviour = Resources.Load<BehaviourTree>("PaintPolicyTree");
        car.SetActive(true);
        var corridor = new CorridorPortal();
        // The tree reaches the corridor through the blackboard key "corridor".
        runner.blackboard.SetValue("corridor", corridor);

        // A full tank (1) should pick Route0; an empty one (0) should pick Route1.
        painting.currentPaintRemaining = 1f;
        Engine.Step();
        Assert.Equal(NavigationPolicy.Route0, corridor.targetPolicy);
        painting.currentPaintRemaining = 0f;
        Engine.Step();
        Assert.Equal(NavigationPolicy.Route1, corridor.targetPolicy);
        Resources.assetsPath = null;
    }
}
