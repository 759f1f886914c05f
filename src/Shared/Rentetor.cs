/*
 * Shared helpers: null checks that honour Unity's destroyed-object equality, list helpers, object
 * pooling, locked update notification and a typed object reference. ObjectPool keeps one stack per
 * type; Poolable and PoolableWrapper return their object to it on Dispose, so a caller keeps the
 * scope in a using block and must drop the object afterwards. LockableUpdateObject counts nested
 * LockUpdate scopes and fires OnUpdate once, when the last one is disposed, if an update arrived
 * meanwhile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Values;

namespace Rentetor
{
    public static class RentetorExt
    {
        /// <summary>
        /// Unity's overloaded == treats a destroyed object as null, so this turns such an object
        /// into a real null that ?. and ?? handle.
        /// </summary>
        public static T Safe<T>(this T obj) where T : UnityEngine.Object => obj == null ? null : obj;
        public static bool IsNull(this UnityEngine.Object obj) => obj == null;
        public static bool IsNotNull(this UnityEngine.Object obj) => obj != null;
        public static bool IsNullOrEmpty<T>(this ICollection<T> collection) => collection == null || collection.Count == 0;

        /// <summary>
        /// The contents are replaced in place, so anyone holding this list sees the new items.
        /// </summary>
        public static void Synchronize<T>(this List<T> list, IEnumerable<T> other)
        {
            list.Clear();
            list.AddRange(other);
        }

        public static bool IdenticalInOrder<T>(this List<T> list, List<T> other) => list.SequenceEqual(other ?? new List<T>());

        /// <summary>
        /// The sequence is copied into a pooled list. Disposing the returned scope clears that list
        /// and puts it back in the pool.
        /// </summary>
        public static IDisposable Pool<T>(this IEnumerable<T> sequence, out List<T> list)
        {
            IDisposable scope = PoolableList<T>.Pool(out list);
            list.AddRange(sequence);
            return scope;
        }

        public static T SafeGetObject<T>(this ObjectReference<T> reference) where T : class => reference != null ? reference.Object : null;

        public static void SafeSetObject<T>(this ObjectReference<T> reference, T obj) where T : class
        {
            if (reference != null) { reference.SetObject(obj); }
        }
    }

    /// <summary>
    /// A free list of reusable objects of one type.
    /// </summary>
    public static class ObjectPool<T> where T : new()
    {
        /// <summary>
        /// The stack is static per closed generic type, so each T has its own pool. Objects come
        /// back last-in, first-out, and a new one is created only when the pool is empty.
        /// </summary>
        public static T Get() => Free.Count > 0 ? Free.Pop() : new T();
        public static void Return(T item) => Free.Push(item);

        private static readonly Stack<T> Free = new();
    }

    /// <summary>
    /// A small pool: disposing the scope clears the object and gives it back.
    /// </summary>
    public class Poolable<T> : IDisposable where T : class, new()
    {
        public static Poolable<T> Pool(out T item)
        {
            item = ObjectPool<T>.Get();
            return new Poolable<T> { _item = item };
        }

        public void Dispose()
        {
            (_item as IList)?.Clear();
            (_item as IDictionary)?.Clear();
            ObjectPool<T>.Return(_item);
        }

        private T _item;
    }

    public class PoolableList<T> : Poolable<List<T>> { }

    /// <summary>
    /// A pooled holder through which a routine hands back its result.
    /// </summary>
    public class PoolableWrapper<T> : IDisposable
    {
        public T value;

        public static PoolableWrapper<T> Pool() => ObjectPool<PoolableWrapper<T>>.Get();

        public void Dispose()
        {
            // The value is reset so the pooled holder does not keep the last result alive.
            value = default;
            ObjectPool<PoolableWrapper<T>>.Return(this);
        }
    }

    public class LockUpdateScope : IDisposable
    {
        public LockUpdateScope(Action unlock) => _unlock = unlock;
        public void Dispose() => _unlock();

        private readonly Action _unlock;
    }

    /// <summary>
    /// An asset whose update callback is held back while locked, then fired once if an update came.
    /// </summary>
    public abstract class LockableUpdateObject : ScriptableObject
    {
        public event Action OnUpdate;

        public void CallUpdateCallback()
        {
            // While any lock is open the call only marks an update as pending. With no lock it
            // fires straight away and clears the mark.
            _pending = _locks > 0;
            if (!_pending) { OnUpdate?.Invoke(); }
        }

        public LockUpdateScope LockUpdate()
        {
            // Locks nest: each scope adds one, and only the last disposal can fire.
            _locks++;
            return new LockUpdateScope(Unlock);
        }

        private void Unlock()
        {
            // Once the count reaches zero, the pending update is replayed through
            // CallUpdateCallback, which now fires because no lock is open. Nothing fires if no
            // update came.
            if (--_locks == 0 && _pending) { CallUpdateCallback(); }
        }

        private int _locks;
        private bool _pending;
    }

    public class ObjectReference<T> : Value<T> where T : class
    {
        public T Object => GetValue;
        public void SetObject(T obj) => SetValue(obj);
    }
}
