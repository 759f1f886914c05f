namespace Rentetor.Tools.Tutorials.Introduction {
    using System;
    using System.Collections.Generic;

    using UnityEngine;

    using Rentetor.MetalSlug.TacticMap;
    using Rentetor.MetalSlug.Weapons;
    using Rentetor.Tools.Tutorials.Flow;

    /// <summary>
    /// Tutorial condition that checks the weapon system of the chosen weapon, so every weapon
    /// sharing that system is treated alike.
    /// </summary>
    [CreateAssetMenu(fileName = "TutorialSelectWeaponInstance.condition.asset", menuName = "Rentetor/Tutorials/TutorialSelectWeaponInstance")]
    internal class TutorialSelectWeaponInstance : ATutorialReferenceCondition<WeaponInstance, MetalSlug.TacticMap.Weapons.WeaponInstanceReference> {
        /// <summary>
        /// <see cref="_entries"/> is the list to use to evaluate the condition, <see cref="_include"/> indicates whether to validate its content (if <see cref="_include"/> is <see langword="True"/>) or invalidate it (if <see cref="_include"/> is <see langword="False"/>).
        /// </summary>
        [SerializeField]
        private List<WeaponSystem> _entries;
        [SerializeField]
        private bool _include = true;

        protected override bool Evaluate(WeaponInstance value) {
            // A missing weapon or sheet gives a null system, which matches only a null list entry.
            var weaponSystem = value.Safe()?.Sheet.Safe()?.System;
            return _include == _entries.Contains(weaponSystem);
        }
    }
}
