/*
 * Quality selectors that turn parts of a scene on or off according to the current quality
 * settings. Each selector registers itself with QualityManager in Start. OnQualityRegistered
 * records what the selector controls, and OnQualityChanged shows or hides it. Only objects that
 * are active or enabled when recorded are tracked, so anything switched off in the scene stays
 * off. Three of the subclasses create their lists in OnQualityRegistered, so that hook must run
 * before OnQualityChanged on those.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BaseQualitySelector : MonoBehaviour
{
    // Start is called before the first frame update
    public virtual void Start()
    {
        QualityManager.Register(this);
    }

    /// <summary>
    /// Empty hook: subclasses collect the objects they control here.
    /// </summary>
    public virtual void OnQualityRegistered()
    {
    }

    /// <summary>
    /// Empty hook: subclasses compare the new quality against their threshold here.
    /// </summary>
    public virtual void OnQualityChanged()
    {
    }
}

public class ChildEnabledQualitySelector : BaseQualitySelector
{
    public Quality quality = Quality.Medium;

    /// <summary>
    /// Null until OnQualityRegistered runs, so OnQualityChanged would throw if called first.
    /// </summary>
    private List<GameObject> children;

    public override void OnQualityRegistered()
    {
        children = new List<GameObject>();
        // Only direct children are gathered, not deeper descendants.
        for (int i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);
            // activeSelf ignores the parent's state, so children hidden in the scene at
            // registration are never switched on later.
            if (child.gameObject.activeSelf)
            {
                children.Add(child.gameObject);
            }
        }
    }

    public override void OnQualityChanged()
    {
        // Compares the underlying enum values, so children stay visible at this selector's level
        // and at any higher-valued level.
        var enable = QualityManager.currentQuality.detailLevel >= this.quality;
        var count = children.Count;

        for (int i = 0; i < count; i++)
        {
            children[i].SetActive(enable);
        }
    }
}

public class MeshDetailQualitySelector : BaseQualitySelector
{
    public Quality minDetailLevel = Quality.Medium;
    /// <summary>
    /// Entries left null in the inspector are skipped at registration.
    /// </summary>
    public List<GameObject> roots = new List<GameObject>();
    public string description;

    /// <summary>
    /// Created with the field, unlike the other selectors, so OnQualityChanged is safe before
    /// registration.
    /// </summary>
    private List<MeshRenderer> renderers = new List<MeshRenderer>();

    public override void OnQualityRegistered()
    {
        for (int i = 0; i < roots.Count; i++)
        {
            if (roots[i])
            {
                // GetComponentsInChildren includes the root itself. Renderers disabled at
                // registration are left out and never re-enabled.
                renderers.AddRange(roots[i].GetComponentsInChildren<MeshRenderer>().Where(meshRenderer => meshRenderer.enabled));
            }
        }
    }

    public override void OnQualityChanged()
    {
        var enable = QualityManager.currentQuality.detailLevel >= this.minDetailLevel;

        for (int i = 0; i < renderers.Count; i++)
        {
            // Skips renderers destroyed since registration.
            if (renderers[i])
            {
                renderers[i].enabled = enable;
            }
        }
    }
}

public class ParticleQualitySelector : BaseQualitySelector
{
    public Quality quality = Quality.Medium;

    private List<ParticleSystem> particleSystems;

    public override void OnQualityRegistered()
    {
        particleSystems = new List<ParticleSystem>();
        FindRecurse(transform);
    }

    public override void OnQualityChanged()
    {
        // Uses particleQuality rather than detailLevel, so particles can be cut separately from
        // mesh detail.
        var enable = QualityManager.currentQuality.particleQuality >= this.quality;
        var count = particleSystems.Count;

        for (int i = 0; i < count; i++)
        {
            // The emission module is a struct-like handle, so setting enabled through the local
            // copy still changes the system.
            var emission = particleSystems[i].emission;
            // Only emission is switched, so particles already alive finish their lifetime instead
            // of vanishing.
            emission.enabled = enable;
        }
    }

    /// <summary>
    /// Depth-first walk from this selector's transform, which is itself checked for a
    /// ParticleSystem.
    /// </summary>
    void FindRecurse(Transform t)
    {
        var particles = t.GetComponent<ParticleSystem>();
        if (particles)
        {
            if (particles.emission.enabled)
            {
                particleSystems.Add(particles);
            }
        }
        var childCount = t.childCount;
        for (int i = 0; i < childCount; i++)
        {
            var child = t.GetChild(i);
            // A child with its own ParticleQualitySelector owns its subtree, so it is skipped to
            // avoid two thresholds fighting over the same systems.
            if (child.GetComponent<ParticleQualitySelector>())
            {
                continue;
            }
            FindRecurse(child);
        }
    }
}

public class LightQualitySelector : BaseQualitySelector
{
    public Quality quality = Quality.Medium;

    private List<Light> lights;

    public override void OnQualityRegistered()
    {
        lights = new List<Light>();
        FindRecurse(transform);
    }

    public override void OnQualityChanged()
    {
        // Uses lightQuality as the threshold source.
        var enable = QualityManager.currentQuality.lightQuality >= this.quality;
        var count = lights.Count;

        for (int i = 0; i < count; i++)
        {
            lights[i].enabled = enable;
        }
    }

    /// <summary>
    /// Same walk as the particle version: the root is included, and subtrees owned by another
    /// LightQualitySelector are skipped.
    /// </summary>
    void FindRecurse(Transform t)
    {
        var lt = t.GetComponent<Light>();
        if (lt && lt.enabled)
        {
            lights.Add(lt);
        }
        var childCount = t.childCount;
        for (int i = 0; i < childCount; i++)
        {
            var child = t.GetChild(i);
            if (child.GetComponent<LightQualitySelector>())
            {
                continue;
            }
            FindRecurse(child);
        }
    }
}
