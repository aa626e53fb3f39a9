// Stand-in for the Unity engine (not the real engine): Animator (a current state, no playback) and AnimationCurve.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int nameHash;
    }

    public class Animator : Behaviour
    {
        string state = "Base.run";

        public void SetBool(string name, bool value) { }
        public void SetFloat(string name, float value) { }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { nameHash = StringToHash(state) }; }

        // FNV-1a: the same string always gives the same id.
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (var c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    // Evaluates straight lines between keys, holds the end values outside them, and gives 0 with no keys.
    [Serializable]
    public class AnimationCurve
    {
        List<Keyframe> list = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            set { list = new List<Keyframe>(value); list.Sort((a, b) => a.time.CompareTo(b.time)); }
        }

        public float Evaluate(float time)
        {
            if (list.Count == 0) return 0;
            if (time <= list[0].time) return list[0].value;
            for (int i = 1; i < list.Count; i++)
            {
                if (time > list[i].time) continue;
                var a = list[i - 1]; var b = list[i];
                return Mathf.Lerp(a.value, b.value, (time - a.time) / (b.time - a.time));
            }
            return list[list.Count - 1].value;
        }
    }
}
