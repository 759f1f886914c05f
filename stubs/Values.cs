// Small working replacement for the outside Values library: shared values as assets, and serialised
// references that hold either a constant or such an asset.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Values
{
    public class Value<T> : ScriptableObject
    {
        public T GetValue => _value;
        public void SetValue(T value) => _value = value;
        public void Reset() => _value = default;

        [SerializeField] private T _value = default;
    }

    public class ListValue<T> : Value<List<T>>
    {
        public bool Contains(T item) => GetValue != null && GetValue.Contains(item);
        public void Clear() => GetValue?.Clear();

        public void Synchronize(List<T> other)
        {
            SetValue(other == null ? new List<T>() : new List<T>(other));
        }
    }

    // A constant, or the value of a Value<T> asset when one is set.
    [Serializable]
    public class ValueRef<T>
    {
        public T GetValue => _value != null ? _value.GetValue : _constant;
        public static implicit operator T(ValueRef<T> reference) => reference.SafeGetOrDefault();

        [SerializeField] private T _constant = default;
        [SerializeField] private Value<T> _value = default;
    }

    public class StringValue : Value<string> { }
    [Serializable] public class StringValueRef : ValueRef<string> { }
    [Serializable] public class FloatValueRef : ValueRef<float> { }
    [Serializable] public class CurveValueRef : ValueRef<AnimationCurve> { }

    public static class ValueExtensions
    {
        public static T SafeGetValue<T>(this Value<T> value) => value != null ? value.GetValue : default;
        public static T SafeGetOrDefault<T>(this ValueRef<T> reference, T fallback = default) => reference != null && reference.GetValue is T value ? value : fallback;
        public static void SafeSynchronize<T>(this ListValue<T> list, List<T> other)
        {
            if (list != null) { list.Synchronize(other); }
        }
    }
}
