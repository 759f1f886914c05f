/*
 * Drives the tutorial scene as a player would. Each Act call performs one input or selection, lets
 * 120 frames run, then prints a summary of what that step touched. The steps follow the order of
 * the states that TutorialScene builds: setup, confirm, link, sheet, unit, node, interaction,
 * special action and weapon. Several steps give a different answer before the one the scene's
 * state lists name, such as the other sheet, an unmarked node, the reload action or the rifle.
 */
using System;
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

// Unity's part: builds the scene and runs frames; does what the player does, and prints what each step changed.
var scene = new TutorialScene();
// Kept as a local so the result lambdas below read the same graph the flow manager works on.
TacticMapGraph map = scene.Flow.TacticMap;
// The first step has no action, so it only reports the state the scene was built with, after the
// frames have run.
Act("Setup", null, () => $"difficulty {scene.Difficulty.Object}, mission {scene.Mission.Object}, {Party()}"
    + $"\n  objectives: main {scene.Objectives.GetObjective(EMissionRewardCategory.MAIN)}, secondary {scene.Objectives.GetObjective(EMissionRewardCategory.SECONDARY)}; {map.History.Count} history record");
Act("Confirm pressed", scene.Confirm.Perform, () => $"{map.RevealedRoomsContext.RevealedRooms.Count} rooms revealed, camera at {scene.Camera.transform.position}");
// This path does not end in "/help/" followed by a word, so it fails the pattern the link state is
// given; the next link matches it.
Act("Link /news opened", () => scene.OpenedLink.SetValue("https://example.org/news"), () => $"{map.Units.Count} units");
Act("Link /help/basics opened", () => scene.OpenedLink.SetValue("https://example.org/help/basics"), () => $"{Units()}\n  {Party()}");
Act("Sheet Bram picked", () => scene.PickedSheet.SetObject(scene.Second), Units);
Act("Sheet Ada picked", () => scene.PickedSheet.SetObject(scene.Lead), Units);
// List.Find returns null when no unit's sheet is the lead sheet, so this picks null if no such
// unit was spawned.
Act("Unit Ada picked", () => scene.PickedUnit.SetObject(map.Units.Find(unit => unit.Sheet == scene.Lead)), Nodes);
// Node (1, 1) carries no special spawn marker, unlike (2, 0) and (2, 2). The printout checks
// whether it made it into the valid node list.
Act("Unmarked node (1, 1) picked", () => scene.PickedNode.SetObject(scene.Grid[1, 1]), () => (scene.Valid.Contains(scene.Grid[1, 1]) ? "accepted" : "not accepted") + ", tutorial waiting");
Act("Marked node (2, 2) picked", () => scene.PickedNode.SetObject(scene.Grid[2, 2]), Nodes);
// The interaction target only exists as a choice once it is added to the context's valid targets,
// and that happens before it is picked in the next step.
Act("Interaction on (5, 1) started", () => scene.Interaction.ValidTargets.Add(scene.Grid[5, 1]), Nodes);
Act("Target (5, 1) picked", () => scene.PickedNode.SetObject(scene.Grid[5, 1]), Done);
Act("Special action Reload picked", () => scene.PickedAction.SetObject(scene.Reload), Done);
Act("Special action Grenade picked", () => scene.PickedAction.SetObject(scene.Grenade), Done);
Act("Weapon Rifle picked", () => scene.PickedWeapon.SetObject(scene.Rifle), Done);
Act("Weapon Pistol picked", () => scene.PickedWeapon.SetObject(scene.Pistol), Done);
Console.WriteLine($"Both special-action buttons: {(scene.Buttons.TryGetWorldRect(out Rect rect) ? rect : "none shown")}");

// A null action is allowed and skipped. The result is read only after the frames have run, so it
// sees what those frames changed.
void Act(string what, Action action, Func<string> result)
{
    action?.Invoke();
    Engine.RunFrames(120);
    Console.WriteLine($"{what}: {result()}");
}

string Party() => $"party [{string.Join(", ", scene.Party.GetValue)}], save [{string.Join(", ", scene.Save.Units)}]";
// Valid nodes are printed by their elevated position, with the count of separate zones in the
// valid range list.
string Nodes() => $"valid nodes [{string.Join(", ", scene.Valid.GetValue.ConvertAll(node => node.ElevatedPosition))}] in {scene.ValidRanges.GetValue.Count} zones, camera at {scene.Camera.transform.position}";
string Done() => scene.Tutorial.IsDone ? "tutorial done" : "tutorial waiting";

// A unit with no current node prints as off the map. Hidden units are those whose GameObject is
// inactive, which is how the factory spawns them.
string Units() => $"{map.Units.Count} units" + string.Concat(map.Units.ConvertAll(unit => $"\n  {unit.Config} "
    + (unit.CurrentNode == null ? "off the map" : $"at {unit.transform.position} facing {unit.View.Direction}")
    + (unit.gameObject.activeSelf ? ", shown" : ", hidden") + (unit.CanAct ? ", can act" : "")));
