/*
 * Each test builds its own TutorialScene and drives it through PlayTo, which makes one pick per
 * tutorial state and then runs 120 engine frames. The asserts then read the shared values, ranges,
 * units and camera that the states changed. Parallel runs are turned off because Engine's Starting
 * and Running lists and Time.frameCount are static and shared by every test.
 */
using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools.Tutorials.Flow;
using Rentetor.Tools.Tutorials.Introduction;
using UnityEngine;
using Values;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TutorialTests
{
    /// <summary>
    /// xUnit creates a new instance of the class for each test, so every test starts from a fresh
    /// scene.
    /// </summary>
    private readonly TutorialScene _scene = new();
    private TacticMapGraph Map => _scene.Flow.TacticMap;
    /// <summary>
    /// Builds a new list on each access, and Assert.Equal compares lists element by element, so the
    /// same two marked nodes can be compared against any published list.
    /// </summary>
    private List<Node> Marked => new() { _scene.Grid[2, 0], _scene.Grid[2, 2] };

    /// <summary>
    /// Counts the picks already played, so a second PlayTo carries on from there. PlayTo(1)
    /// followed by PlayTo(3) plays only picks[1] and picks[2].
    /// </summary>
    private int _played;

    // Plays the tutorial on through its states up to the given one, making the right pick in each.
    private void PlayTo(int state)
    {
        // Entry i is the pick made while the tutorial waits in state i. Entry 0 is null, so the
        // first Play only runs frames.
        var picks = new Action[]
        {
            null,
            _scene.Confirm.Perform,
            () => _scene.OpenedLink.SetValue("https://example.org/help/basics"),
            () => _scene.PickedSheet.SetObject(_scene.Lead),
            () => _scene.PickedUnit.SetObject(Unit("Ada")),
            () => _scene.PickedNode.SetObject(_scene.Grid[2, 0]),
            () => { _scene.Interaction.ValidTargets.Add(_scene.Grid[5, 1]); _scene.PickedNode.SetObject(_scene.Grid[5, 1]); },
            () => _scene.PickedAction.SetObject(_scene.Grenade),
        };
        // A state above picks.Length would index past the array and throw
        // IndexOutOfRangeException.
        for (; _played < state; _played++) { Play(picks[_played]); }
    }

    private static void Play(Action pick = null)
    {
        pick?.Invoke();
        // The pick comes before the frames. Perform marks frameCount + 1 as the performed frame,
        // and RunFrames increments frameCount before it steps anything, so that frame is the first
        // of the 120 and the press is seen.
        Engine.RunFrames(120);
    }

    /// <summary>
    /// Gives null when no unit on the map has that config name, since List.Find returns the default
    /// value.
    /// </summary>
    private CharacterInstance Unit(string name) => Map.Units.Find(unit => unit.Config.name == name);

    [Fact]
    public void SetupSetsDifficultyMissionPartySaveObjectivesAndHistory()
    {
        int updates = 0;
        _scene.Objectives.OnUpdate += () => updates++;
        // The extra save unit and the null history entry are seeded beforehand, so the asserts
        // show that setup leaves only the template's units and a single MISC record.
        _scene.Save.AddUnit(_scene.Mates.GetValue[0]);
        Map.History.Add(null);
        PlayTo(1);
        Assert.Equal("Recruit", _scene.Difficulty.Object.name);
        Assert.Equal("Landing drill", _scene.Mission.Object.name);
        Assert.Equal(_scene.Template.GetValue, _scene.Party.GetValue);
        Assert.Equal(_scene.Template.GetValue, _scene.Save.Units);
        Assert.Same(_scene.Briefing, _scene.Objectives.GetObjective(EMissionRewardCategory.MAIN));
        Assert.Equal("Keep everyone alive", _scene.Objectives.GetObjective(EMissionRewardCategory.SECONDARY).name);
        Assert.Equal(1, updates);
        Assert.Equal(EHistoryRecordType.MISC, Assert.Single(Map.History).Type);
    }

    [Fact]
    public void ConfirmRevealsTheEastRoomAndFocusesTheCamera()
    {
        List<TacticMapRoom> revealed = Map.RevealedRoomsContext.RevealedRooms;
        PlayTo(1);
        // A run with no pick must not move past the confirm state, so the revealed count stays at
        // 1.
        Play();
        Assert.Equal(1, revealed.Count);
        Play(_scene.Confirm.Perform);
        Assert.True(revealed.Count == 2 && revealed[1] == _scene.East);
        Assert.Null(_scene.Flow.ForceReveal(EDirection.WEST, true, true));
        Assert.Equal(new Vector3(4f, 0.5f, 1f), _scene.Camera.transform.position);
    }

    [Fact]
    public void InputPerformedOnAnEarlierFrameDoesNotValidate()
    {
        var context = new TutorialStateContext();
        // Say Perform runs at frame f, so the press is seen only at f + 1. After RunFrames(2) the
        // frame is f + 2. Neither a request nor a passing Evaluate may come from the stale press,
        // which is why the assert joins them with ||.
        _scene.Confirm.Perform();
        Engine.RunFrames(2);
        _scene.ConfirmPress.UpdateCondition(context);
        Assert.False(context.TakeRequest() || _scene.ConfirmPress.Evaluate());
    }

    [Fact]
    public void NoObjectivesContextAndNoRoomInTheDirectionGiveNoPostProcess()
    {
        // Set writes the private serialised fields through reflection, searching base types until
        // it finds the named field.
        _scene.Flow.Set("_objectives", null);
        _scene.RevealEast.Set("_direction", EDirection.WEST);
        PlayTo(2);
        Assert.Single(Map.History);
        Assert.Equal(1, Map.RevealedRoomsContext.RevealedRooms.Count);
    }

    [Fact]
    public void HelpLinkSpawnsTheMatesOnTheEastSpawnsAndRestoresTheParty()
    {
        PlayTo(2);
        // A link that does not match the pattern must not spawn anyone, so the map stays empty.
        Play(() => _scene.OpenedLink.SetValue("https://example.org/news"));
        Assert.Empty(Map.Units);
        Play(() => _scene.OpenedLink.SetValue("https://example.org/help/basics"));
        foreach ((string name, Node node) in new[] { ("Cleo", _scene.Grid[4, 0]), ("Dov", _scene.Grid[4, 2]) })
        {
            CharacterInstance mate = Unit(name);
            Assert.Equal(node.ElevatedPosition, mate.transform.position);
            Assert.True(mate.gameObject.activeSelf && mate.CanAct);
        }
        Assert.Equal(Map.Units, _scene.Party.Instances);
        Assert.Equal(4, _scene.Party.GetValue.Count);
        Assert.Equal(4, _scene.Save.Units.Count);
    }

    [Fact]
    public void RevealShowsRoomUnitsAndSpawningSkipsTakenOrEarlierSpawnsAndRestoresWhenTheyRunOut()
    {
        PlayTo(1);
        // This unit is inactive, sits on Grid[4, 0] and is put on the map by hand. Revealing its
        // room must reactivate it, and it also takes the first east spawn.
        var blockerObject = new GameObject();
        blockerObject.AddComponent<CharacterInstanceView>();
        CharacterInstance blocker = blockerObject.AddComponent<CharacterInstance>();
        blocker.Config = ScriptableObject.CreateInstance<CharacterMissionConfig>();
        blocker.SetNode(_scene.Grid[4, 0]);
        blockerObject.SetActive(false);
        Map.Units.Add(blocker);
        PlayTo(2);
        Assert.True(blockerObject.activeSelf && blocker.CanAct);
        // Grid[4, 0] is taken, so Cleo lands on Grid[4, 2] and no spawn is left for Dov. The party
        // still lists 4 instances, while the save keeps only the 3 placed units.
        Play(() => _scene.OpenedLink.SetValue("https://example.org/help/basics"));
        CharacterInstance cleo = Unit("Cleo");
        Assert.Equal(_scene.Grid[4, 2], cleo.CurrentNode);
        Assert.True(cleo.gameObject.activeSelf);
        Assert.Null(Unit("Dov"));
        Assert.Equal(4, _scene.Party.Instances.Count);
        Assert.Equal(3, _scene.Save.Units.Count);
    }

    [Fact]
    public void PickingTheLeadSheetPlacesThePartyOnTheSpawnsInOrder()
    {
        PlayTo(3);
        // Picking the other sheet must leave the party unplaced.
        Play(() => _scene.PickedSheet.SetObject(_scene.Second));
        Assert.Null(Unit("Ada").CurrentNode);
        Play(() => _scene.PickedSheet.SetObject(_scene.Lead));
        // Each tuple gives the Grid indices and the facing expected for the party member at the
        // same index.
        var spawns = new[] { (0, 0, EDirection.EAST), (0, 2, EDirection.EAST), (4, 0, EDirection.NORTH), (4, 2, EDirection.SOUTH) };
        for (int i = 0; i < spawns.Length; i++)
        {
            CharacterInstance unit = _scene.Party.Instances[i];
            Assert.Equal(_scene.Grid[spawns[i].Item1, spawns[i].Item2], unit.CurrentNode);
            Assert.Equal(spawns[i].Item3, unit.View.Direction);
            Assert.True(unit.gameObject.activeSelf);
        }
    }

    [Fact]
    public void PickingTheLeadUnitPublishesTheMarkedNodesInTwoZones()
    {
        PlayTo(4);
        // Picking a unit other than the lead publishes no nodes.
        Play(() => _scene.PickedUnit.SetObject(Unit("Bram")));
        Assert.Empty(_scene.Valid.GetValue);
        Play(() => _scene.PickedUnit.SetObject(Unit("Ada")));
        Assert.Equal(Marked, _scene.Valid.GetValue);
        Assert.Equal(Marked, _scene.ValidRange.Object);
        Assert.Equal(Marked, _scene.TooltipRange.Object);
        Assert.Equal(2, _scene.ValidRanges.GetValue.Count);
        Assert.Equal(new Vector3(2f, 0.5f, 1f), _scene.Camera.transform.position);
    }

    [Fact]
    public void OnlyAMarkedNodeLeadsToTheInteractionWhoseTargetsBecomeValid()
    {
        PlayTo(5);
        // The interaction's target is added before any node is picked, so reaching the interaction
        // publishes it at once.
        _scene.Interaction.ValidTargets.Add(_scene.Grid[5, 1]);
        Play(() => _scene.PickedNode.SetObject(_scene.Grid[1, 1]));
        Assert.Equal(Marked, _scene.Valid.GetValue);
        Play(() => _scene.PickedNode.SetObject(_scene.Grid[2, 0]));
        Assert.Equal(new[] { _scene.Grid[5, 1] }, _scene.Valid.GetValue);
        // The camera is reset, then frames run with no pick. The position staying at zero shows
        // the focus happened only once.
        _scene.Camera.transform.position = new Vector3();
        Play();
        Assert.Equal(new Vector3(), _scene.Camera.transform.position);
    }

    [Fact]
    public void InteractionWithoutTargetsKeepsMarkedNodesDropsRejectedPicksAndFreesRanges()
    {
        PlayTo(6);
        // Grid[5, 1] is not yet a target of the interaction, so picking it is dropped and the
        // marked nodes stay published.
        Play(() => _scene.PickedNode.SetObject(_scene.Grid[5, 1]));
        Assert.Equal(Marked, _scene.Valid.GetValue);
        Play(() => _scene.Interaction.ValidTargets.Add(_scene.Grid[5, 1]));
        Assert.Equal(new[] { _scene.Grid[5, 1] }, _scene.Valid.GetValue);
        // The range object is kept so the test can check it was emptied after the state ends.
        NodeRange range = _scene.ValidRange.Object;
        Play(() => _scene.PickedNode.SetObject(_scene.Grid[2, 0]));
        PlayTo(7);
        Assert.Empty(range);
        Assert.Empty(_scene.Valid.GetValue);
        Assert.Empty(_scene.ValidRanges.GetValue);
        Assert.Null(_scene.ValidRange.Object);
        Assert.Null(_scene.TooltipRange.Object);
        // Deactivating a condition that was never activated, with a null context, must not throw.
        // No assert follows, so the test only fails on an exception.
        ScriptableObject.CreateInstance<TutorialSelectNode>().Set("_valid", _scene.Valid).DeactivateCondition(null);
    }

    [Fact]
    public void OnlyTheListedSpecialActionAndWeaponFinishTheTutorial()
    {
        PlayTo(7);
        // Reload with Pistol fails, and so does Grenade with Rifle. Grenade stays picked, so the
        // later Pistol pick completes the only accepted pair.
        Play(() => _scene.PickedAction.SetObject(_scene.Reload));
        Play(() => _scene.PickedWeapon.SetObject(_scene.Pistol));
        Play(() => _scene.PickedAction.SetObject(_scene.Grenade));
        Play(() => _scene.PickedWeapon.SetObject(_scene.Rifle));
        Assert.False(_scene.Tutorial.IsDone);
        Play(() => _scene.PickedWeapon.SetObject(_scene.Pistol));
        Assert.True(_scene.Tutorial.IsDone);
    }

    /// <summary>
    /// The rows are alive, include and expected. A destroyed unit compares equal to null through
    /// the Object == operator, so it counts as no unit. It then passes only when the list excludes
    /// rather than includes.
    /// </summary>
    [Theory]
    [InlineData(true, false, false)]
    [InlineData(false, false, true)]
    [InlineData(false, true, false)]
    public void UnitConditionIncludesOrExcludesItsListAndTakesADestroyedUnitAsNone(bool alive, bool include, bool expected)
    {
        PlayTo(4);
        CharacterInstance lead = Unit("Ada");
        // Destroy flags the GameObject and each of its components, so lead == null holds at once.
        if (!alive) { UnityEngine.Object.Destroy(lead.gameObject); }
        _scene.UnitPick.Set("_include", include);
        _scene.PickedUnit.SetObject(lead);
        Assert.Equal(expected, _scene.UnitPick.Evaluate());
    }

    /// <summary>
    /// The columns are link, pattern, regex, contains and expected. A null link passes only in
    /// avoid mode. An empty pattern is contained in any string. The pattern help/\w$ matches
    /// because the link ends with a single word character after help/.
    /// </summary>
    [Theory]
    [InlineData(null, "help", false, true, false)]
    [InlineData(null, "help", false, false, true)]
    [InlineData("a/help/b", "", false, true, true)]
    [InlineData("a/help/b", "", false, false, false)]
    [InlineData("a/help/b", "help", false, true, true)]
    [InlineData("a/help/b", "help", false, false, false)]
    [InlineData("a/help/b", @"help/\w$", true, true, true)]
    [InlineData("a/help/b", @"help/\w$", true, false, false)]
    public void OpenedLinkMatchesOrAvoidsThePattern(string link, string pattern, bool regex, bool contains, bool expected)
    {
        var opened = ScriptableObject.CreateInstance<StringValue>();
        opened.SetValue(link);
        var condition = ScriptableObject.CreateInstance<TutorialOpenedLinkCondition>().Set("_reference", opened)
            .Set("_pattern", new StringValueRef().Set("_constant", pattern)).Set("_useRegex", regex).Set("_contains", contains);
        Assert.Equal(expected, condition.Evaluate());
    }

    [Fact]
    public void RectCoversTheShownButtonsOnly()
    {
        Assert.True(_scene.Buttons.TryGetWorldRect(out Rect rect));
        // The rect spans x from -0.5 to xMax 2 and y from -0.5 to 0.5. Hiding Reload shrinks xMax
        // to 0.5.
        Assert.Equal(new Rect(-0.5f, -0.5f, 2.5f, 1f), rect);
        _scene.Table[_scene.Reload].gameObject.SetActive(false);
        Assert.True(_scene.Buttons.TryGetWorldRect(out rect));
        Assert.Equal(new Rect(-0.5f, -0.5f, 1f, 1f), rect);
        _scene.Table.Remove(_scene.Grenade);
        // With Reload hidden and Grenade removed from the table, no rect is reported.
        Assert.False(_scene.Buttons.TryGetWorldRect(out _));
    }
}
