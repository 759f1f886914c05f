/*
 * A tutorial condition that tests a string value against a pattern. _contains chooses whether a
 * match or a non-match passes. Matching is a plain substring test, or a regex when _useRegex is
 * set.
 */
using Rentetor.Tools.Tutorials.Flow;
using Values;
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Rentetor.Extensions.StringExt;

namespace Rentetor.Tools.Tutorials.Introduction
{
    [CreateAssetMenu(fileName = "TutorialOpenedLinkCondition.condition.asset", menuName = "Rentetor/Tutorials/TutorialOpenedLinkCondition")]
    internal class TutorialOpenedLinkCondition : ATutorialReferenceCondition<string, StringValue>
    {
        protected override bool Evaluate(string value)
        {
            // An empty value passes only when _contains is false.
            if (value.IsNullOrEmpty()) { return !_contains; }
            
            var pattern = _pattern.SafeGetOrDefault(String.Empty);
            // An empty pattern gives _contains directly.
            if (pattern.IsNullOrEmpty()) { return _contains; }
            // Example: pattern "abc" and value "xabcx" give true when _contains is true, and false
            // when _contains is false.
            if (!_useRegex) { return _contains == value.Contains(pattern); }
            // The compiled regex is reused until the pattern text changes.
            if (_regex == null || !_regexPattern.SafeEquals(pattern))
            {
                // A match that runs past the timeout makes IsMatch throw
                // RegexMatchTimeoutException.
                _regex = new Regex(pattern, _regexOption, TimeSpan.FromMilliseconds(16));
                _regexPattern = pattern;
            }

            return _contains == _regex.IsMatch(value);
        }

        [SerializeField] private bool _contains = default;
        [SerializeField] private bool _useRegex = default;
        [SerializeField] private RegexOptions _regexOption = default;
        [SerializeField] private StringValueRef _pattern = default;
        
        private string _regexPattern = default;
        private Regex _regex = default;
    }
}
