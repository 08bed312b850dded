// The scenes of each track, named by its settings in Assets/Tracks: the gameplay scene holds the TrackContainer with the
// track's settings; the frontend scene the FrontendWorldCamera the title screen animates; cosmetics, audio and lighting
// scenes hold nothing the code looks up.
using System.IO;
using System.Text.Json;
using UnityEngine;

public static partial class Scenes
{
    static void RegisterTrackScenes()
    {
        var folder = Path.Combine(Resources.assetsPath, "Tracks");
        if (!Directory.Exists(folder)) return;
        foreach (var file in Directory.GetFiles(folder, "*.json"))
        {
            string trackName = Path.GetFileNameWithoutExtension(file);
            using var doc = JsonDocument.Parse(File.ReadAllText(file));
            var json = doc.RootElement;
            Engine.RegisterScene(json.GetProperty("gameplayScene").GetString(), () => BuildTrackGameplay(trackName));
            foreach (var scene in json.GetProperty("frontendScenes").EnumerateArray()) Engine.RegisterScene(scene.GetString(), BuildTrackFrontend);
            foreach (var scene in json.GetProperty("cosmeticScenes").EnumerateArray()) Engine.RegisterScene(scene.GetString(), () => { });
            foreach (var scene in json.GetProperty("audioScenes").EnumerateArray()) Engine.RegisterScene(scene.GetString(), () => { });
            Engine.RegisterScene(json.GetProperty("lightingScene").GetString(), () => new GameObject("Directional Light", typeof(Light)));
        }
    }

    static void BuildTrackGameplay(string trackName)
    {
        var track = new GameObject("TrackContainer", typeof(TrackContainer)).GetComponent<TrackContainer>();
        track.trackSettings = Resources.Load<TrackSettings>(trackName);
        track.startingGrid = BuildStartingGrid(track.gameObject, "StartingGrid", false);
        track.startingGridReverse = BuildStartingGrid(track.gameObject, "StartingGridReverse", true);
    }

    // A starting grid with its start positions laid out in rows, as the editor lays them out on the track: a plain
    // stand-in until the track itself is generated.
    static StartingGrid BuildStartingGrid(GameObject parent, string name, bool isReverseFacing)
    {
        var grid = Child(parent, name, typeof(StartingGrid)).GetComponent<StartingGrid>();
        grid.numOfRaceCarPositions = 16;
        grid.numOfCarsInARow = 4;
        grid.gridWidth = 0.8f;
        grid.spaceBetweenRows = 8f;
        grid.startPositionsHeightAboveTrackSurface = 0.2f;
        grid.bannerHeightAboveTrackSurface = 20f;
        grid.isReverseFacing = isReverseFacing;
        if (isReverseFacing) grid.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        grid.startPositionContainer = Child(grid.gameObject, "StartPositions").transform;
        grid.startingPositions = new Transform[grid.numOfRaceCarPositions];
        for (int i = 0; i < grid.numOfRaceCarPositions; i++)
        {
            var position = Child(grid.startPositionContainer.gameObject, "StartPosition" + i).transform;
            int row = i / grid.numOfCarsInARow, column = i % grid.numOfCarsInARow;
            position.localPosition = new Vector3((column - (grid.numOfCarsInARow - 1) * 0.5f) * 4f, grid.startPositionsHeightAboveTrackSurface, -row * grid.spaceBetweenRows);
            grid.startingPositions[i] = position;
        }
        return grid;
    }

    static void BuildTrackFrontend()
    {
        var camera = new GameObject("FrontendWorldCamera", typeof(Camera), typeof(Animator), typeof(FrontendWorldCamera));
        camera.GetComponent<FrontendWorldCamera>().worldCamera = camera.GetComponent<Camera>();
    }
}
