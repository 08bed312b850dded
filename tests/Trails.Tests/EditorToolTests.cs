// The tools a track builder runs in the editor, on the generated track of a gameplay scene: the track space's segments
// and corners between the barriers, navigation probe sampling and the safe respawn transform, the spline sector graph
// and its path finders, the capture brushes painting the surface, and the export of the generated track.
using System.Linq;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

public class EditorToolTests : GameTest
{
    readonly ITestOutputHelper log;
    public EditorToolTests(ITestOutputHelper log) { this.log = log; }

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
        wall.Add(new Vector3(x, -Mathf.Sign(x), 0), new Vector3(x, Mathf.Sign(x), 0));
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
        foreach (var s in space.sections) log.WriteLine($"{s.name} {s.type} {s.turnDirection} {s.start.id}-{s.end.id} {s.bounds}");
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
        foreach (var s in samples) log.WriteLine($"{s.type} {s.surface} {s.position}");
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
}
