/*
 * Plain data assets and small helpers for missions, weapons, characters, the run's save and
 * effects. PartySaveData changes its unit list and then raises its update callback, which
 * LockableUpdateObject holds back while a lock is open. FxHandle hands out pooled FxConfig
 * instances carrying a position and duration; FxPlayer waits out that duration, and disposing the
 * config returns it to the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    public class SpecialSpawnData : ScriptableObject { }
}

namespace Rentetor.MetalSlug.Characters
{
    public class CharacterSheet : ScriptableObject { }
    public class CharacterReference : ObjectReference<CharacterSheet> { }
}

namespace Rentetor.MetalSlug.Weapons
{
    public class WeaponSystem : ScriptableObject { }

    public class WeaponSheet : ScriptableObject
    {
        public WeaponSystem System => _system;

        [SerializeField] private WeaponSystem _system = default;
    }
}

namespace Rentetor.MetalSlug.Difficulty
{
    public class DifficultySetting : ScriptableObject { }
    public class DifficultySettingReference : ObjectReference<DifficultySetting> { }
}

namespace Rentetor.MetalSlug.Missions
{
    public enum EMissionRewardCategory { MAIN, SECONDARY }
    public class MissionObjective : ScriptableObject { }
    public class MissionSheetReference : ObjectReference<MissionSheet> { }

    public class MissionSheet : ScriptableObject
    {
        /// <summary>
        /// Any category other than MAIN gets the secondary objective.
        /// </summary>
        public MissionObjective GetObjective(EMissionRewardCategory category) => category == EMissionRewardCategory.MAIN ? _main : _secondary;

        [SerializeField] private MissionObjective _main = default;
        [SerializeField] private MissionObjective _secondary = default;
    }
}

namespace Rentetor.MetalSlug.PlayerRun
{
    /// <summary>
    /// The saved units of the player's run.
    /// </summary>
    public class PartySaveData : LockableUpdateObject
    {
        public List<CharacterMissionConfig> Units => _units;

        /// <summary>
        /// Adding the same config twice stores it twice.
        /// </summary>
        public void AddUnit(CharacterMissionConfig unit)
        {
            _units.Add(unit);
            CallUpdateCallback();
        }

        public void Clear()
        {
            _units.Clear();
            CallUpdateCallback();
        }

        [SerializeField] private List<CharacterMissionConfig> _units = default;
    }
}

namespace Rentetor.MetalSlug.Fx
{
    [Serializable]
    public class FxHandle
    {
        /// <summary>
        /// Each call takes an instance from the pool and overwrites its position and duration, so
        /// the caller should dispose it when the effect ends.
        /// </summary>
        public FxConfig Get(Vector3 position) => FxConfig.Get(position, _duration);

        [SerializeField] private float _duration = 0.25f;
    }

    /// <summary>
    /// A pooled effect placed in the world; disposing it gives it back.
    /// </summary>
    public class FxConfig : IDisposable
    {
        public Vector3 Position { get; private set; }
        public float Duration { get; private set; }

        public static FxConfig Get(Vector3 position, float duration)
        {
            FxConfig fx = ObjectPool<FxConfig>.Get();
            fx.Position = position;
            fx.Duration = duration;
            return fx;
        }

        /// <summary>
        /// After Dispose the instance can be handed to the next Get caller, so it must not be used
        /// again.
        /// </summary>
        public void Dispose() => ObjectPool<FxConfig>.Return(this);
    }

    public static class FxPlayer
    {
        /// <summary>
        /// Waits one frame per step until the summed frame times reach the duration. A 0.25 second
        /// effect at 60 frames per second lasts about 15 frames, and a zero duration returns at
        /// once.
        /// </summary>
        public static IEnumerator Play(FxConfig fx)
        {
            for (float time = 0f; time < fx.Duration; time += Time.deltaTime) { yield return null; }
        }
    }
}
