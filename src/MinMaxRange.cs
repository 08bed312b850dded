/*
 * Serializable float range: getValueAtPoint clamps frac to 0..1 and interpolates, so min 2, max 6,
 * frac 0.5 gives 4; contains includes both ends.
 */
using System;
using UnityEngine.Assertions;
using UnityEngine;

[Serializable]
public class MinMaxRange
{
    public float min = 0f;
    public float max = 0f;


    public MinMaxRange()
    {

    }
    public float getValueAtPoint(float frac)
    {
        return  min + (max - min) * Mathf.Clamp01(frac);

    }

    public bool contains(float val)
    {
        return val >= min && val <= max;
    }
}
