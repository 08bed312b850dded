// The scenes of each track, named by its settings in Assets/Tracks: the gameplay scene holds the TrackContainer with the
// track's settings, its post-processing profile and the generated track (TrackBuilder, shared by every track name); the frontend scene the FrontendWorldCamera the title screen animates; the
// cosmetics scene the TrackCosmeticsContainer with its sun; audio and lighting scenes hold nothing the code looks up.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Calnelia.Trails;
using Calnelia.Trails.Ai.TrackNavigationAnalysis;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;
using UnityEngine;
using UnityEngine.PostProcessing;

public static partial class Scenes
{
    /// <summary>
    /// Registers the paint gate trigger prefab first, then every track JSON under the assets
    /// folder. Each JSON maps scene names to builders: its gameplay scene to BuildTrackGameplay
    /// with that track's name, its frontend and cosmetics scenes to the shared builders, each audio
    /// scene to a builder that creates nothing, and its lighting scene to a bare light. GetProperty
    /// throws when a JSON lacks any of the five keys, so each file needs gameplayScene,
    /// frontendScenes, cosmeticScenes, audioScenes and lightingScene.
    /// </summary>
    static void RegisterTrackScenes()
    {
        // The trigger each paint gate clones (the interactive track element settings name it)
        Engine.RegisterPrefab("PaintGateTrigger", BuildPaintGateTriggerPrefab);
        var folder = Path.Combine(Resources.assetsPath, "Tracks");
        // Without the folder no track scene is registered, but the PaintGateTrigger prefab above
        // already is.
        if (!Directory.Exists(folder)) return;
        foreach (var file in Directory.GetFiles(folder, "*.json"))
        {
            // The name without ".json" becomes the name BuildTrackGameplay loads the TrackSettings
            // by; a file Oval.json is loaded as "Oval".
            string trackName = Path.GetFileNameWithoutExtension(file);
            // The document is disposed at the end of each iteration. That works because every
            // value the builders keep is copied out as a string first: the lambdas capture
            // trackName, never a JsonElement.
            using var doc = JsonDocument.Parse(File.ReadAllText(file));
            var json = doc.RootElement;
            // trackName is declared inside the loop, so each registered lambda keeps its own
            // file's name rather than the last one.
            Engine.RegisterScene(json.GetProperty("gameplayScene").GetString(), () => BuildTrackGameplay(trackName));
            foreach (var scene in json.GetProperty("frontendScenes").EnumerateArray()) Engine.RegisterScene(scene.GetString(), BuildTrackFrontend);
            foreach (var scene in json.GetProperty("cosmeticScenes").EnumerateArray()) Engine.RegisterScene(scene.GetString(), BuildTrackCosmetics);
            // The empty builder lets audio scenes load while the code creates nothing in them.
            foreach (var scene in json.GetProperty("audioScenes").EnumerateArray()) Engine.RegisterScene(scene.GetString(), () => { });
            // A GameObject named "Directional Light" with a Light component left at its defaults.
            Engine.RegisterScene(json.GetProperty("lightingScene").GetString(), () => new GameObject("Directional Light", typeof(Light)));
        }
    }

    /// <summary>
    /// TrackBuilder.Build reads track.gameObject and fills in the rest of the container, so the
    /// container and its settings exist before it runs.
    /// </summary>
    static void BuildTrackGameplay(string trackName)
    {
        var track = new GameObject("TrackContainer", typeof(TrackContainer)).GetComponent<TrackContainer>();
        track.trackSettings = Resources.Load<TrackSettings>(trackName);
        // A new, empty profile; nothing here sets any effect on it.
        track.postProcessingProfile = ScriptableObject.CreateInstance<PostProcessingProfile>();
        TrackBuilder.Build(track);
    }

    // The track's cosmetics, with the sun the chase cameras' sun shafts aim at
    static void BuildTrackCosmetics()
    {
        var cosmetics = new GameObject("TrackCosmeticsContainer", typeof(TrackCosmeticsContainer)).GetComponent<TrackCosmeticsContainer>();
        // The container exposes the transform of a child named "Sun", not its own transform.
        cosmetics.sunObject = Child(cosmetics.gameObject, "Sun").transform;
    }

    // A starting grid with its start positions laid out in rows, as the editor lays them out on the track.
    static StartingGrid BuildStartingGrid(GameObject parent, string name, bool isReverseFacing)
    {
        // Layout: with 16 positions and 4 cars in a row there are 4 rows. Column c sits at x = (c
        // - 1.5) * 4, so x is -6, -2, 2 or 6. Row r sits at z = -r * 8, which puts rows 0, 8, 16
        // and 24 units behind the grid's facing. For example, i = 5 is row 1, column 1, at (-2,
        // 0.2, -8).
        var grid = Child(parent, name, typeof(StartingGrid)).GetComponent<StartingGrid>();
        grid.numOfRaceCarPositions = 16;
        grid.numOfCarsInARow = 4;
        grid.gridWidth = 0.8f;
        grid.spaceBetweenRows = 8f;
        grid.startPositionsHeightAboveTrackSurface = 0.2f;
        grid.bannerHeightAboveTrackSurface = 20f;
        grid.isReverseFacing = isReverseFacing;
        grid.startPositionContainer = Child(grid.gameObject, "StartPositions").transform;
        // The array index matches the "StartPosition" name suffix, so entry i is the child
        // StartPosition i.
        grid.startingPositions = new Transform[grid.numOfRaceCarPositions];
        for (int i = 0; i < grid.numOfRaceCarPositions; i++)
        {
            var position = Child(grid.startPositionContainer.gameObject, "StartPosition" + i).transform;
            int row = i / grid.numOfCarsInARow, column = i % grid.numOfCarsInARow;
            // Positions are local to the container, so they turn with the grid. For the reverse
            // grid, which PlaceOnSpline turns against the spline, the rows also trail behind it.
            position.localPosition = new Vector3((column - (grid.numOfCarsInARow - 1) * 0.5f) * 4f, grid.startPositionsHeightAboveTrackSurface, -row * grid.spaceBetweenRows);
            grid.startingPositions[i] = position;
        }
        return grid;
    }

    /// <summary>
    /// The prefab's trigger box is a full track width deep across the road: 2 * halfWidth = 20
    /// units wide, 6 high and 2 long.
    /// </summary>
    static GameObject BuildPaintGateTriggerPrefab()
    {
        var go = new GameObject("PaintGateTrigger", typeof(BoxCollider), typeof(Animator), typeof(PaintGateTrigger));
        var trigger = go.GetComponent<PaintGateTrigger>();
        var box = go.GetComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(2f * TrackBuilder.halfWidth, 6f, 2f);
        trigger.triggerCollider = box;
        trigger.animator = go.GetComponent<Animator>();
        // The Beam child gets a filter and renderer but no mesh or material here.
        trigger.beam = Child(go, "Beam", typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        return go;
    }

    static void BuildTrackFrontend()
    {
        var camera = new GameObject("FrontendWorldCamera", typeof(Camera), typeof(Animator), typeof(FrontendWorldCamera));
        // The FrontendWorldCamera is given the Camera on its own object.
        camera.GetComponent<FrontendWorldCamera>().worldCamera = camera.GetComponent<Camera>();
    }

    // The track of a gameplay scene, in its plainest working form: a closed spline oval whose surface the generator
    // builds (path and cross shape, extrusion, volume mesh, CreateTrack), the painting managers with the generated
    // section, the lap-progress segments and sectors, both starting grids, and the navigation portals trained by the
    // project's own processors. Every track name shares it.
    static class TrackBuilder
    {
        /// <summary>
        /// Half the road width. It is used for the cross-section ends at ±10, the trigger and jump
        /// plate widths, the progress boundaries and the portal width and bounds.
        /// </summary>
        public const float halfWidth = 10f;
        /// <summary>
        /// Sector and segment counts are split by integer division, so keep 16 a multiple of the 4
        /// sectors and 32 portals a multiple of the 16 segments. With the current values each
        /// sector holds 4 segments and each segment holds 2 portals.
        /// </summary>
        const int numOfProgressSegments = 16;
        const int numOfProgressSectors = 4;
        const int numOfNavigationPortals = 32;
        const int numOfLanes = 3;

        /// <summary>
        /// Seven points in the y = 0 plane spanning 60 units in x and 140 in z. Because the spline
        /// is closed, the last point joins back to the first, forming the oval.
        /// </summary>
        static readonly Vector3[] controlPoints =
        {
            new Vector3(30, 0, 0), new Vector3(30, 0, 40), new Vector3(0, 0, 70), new Vector3(-30, 0, 40),
            new Vector3(-30, 0, -40), new Vector3(0, 0, -70), new Vector3(30, 0, -40),
        };

        /// <summary>
        /// Order matters here. The surface is built from the spline before the hex manager takes
        /// its section. The progress segments exist before both grids anchor to them and before
        /// BuildNavigation writes portals into them. The section is passed on to the interactive
        /// elements.
        /// </summary>
        public static void Build(TrackContainer track)
        {
            var root = track.gameObject;
            var spline = CurvySpline.Create();
            spline.name = "TrackSpline";
            // Unity throws if the "TrackSpline" tag is not defined in the project's tag list.
            spline.tag = "TrackSpline";
            spline.transform.SetParent(root.transform, false);
            // Closing the loop makes distances wrap around. PlaceOnSpline and the modulo links of
            // segments, sectors and portals depend on this.
            spline.Closed = true;
            spline.Add(controlPoints);

            // BuildSurface refreshes the generator before returning, so the section's mesh and
            // renderer already exist for the lines below.
            var section = BuildSurface(root, spline);

            var hexManager = Child(root, "TrackSurfaceHexManager", typeof(TrackSurfaceHexManager)).GetComponent<TrackSurfaceHexManager>();
            hexManager.backingTextureWidth = HexTextureSize.Units128;
            hexManager.backingTextureHeight = HexTextureSize.Units512;
            hexManager.registeredSections = new[] { section };
            hexManager.registeredBrushes = new TrackCaptureBrush[0];
            section.parentHexManager = hexManager;
            section.painterMesh = section.GetComponent<MeshFilter>().sharedMesh;
            // V runs over the whole section, from 0 to 1, matching the gate's v = distance /
            // length texcoords.
            section.paintingLimitMinV = 0f;
            section.paintingLimitMaxV = 1f;
            // The length runs along the spline; the cross length is the 20-unit road width.
            section.sectionLength = spline.Length;
            section.crossSectionLength = 2f * halfWidth;
            section.trackSurfaceProperties = section.GetComponent<TrackSurfaceProperties>();
            section.trackSurfaceProperties.trackSurfaceType = TrackSurfaceType.Paintable;
            track.hexManager = hexManager;
            track.painterManager = Child(root, "TrackPainterManager", typeof(TrackPainterManager)).GetComponent<TrackPainterManager>();

            var segments = BuildProgress(root, spline);
            section.trackSurfaceProperties.linkedProgressSegments = segments.ToList();
            // Segment 0 lies at distance 0, where the spline starts and the navigation goal portal
            // sits.
            track.startingGridAnchorSegment = segments[0];

            track.startingGrid = BuildStartingGrid(root, "StartingGrid", false);
            // A distance of -2 wraps to length - 2, so the forward grid stands 2 units before the
            // start line facing forwards. The reverse grid stands 2 units past the line facing
            // back, and each grid's rows trail away from the line.
            PlaceOnSpline(track.startingGrid.transform, spline, -2f, false);
            track.startingGridReverse = BuildStartingGrid(root, "StartingGridReverse", true);
            PlaceOnSpline(track.startingGridReverse.transform, spline, 2f, true);

            // A portal set for each direction, as a race either way may start on the track once loaded; the race's
            // direction at load picks the current one
            var forwards = BuildNavigation(root, spline, segments, false);
            // Both analysers are children named "TrackNavigationAnalyser". Each has its own
            // processor, and each writes to a different portal array on the segments.
            var reverse = BuildNavigation(root, spline, segments, true);
            // With no RaceController instance, or with reverse mode off, the forwards set is used.
            track.currentTrackAnalyser = RaceController.instance && RaceController.instance.state.isReverseModeEnabled ? reverse : forwards;
            BuildInteractiveElements(root, spline, section);
            BuildRespawnVolumes(root, spline);
        }

        // A jump plate and a speed pad on the back straight, and a paint bomb on the far bend, as trigger volumes on the
        // surface the cars ride.
        static void BuildInteractiveElements(GameObject root, CurvySpline spline, TrackSurfaceHexSection section)
        {
            var elements = Child(root, "InteractiveTrackElements");
            // The jump plate, speed pad, bomb and refill boxes all share this layer.
            int layer = LayerMask.NameToLayer("TrackInteractiveElement");
            float length = spline.Length;

            // The gate's paint runs down the middle of the track from its trigger
            var gate = Child(elements, "PaintGate", typeof(PaintGate)).GetComponent<PaintGate>();
            // The gate's path is sampled at 40 points spaced 1 unit apart, starting a quarter of
            // the way around the track.
            const int gateCacheSize = 40;
            gate.spline = spline;
            gate.splineCacheSize = gateCacheSize;
            gate.splinePositionCache = new Vector3[gateCacheSize];
            gate.splineTexcoordCache = new Vector2[gateCacheSize];
            gate.splineSurfaceCache = new MeshRenderer[gateCacheSize];
            // NameToLayer gives a layer index; shifting 1 by it turns that index into a one-bit
            // mask.
            gate.layerMask = 1 << LayerMask.NameToLayer("TrackSurface");
            float gateStart = length * 0.25f;
            for (int i = 0; i < gateCacheSize; i++)
            {
                // Example for a 400-unit spline: sample 0 is at distance 100 with texcoord (0.5,
                // 0.25), and sample 39 is at 139 with (0.5, 0.3475). U = 0.5 is the middle of the
                // cross-section, and each sample lies on the single generated section.
                float distance = gateStart + i;
                gate.splinePositionCache[i] = spline.Interpolate(spline.DistanceToTF(distance));
                gate.splineTexcoordCache[i] = new Vector2(0.5f, distance / length);
                gate.splineSurfaceCache[i] = section.meshRenderer;
            }
            // The caches are filled here rather than found at runtime, so the gate is marked as
            // having already detected the track.
            gate.hasDetectedTrack = true;
            // The end is the last cached sample, at gateStart + 39, not gateStart + 40.
            float gateStartTF = spline.DistanceToTF(gateStart), gateEndTF = spline.DistanceToTF(gateStart + gateCacheSize - 1);
            gate.initialSwitchRotationForwards = Quaternion.LookRotation(spline.GetTangent(gateStartTF), spline.GetOrientationUpFast(gateStartTF));
            // The reverse switch faces against the tangent at the gate's far end, which is where
            // cars going the other way reach the gate first.
            gate.initialSwitchRotationReverse = Quaternion.LookRotation(-spline.GetTangent(gateEndTF), spline.GetOrientationUpFast(gateEndTF));

            var spawner = root.AddComponent<PaintRefillSpawner>();
            spawner.maxNumOfPaintRefillsInCache = 8;
            // The prefab built by BuildPaintRefillPrefab carries the VolumeController on its root
            // object, so GetComponent finds it there.
            spawner.paintRefillPrefab = Engine.BuildAsset(BuildPaintRefillPrefab).GetComponent<FluffyUnderware.Curvy.Controllers.VolumeController>();

            var jumpPlate = Child(elements, "PoweredJumpPlate", typeof(BoxCollider), typeof(PoweredJumpPlate));
            PlaceOnSpline(jumpPlate.transform, spline, length * 0.6f, false);
            // Like the gate trigger, the plate spans the full 20-unit road, so no car can pass
            // beside it.
            Trigger(jumpPlate, new Vector3(2f * halfWidth, 2f, 2f), layer);

            var speedPad = Child(elements, "SpeedBoost", typeof(BoxCollider), typeof(SpeedBoost));
            PlaceOnSpline(speedPad.transform, spline, length * 0.7f, false);
            Trigger(speedPad, new Vector3(6f, 2f, 6f), layer);
            var speedBoost = speedPad.GetComponent<SpeedBoost>();
            speedBoost.padMesh = Child(speedPad, "Pad", typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshRenderer>();
            speedBoost.glowMesh = Child(speedPad, "Glow", typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshRenderer>();
            speedBoost.defaultColor = Color.white;
            speedBoost.triggerAnimationLength = 0.5f;
            speedBoost.activatedAnimationLength = 1f;

            var bomb = Child(elements, "PaintBomb", typeof(MeshFilter), typeof(MeshRenderer), typeof(SphereCollider), typeof(PaintBomb));
            // At 0.35 of the length, just past the gate's samples: on a 400-unit track the bomb
            // sits at 140, and the gate covers 100 to 139.
            PlaceOnSpline(bomb.transform, spline, length * 0.35f, false);
            bomb.GetComponent<SphereCollider>().isTrigger = true;
            bomb.layer = layer;
            var node = Child(bomb, "TrackCaptureNode", typeof(TrackCaptureNode)).GetComponent<TrackCaptureNode>();
            node.layerMask = 1 << LayerMask.NameToLayer("TrackSurface");
            node.updateContinuously = true;
            node.nodeType = TrackCaptureType.Captured;
            // The same team value, -1, is given to every navigation annotation.
            node.nodeTeam = -1;
            bomb.GetComponent<PaintBomb>().trackCaptureNode = node;
        }

        // A refill box riding a volume controller, which the spawner places on the track volume.
        static GameObject BuildPaintRefillPrefab()
        {
            // The VolumeController sits on the root so that the box child can refer back to it as
            // its parent controller.
            var go = new GameObject("PaintRefill", typeof(FluffyUnderware.Curvy.Controllers.VolumeController));
            var box = Child(go, "PaintRefillBox", typeof(BoxCollider), typeof(PaintRefillBox));
            Trigger(box, new Vector3(2f, 2f, 2f), LayerMask.NameToLayer("TrackInteractiveElement"));
            box.GetComponent<PaintRefillBox>().parentVolumeController = go.GetComponent<FluffyUnderware.Curvy.Controllers.VolumeController>();
            return go;
        }

        /// <summary>
        /// Only configures a collider: each caller has already added a BoxCollider when creating
        /// the element.
        /// </summary>
        static void Trigger(GameObject element, Vector3 size, int layer)
        {
            var box = element.GetComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = size;
            element.layer = layer;
        }

        // Trigger spheres on the "TrackRespawnVolume" layer along the track: a car counts as off the track only where
        // there is no track.
        static void BuildRespawnVolumes(GameObject root, CurvySpline spline)
        {
            var volumes = Child(root, "RespawnVolumes");
            // Centres are 8 apart with radius 14. Halfway between two centres, 4 units from each,
            // a sphere still reaches sqrt(14² − 4²) ≈ 13.4 to the side, which is more than the
            // half width of 10. So along a straight the whole road stays inside some sphere. The
            // loop makes ceil(length / 8) volumes.
            for (float distance = 0f; distance < spline.Length; distance += 8f)
            {
                var volume = Child(volumes, "RespawnVolume", typeof(SphereCollider), typeof(RespawnVolume));
                volume.layer = LayerMask.NameToLayer("TrackRespawnVolume");
                volume.transform.position = spline.Interpolate(spline.DistanceToTF(distance));
                var sphere = volume.GetComponent<SphereCollider>();
                sphere.isTrigger = true;
                sphere.radius = 14f;
                volume.GetComponent<RespawnVolume>().sphereCollider = sphere;
            }
        }

        // Puts a transform on the spline at a distance from the start, facing along it (or against it).
        static void PlaceOnSpline(Transform target, CurvySpline spline, float distance, bool isReverseFacing)
        {
            // Mathf.Repeat wraps the distance into [0, length), so negative or overlong distances
            // land on the loop. On a 400-unit spline, -2 becomes 398.
            float tf = spline.DistanceToTF(Mathf.Repeat(distance, spline.Length));
            Vector3 forward = spline.GetTangent(tf);
            target.position = spline.Interpolate(tf);
            target.rotation = Quaternion.LookRotation(isReverseFacing ? -forward : forward, spline.GetOrientationUpFast(tf));
        }

        /// <summary>
        /// Builds a flat 20-unit strip by extruding a straight line from -halfWidth to +halfWidth
        /// along the track spline. The graph runs path and shape into the extrusion, then the
        /// volume mesh, then VolumeMeshToTrackSurface, then CreateTrack, with a second,
        /// collider-less mesh branch off the volume mesh. The result is the hex section of the
        /// first surface CreateTrack made.
        /// </summary>
        static TrackSurfaceHexSection BuildSurface(GameObject root, CurvySpline spline)
        {
            var cross = CurvySpline.Create();
            cross.name = "TrackCrossSection";
            cross.transform.SetParent(root.transform, false);
            // With two points and linear interpolation the cross-section stays a straight, flat
            // line.
            cross.Interpolation = CurvyInterpolation.Linear;
            cross.Add(new Vector3(-halfWidth, 0, 0), new Vector3(halfWidth, 0, 0));

            var generator = CurvyGenerator.Create();
            generator.transform.SetParent(root.transform, false);
            var path = generator.AddModule<InputSplinePath>();
            path.Spline = spline;
            var shape = generator.AddModule<InputSplineShape>();
            shape.Shape = cross;
            var extrusion = generator.AddModule<BuildShapeExtrusion>();
            extrusion.Resolution = 20;
            extrusion.CrossResolution = 20;
            var volumeMesh = generator.AddModule<BuildVolumeMesh>();
            volumeMesh.SetMaterial(0, new Material(Shader.Find("Trails/TrackSurfaceHexellent")));
            var surfaces = generator.AddModule<VolumeMeshToTrackSurface>();
            var createTrack = generator.AddModule<CreateTrack>();
            // The gate's and capture node's "TrackSurface" masks match this layer.
            createTrack.Layer = LayerMask.NameToLayer("TrackSurface");
            path.OutPath.LinkTo(extrusion.InPath);
            shape.OutShape.LinkTo(extrusion.InCross);
            extrusion.OutVolume.LinkTo(volumeMesh.InVolume);
            volumeMesh.OutVMesh.LinkTo(surfaces.InVMeshArray);
            surfaces.OutVTrackSurface.LinkTo(createTrack.InVTrackSurfaceArray);
            // The surface mesh the refill spawner finds the track volume by; the track section carries the collider
            var refillSurface = generator.AddModule<CreateMesh>();
            refillSurface.Layer = createTrack.Layer;
            // With no collider on this copy, cars collide only with the section CreateTrack
            // builds.
            refillSurface.Collider = CGColliderEnum.None;
            volumeMesh.OutVMesh.LinkTo(refillSurface.InVMeshArray);
            // Refresh runs after every module is linked; only then do the meshes and CreateTrack's
            // surfaces exist for the return below.
            generator.Refresh();
            return createTrack.TrackSurfaces.Items[0].TrackSurface;
        }

        // Lap-progress gates evenly along the spline, each linked to its neighbours, grouped into sectors.
        static TrackProgressSegment[] BuildProgress(GameObject root, CurvySpline spline)
        {
            var progressSpline = Child(root, "TrackProgressSpline", typeof(TrackProgressSpline)).GetComponent<TrackProgressSpline>();
            var segments = new TrackProgressSegment[numOfProgressSegments];
            float length = spline.Length;
            for (int i = 0; i < segments.Length; i++)
            {
                var segment = Child(progressSpline.gameObject, "TrackProgressSegment" + i, typeof(TrackProgressSegment)).GetComponent<TrackProgressSegment>();
                // Segment i sits at distance length * i / 16. Its boundaries lie halfWidth + 2 =
                // 12 units to each side, 2 wider than the road.
                float tf = spline.DistanceToTF(length * i / segments.Length);
                Vector3 up = spline.GetOrientationUpFast(tf);
                Quaternion rotation = Quaternion.LookRotation(spline.GetTangent(tf), up);
                segment.owner = progressSpline;
                segment.segment = spline.TFToSegment(tf);
                segment.position = spline.Interpolate(tf);
                segment.transform.SetPositionAndRotation(segment.position, rotation);
                segment.rotation = rotation;
                segment.leftBoundary = segment.position + rotation * Vector3.left * (halfWidth + 2f);
                segment.rightBoundary = segment.position + rotation * Vector3.right * (halfWidth + 2f);
                // Example: segment 4 has progress 0.25 and covers length / 16 of the track.
                segment.forwardsProgress = (float)i / segments.Length;
                segment.forwardsLength = length / segments.Length;
                segment.noofIncomingForwards = 1;
                segment.noofIncomingBackwards = 1;
                segment.alternateForwards = new TrackProgressSegment[0];
                segment.alternateBackwards = new TrackProgressSegment[0];
                segments[i] = segment;
            }
            for (int i = 0; i < segments.Length; i++)
            {
                segments[i].primaryForwards = new[] { segments[(i + 1) % segments.Length] };
                // Adding the count before the modulo keeps the index positive. Segment 0's
                // backward link is (0 + 15) % 16 = 15, and segment 15's forward link is 0.
                segments[i].primaryBackwards = new[] { segments[(i + segments.Length - 1) % segments.Length] };
            }

            var analyser = Child(root, "TrackProgressAnalyser", typeof(TrackProgressAnalyser)).GetComponent<TrackProgressAnalyser>();
            var sectors = new TrackProgressSector[numOfProgressSectors];
            int perSector = segments.Length / sectors.Length;
            for (int i = 0; i < sectors.Length; i++)
            {
                var sector = Child(analyser.gameObject, "TrackProgressSector" + i, typeof(TrackProgressSector)).GetComponent<TrackProgressSector>();
                sector.index = i;
                sector.startSegment = segments[i * perSector];
                // With 4 segments per sector, sector 2 runs from segment 8 to segment 11, covers
                // progress 0.5 to 0.75, and has length 4 * length / 16, a quarter of the track.
                sector.endSegment = segments[i * perSector + perSector - 1];
                sector.sectorLength = perSector * length / segments.Length;
                sector.progressStart = (float)i / sectors.Length;
                sector.progressEnd = (float)(i + 1) / sectors.Length;
                sectors[i] = sector;
            }
            for (int i = 0; i < sectors.Length; i++)
            {
                sectors[i].forwards = new[] { sectors[(i + 1) % sectors.Length] };
                sectors[i].backwards = new[] { sectors[(i + sectors.Length - 1) % sectors.Length] };
            }
            analyser.startingSector = sectors[0];
            return segments;
        }

        // Portals across the track, each split into lanes, linked forwards around the loop with the start line as the goal;
        // BackwardConnector derives the backward links the training walks, and TrackNavigationProcessor trains on load.
        static TrackNavigationAnalyser BuildNavigation(GameObject root, CurvySpline spline, TrackProgressSegment[] segments, bool isReversed)
        {
            var analyser = Child(root, "TrackNavigationAnalyser", typeof(TrackNavigationAnalyser)).GetComponent<TrackNavigationAnalyser>();
            analyser.isReversed = isReversed;
            var portals = new TrackNavigationPortal[numOfNavigationPortals];
            float length = spline.Length;
            for (int i = 0; i < portals.Length; i++)
            {
                var portal = Child(analyser.gameObject, "TrackNavigationPortal" + i, typeof(TrackNavigationPortal)).GetComponent<TrackNavigationPortal>();
                float tf = spline.DistanceToTF(length * i / portals.Length);
                // A reversed set points every portal against the tangent. The right vector is
                // derived from that forward direction, so left and right swap with the direction.
                Vector3 up = spline.GetOrientationUpFast(tf), forward = isReversed ? -spline.GetTangent(tf) : spline.GetTangent(tf);
                portal.position = spline.Interpolate(tf);
                portal.transform.SetPositionAndRotation(portal.position, Quaternion.LookRotation(forward, up));
                portal.normal = new TrackNavigationPortal.Normals { up = up, forward = forward, right = Vector3.Cross(up, forward).normalized };
                portal.width = 2f * halfWidth;
                // All four bounds equal the road edges, ±halfWidth, so the soft and hard limits
                // are the same.
                portal.boundary = new TrackNavigationPortal.Boundary { tLeft = -halfWidth, tRight = halfWidth, tHardLeft = -halfWidth, tHardRight = halfWidth };
                portal.type = new TrackNavigationPortal.Types { surface = TrackSurfaceType.Paintable, left = TrackEdgeType.Drop, right = TrackEdgeType.Drop };
                // Portal 0, at the start line, is the goal in both directions.
                portal.goal = i == 0;
                portal.annotations = new List<TrackNavigationPortal.Annotation>();
                for (int lane = 0; lane < numOfLanes; lane++)
                    portal.annotations.Add(new TrackNavigationPortal.Annotation { team = -1, tmin = (float)lane / numOfLanes, tmax = (float)(lane + 1) / numOfLanes });
                portals[i] = portal;
            }
            for (int i = 0; i < portals.Length; i++)
                portals[i].forwards = new[] { portals[(i + (isReversed ? portals.Length - 1 : 1)) % portals.Length] };
            new BackwardConnector().processWholeGraph(portals);
            analyser.navigationPortals = portals;

            // Each progress segment holds the portals up to the next segment
            int perSegment = portals.Length / segments.Length;
            for (int i = 0; i < segments.Length; i++)
            {
                // Segment i receives portals 2i and 2i + 1. Segment 5, at 5/16 of the length, gets
                // portals 10 and 11, at 10/32 and 11/32, which lie between it and segment 6. This
                // indexing is the same in both directions.
                var portalsOfSegment = portals.Skip(i * perSegment).Take(perSegment).ToArray();
                if (isReversed) segments[i].reverseNavigationPortals = portalsOfSegment;
                else segments[i].forwardsNavigationPortals = portalsOfSegment;
            }

            var processor = Child(root, "TrackNavigationProcessor", typeof(TrackNavigationProcessor)).GetComponent<TrackNavigationProcessor>();
            // Each call adds its own processor, tied only to the analyser built in that call.
            processor.analyser = analyser;
            return analyser;
        }
    }
}

// Hands each virtual mesh of the volume on as a virtual track surface, for CreateTrack to build a section from.
[ModuleInfo("Convert/Track Surface", ModuleName = "Track Surface")]
public class VolumeMeshToTrackSurface : CGModule
{
    [InputSlotInfo(typeof(CGVMesh), Array = true, Name = "VMesh")]
    public CGModuleInputSlot InVMeshArray = new CGModuleInputSlot();
    [OutputSlotInfo(typeof(CGVTrackSurface))]
    public CGModuleOutputSlot OutVTrackSurface = new CGModuleOutputSlot();

    public override void Refresh()
    {
        // The base refresh runs before the output is set.
        base.Refresh();
        // Produces one virtual track surface per input virtual mesh, in the same order, and an
        // empty array when nothing is linked. The cast makes the array a CGData[] for SetData.
        OutVTrackSurface.SetData(InVMeshArray.GetAllData<CGVMesh>().Select(m => (CGData)new CGVTrackSurface(m)).ToArray());
    }
}
