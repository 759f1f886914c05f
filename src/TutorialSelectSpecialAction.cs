namespace Rentetor.Tools.Tutorials.Introduction {
    using System;
    using System.Collections.Generic;

    using UnityEngine;

    using Rentetor.MetalSlug.TacticMap;
    using Rentetor.Tools.Tutorials.Flow;

    /// <summary>
    /// Tutorial condition that passes when the chosen special action is in the list, or when it is
    /// not if include is false.
    /// </summary>
    [CreateAssetMenu(fileName = "TutorialSelectSpecialAction.condition.asset", menuName = "Rentetor/Tutorials/TutorialSelectSpecialAction")]
    internal class TutorialSelectSpecialAction : ATutorialReferenceCondition<SpecialActionProxy, SpecialActionProxyReference> {
        /// <summary>
        /// <see cref="_entries"/> is the list to use to evaluate the condition, <see cref="_include"/> indicates whether to validate its content (if <see cref="_include"/> is <see langword="True"/>) or invalidate it (if <see cref="_include"/> is <see langword="False"/>).
        /// </summary>
        [SerializeField]
        private List<SpecialActionProxy> _entries;
        [SerializeField]
        private bool _include = true;

        /// <summary>
        /// With include false, any action outside the list passes, and an empty list then accepts
        /// every action.
        /// </summary>
        protected override bool Evaluate(SpecialActionProxy value) => _include == _entries.Contains(value);
    }
}
