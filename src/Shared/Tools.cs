/*
 * Unity transform and coroutine helpers plus small collection, string and rect utilities.
 * CoroutineHelper starts routines on one hidden runner object that it creates on first use, wraps
 * each in WaitForRentetorCoroutine so callers can tell when it finished, and WaitForRoutines
 * yields until every wrapper in a list reports done. Rect.Expand gives the smallest rect covering
 * two, and SOverride pairs a value with a flag telling whether it should replace a default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Values;

namespace Rentetor.Tools.Extensions
{
    public static class ToolsExt
    {
        public static void SetPosY(this Transform transform, float y)
        {
            // Transform.position returns a copy, so the vector is edited and then written back.
            Vector3 position = transform.position;
            position.y = y;
            transform.position = position;
        }

        public static IEnumerator LerpPosition(this Transform transform, float duration, Vector3 target, AnimationCurve curve)
        {
            Vector3 start = transform.position;
            // The curve maps elapsed time over duration onto the blend. With a linear curve and a
            // 0.5 second duration, the transform is halfway at 0.25 seconds.
            for (float time = 0f; time < duration; time += Time.deltaTime)
            {
                transform.position = Vector3.Lerp(start, target, curve.Evaluate(time / duration));
                yield return null;
            }
            // The loop stops before time reaches the duration, so the exact target is set at the
            // end. A zero duration skips the loop and snaps on the first step.
            transform.position = target;
        }

        public static void AddNotNullNoDuplicate<T>(this List<T> list, T item)
        {
            if (item != null && !list.Contains(item)) { list.Add(item); }
        }

        // Unlike LINQ, an empty sequence gives default instead of throwing.
        public static T First<T>(this IEnumerable<T> sequence)
        {
            foreach (T item in sequence) { return item; }
            return default;
        }

        /// <summary>
        /// Returns default instead of throwing on an empty list.
        /// </summary>
        public static T Last<T>(this IList<T> list) => list.Count > 0 ? list[list.Count - 1] : default;
    }
}

namespace Rentetor.Extensions.StringExt
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
        public static bool SafeEquals(this string value, string other) => string.Equals(value, other);
    }
}

namespace Rentetor.Helpers.Coroutines
{
    public static class CoroutineHelper
    {
        /// <summary>
        /// An empty routine that ends on its first MoveNext.
        /// </summary>
        public static IEnumerator Null { get { yield break; } }

        public static void StartAndAddRoutine(IEnumerator routine, List<WaitForRentetorCoroutine> routines)
        {
            // IsNull uses Unity equality, so a runner that was destroyed is replaced with a new
            // one.
            if (_runner.IsNull()) { _runner = new GameObject("Coroutines").AddComponent<CoroutineRunner>(); }
            var handle = new WaitForRentetorCoroutine(routine);
            _runner.StartCoroutine(handle);
            routines.Add(handle);
        }

        public static IEnumerator WaitForRoutines(List<WaitForRentetorCoroutine> routines)
        {
            // Waits one frame at a time until every routine in the list is done. An empty list
            // ends at once.
            while (routines.Exists(routine => !routine.IsDone)) { yield return null; }
        }

        private class CoroutineRunner : MonoBehaviour { }
        private static CoroutineRunner _runner;
    }

    /// <summary>
    /// Runs a routine and tells when it is done.
    /// </summary>
    public class WaitForRentetorCoroutine : IEnumerator
    {
        public WaitForRentetorCoroutine(IEnumerator routine) => _routine = routine;

        public bool IsDone { get; private set; }
        /// <summary>
        /// Forwards whatever the inner routine yielded, so Unity's scheduler handles its waits as
        /// if it ran the routine itself.
        /// </summary>
        public object Current => _routine.Current;
        public bool MoveNext()
        {
            // Done is set as soon as the inner routine runs out, on the step the scheduler ends
            // on.
            IsDone = !_routine.MoveNext();
            return !IsDone;
        }

        public void Reset() { }

        private readonly IEnumerator _routine;
    }
}

namespace Rentetor.Tools.GUI
{
    public interface IRectProvider
    {
        bool TryGetWorldRect(out Rect rect);
    }

    public static class RectExt
    {
        public static Rect Expand(this Rect rect, Rect other)
        {
            float x = Math.Min(rect.x, other.x), y = Math.Min(rect.y, other.y);
            // Covers both rects. (-0.5, -0.5, 1, 1) with (1, -0.5, 1, 1) gives x -0.5, y -0.5,
            // width 2.5, height 1.
            return new Rect(x, y, Math.Max(rect.xMax, other.xMax) - x, Math.Max(rect.yMax, other.yMax) - y);
        }
    }

    [Serializable]
    public struct SOverride<T>
    {
        public SOverride(T value)
        {
            // Only this constructor sets the flag. A default SOverride has Override false, so
            // readers fall back to their own value.
            _override = true;
            _value = value;
        }

        public bool Override => _override;
        public T Value => _value;

        [SerializeField] private bool _override;
        [SerializeField] private T _value;
    }
}

namespace Rentetor.Tools.Inputs
{
    [Serializable] public class InputActionListValueRef : ValueRef<List<InputActionReference>> { }
}
