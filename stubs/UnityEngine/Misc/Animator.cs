// Stand-in for UnityEngine.Animator, written for the .NET build: no clips are evaluated; parameters are kept, and the
// current state's normalized time runs from the Play (or trigger) moment at one unit per second times speed.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public class RuntimeAnimatorController : Object
    {
        protected RuntimeAnimatorController() { }
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal int fullPath, shortName;
        internal float normalized, stateSpeed;
        public int fullPathHash => fullPath;
        public int shortNameHash => shortName;
        public int nameHash => fullPath;
        /// <summary>
        /// Tag hash, length, speed multiplier and loop are fixed here, so IsTag is always false and
        /// length is always 1; Unity reports the state's own tag, clip length and loop setting.
        /// </summary>
        public int tagHash => 0;
        public float normalizedTime => normalized;
        public float length => 1f;
        public float speed => stateSpeed;
        public float speedMultiplier => 1f;
        public bool loop => false;
        /// <summary>
        /// Gives false whenever the current state hash is 0, as after Rebind or a trigger; Unity
        /// compares the hash with the state's stored hashes without that check.
        /// </summary>
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h != 0 && (h == fullPath || h == shortName) && fullPath != 0; }
        public bool IsTag(string tag) => false;
    }

    public struct AnimatorTransitionInfo
    {
        public int fullPathHash => 0;
        public int nameHash => 0;
        public float normalizedTime => 0f;
        public bool IsName(string name) => false;
    }

    public sealed class Animator : Behaviour
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        readonly HashSet<int> triggers = new HashSet<int>();
        int stateShortHash, stateFullHash;
        float stateStart, stateStartNormalized, animatorSpeed = 1f;
        AnimatorUpdateMode mode;

        public Animator() { stateStart = Now; }

        public static int StringToHash(string name) => NameHash.Crc32(name);

        float Now => mode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time;
        float Normalized => stateStartNormalized + (Now - stateStart) * animatorSpeed;
        void Restart(float normalizedTime) { stateStartNormalized = normalizedTime; stateStart = Now; }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        public bool isInitialized => gameObject != null && gameObject.activeInHierarchy;
        public int layerCount => 1;
        public bool hasRootMotion => false;
        public AnimatorUpdateMode updateMode
        {
            get => mode;
            set { float n = Normalized; mode = value; Restart(n); }
        }
        public float speed
        {
            get => animatorSpeed;
            set { float n = Normalized; animatorSpeed = value; Restart(n); }
        }

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);
        /// <summary>
        /// The layer argument is ignored here; in Unity it selects the layer to play on, with -1
        /// meaning the first layer that holds the state.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            stateName ??= "";
            int dot = stateName.LastIndexOf('.');
            string shortName = dot >= 0 ? stateName.Substring(dot + 1) : stateName;
            stateShortHash = StringToHash(shortName);
            stateFullHash = StringToHash(dot >= 0 ? stateName : "Base Layer." + stateName);
            Restart(float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
        }
        public void Play(int stateNameHash) => Play(stateNameHash, -1, float.NegativeInfinity);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, float.NegativeInfinity);
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            stateShortHash = stateFullHash = stateNameHash;
            Restart(float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
        }

        // A trigger moves to a state this stand-in cannot name: its clock restarts and IsName matches nothing.
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) { triggers.Add(id); stateShortHash = stateFullHash = 0; Restart(0f); }
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => triggers.Remove(id);
        public void SetBool(string name, bool value) => bools[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => bools.TryGetValue(id, out var v) ? v : triggers.Contains(id);
        public void SetFloat(string name, float value) => floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => floats[id] = value;
        /// <summary>
        /// dampTime and deltaTime are ignored and the value is stored at once; Unity moves the
        /// parameter toward the value over the damping time.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value, float dampTime, float deltaTime) => floats[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0f;
        public void SetInteger(string name, int value) => ints[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => ints[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => ints.TryGetValue(id, out var v) ? v : 0;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
            => new AnimatorStateInfo { fullPath = stateFullHash, shortName = stateShortHash, normalized = Normalized, stateSpeed = animatorSpeed };
        /// <summary>
        /// No transitions exist here, so next-state and transition info are always default and
        /// IsInTransition is always false; Unity reports them while a transition runs.
        /// </summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => default;
        public bool IsInTransition(int layerIndex) => false;

        // Back to the default state with default parameters.
        public void Rebind()
        {
            floats.Clear(); ints.Clear(); bools.Clear(); triggers.Clear();
            stateShortHash = stateFullHash = 0;
            Restart(0f);
        }
        // Advances the current state by deltaTime seconds at the animator's speed.
        public void Update(float deltaTime) => stateStartNormalized += deltaTime * animatorSpeed;
    }
}
