// The tools a track builder runs in the editor, on the generated track of a gameplay scene: the track space's segments
// and corners between the barriers, navigation probe sampling and the safe respawn transform, the spline sector graph
// and its path finders, the capture brushes painting the surface, and the export of the generated track.
using System.Linq;
using Calnelia.Trails;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class EditorToolTests : GameTest
{
    // The gameplay scene of the first track, opened in the editor.
    static TrackContainer OpenTrack()
    {
        SceneManager.LoadScene("BouncePlains_Gameplay");
        return TrackContainer.instance;
    }

    // A wall along the track spline at a side offset, facing the track, extruded by a generator under the barrier
    // generator object.
    static void BuildBarrier(GameObject barriers, CurvySpline path, float x)
    {
        var wall = CurvySpline.Create();
        wall.transform.SetParent(barriers.transform, false);
        wall.Interpolation = CurvyInterpolation.Linear;
        wall.Add(new Vector3(x, -3f * Mathf.Sign(x), 0), new Vector3(x, 3f * Mathf.Sign(x), 0));
        var generator = CurvyGenerator.Create();
        generator.transform.SetParent(barriers.transform, false);
        var input = generator.AddModule<InputSplinePath>();
        input.Spline = path;
        var shape = generator.AddModule<InputSplineShape>();
        shape.Shape = wall;
        var extrusion = generator.AddModule<BuildShapeExtrusion>();
        var volumeMesh = generator.AddModule<BuildVolumeMesh>();
        var createMesh = generator.AddModule<CreateMesh>();
        createMesh.Layer = LayerMask.NameToLayer("TrackBarrier");
        input.OutPath.LinkTo(extrusion.InPath);
        shape.OutShape.LinkTo(extrusion.InCross);
        extrusion.OutVolume.LinkTo(volumeMesh.InVolume);
        volumeMesh.OutVMesh.LinkTo(createMesh.InVMeshArray);
        generator.Refresh();
    }

    [Fact]
    public void TrackSpaceFindsTheCornersBetweenTheBarriersAndTheProbeSamplesAcrossTheTrack()
    {
        // No track spline in the scene yet: the safe transform is the point itself, raised
        Assert.Null(TrackNavigationUtility.FindClosestSafeTrackTransform(new Vector3(5, 0, 5), 1f, out var safe, out _));
        Assert.Equal(new Vector3(5, 1, 5), safe);

        var track = OpenTrack();
        var spline = track.GetComponentInChildren<CurvySpline>();
        var barriers = new GameObject("Barriers", typeof(BarrierGenerator));
        barriers.transform.SetParent(track.transform, false);
        BuildBarrier(barriers, spline, -9f);
        BuildBarrier(barriers, spline, 9f);

        var space = new GameObject("TrackSpace").AddComponent<TrackSpace>();
        space.spline = spline;
        space.layermask = 1 << LayerMask.NameToLayer("TrackBarrier");
        space.distanceBetweenSegments = 4f;
        space.boundsHeight = 5f;
        space.averagingDistance = 2;
        space.apexThreshold = 10f;
        space.distanceReductionThreshold = 10f;
        space.generateSegments();
        space.generateSections();
        // The oval's two bends, both to the left, with a straight between them each way
        Assert.Equal(4, space.sections.Length);
        Assert.Equal(2, space.corners.Length);
        Assert.All(space.corners, c => Assert.Equal(-1, c.turnDirection));
        Assert.All(space.sections, s => Assert.NotEqual(s.type, s.next.type));

        var query = new TrackSpaceQuery();
        Vector3 onBend = space.corners[0].apex.transform.position + Vector3.up;
        Assert.True(space.findTrackPosition(onBend, ref query));
        Assert.Same(space.corners[0], query.section);
        Assert.True(query.segment.bounds.Contains(onBend));
        // Halfway round, on the far straight
        float tf = spline.DistanceToTF(spline.Length * 0.5f);
        Vector3 nearest = spline.Interpolate(tf);
        Assert.True(space.findTrackPosition(nearest + Vector3.up, ref query));
        Assert.Same(space.corners[0].next, query.section);

        // A probe above it samples the surface from wall to wall
        var probe = new GameObject("TrackNavigationProbe").AddComponent<TrackNavigationProbe>();
        probe.transform.SetPositionAndRotation(spline.Interpolate(tf) + Vector3.up * 3f, Quaternion.LookRotation(spline.GetTangent(tf)));
        probe.validateStart();
        Assert.True(probe.startValid);
        probe.performLateralSampling();
        var samples = probe.samples;
        Assert.Equal(TrackProbeType.Barrier, samples[0].type);
        Assert.Equal(TrackProbeType.Barrier, samples[samples.Length - 1].type);
        Assert.All(samples.Skip(1).Take(samples.Length - 2), s => Assert.Equal(TrackProbeType.Drivable, s.type));
        Assert.All(samples, s => Assert.Equal(TrackSurfaceType.Paintable, s.surface));
        Assert.Equal(16f, Vector3.Distance(samples[0].position, samples[samples.Length - 1].position), 1);

        // Beside the track and high above it, the safe transform is just above the surface at the nearest point
        var segment = TrackNavigationUtility.FindClosestSafeTrackTransform(nearest + probe.transform.right * 5f + Vector3.up * 20f, 1f, out safe, out var rotation);
        Assert.Same(spline, segment.Spline);
        Assert.Equal(1f, safe.y, 2);
        Assert.True(Vector3.Distance(new Vector3(nearest.x, 1f, nearest.z), safe) < 0.5f, "safe " + safe);
        Assert.Equal(Vector3.up, rotation * Vector3.up);
    }

    // A spline segment's metadata on each control point of a spline, linked forwards in order.
    static TrackSplineSegment[] Metas(CurvySpline spline)
    {
        var metas = spline.ControlPoints.Select(cp =>
        {
            var meta = cp.gameObject.AddComponent<TrackSplineSegment>();
            meta.segment = cp;
            meta.leftBoundary = meta.rightBoundary = cp.position;
            meta.rotation = Quaternion.identity;
            return meta;
        }).ToArray();
        for (int i = 0; i < metas.Length; i++)
        {
            metas[i].forwards = i + 1 < metas.Length ? new[] { metas[i + 1] } : null;
            metas[i].backwards = i > 0 ? new[] { metas[i - 1] } : null;
        }
        return metas;
    }

    static void Link(TrackSplineSegment from, params TrackSplineSegment[] to)
    {
        from.forwards = to;
        foreach (var next in to) next.backwards = (next.backwards ?? new TrackSplineSegment[0]).Append(from).ToArray();
    }

    [Fact]
    public void TheSectorGraphOfTheTrackFindsTheShortcutTheDeadEndAndEveryLap()
    {
        var track = OpenTrack();
        var main = Metas(track.GetComponentInChildren<CurvySpline>());
        var shortcutSpline = CurvySpline.Create();
        shortcutSpline.Add(new Vector3(10, 0, 20), new Vector3(0, 0, 0), new Vector3(-10, 0, -20));
        var shortcut = Metas(shortcutSpline);
        var spurSpline = CurvySpline.Create();
        spurSpline.Add(new Vector3(10, 0, -80), new Vector3(20, 0, -90));
        var spur = Metas(spurSpline);

        // The loop closes; past the second control point a junction forks onto the shortcut, which joins again at the
        // fifth; past the sixth a spur leads off to a dead end
        Link(main[6], main[0]);
        var junction = main[1].gameObject.AddComponent<TrackSplineConnections>();
        junction.forwardsOnly = new[] { main[2], shortcut[0] };
        junction.backwardsOnly = new[] { main[0] };
        main[2].backwards = null;
        Link(main[1], junction.Forwards);
        Link(shortcut[2], main[4]);
        main[6].backwards = null;
        Link(main[5], spur[0], main[6]);

        // Sectors run from each junction to the next, as the editor makes them
        var sectors = new[] { main[4], main[6], main[2], shortcut[0], spur[0] }.Select(m => TrackSplineSector.CreateGameObject(m)).ToArray();
        for (int i = 0; i < sectors.Length; i++)
        {
            var sector = sectors[i];
            sector.index = i;
            sector.forwards = sector.endMeta.forwards?.Select(m => sectors.First(s => s.startMeta == m)).ToArray();
            sector.backwards = sectors.Where(s => s.endMeta.forwards != null && s.endMeta.forwards.Contains(sector.startMeta)).ToArray();
            for (var meta = sector.startMeta; meta != sector.endMeta; meta = meta.forwards[0])
                sector.length += Vector3.Distance(meta.position, meta.forwards[0].position);
            sector.length += sector.endMeta.forwards == null ? 0f : Vector3.Distance(sector.endPosition, sector.endMeta.forwards.Last().position);
        }
        TrackSplineSector after = sectors[0], lap = sectors[1], around = sectors[2], cut = sectors[3], deadEnd = sectors[4];
        Assert.Same(main[5], after.endMeta);
        Assert.Same(main[1], lap.endMeta);
        Assert.Same(main[3], around.endMeta);
        Assert.Same(spur[1], deadEnd.endMeta);

        var breadthFirst = new TrackSplineSector.BreadthFirstWalker(lap);
        var order = new System.Collections.Generic.List<TrackSplineSector>();
        while (breadthFirst.Walk(s => { order.Add(s); return true; })) { }
        Assert.Equal(new[] { lap, around, cut, after, deadEnd }, order);
        var depthFirst = new TrackSplineSector.DepthFirstWalker(lap);
        order.Clear();
        while (depthFirst.Walk(s => { order.Add(s); return true; })) { }
        Assert.Equal(new[] { lap, cut, after, deadEnd, around }, order);

        // From the lap sector back to the one after the join, the shortcut is the cheaper way
        var finder = new TrackSplineSector.HeuristicPathFinder(sectors, lap.index, after.index);
        while (finder.Walk((a, b) => b.length, (a, goal) => Vector3.Distance(a.endPosition, goal.startPosition))) { }
        Assert.Equal(new[] { lap, cut, after }, finder.ConstructPath());

        var deadEnds = new TrackSplineSector.DeadEndFinder(lap);
        while (deadEnds.Walk()) { }
        Assert.Equal(new[] { deadEnd }, deadEnds.Dead);
        deadEnds.Reset(lap);
        while (deadEnds.Walk()) { }
        Assert.Equal(new[] { deadEnd }, deadEnds.Dead);
        // A dead end with no backward connections is dead all the same
        deadEnd.backwards = null;
        deadEnds.Reset(lap);
        while (deadEnds.Walk()) { }
        Assert.Equal(new[] { deadEnd }, deadEnds.Dead);

        // Every lap from the lap sector back to it, cheapest first
        var laps = new TrackSplineSector.ExhaustivePathFinder(sectors, lap.index);
        while (laps.Walk()) { }
        var paths = new TrackSplinePaths(laps.Paths);
        Assert.Equal(2, paths.noofPaths);
        Assert.Equal(new[] { lap, cut, after }, paths.shortestRoute.sectors);
        Assert.Equal(new[] { lap, around, after }, paths.longestRoute.sectors);
    }

    // The share of a team's paint in a small circle at a surface uv.
    static float Friendly(TrackSurfaceHexSection section, Vector2 uv, int team)
    {
        var accum = new TrackSurfaceAccum[RaceController.instance.state.raceMode.numOfTeams];
        section.updateTrackSurfaceAccumOnTrackSurface(accum, out int searched, out _, uv, 16f, 3, Time.time, 1f);
        return section.getFriendlyTeamPercentOnTrackSurface(accum, team, searched);
    }

    [Fact]
    public void CaptureBrushesPaintTheSurfaceAlongTheirSplineAndUnderTheirNode()
    {
        SceneManager.LoadScene("Start");
        Assert.True(Engine.RunUntil(() => GlobalGameState.current == GameState.TitleScreen, 30f));
        var track = TrackContainer.instance;
        var spline = track.GetComponentInChildren<CurvySpline>();
        var section = track.hexManager.registeredSections[0];
        foreach (var car in RaceCarService.Instance.raceCars.ToArray()) car.gameObject.SetActive(false);
        GlobalGameState.ChangeState(GameState.Racing);

        // A capture spline baked down the middle of the far straight, registered with the painter
        var brush = new GameObject("TrackCaptureSpline").AddComponent<TrackCaptureSpline>();
        const int cacheSize = 10;
        brush.spline = spline;
        brush.splineCacheSize = cacheSize;
        brush.splinePositionCache = new Vector3[cacheSize];
        brush.splineTexcoordCache = new Vector2[cacheSize];
        brush.splineSurfaceCache = new MeshRenderer[cacheSize];
        for (int i = 0; i < cacheSize; i++)
        {
            float distance = spline.Length * 0.5f + 2f * i;
            brush.splinePositionCache[i] = spline.Interpolate(spline.DistanceToTF(distance));
            brush.splineTexcoordCache[i] = new Vector2(0.5f, distance / spline.Length);
            brush.splineSurfaceCache[i] = section.meshRenderer;
        }
        brush.hasDetectedTrack = true;
        brush.splineType = TrackCaptureType.Captured;
        brush.splineTeam = 1;
        brush.splineRadius = 16f;
        track.hexManager.registeredBrushes = new TrackCaptureBrush[] { brush };
        Engine.Step();
        Assert.False(brush.enabled);
        Assert.Equal(0f, Friendly(section, brush.splineTexcoordCache[5], 1));

        // Enabled, it paints its way along the cache once
        brush.enabled = true;
        Engine.Run(0.5f);
        Assert.False(brush.enabled);
        Assert.Equal(1f, Friendly(section, brush.splineTexcoordCache[5], 1));

        // A node above the near straight registers itself and paints the surface under it
        var node = new GameObject("TrackCaptureNode").AddComponent<TrackCaptureNode>();
        node.transform.position = spline.Interpolate(spline.DistanceToTF(spline.Length * 0.25f)) + Vector3.up * 2f;
        node.layerMask = 1 << LayerMask.NameToLayer("TrackSurface");
        node.updateContinuously = true;
        node.nodeType = TrackCaptureType.Captured;
        node.nodeTeam = 0;
        node.nodeRadius = 16f;
        Engine.Run(0.1f);
        Assert.True(node.hasDetectedTrack);
        Assert.Equal(1f, Friendly(section, node.nodeTexcoordCache, 0));
    }

    [Fact]
    public void TheGeneratedTrackIsSavedToTheSceneAndExportedWithoutItsGenerators()
    {
        var track = OpenTrack();
        var createTrack = track.GetComponentInChildren<CreateTrack>();
        var generator = createTrack.Generator;
        var section = createTrack.TrackSurfaces.Items[0];
        generator.Refresh(true);
        Assert.Same(section, createTrack.TrackSurfaces.Items[0]);
        Assert.Equal(1, createTrack.TrackSurfaceCount);

        // Saved to the scene: a plain copy of the section with a mesh of its own
        var export = new GameObject("Export");
        var saved = createTrack.SaveToScene(export.transform);
        Assert.Null(saved.GetComponent<CGMeshResource>());
        var savedMesh = saved.GetComponent<MeshFilter>().sharedMesh;
        Assert.NotSame(section.Filter.sharedMesh, savedMesh);
        Assert.Equal(createTrack.VertexCount, savedMesh.vertexCount);

        // Generated parts under their generator markers, and an object switched off
        var barriers = new GameObject("Barriers", typeof(BarrierGenerator));
        barriers.transform.SetParent(track.transform);
        new GameObject("Wall", typeof(MeshFilter), typeof(MeshRenderer)).transform.SetParent(barriers.transform);
        new GameObject("Decorations", typeof(TrackDecorationGenerator)).transform.SetParent(track.transform);
        var props = new GameObject("Props", typeof(PrefabGenerator), typeof(PrefabCloner));
        props.transform.SetParent(track.transform);
        new GameObject("Hidden").transform.SetParent(track.transform);
        track.transform.Find("Hidden").gameObject.SetActive(false);

        TrackCleanup.RemoveCurvyComponentsUnderTransform(generator.transform);
        TrackCleanup.RemoveCurvyComponentsUnderTransform(track.transform);
        TrackCleanup.RemoveGeneratorsUnderTransform(track.transform);
        TrackCleanup.RemoveInactiveObjects(track.transform);
        TrackCleanup.RemoveEmptyTransforms(track.transform);

        // The generator, its modules and the splines are gone, and with them the pooled section; the refill surface
        // the generator made is kept in a container of its own
        Assert.False(section);
        Assert.Empty(track.GetComponentsInChildren<CGModule>(true));
        Assert.Empty(track.GetComponentsInChildren<CurvyGenerator>(true));
        Assert.Empty(track.GetComponentsInChildren<CurvySpline>(true));
        Assert.Empty(track.GetComponentsInChildren<CurvySplineSegment>(true));
        var exported = track.transform.Find("Curvy Generator_Create Mesh_Exported");
        Assert.Single(exported.GetComponentsInChildren<MeshFilter>());
        Assert.Null(exported.GetComponentInChildren<CGMeshResource>());
        // The markers are gone but what they made stays; the emptied and the switched-off objects are gone
        Assert.Null(barriers.GetComponent<BarrierGenerator>());
        Assert.NotNull(barriers.transform.Find("Wall"));
        Assert.Null(track.transform.Find("Decorations"));
        Assert.Null(props.GetComponent<PrefabGenerator>());
        Assert.NotNull(props.GetComponent<PrefabCloner>());
        Assert.Null(track.transform.Find("Hidden"));

        TrackCleanup.RemoveAllChildren(export.transform);
        Assert.False(saved);
    }
}
