/*
 * Feeds reflection cubemap data to materials. The single enabled instance holds a list of probe
 * snapshots. For a given position it ranks them by squared distance and writes the nearest two,
 * plus a blend weight, into each material's _EnvMap0 and _EnvMap1 parameters. With one probe only
 * _EnvMap0 is set; with no probes, or no enabled instance, materials are left untouched.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[ExecuteInEditMode]
public class Reflections : MonoBehaviour
{
    [System.Serializable]
    public class Probe
    {
        public ReflectionProbe sourceProbe;
        public Cubemap cubeMap;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 min;
        public Vector3 max;
        public float tempdist;

        /// <summary>
        /// Copies position, rotation and bounds at construction, so later changes to the probe are
        /// not picked up; cubeMap starts empty.
        /// </summary>
        public Probe(ReflectionProbe p)
        {
            position = p.transform.position;
            rotation = p.transform.rotation;
            min = p.bounds.min;
            max = p.bounds.max;
            sourceProbe = p;

            cubeMap = null;
        }
    }

    public List<Probe> sourceProbes;
    private static Reflections _instance;

    public Reflections()
    {
    }

    public void OnEnable()
    {
        _instance = this;
    }

    public void OnDisable()
    {
        // Only clears the slot if no other instance has replaced it since.
        if (_instance == this)
        {
            _instance = null;
        }
    }

    public static void ApplyShaderParameters(Probe p, Material m)
    {
        m.SetVector("_EnvMap0_BBoxMin", p.min);
        m.SetVector("_EnvMap0_BBoxMax", p.max);
        m.SetVector("_EnvMap0_Pos", p.position);
        m.SetTexture("_EnvMap0_Texture", p.cubeMap);
    }

    /// <summary>
    /// The blend weight is pa's share of the combined squared distances. With 4 and 12 it is 4 / 16
    /// = 0.25, and it rises toward 0.5 as the two probes become equally near.
    /// </summary>
    public static void ApplyShaderParameters(Probe pa, Probe pb, Material m)
    {
        m.SetVector("_EnvMap0_BBoxMin", pa.min);
        m.SetVector("_EnvMap0_BBoxMax", pa.max);
        m.SetVector("_EnvMap0_Pos", pa.position);
        m.SetTexture("_EnvMap0_Texture", pa.cubeMap);

        m.SetVector("_EnvMap1_BBoxMin", pb.min);
        m.SetVector("_EnvMap1_BBoxMax", pb.max);
        m.SetVector("_EnvMap1_Pos", pb.position);
        m.SetTexture("_EnvMap1_Texture", pb.cubeMap);

        //set lerp
        m.SetFloat("_EnvMapLerp", pa.tempdist / (pa.tempdist + pb.tempdist));
    }

    static int SortProbes(Probe a, Probe b)
    {
        return (a.tempdist.CompareTo(b.tempdist));
    }

    void ApplyShaderParametersInternal(Vector3 pos, Material[] materials)
    {
        if (sourceProbes.Count > 1)
        {
            for (int i = 0; i < sourceProbes.Count; i++)
            {
                // Squared distances rank the same as real ones, so the square root is skipped. The
                // sort reorders the shared list in place.
                sourceProbes[i].tempdist = Vector3.SqrMagnitude(pos - sourceProbes[i].position);
            }

            sourceProbes.Sort(SortProbes);

            for (int i = 0; i < materials.Length; i++)
            {
                ApplyShaderParameters(sourceProbes[0], sourceProbes[1], materials[i]);
            }
        }
        else if (sourceProbes.Count == 1)
        {
            for (int i = 0; i < materials.Length; i++)
            {
                ApplyShaderParameters(sourceProbes[0], materials[i]);
            }
        }
    }

    private void ApplyShaderParametersInternal(Renderer r)
    {
        ApplyShaderParametersInternal(r.bounds.center, r.materials);
    }

    public static void ApplyShaderParameters(Vector3 pos, Material[] materials)
    {
        if (_instance)
        {
            _instance.ApplyShaderParametersInternal(pos, materials);
        }
    }

    public static void ApplyShaderParameters(Renderer r)
    {
        ApplyShaderParameters(r.bounds.center, r.materials);
    }
}
