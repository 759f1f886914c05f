namespace Rentetor.Tools.Tutorials.Introduction {
    using System;
    using System.Collections.Generic;

    using UnityEngine;

    using Rentetor.MetalSlug.Characters;
    using Rentetor.MetalSlug.TacticMap;
    using Rentetor.Tools.Tutorials.Flow;

    /// <summary>
    /// Tutorial condition that passes when the picked character's sheet is in the list, or when it
    /// is not if the list is used as an exclusion.
    /// </summary>
    [CreateAssetMenu(fileName = "TutorialSelectCharacterInstance.condition.asset", menuName = "Rentetor/Tutorials/TutorialSelectCharacterInstance")]
    internal class TutorialSelectCharacterInstance : ATutorialReferenceCondition<CharacterInstance, CharacterInstanceReference> {
        /// <summary>
        /// <see cref="_entries"/> is the list to use to evaluate the condition, <see cref="_include"/> indicates whether to validate its content (if <see cref="_include"/> is <see langword="True"/>) or invalidate it (if <see cref="_include"/> is <see langword="False"/>).
        /// </summary>
        [SerializeField]
        private List<CharacterSheet> _entries;
        [SerializeField]
        private bool _include = true;

        /// <summary>
        /// A null or destroyed character yields a null sheet, which matches only if the list holds
        /// a null entry; the result then follows the same include rule.
        /// </summary>
        protected override bool Evaluate(CharacterInstance value) => _include == _entries.Contains(value.Safe()?.Sheet);
    }
}
