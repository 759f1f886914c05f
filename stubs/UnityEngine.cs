// Plain stand-in for the Unity engine: the members the game's scripts call, plus Engine, which runs frames
// (RunFrames) and sets serialised fields by name (Set).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// The object and a GameObject's components are flagged at once, so == null is true right
        /// after the call. Unity delays actual destruction until after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            (obj as GameObject)?.components.ForEach(Destroy);
            obj._destroyed = true;
        }

        public override string ToString() => name;

        private static bool IsNull(Object obj) => ReferenceEquals(obj, null) || obj._destroyed;
        private bool _destroyed;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => Engine.Create<T>();
    }

    public sealed class GameObject : Object
    {
        public GameObject(string name = null)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        /// <summary>
        /// Only the flag changes. In Unity, deactivating also stops the object's coroutines and
        /// holds back Start until the object is active again.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component
        {
            T component = Engine.Create<T>();
            component.gameObject = this;
            components.Add(component);
            // Only Start is queued, and it runs on the next RunFrames frame. Awake and OnEnable,
            // which Unity calls during AddComponent, are never invoked here.
            if (component is MonoBehaviour behaviour) { Engine.Starting.Add(behaviour); }
            return component;
        }

        public T GetComponent<T>() where T : Component => components.Find(c => c is T) as T;

        internal readonly List<Component> components = new();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.Start(routine);
    }

    // A yielded IEnumerator runs nested; anything else waits for the next frame.
    public sealed class Coroutine
    {
        internal Coroutine(IEnumerator routine) => _stack.Push(routine);

        internal bool Step()
        {
            while (_stack.Count > 0)
            {
                IEnumerator top = _stack.Peek();
                if (!top.MoveNext()) { _stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { _stack.Push(nested); continue; }
                return true;
            }
            return false;
        }

        private readonly Stack<IEnumerator> _stack = new();
    }

    // Stands for Unity's player loop and deserialisation.
    public static class Engine
    {
        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Time.frameCount++;
                Coroutine[] running = Running.ToArray();
                MonoBehaviour[] starting = Starting.ToArray();
                Starting.Clear();
                foreach (MonoBehaviour behaviour in starting)
                {
                    object result = behaviour.GetType().GetMethod("Start", Fields & ~BindingFlags.DeclaredOnly)?.Invoke(behaviour, null);
                    if (result is IEnumerator routine) { behaviour.StartCoroutine(routine); }
                }
                foreach (Coroutine coroutine in running)
                {
                    if (!coroutine.Step()) { Running.Remove(coroutine); }
                }
            }
        }

        public static T Set<T>(this T target, string field, object value)
        {
            Type type = target.GetType();
            while (type.GetField(field, Fields) == null) { type = type.BaseType; }
            type.GetField(field, Fields).SetValue(target, value);
            return target;
        }

        internal static Coroutine Start(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            if (coroutine.Step()) { Running.Add(coroutine); }
            return coroutine;
        }

        internal static T Create<T>()
        {
            var created = (T)Activator.CreateInstance(typeof(T), true);
            Init(created);
            return created;
        }

        // Like Unity's serialiser: null serialised lists and [Serializable] class fields get a new instance.
        private static void Init(object target)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(Fields))
                {
                    Type fieldType = field.FieldType;
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && field.GetValue(target) == null
                        && fieldType.IsDefined(typeof(SerializableAttribute), false) && fieldType.GetConstructor(Type.EmptyTypes) != null)
                    {
                        object value = Activator.CreateInstance(fieldType);
                        Init(value);
                        field.SetValue(target, value);
                    }
                }
            }
        }

        internal static readonly List<MonoBehaviour> Starting = new();
        private static readonly List<Coroutine> Running = new();
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    }

    public static class Time
    {
        /// <summary>
        /// The value is fixed at one sixtieth of a second, unlike Unity, where it is the measured
        /// time of the last frame.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        public static int frameCount { get; internal set; }
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public record struct Rect(float x, float y, float width, float height)
    {
        public float xMax => x + width;
        public float yMax => y + height;
    }

    public class AnimationCurve
    {
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve { _t0 = timeStart, _v0 = valueStart, _t1 = timeEnd, _v1 = valueEnd };

        public float Evaluate(float time) => _v0 + (_v1 - _v0) * Math.Clamp((time - _t0) / (_t1 - _t0), 0f, 1f);

        private float _t0, _v0, _t1, _v1;
    }

    public sealed class SerializeField : Attribute { }

    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }
}
