// Stand-in for FluffyUnderware.DevTools (the inspector attributes, pools and extension methods Curvy ships with), written
// for the .NET build: the attributes only carry their values; the pools are plain components.
using System;
using UnityEngine;

namespace FluffyUnderware.DevTools
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class TabAttribute : Attribute
    {
        public readonly string TabName;
        public TabAttribute(string tabName) { TabName = tabName; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class LayerAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class LabelAttribute : Attribute
    {
        public readonly string Text;
        public LabelAttribute(string text) { Text = text; }
    }

    public abstract class ActionAttribute : Attribute
    {
        public enum ActionEnum { Show, Hide, Enable, Disable }
        public ActionEnum Action { get; set; }
    }

    // Shows or enables a field while another field or property has (or, inverted, has not) the given value.
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class FieldConditionAttribute : ActionAttribute
    {
        public readonly string FieldName;
        public readonly object Value;
        public readonly bool Inverse;
        public FieldConditionAttribute(string fieldOrProperty, object value, bool inverse = false) { FieldName = fieldOrProperty; Value = value; Inverse = inverse; }
    }

    public class PoolManager : MonoBehaviour { }
    public class ComponentPool : MonoBehaviour { }
}

namespace FluffyUnderware.DevTools.Extensions
{
    public static class GameObjectExt
    {
        // A copy of the object under newParent, keeping its world pose when keepTransform is set.
        public static GameObject DuplicateGameObject(this GameObject source, Transform newParent, bool keepTransform = false)
        {
            if (!source) return null;
            return UnityEngine.Object.Instantiate(source, newParent, keepTransform);
        }
    }

    public static class MeshFilterExt
    {
        public static void CalculateTangents(this MeshFilter filter)
        {
            if (filter && filter.sharedMesh) filter.sharedMesh.RecalculateTangents();
        }
    }
}
