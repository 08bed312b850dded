// The engine's message order, activation and deferred destruction, run through the game's decal projectors,
// which register with DecalService in OnEnable and leave it in OnDisable; coroutine timing through the tick-up switches.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LifecycleTests : GameTest
{
    /// <summary>
    /// Shared registry whose diffuse, normals and decals lists every test reads after each step to
    /// see which projectors are registered and in what order.
    /// </summary>
    static DecalService Service => DecalService.Instance;

    [Fact]
    public void SceneObjectsAreEnabledOnlyOnceTheSceneIsBuilt()
    {
        // The builder sets the mode to Normals after AddComponent, so the projector can only land
        // in normals if its OnEnable runs after the builder returns, once the scene is built.
        Engine.RegisterScene("Decals", () => new GameObject("Projector").AddComponent<DecalProjector>().mode = DecalMode.Normals);
        SceneManager.LoadScene("Decals", LoadSceneMode.Additive);

        var projector = UnityEngine.Object.FindObjectOfType<DecalProjector>();
        // Had OnEnable run inside AddComponent, the projector would still have had its default
        // mode and been put in diffuse, as the default-mode test shows; normals being filled and
        // diffuse empty proves the later timing.
        Assert.Equal(new[] { projector }, Service.normals);
        Assert.Empty(Service.diffuse);
    }

    [Fact]
    public void AnInactivePrefabClonesInactiveAndRegistersWhenActivated()
    {
        Engine.RegisterPrefab("Decal", () =>
        {
            var go = new GameObject("Decal");
            go.AddComponent<DecalProjector>();
            go.SetActive(false);
            return go;
        });
        var prefab = Engine.Prefab("Decal");
        // Instantiate copies the prefab's inactive state, so the clone's projector gets no
        // OnEnable and diffuse stays empty until SetActive(true).
        var clone = UnityEngine.Object.Instantiate(prefab);
        Assert.False(clone.activeSelf);
        Assert.Empty(Service.diffuse);

        clone.SetActive(true);
        Assert.Equal(new[] { clone.GetComponent<DecalProjector>() }, Service.diffuse);
        // The registered entry is the clone's component, so the prefab's own projector never
        // registered.
        Assert.NotSame(prefab.GetComponent<DecalProjector>(), Service.diffuse[0]);
    }

    [Fact]
    public void DisablingAComponentOrItsParentUnregistersIt()
    {
        var parent = new GameObject("Parent");
        var projector = new GameObject("Projector").AddComponent<DecalProjector>();
        projector.transform.SetParent(parent.transform);

        // Trace: disabled, so out; enabled, so in; parent inactive, so out again. Finally the
        // component is disabled while the parent is inactive, so reactivating the parent must not
        // register it.
        projector.enabled = false;
        Assert.Empty(Service.diffuse);
        projector.enabled = true;
        Assert.Single(Service.diffuse);
        parent.SetActive(false);
        Assert.Empty(Service.diffuse);
        projector.enabled = false;
        parent.SetActive(true);
        Assert.Empty(Service.diffuse);
    }

    [Fact]
    public void DestroyTakesEffectAtTheEndOfTheFrame()
    {
        var go = new GameObject("Projector");
        go.AddComponent<DecalProjector>();

        // Destroy is deferred: the object still converts to true and stays registered for the rest
        // of this frame.
        UnityEngine.Object.Destroy(go);
        Assert.True(go);
        Assert.Single(Service.diffuse);

        // After the frame ends, Unity's overloaded bool and == null both report the object as
        // destroyed, and its OnDisable has removed it from diffuse.
        Engine.Step();
        Assert.False(go);
        Assert.True(go == null);
        Assert.Empty(Service.diffuse);
    }

    [Fact]
    public void ProjectorsStaySortedByInstanceIdWhateverTheOrderTheyAreEnabled()
    {
        var projectors = Enumerable.Range(0, 5).Select(i => new GameObject("P" + i).AddComponent<DecalProjector>()).ToList();
        foreach (var p in projectors) p.enabled = false;
        // Enabling in reverse adds P4 first, yet the list still equals creation order. The service
        // keeps projectors ordered by instance id, not by when they registered.
        foreach (var p in Enumerable.Reverse(projectors)) p.enabled = true;

        Assert.Equal(projectors, Service.diffuse);
    }

    [Fact]
    public void ARegistrationFollowsTheModeItWasMadeWith()
    {
        var projector = new GameObject("Projector").AddComponent<DecalProjector>();
        // Changing the mode after registration leaves the projector in diffuse. It moves to decals
        // only through fullRegistration.
        projector.mode = DecalMode.Default;
        Assert.Single(Service.diffuse);

        projector.fullRegistration();
        Assert.Empty(Service.diffuse);
        Assert.Equal(new[] { projector }, Service.decals);

        projector.enabled = false;
        Assert.Empty(Service.decals);
        // Once OnDisable has removed it from decals, unregistering the same projector again throws
        // instead of being ignored.
        Assert.Throws<ArgumentOutOfRangeException>(() => Service.Unregister(projector));
    }

    [Fact]
    public void CoroutinesWaitTheirScaledSecondsAndChainThroughNestedStarts()
    {
        var parent = new GameObject("Switches");
        var animator = parent.AddComponent<Animator>();
        var car = new GameObject("Car").transform;
        var nodes = Enumerable.Range(0, 3).Select(i =>
        {
            var go = new GameObject("Switch" + i, typeof(MeshRenderer), typeof(AudioSource));
            go.transform.SetParent(parent.transform);
            var node = go.AddComponent<TickUpSwitchTrigger>();
            node.targetAnimator = animator;
            node.failureWipeSpeed = 0.5f;
            return node;
        }).ToList();
        Engine.Step();
        foreach (var node in nodes) node.setControllingCar(car);

        // Each switch waits failureWipeSpeed (0.5 scaled seconds) before the next one back.
        // nodes[2] clears at once, nodes[1] after 0.5 s and nodes[0] after 1.0 s.
        nodes[2].StartCoroutine(nodes[2].wipeChainBackwards());
        Assert.Null(nodes[2].controllingCar);
        Engine.Run(0.45f);
        Assert.Same(car, nodes[1].controllingCar);
        Engine.Run(0.1f);
        Assert.Null(nodes[1].controllingCar);
        Assert.Same(car, nodes[0].controllingCar);

        // At 0.55 s, 0.05 s of nodes[0]'s wait has passed. At half scale, 0.9 real seconds adds
        // only 0.45 scaled seconds, so nodes[0] is still held. A further 0.2 (0.1 scaled) passes
        // the end of the wait.
        Time.timeScale = 0.5f;
        Engine.Run(0.9f);
        Assert.Same(car, nodes[0].controllingCar);
        Engine.Run(0.2f);
        Assert.Null(nodes[0].controllingCar);
    }
}
