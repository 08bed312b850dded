// Stand-in for Curvy's CurvyGenerator (FluffyUnderware.Curvy.Generator), written for the .NET build: the modules are
// components on its child objects; Refresh (and, while enabled, every frame) brings dirty modules up to date.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace FluffyUnderware.Curvy.Generator
{
    public class CurvyGenerator : MonoBehaviour
    {
        public static CurvyGenerator Create() => new GameObject("Curvy Generator").AddComponent<CurvyGenerator>();

        public List<CGModule> Modules => GetComponentsInChildren<CGModule>(true).Where(m => m.Generator == this).ToList();

        // Adds a module on a new child object and resets it to its defaults, as adding it in the editor does.
        public T AddModule<T>() where T : CGModule => (T)AddModule(typeof(T));
        public CGModule AddModule(Type type)
        {
            var info = type.GetCustomAttribute<ModuleInfoAttribute>();
            var go = new GameObject(info?.ModuleName ?? type.Name);
            go.transform.SetParent(transform, false);
            var module = (CGModule)go.AddComponent(type);
            module.Reset();
            return module;
        }

        // includeOnRequestProcessing: also list the modules that make data on request (the spline inputs).
        public List<T> FindModules<T>(bool includeOnRequestProcessing = false) where T : CGModule =>
            Modules.OfType<T>().Where(m => includeOnRequestProcessing || !(m is IOnRequestProcessing)).ToList();

        public void Refresh(bool forceUpdate = false)
        {
            var modules = Modules;
            if (forceUpdate) foreach (var m in modules) m.Dirty = true;
            foreach (var m in modules) m.EnsureFresh();
        }

        void Update() => Refresh();
    }
}
