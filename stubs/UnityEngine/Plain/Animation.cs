// Stand-in for the engine's animation system: an Animator keeps its parameters, layer weights and the state it
// was last told to play; no clip is evaluated and no transform is moved.
using System.Collections.Generic;

namespace UnityEngine.Animations
{
    public enum Axis { None = 0, X = 1, Y = 2, Z = 4 }
}

namespace UnityEngine
{

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public int shortNameHash { get; internal set; }
        public int nameHash => fullPathHash;
        public float normalizedTime { get; internal set; }
        public bool IsName(string name) => Animator.StringToHash(name) == shortNameHash || Animator.StringToHash(name) == fullPathHash;
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool fireEvents { get; set; } = true;

        // A stable 32-bit hash of the name (FNV-1a), the same for the same name in every run.
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
            return (int)h;
        }

        public void SetFloat(int id, float value) => floats[id] = value;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0f;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public void SetInteger(int id, int value) => ints[id] = value;
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetBool(int id, bool value) => bools[id] = value;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public bool GetBool(int id) => bools.TryGetValue(id, out var v) && v;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        // Nothing consumes a trigger, so it stays set until it is reset.
        public void SetTrigger(int id) => bools[id] = true;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => bools[id] = false;
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));

        /// <summary>
        /// Always -1, as if no layer had that name; Unity returns the index of a named layer.
        /// </summary>
        public int GetLayerIndex(string layerName) => -1;
        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;
        public float GetLayerWeight(int layerIndex) => layerWeights.TryGetValue(layerIndex, out var w) ? w : layerIndex == 0 ? 1f : 0f;

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int l = layer < 0 ? 0 : layer;
            states[l] = new AnimatorStateInfo
            {
                fullPathHash = stateNameHash, shortNameHash = stateNameHash,
                normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime,
            };
        }
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => states.TryGetValue(layerIndex, out var s) ? s : default;

        public void Rebind()
        {
            floats.Clear(); ints.Clear(); bools.Clear(); states.Clear();
        }
        /// <summary>
        /// Does nothing, so normalizedTime never advances; Unity steps the animator by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
    }

    public static class AnimatorUtility
    {
        /// <summary>
        /// Leaves the hierarchy as it is, where Unity strips the transforms that are not exposed.
        /// </summary>
        public static void OptimizeTransformHierarchy(GameObject go, string[] exposedTransforms) { }
        public static void DeoptimizeTransformHierarchy(GameObject go) { }
    }
}
