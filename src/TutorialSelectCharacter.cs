/*
 * A condition asset that binds TutorialReferenceCondition to CharacterSheet and
 * CharacterReference, with no members of its own.
 */
using Rentetor.MetalSlug.Characters;
using Rentetor.Tools.Tutorials.Flow;
using UnityEngine;

namespace Rentetor.Tools.Tutorials.Introduction
{
    [CreateAssetMenu(fileName = "TutorialSelectCharacter.condition.asset", menuName = "Rentetor/Tutorials/TutorialSelectCharacter")]
    internal class TutorialSelectCharacter : TutorialReferenceCondition<CharacterSheet, CharacterReference> { }
}
