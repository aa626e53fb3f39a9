// Stand-in for the Unity engine (not the real engine): Object (fake null, Instantiate, Destroy, Find), Component, Behaviour, MonoBehaviour, SerializeField.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Object gives each instance an id used as its hash, treats a destroyed object as equal to
    /// null, and hands cloning, delayed destruction and scene searches to Engine. Component
    /// forwards lookups to its GameObject.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class Object
    {
        static int nextId;
        internal readonly int m_Id = ++nextId;
        internal bool m_Dead;
        string m_Name;

        public string name
        {
            get => this is Component c ? c.gameObject.name : m_Name;
            set { if (this is Component c) c.gameObject.name = value; else m_Name = value; }
        }

        // Unity's fake null: a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.m_Dead, bn = b is null || b.m_Dead;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.m_Dead;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Dead;
        public override int GetHashCode() => m_Id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>
        /// A null original throws a NullReferenceException in this stub, unlike Unity, which throws
        /// an ArgumentException.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            if (original is GameObject g) return Engine.Clone(g, null);
            if (original is Component c)
            {
                var map = new Dictionary<Object, Object>();
                Engine.Clone(c.gameObject, map);
                return map[c];
            }
            var copy = (Object)original.MemberwiseClone();
            copy.m_Name = original.m_Name + "(Clone)";
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        // Destroyed at the end of the frame, like Unity.
        public static void Destroy(Object obj)
        {
            if (obj) Engine.destroyQueue.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.gameObject;
            if (g) g.transform.root.gameObject.m_Keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object => Found<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Found<T>().ToArray();

        // Components of active GameObjects (enabled or not), in creation order.
        static IEnumerable<T> Found<T>() where T : Object =>
            Engine.objects.Where(g => !g.m_Dead && g.activeInHierarchy).SelectMany(g => g.m_Components).OfType<T>().Where(c => !c.m_Dead);
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.transform;
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb) Engine.Refresh(mb);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        // awoken: Awake ran; live: OnEnable ran and OnDisable not since; started: Start ran.
        internal bool m_Awoken, m_Live, m_Started;
    }
}
