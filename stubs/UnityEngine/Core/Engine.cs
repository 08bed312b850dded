// Stand-in for the Unity player's frame loop and message dispatch: the host's part, driven by player/ and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> unstarted = new List<MonoBehaviour>();
        static List<MonoBehaviour> pending = new List<MonoBehaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<(Object obj, float time)> delayedDestroys = new List<(Object, float)>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static int deferDepth, assetDepth;

        class Invocation { public MonoBehaviour owner; public string method; public float time, repeat; }

        // Seconds of game time each Step() advances (the player runs at this fixed step).
        public static float frameStep = 1f / 60f;
        public static bool quitRequested => Application.quitRequested;
        // Host hooks run at the start of every frame (the input stand-in reads its devices here).
        public static event Action frameStarted;
        internal static bool BuildingAssets => assetDepth > 0;

        // Clears every object, scene, timer and engine static, as if the player had just started.
        public static void Reset()
        {
            Object.ResetState();
            behaviours.Clear(); unstarted.Clear(); pending.Clear(); destroyQueue.Clear(); delayedDestroys.Clear(); invokes.Clear();
            prefabs.Clear();
            deferDepth = assetDepth = 0;
            Coroutines.running.Clear();
            Time.ResetState();
            SceneManager.ResetState();
            Resources.ResetState();
            Physics.ResetState();
            PlayerPrefs.ResetState();
            Application.ResetState();
            // The generator is seeded with 0 on every reset, so each run draws the same numbers,
            // unlike the Unity player, which starts from a different seed at each launch.
            Random.InitState(0);
            InControl.InputManager.ResetState();
            PhotonClient.ResetState();
        }

        static readonly Dictionary<FieldInfo, object> initialStatics = new Dictionary<FieldInfo, object>();

        // Puts the static fields of the game's types (singletons, caches, static events) back to the values they had
        // the first time this was called; collections are refilled with their first contents, other objects made anew.
        public static void ResetStatics(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
            {
                if (type.ContainsGenericParameters) continue;
                try { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle); } catch (Exception) { continue; }
                foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral) continue;
                    if (!initialStatics.TryGetValue(f, out var initial)) { initialStatics[f] = Copy(f.GetValue(null)); continue; }
                    if (!f.IsInitOnly) f.SetValue(null, Copy(initial));
                    else if (f.GetValue(null) is Array array && initial is Array first) Array.Copy(first, array, Math.Min(first.Length, array.Length));
                    else if (f.GetValue(null) is IList list && initial is IList items) { list.Clear(); foreach (var e in items) list.Add(e); }
                    else if (f.GetValue(null) is IDictionary dict && initial is IDictionary entries) { dict.Clear(); foreach (DictionaryEntry e in entries) dict.Add(e.Key, e.Value); }
                }
            }
        }

        static object Copy(object v)
        {
            if (v == null || v is string || v is Delegate || v is Object || v.GetType().IsValueType) return v;
            if (v is Array a) return a.Clone();
            var t = v.GetType();
            if (v is IDictionary d && t.GetConstructor(new[] { t }) != null) return Activator.CreateInstance(t, d);
            if (v is IList l && t.GetConstructor(Type.EmptyTypes) != null) { var c = (IList)Activator.CreateInstance(t); foreach (var e in l) c.Add(e); return c; }
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : v;
        }

        public static void RegisterScene(string name, Action builder) => SceneManager.builders[name] = builder;
        public static void RegisterPrefab(string name, Func<GameObject> builder) { prefabBuilders[name] = builder; prefabs.Remove(name); }
        public static bool HasPrefab(string name) => prefabBuilders.ContainsKey(name);

        // A registered prefab: built once, as an asset that gets no messages, the way a prefab sits in a project.
        public static GameObject Prefab(string name)
        {
            if (prefabs.TryGetValue(name, out var p) && p) return p;
            if (!prefabBuilders.TryGetValue(name, out var builder)) return null;
            p = BuildAsset(builder);
            p.name = name;
            return prefabs[name] = p;
        }

        public static T BuildAsset<T>(Func<T> builder)
        {
            assetDepth++;
            try { return builder(); } finally { assetDepth--; }
        }

        public static void Run(float seconds)
        {
            float end = Time.unscaledFrameTime + seconds - frameStep * 0.5f;
            while (Time.unscaledFrameTime < end && !quitRequested) Step();
        }

        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            float end = Time.unscaledFrameTime + timeoutSeconds;
            while (!condition())
            {
                if (Time.unscaledFrameTime >= end || quitRequested) return false;
                Step();
            }
            return true;
        }

        // One frame, in Unity's order: fixed steps and physics, Start, Update, coroutines, LateUpdate, end of frame, destroys.
        public static void Step()
        {
            Time.frameCount++;
            Time.unscaledFrameDelta = frameStep;
            Time.unscaledFrameTime += frameStep;
            Time.frameDelta = Mathf.Min(frameStep, Time.maximumDeltaTime) * Time.timeScale;
            Time.frameTime += Time.frameDelta;
            frameStarted?.Invoke();
            SceneManager.ProcessAsync();

            while (Time.fixedNow + Time.fixedDeltaTime <= Time.frameTime + 1e-5f && Time.fixedDeltaTime > 0f)
            {
                Time.fixedNow += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    RunStarts();
                    ForEachStarted("FixedUpdate");
                    if (Physics.autoSimulation) Physics.Simulate(Time.fixedDeltaTime);
                    Coroutines.Run(Coroutine.Phase.Fixed);
                }
                finally { Time.inFixedStep = false; }
            }

            RunStarts();
            ForEachStarted("Update");
            RunInvokes();
            Coroutines.Run(Coroutine.Phase.Update);
            RunStarts();
            ForEachStarted("LateUpdate");
            Coroutines.Run(Coroutine.Phase.EndOfFrame);
            EndOfFrame();
        }

        static void RunStarts()
        {
            foreach (var mb in unstarted.ToList())
            {
                if (mb.started || !mb.awoken || mb.destroyed || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                unstarted.Remove(mb);
                if (Messages.Call(mb, "Start") is IEnumerator routine) mb.StartCoroutine(routine);
            }
        }

        static void ForEachStarted(string message)
        {
            foreach (var mb in behaviours.ToList())
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Messages.Call(mb, message);
        }

        static void RunInvokes()
        {
            foreach (var inv in invokes.ToList())
            {
                if (Object.IsNull(inv.owner)) { invokes.Remove(inv); continue; }
                if (Time.time < inv.time || !inv.owner.isActiveAndEnabled) continue;
                if (inv.repeat > 0f) inv.time += inv.repeat; else invokes.Remove(inv);
                Messages.Call(inv.owner, inv.method);
            }
        }

        static void EndOfFrame()
        {
            foreach (var d in delayedDestroys.ToList())
                if (Time.time >= d.time) { delayedDestroys.Remove(d); QueueDestroy(d.obj); }
            while (destroyQueue.Count > 0)
            {
                var batch = destroyQueue.ToList();
                destroyQueue.Clear();
                foreach (var o in batch) if (!o.destroyed) o.DestroyNow();
            }
            SceneManager.ProcessUnloads();
        }

        internal static void QueueDestroy(Object obj)
        {
            if (obj.destroyPending) return;
            obj.destroyPending = true;
            destroyQueue.Add(obj);
        }
        internal static void DestroyLater(Object obj, float t) => delayedDestroys.Add((obj, Time.time + t));

        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat) =>
            invokes.Add(new Invocation { owner = mb, method = method, time = Time.time + time, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour mb, string method) =>
            invokes.RemoveAll(i => i.owner == (object)mb && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour mb, string method) => invokes.Any(i => i.owner == (object)mb && i.method == method);

        // Scene loading and Instantiate hold back Awake/OnEnable until every object and reference is in place.
        internal static void BeginDefer() => deferDepth++;
        internal static void EndDefer()
        {
            if (--deferDepth > 0) return;
            var batch = pending.OrderBy(ExecutionOrder).ToList();
            pending = new List<MonoBehaviour>();
            foreach (var mb in batch)
                if (!mb.destroyed && mb.gameObject.activeInHierarchy) Activate(mb);
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.isAsset) return;
            InsertInOrder(behaviours, mb);
            InsertInOrder(unstarted, mb);
            if (deferDepth > 0) pending.Add(mb);
            else if (mb.gameObject.activeInHierarchy) Activate(mb);
        }

        static void InsertInOrder(List<MonoBehaviour> list, MonoBehaviour mb)
        {
            int order = ExecutionOrder(mb), at = list.Count;
            while (at > 0 && ExecutionOrder(list[at - 1]) > order) at--;
            list.Insert(at, mb);
        }

        static readonly Dictionary<Type, int> executionOrders = new Dictionary<Type, int>();

        // The project's script execution order: a class attribute named ScriptExecutionOrder with an int `order` (default 0).
        static int ExecutionOrder(MonoBehaviour mb)
        {
            var type = mb.GetType();
            if (executionOrders.TryGetValue(type, out int order)) return order;
            var attribute = type.GetCustomAttributes(true).FirstOrDefault(a => a.GetType().Name == "ScriptExecutionOrderAttribute");
            var member = (MemberInfo)attribute?.GetType().GetProperty("order") ?? attribute?.GetType().GetField("order");
            order = member is PropertyInfo p ? (int)p.GetValue(attribute) : member is FieldInfo f ? (int)f.GetValue(attribute) : 0;
            return executionOrders[type] = order;
        }

        static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Messages.Call(mb, "Awake");
                if (mb.destroyed || mb.destroyPending && !mb.gameObject.activeInHierarchy) return;
            }
            if (mb.enabled && !mb.enableNotified && mb.gameObject.activeInHierarchy)
            {
                mb.enableNotified = true;
                Messages.Call(mb, "OnEnable");
            }
        }

        static void Deactivate(MonoBehaviour mb)
        {
            if (!mb.enableNotified) return;
            mb.enableNotified = false;
            Messages.Call(mb, "OnDisable");
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.isAsset || !mb.awoken || deferDepth > 0 || mb.destroyed) return;
            if (mb.enabled) Activate(mb); else Deactivate(mb);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            if (go.isAsset || deferDepth > 0) return;
            foreach (var t in go.GetComponentsInChildren<Transform>(true))
                foreach (var mb in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                {
                    if (mb.destroyed) continue;
                    if (active) { if (mb.gameObject.activeInHierarchy) Activate(mb); }
                    else { Deactivate(mb); Coroutines.StopAll(mb); }
                }
        }

        internal static void DestroyComponent(Component c, bool wasActive)
        {
            if (c is MonoBehaviour mb)
            {
                Deactivate(mb);
                if (mb.awoken) Messages.Call(mb, "OnDestroy");
                Coroutines.StopAll(mb);
                CancelInvoke(mb, null);
                behaviours.Remove(mb);
                unstarted.Remove(mb);
            }
            c.owner?.components.Remove(c);
            Object.Forget(c);
        }
    }
}
