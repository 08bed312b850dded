// The game's small helpers that the jobs rest on: pattern fill of the hex section arrays, the shuffle of starting
// grids and AI characters, range sampling, smoothed track normals and scene paths in the log.
using System.Linq;
using Calnelia;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class HelperTests : GameTest
{
    [Fact]
    public void FillRepeatsThePatternAndRefusesOneLongerThanTheArray()
    {
        // The pattern 1, 2, 3 repeats across the ten slots, and the last repeat stops after its
        // first element.
        var values = new int[10];
        values.Fill(1, 2, 3);
        Assert.Equal(new[] { 1, 2, 3, 1, 2, 3, 1, 2, 3, 1 }, values);
        // A three-value pattern cannot fit a two-element array, so the call throws.
        Assert.Throws<System.ArgumentException>(() => new int[2].Fill(1, 2, 3));
    }

    [Fact]
    public void ShuffleKeepsEveryElementAndCanMoveEachToAnySlot()
    {
        var seenLast = new bool[4];
        // Each of 200 seeds checks that the shuffle is a permutation, and seenLast records which
        // original element landed in the last slot.
        for (int seed = 0; seed < 200; seed++)
        {
            Random.InitState(seed);
            var order = new[] { 0, 1, 2, 3 };
            Arrayx.shuffleArray(ref order);
            Assert.Equal(new[] { 0, 1, 2, 3 }, order.OrderBy(i => i));
            seenLast[order[3]] = true;
        }
        // All four elements must reach the last slot under some seed, so no element stays pinned.
        Assert.All(seenLast, Assert.True);
    }

    [Fact]
    public void RangeSamplesClampTheFractionAndContainsIsInclusive()
    {
        var range = new MinMaxRange { min = 2f, max = 6f };
        // A quarter of the way from 2 to 6 is 2 + 0.25 × 4 = 3.
        Assert.Equal(3f, range.getValueAtPoint(0.25f));
        // Fractions above 1 or below 0 clamp to max and min.
        Assert.Equal(6f, range.getValueAtPoint(1.5f));
        Assert.Equal(2f, range.getValueAtPoint(-1f));
        // The max bound counts as inside, and anything past it, such as 6.01, does not.
        Assert.True(range.contains(6f));
        Assert.False(range.contains(6.01f));
    }

    [Fact]
    public void InterpolatedNormalBlendsTheVertexNormalsAtTheHit()
    {
        var mesh = new Mesh
        {
            vertices = new[] { new Vector3(-1, 0, -1), new Vector3(-1, 0, 1), new Vector3(1, 0, -1) },
            normals = new[] { Vector3.up, Vector3.up, new Vector3(1, 1, 0).normalized },
            triangles = new[] { 0, 1, 2 },
        };
        var surface = new GameObject("Surface").AddComponent<MeshCollider>();
        surface.sharedMesh = mesh;

        // The ray lands on the edge from vertex 0 to vertex 2, three quarters of the way toward
        // vertex 2, whose normal tilts toward +x.
        Assert.True(Physics.Raycast(new Vector3(1f, 5f, -1f) + new Vector3(-0.5f, 0f, 0f), Vector3.down, out var hit, 10f));
        var normal = hit.interpolatedNormal();
        // The flat face normal stays up, while the interpolated one leans toward the tilted vertex
        // normal and stays unit length.
        Assert.Equal(Vector3.up, hit.normal);
        Assert.True(normal.x > 0.2f && normal.y > 0.8f, normal.ToString());
        Assert.Equal(1f, normal.magnitude, 3);
    }

    [Fact]
    public void SceneStringsNameTheParentsAndTheScene()
    {
        Engine.RegisterScene("Track", () =>
        {
            var root = new GameObject("Root");
            var child = new GameObject("Child");
            child.transform.SetParent(root.transform);
            new GameObject("Car", typeof(BoxCollider)).transform.SetParent(child.transform);
        });
        SceneManager.LoadScene("Track");
        var car = GameObject.Find("Root/Child/Car").transform;

        // The ancestors' names come first, joined by dots, and the scene name comes last; passing
        // false leaves only the object's own name before the scene.
        Assert.Equal("Root.Child.Car.Track", car.ToSceneString());
        Assert.Equal("Car.Track", car.ToSceneString(false));
        Assert.Same(car.GetComponent<BoxCollider>(), GameObject.Find("Root").transform.FindChildComponent<BoxCollider>("Child/Car"));
    }
}
