/*
 * Builds the scene's data in code instead of loading it: a 6x3 grid of linked nodes split into two
 * 3x3 rooms, the flow manager and its camera, objectives, party, save and factory, the assets the
 * tutorial states point at, and the TutorialFlow with its nine states. Scriptable objects come
 * from Asset, which creates and names an instance, and the Set calls fill the serialized fields
 * shown in the types, such as the flow manager's. Fields that a state reads and Program writes,
 * like PickedNode or OpenedLink, are the same instances on both sides, so a value Program sets is
 * what the state later sees.
 */
using System.Collections.Generic;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Difficulty;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.PlayerRun;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.MetalSlug.TacticMap.Objectives;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.MetalSlug.TacticMap.UI;
using Rentetor.MetalSlug.TacticMap.Weapons;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools.FSM;
using Rentetor.Tools.GUI;
using Rentetor.Tools.Inputs;
using Rentetor.Tools.Tutorials.Flow;
using Rentetor.Tools.Tutorials.Introduction;
using UnityEngine;
using UnityEngine.InputSystem;
using Values;

/// <summary>
/// Builds what the tutorial's scene and its assets hold, as Unity would load them: a map of two 3x3 rooms, the
/// flow manager and what it points to, the assets the tutorial's scripts reference, and the TutorialFlow.
/// </summary>
internal class TutorialScene
{
    /// <summary>
    /// Indexed [x, z]: x runs 0 to 5 across both rooms and z runs 0 to 2.
    /// </summary>
    public Node[,] Grid = new Node[6, 3];
    /// <summary>
    /// West holds columns x 0 to 2 and East holds columns x 3 to 5.
    /// </summary>
    public TacticMapRoom West = new(), East = new();
    public TacticMapFlowManager Flow = Asset<TacticMapFlowManager>();
    public TacticMapCamera Camera = new GameObject().AddComponent<TacticMapCamera>();
    public ObjectivesContext Objectives = Asset<ObjectivesContext>();
    public PartySaveData Save = Asset<PartySaveData>();
    /// <summary>
    /// Party is the live player party. Template holds the two starting configs and Mates holds the
    /// two units spawned later.
    /// </summary>
    public CharacterParty Party = Asset<CharacterParty>(), Template = Asset<CharacterParty>(), Mates = Asset<CharacterParty>();
    public CharacterSheet Lead = Asset<CharacterSheet>("Ada"), Second = Asset<CharacterSheet>("Bram");
    public DifficultySettingReference Difficulty = Asset<DifficultySettingReference>();
    public MissionSheetReference Mission = Asset<MissionSheetReference>();
    public MissionObjective Briefing = Asset<MissionObjective>("Follow the briefing");
    public SpecialSpawnData Marked = Asset<SpecialSpawnData>();
    public InputAction Confirm = new();
    public StringValue OpenedLink = Asset<StringValue>();
    public CharacterReference PickedSheet = Asset<CharacterReference>();
    public CharacterInstanceReference PickedUnit = Asset<CharacterInstanceReference>();
    public NodeReference PickedNode = Asset<NodeReference>();
    public InteractibleContext Interaction = new();
    /// <summary>
    /// Each proxy is a separate asset, so the special-action state, whose entries list only
    /// Grenade, can tell the two apart.
    /// </summary>
    public SpecialActionProxy Grenade = Asset<SpecialActionProxy>(), Reload = Asset<SpecialActionProxy>();
    public SpecialActionProxyReference PickedAction = Asset<SpecialActionProxyReference>();
    /// <summary>
    /// Weapon builds a fresh sheet and system on every call, so Pistol and Rifle have distinct
    /// systems and only Pistol's is in the weapon state's entries.
    /// </summary>
    public WeaponInstance Pistol = Weapon(), Rifle = Weapon();
    public WeaponInstanceReference PickedWeapon = Asset<WeaponInstanceReference>();
    public NodeListValue Valid = Asset<NodeListValue>();
    public NodeRangeReference ValidRange = Asset<NodeRangeReference>(), TooltipRange = Asset<NodeRangeReference>();
    public NodeRangeList ValidRanges = Asset<NodeRangeList>();
    public SpecialActionElementTable Table = new();
    public SpecialActionRectProvider Buttons = new();
    public ForceRevealNextRoom RevealEast = Asset<ForceRevealNextRoom>();
    public TutorialInputActionCondition ConfirmPress = Asset<TutorialInputActionCondition>();
    public TutorialSelectCharacterInstance UnitPick = Asset<TutorialSelectCharacterInstance>();
    public TutorialFlow Tutorial;

    public TutorialScene()
    {
        for (int x = 0; x < 6; x++)
        {
            for (int z = 0; z < 3; z++)
            {
                // Each node sits at y 0.5. Node (2, 2), for example, is at (2, 0.5, 2).
                Node node = Grid[x, z] = new Node(new Vector3(x, 0.5f, z));
                // Each node links only to the neighbours built before it, left and below. The
                // links run both ways, so every 4-neighbour pair is joined, including across the x
                // 2 to x 3 room border.
                if (x > 0) { Link(node, Grid[x - 1, z]); }
                if (z > 0) { Link(node, Grid[x, z - 1]); }
                (x < 3 ? West : East).Nodes.Add(node);
            }
        }
        // Spawn entries map a node to the direction a unit placed there faces.
        West.PlayerSpawns.Add(Grid[0, 0], EDirection.EAST);
        West.PlayerSpawns.Add(Grid[0, 2], EDirection.EAST);
        East.PlayerSpawns.Add(Grid[4, 0], EDirection.NORTH);
        East.PlayerSpawns.Add(Grid[4, 2], EDirection.SOUTH);
        // Rooms know each other only through these direction entries: West leads EAST to East, and
        // East leads WEST back.
        West.Neighbours[EDirection.EAST] = East;
        East.Neighbours[EDirection.WEST] = West;
        // West goes first, so it is the room ClearAll reveals on a reset.
        Flow.TacticMap.Rooms.AddRange(new[] { West, East });
        // Both marked nodes lie in West, so they are spawn points as soon as West is revealed.
        Grid[2, 0].SpecialSpawn = Grid[2, 2].SpecialSpawn = Marked;

        var factory = Asset<TacticMapFactory>();
        Flow.Set("_camera", Camera).Set("_objectives", Objectives).Set("_playerParty", Party).Set("_save", Save).Set("_factory", factory);
        Objectives.Set("_mission", Mission);
        Template.SetValue(new List<CharacterMissionConfig> { Unit(Lead), Unit(Second) });
        Mates.SetValue(new List<CharacterMissionConfig> { Unit(Asset<CharacterSheet>("Cleo")), Unit(Asset<CharacterSheet>("Dov")) });
        var sheet = Asset<MissionSheet>("Landing drill").Set("_main", Asset<MissionObjective>("Reach the beacon")).Set("_secondary", Asset<MissionObjective>("Keep everyone alive"));
        // This is the post-processor of the confirm state, and it reveals the room east of the
        // last revealed one.
        RevealEast.Set("_flow", Flow).Set("_direction", EDirection.EAST);

        foreach (SpecialActionProxy action in new[] { Grenade, Reload })
        {
            Table[action] = new GameObject().AddComponent<SpecialActionElement>();
        }
        // Grenade stays at the origin, so with the default 1x1 size the two button rects are x
        // -0.5 to 0.5 and x 1 to 2 on y -0.5 to 0.5.
        Table[Reload].transform.position = new Vector3(1.5f, 0f, 0f);
        Buttons.Set("_rectTable", Table).Set("_list", new List<SpecialActionProxy> { Grenade, Reload });

        // The states are listed in the order the player meets them. The first has no condition and
        // only post-processors, which set difficulty, mission and objectives and record a history
        // entry.
        Tutorial = new GameObject().AddComponent<TutorialFlow>().Set("_states", new List<TutorialState>
        {
            State(null,
                Asset<SetupDifficulty>().Set("_difficultyReference", Difficulty).Set("_difficulty", Asset<DifficultySetting>("Recruit")),
                Asset<SetupTutorialMission>().Set("_save", Save).Set("_template", Template).Set("_playerParty", Party).Set("_sheet", sheet).Set("_reference", Mission).Set("_flow", Flow),
                Asset<OverrideObjectivesProcessor>().Set("_flow", Flow).Set("_main", new SOverride<MissionObjective>(Briefing)),
                Asset<HistoryRecordMisc>().Set("_flow", Flow)),
            State(ConfirmPress.Set("_actions", new InputActionListValueRef().Set("_constant", new List<InputActionReference> { InputActionReference.Create(Confirm) })), RevealEast),
            State(Asset<TutorialOpenedLinkCondition>().Set("_reference", OpenedLink).Set("_contains", true).Set("_useRegex", true).Set("_pattern", new StringValueRef().Set("_constant", @"/help/\w+$")),
                Asset<SpawnNewPlayerTeamUnits>().Set("_flow", Flow).Set("_factory", factory).Set("_save", Save).Set("_teamUnits", Mates)
                    .Set("_verticalOffset", new FloatValueRef().Set("_constant", 3f)).Set("_revealDuration", new FloatValueRef().Set("_constant", 0.5f))
                    .Set("_revealCurve", new CurveValueRef().Set("_constant", AnimationCurve.Linear(0f, 0f, 1f, 1f)))),
            State(Asset<TutorialSelectCharacter>().Set("_reference", PickedSheet).Set("_value", Lead),
                Asset<ForcePlacePlayers>().Set("_flow", Flow).Set("_playerParty", Party)),
            State(UnitPick.Set("_reference", PickedUnit).Set("_entries", new List<CharacterSheet> { Lead })),
            State(NodePick(Asset<TutorialSelectNode>())),
            State(NodePick(Asset<TutorialPerformInteraction>()).Set("_context", Asset<InteractibleContextReference>().Set("_value", Interaction))),
            State(Asset<TutorialSelectSpecialAction>().Set("_reference", PickedAction).Set("_entries", new List<SpecialActionProxy> { Grenade })),
            State(Asset<TutorialSelectWeaponInstance>().Set("_reference", PickedWeapon).Set("_entries", new List<WeaponSystem> { Pistol.Sheet.System })),
        });
    }

    /// <summary>
    /// Both node states share the same reference, flow, marker and range outputs. The generic
    /// return keeps the concrete type so further Set calls, like the interaction context, can be
    /// chained.
    /// </summary>
    private T NodePick<T>(T condition) where T : TutorialSelectNode =>
        condition.Set("_reference", PickedNode).Set("_flow", Flow).Set("_spawn", Marked).Set("_valid", Valid)
            .Set("_validRange", ValidRange).Set("_validRanges", ValidRanges).Set("_tooltipTargetsRange", TooltipRange);

    /// <summary>
    /// A null name is allowed and leaves the asset unnamed.
    /// </summary>
    private static T Asset<T>(string name = null) where T : ScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();
        asset.name = name;
        return asset;
    }

    /// <summary>
    /// The params array is copied into a new list. A null condition is passed through as is.
    /// </summary>
    private static TutorialState State(TutorialValidatorCondition condition, params FlowPostProcessor[] postProcessors) =>
        Asset<TutorialState>().Set("_condition", condition).Set("_postProcessors", new List<FlowPostProcessor>(postProcessors));
    /// <summary>
    /// Each config takes its sheet's name, which later becomes the name of the spawned unit's
    /// GameObject.
    /// </summary>
    private static CharacterMissionConfig Unit(CharacterSheet sheet) => Asset<CharacterMissionConfig>(sheet.name).Set("_sheet", sheet);
    private static WeaponInstance Weapon() => Asset<WeaponInstance>().Set("_sheet", Asset<WeaponSheet>().Set("_system", Asset<WeaponSystem>()));

    private static void Link(Node a, Node b)
    {
        a.Neighbours.Add(b);
        b.Neighbours.Add(a);
    }
}
