// Stand-in for Curvy Generator's module base, slots and their attributes (FluffyUnderware.Curvy.Generator), written for
// the .NET build: modules pass data through linked slots; a module refreshes when dirty, after the modules feeding it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace FluffyUnderware.Curvy.Generator
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleInfoAttribute : Attribute
    {
        public readonly string MenuName;
        public string ModuleName;
        public ModuleInfoAttribute(string menuName) { MenuName = menuName; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SlotInfo : Attribute
    {
        public readonly Type[] DataTypes;
        public string Name;
        public bool Array;
        protected SlotInfo(params Type[] dataTypes) { DataTypes = dataTypes; }
    }

    public class InputSlotInfo : SlotInfo
    {
        public bool Optional;
        public InputSlotInfo(params Type[] dataTypes) : base(dataTypes) { }
    }

    public class OutputSlotInfo : SlotInfo
    {
        public OutputSlotInfo(Type dataType) : base(dataType) { }
    }

    public abstract class CGDataRequestParameter { }

    public class CGDataRequestRasterization : CGDataRequestParameter
    {
        public int Resolution;
        public CGDataRequestRasterization(int resolution) { Resolution = resolution; }
    }

    // A module that makes its output when asked (the spline inputs), rather than storing it on refresh.
    public interface IOnRequestProcessing
    {
        CGData[] OnSlotDataRequest(CGModuleInputSlot requestedBy, CGModuleOutputSlot requestedSlot, params CGDataRequestParameter[] requests);
    }

    [Serializable]
    public class CGModuleSlot
    {
        [SerializeField] CGModule m_Module;
        [SerializeField] string m_Name;
        [SerializeField] List<CGModule> m_LinkedModules = new List<CGModule>();
        [SerializeField] List<string> m_LinkedSlotNames = new List<string>();
        [NonSerialized] SlotInfo mInfo;

        public CGModule Module => m_Module;
        public string Name => m_Name;
        public SlotInfo Info => mInfo;
        public bool IsLinked => LinkedSlots.Count > 0;
        internal void Setup(CGModule module, string name, SlotInfo info) { m_Module = module; m_Name = name; mInfo = info; }

        public List<CGModuleSlot> LinkedSlots
        {
            get
            {
                var res = new List<CGModuleSlot>();
                for (int i = 0; i < m_LinkedModules.Count; i++)
                {
                    var m = m_LinkedModules[i];
                    if (!m) continue;
                    CGModuleSlot s = this is CGModuleInputSlot ? m.GetOutputSlot(m_LinkedSlotNames[i]) : (CGModuleSlot)m.GetInputSlot(m_LinkedSlotNames[i]);
                    if (s != null) res.Add(s);
                }
                return res;
            }
        }

        public bool LinkTo(CGModuleSlot other)
        {
            var input = this as CGModuleInputSlot ?? other as CGModuleInputSlot;
            var output = this as CGModuleOutputSlot ?? other as CGModuleOutputSlot;
            if (input == null || output == null || input.Module == null || output.Module == null) { Debug.LogError("Curvy: a link joins an output slot to an input slot of set-up modules"); return false; }
            Type outType = output.Info.DataTypes[0];
            if (!input.Info.DataTypes.Any(t => t.IsAssignableFrom(outType))) { Debug.LogError("Curvy: " + output.Name + " (" + outType.Name + ") does not fit input " + input.Name); return false; }
            if (!input.Info.Array) input.UnlinkAll();
            input.Add(output); output.Add(input);
            input.Module.OnStateChange(); output.Module.OnStateChange();
            return true;
        }

        public void UnlinkFrom(CGModuleSlot other)
        {
            if (other == null) return;
            Remove(other); other.Remove(this);
            if (Module) Module.OnStateChange();
            if (other.Module) other.Module.OnStateChange();
        }

        public void UnlinkAll() { foreach (var s in LinkedSlots) UnlinkFrom(s); }

        void Add(CGModuleSlot other) { m_LinkedModules.Add(other.Module); m_LinkedSlotNames.Add(other.Name); }
        void Remove(CGModuleSlot other)
        {
            for (int i = m_LinkedModules.Count - 1; i >= 0; i--)
                if (m_LinkedModules[i] == other.Module && m_LinkedSlotNames[i] == other.Name) { m_LinkedModules.RemoveAt(i); m_LinkedSlotNames.RemoveAt(i); }
        }
    }

    [Serializable]
    public class CGModuleInputSlot : CGModuleSlot
    {
        public InputSlotInfo InputInfo => Info as InputSlotInfo;

        public T GetData<T>(params CGDataRequestParameter[] requests) where T : CGData
        {
            var all = GetAllData<T>(requests);
            return all.Count > 0 ? all[0] : null;
        }

        public List<T> GetAllData<T>(params CGDataRequestParameter[] requests) where T : CGData
        {
            var res = new List<T>();
            foreach (CGModuleOutputSlot src in LinkedSlots)
            {
                CGData[] data;
                if (src.Module is IOnRequestProcessing p) { src.Module.EnsureFresh(); data = p.OnSlotDataRequest(this, src, requests); }
                else data = src.Data;
                if (data != null) res.AddRange(data.OfType<T>());
            }
            return res;
        }
    }

    [Serializable]
    public class CGModuleOutputSlot : CGModuleSlot
    {
        [NonSerialized] CGData[] mData = new CGData[0];

        public OutputSlotInfo OutputInfo => Info as OutputSlotInfo;

        // Reading brings the module (and what feeds it) up to date first.
        public CGData[] Data
        {
            get
            {
                if (!Module) return new CGData[0];
                Module.EnsureFresh();
                if (Module is IOnRequestProcessing p) return p.OnSlotDataRequest(null, this) ?? new CGData[0];
                return mData ?? new CGData[0];
            }
        }
        public void SetData(params CGData[] data) => mData = data?.Where(d => d != null).ToArray() ?? new CGData[0];
        public void ClearData() => mData = new CGData[0];
        public T GetData<T>() where T : CGData => Data.OfType<T>().FirstOrDefault();
    }

    // Names a module's output slot; PaintRefillSpawner and VolumeController read a volume through it.
    [Serializable]
    public class CGDataReference
    {
        [SerializeField] CGModule m_Module;
        [SerializeField] string m_SlotName;

        public CGDataReference() { }
        public CGDataReference(CGModule module, string slotName) { m_Module = module; m_SlotName = slotName; }

        public CGModule Module => m_Module;
        public string SlotName => m_SlotName;
        public CGData[] Data => (m_Module ? m_Module.GetOutputSlot(m_SlotName) : null)?.Data ?? new CGData[0];
        public T GetData<T>() where T : CGData => Data.OfType<T>().FirstOrDefault();
    }

    public abstract class CGModule : MonoBehaviour
    {
        // Slot lists, rebuilt when missing or copied from another module (a clone made by Instantiate).
        class SlotCache
        {
            public CGModule owner;
            public List<CGModuleInputSlot> input = new List<CGModuleInputSlot>();
            public List<CGModuleOutputSlot> output = new List<CGModuleOutputSlot>();
        }
        SlotCache mSlots;
        bool mDirty = true, mRefreshing, mPropagating;

        protected CGModule() { InitSlots(); }

        public List<string> UIMessages { get; } = new List<string>();
        public string ModuleName { get => name; set => name = value; }
        public CurvyGenerator Generator
        {
            get
            {
                for (var t = transform; t != null; t = t.parent) { var g = t.GetComponent<CurvyGenerator>(); if (g) return g; }
                return null;
            }
        }

        public List<CGModuleInputSlot> Input => Slots.input;
        public List<CGModuleOutputSlot> Output => Slots.output;
        public Dictionary<string, CGModuleInputSlot> InputByName => Input.ToDictionary(s => s.Name);
        public Dictionary<string, CGModuleOutputSlot> OutputByName => Output.ToDictionary(s => s.Name);
        public CGModuleInputSlot GetInputSlot(string name) => Input.FirstOrDefault(s => s.Name == name);
        public CGModuleOutputSlot GetOutputSlot(string name) => Output.FirstOrDefault(s => s.Name == name);

        // Setting Dirty also flags every module fed by this one.
        public bool Dirty
        {
            get => mDirty;
            set
            {
                mDirty = value;
                if (!value || mPropagating) return;
                mPropagating = true;
                foreach (var o in Output) foreach (var s in o.LinkedSlots) s.Module.Dirty = true;
                mPropagating = false;
            }
        }

        // Every required input is linked.
        public virtual bool IsConfigured => Input.All(s => (s.InputInfo != null && s.InputInfo.Optional) || s.IsLinked);

        public virtual void Reset()
        {
            var info = GetType().GetCustomAttribute<ModuleInfoAttribute>();
            ModuleName = info?.ModuleName ?? info?.MenuName?.Split('/').Last() ?? GetType().Name;
            Dirty = true;
        }
        public virtual void OnTemplateCreated() { }
        public virtual void OnStateChange()
        {
            Dirty = true;
            if (!IsConfigured) foreach (var o in Output) o.ClearData();
        }
        public virtual void Refresh() { UIMessages.Clear(); }
        protected virtual bool UpgradeVersion(string oldVersion, string newVersion) => true;
        // True when an outside source (a spline) changed since the last look.
        protected virtual bool SourceChanged() => false;

        protected virtual void Awake() { InitSlots(); mDirty = true; }

        // Refreshes the modules feeding this one, then this one if it is dirty.
        internal void EnsureFresh()
        {
            if (mRefreshing) return;
            mRefreshing = true;
            try
            {
                foreach (var i in Input) foreach (var s in i.LinkedSlots) s.Module.EnsureFresh();
                if (SourceChanged()) Dirty = true;
                if (mDirty)
                {
                    mDirty = false;
                    if (IsConfigured) Refresh();
                    else { UIMessages.Clear(); foreach (var o in Output) o.ClearData(); }
                }
            }
            finally { mRefreshing = false; }
        }

        SlotCache Slots { get { if (mSlots == null || !ReferenceEquals(mSlots.owner, this)) InitSlots(); return mSlots; } }

        void InitSlots()
        {
            var cache = new SlotCache { owner = this };
            for (var t = GetType(); t != null && t != typeof(CGModule); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var info = f.GetCustomAttribute<SlotInfo>();
                    if (info == null || !typeof(CGModuleSlot).IsAssignableFrom(f.FieldType)) continue;
                    var slot = (CGModuleSlot)f.GetValue(this);
                    if (slot == null) { slot = (CGModuleSlot)Activator.CreateInstance(f.FieldType); f.SetValue(this, slot); }
                    string n = info.Name ?? (f.Name.StartsWith("In") || f.Name.StartsWith("Out") ? f.Name.Substring(f.Name.StartsWith("In") ? 2 : 3) : f.Name);
                    slot.Setup(this, n, info);
                    if (slot is CGModuleInputSlot i) cache.input.Add(i); else cache.output.Add((CGModuleOutputSlot)slot);
                }
            mSlots = cache;
        }

        // ---- resources (generated objects kept as children of the module) ----
        public Component AddManagedResource(string resourceName, string context = "", int index = -1)
        {
            var res = CGResourceHandler.CreateResource(this, resourceName, context);
            if (res)
            {
                res.transform.SetParent(transform, false);
                res.name = index > -1 ? resourceName + index.ToString("000") : resourceName;
            }
            return res;
        }

        public void DeleteManagedResource(string resourceName, Component res, string context = "", bool dontUsePool = false)
        {
            if (res) CGResourceHandler.DestroyResource(this, resourceName, res, context, dontUsePool);
        }

        // The resources held by fields marked [CGResourceCollectionManager].
        public bool GetManagedResources(out List<Component> components, out List<string> componentNames)
        {
            components = new List<Component>();
            componentNames = new List<string>();
            for (var t = GetType(); t != null && t != typeof(CGModule); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attr = f.GetCustomAttribute<CGResourceCollectionManagerAttribute>();
                    if (attr == null || !(f.GetValue(this) is ICGResourceCollection col)) continue;
                    foreach (var c in col.ItemsArray)
                        if (c) { components.Add(c); componentNames.Add(attr.ResourceName); }
                }
            return components.Count > 0;
        }
    }
}
