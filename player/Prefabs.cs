// The prefabs the settings name ("TrailsPlayerController" and "RaceCar" in NetworkingSettings): plain stand-ins of the
// prefab files, each the components and references the code looks up.
using UnityEngine;

public static partial class Scenes
{
    // The player controller: the controller and the parts it holds, each pointing back at its owner, with its network sync.
    public static GameObject BuildPlayerControllerPrefab()
    {
        var go = new GameObject("TrailsPlayerController", typeof(PhotonView), typeof(TrailsPlayerStateNetworkSync), typeof(TrailsPlayerState),
            typeof(TrailsPlayerInput), typeof(TrailsPlayerSaveData), typeof(TrailsPlayerStats), typeof(TrailsPlayerRaceScoring),
            typeof(TrailsPlayerLinkedResources), typeof(TrailsPlayerController));
        var controller = go.GetComponent<TrailsPlayerController>();
        controller.state = go.GetComponent<TrailsPlayerState>();
        controller.input = go.GetComponent<TrailsPlayerInput>();
        controller.saveData = go.GetComponent<TrailsPlayerSaveData>();
        controller.stats = go.GetComponent<TrailsPlayerStats>();
        controller.scoring = go.GetComponent<TrailsPlayerRaceScoring>();
        controller.linkedResources = go.GetComponent<TrailsPlayerLinkedResources>();
        controller.state.owner = controller;
        controller.input.owner = controller;
        controller.saveData.owner = controller;
        controller.stats.owner = controller;
        controller.scoring.owner = controller;
        controller.linkedResources.owner = controller;
        var sync = go.GetComponent<TrailsPlayerStateNetworkSync>();
        controller.state.networkSync = sync;
        sync.owner = controller.state;
        sync.photonView = go.GetComponent<PhotonView>();
        return go;
    }

    // The race car: the root with its rigidbody and every part (the car finds them itself), the body collider on the
    // "RaceCar" layer, and the cosmetics child.
    public static GameObject BuildRaceCarPrefab()
    {
        var go = new GameObject("RaceCar", typeof(Rigidbody), typeof(PhotonView), typeof(RaceCar), typeof(RaceCarState),
            typeof(RaceCarMovement), typeof(RaceCarBoosting), typeof(RaceCarPainting), typeof(RaceCarStagger), typeof(RaceCarProgress),
            typeof(RaceCarRespawn), typeof(RaceCarDriver), typeof(RaceCarGroundPlane), typeof(RaceCarCollision), typeof(RaceCarPlayerInput),
            typeof(RaceCarAI), typeof(RaceCarAIAvoidance), typeof(RaceCarNetworkSync), typeof(RaceCarDeadReckoning));
        var raceCar = go.GetComponent<RaceCar>();
        raceCar.rigidbodyRef = go.GetComponent<Rigidbody>();
        var networkSync = go.GetComponent<RaceCarNetworkSync>();
        networkSync.owner = raceCar;
        networkSync.photonView = go.GetComponent<PhotonView>();
        (networkSync.photonView.ObservedComponents ??= new System.Collections.Generic.List<Component>()).Add(go.GetComponent<RaceCarDeadReckoning>());
        networkSync.photonView.synchronization = ViewSynchronization.Unreliable;

        var body = Child(go, "Body", typeof(BoxCollider));
        body.layer = LayerMask.NameToLayer("RaceCar");
        raceCar.barrierCollider = body.GetComponent<BoxCollider>();
        Child(go, "CenterOfMass");
        raceCar.centerOfMass = go.transform.Find("CenterOfMass");
        AddCosmetics(Child(go, "Cosmetics"));
        return go;
    }
}

public static partial class Scenes
{
    // The cosmetics of each car the characters in Assets/Characters drive, named by its GUID.
    static string[] RaceCarGUIDs()
    {
        var guids = new System.Collections.Generic.List<string>();
        var folder = System.IO.Path.Combine(Resources.assetsPath, "Characters");
        if (!System.IO.Directory.Exists(folder)) return guids.ToArray();
        foreach (var file in System.IO.Directory.GetFiles(folder, "*.json"))
        {
            using var doc = System.Text.Json.JsonDocument.Parse(System.IO.File.ReadAllText(file));
            if (doc.RootElement.TryGetProperty("raceCarGUID", out var guid) && !guids.Contains(guid.GetString())) guids.Add(guid.GetString());
        }
        guids.Sort(System.StringComparer.Ordinal);
        return guids.ToArray();
    }

    // The cosmetics and the shell shown while the car is electrified.
    static RaceCarCosmetics AddCosmetics(GameObject go)
    {
        var cosmetics = go.AddComponent<RaceCarCosmetics>();
        cosmetics.electrifyShell = Child(go, "ElectrifyShell", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        Child(go, "Audio", typeof(RaceCarAudioManager));
        return cosmetics;
    }

    static GameObject BuildRaceCarCosmeticsPrefab(string guid)
    {
        var go = new GameObject("RaceCarCosmetics_" + guid);
        AddCosmetics(go).raceCarGUID = guid;
        return go;
    }

    // "RaceCarPrefabs": the gameplay car and the cosmetics of every car.
    static void BuildRaceCarPrefabs()
    {
        var prefabs = new GameObject("RaceCarPrefabs").AddComponent<RaceCarPrefabs>();
        prefabs.raceCar = Engine.Prefab("RaceCar").GetComponent<RaceCar>();
        var guids = RaceCarGUIDs();
        prefabs.raceCarCosmetics = new RaceCarCosmetics[guids.Length];
        for (int i = 0; i < guids.Length; i++)
        {
            string guid = guids[i];
            Engine.RegisterPrefab("RaceCarCosmetics_" + guid, () => BuildRaceCarCosmeticsPrefab(guid));
            prefabs.raceCarCosmetics[i] = Engine.Prefab("RaceCarCosmetics_" + guid).GetComponent<RaceCarCosmetics>();
        }
    }
}

public static partial class Scenes
{
    // "PaintPuck" (RaceCarPaintingSettings.puckPrefab): the puck's mesh and its trigger capsule, which meets the body
    // colliders of the cars; the puck moves itself along the track surface.
    static GameObject BuildPaintPuckPrefab()
    {
        var go = new GameObject("PaintPuck", typeof(MeshRenderer), typeof(CapsuleCollider), typeof(PaintPuck));
        var puck = go.GetComponent<PaintPuck>();
        puck.puckCollider = go.GetComponent<CapsuleCollider>();
        puck.puckCollider.isTrigger = true;
        puck.raycasters = new Transform[0];
        return go;
    }

    // "PaintShockwave" (RaceCarPaintingSettings.shockwavePrefab): the expanding ring's mesh and trigger, and the capture
    // node that paints the track under it.
    static GameObject BuildPaintShockwavePrefab()
    {
        var go = new GameObject("PaintShockwave", typeof(MeshRenderer), typeof(SphereCollider), typeof(TrackCaptureNode), typeof(PaintShockwave));
        go.GetComponent<SphereCollider>().isTrigger = true;
        var shockwave = go.GetComponent<PaintShockwave>();
        shockwave.trackBrush = go.GetComponent<TrackCaptureNode>();
        shockwave.trackBrush.layerMask = 1 << LayerMask.NameToLayer("TrackSurface");
        shockwave.trackBrush.updateContinuously = true;
        return go;
    }
}
