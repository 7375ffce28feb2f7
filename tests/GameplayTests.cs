/*
 * Drives the gameplay component through Program the same way the example does. Play loads a level
 * with Begin, then Run feeds commands to Program.Command and splits Program.State into a
 * name-to-value map that each test asserts on. Hits, Win and WinThenNext build command sequences
 * that several tests reuse. Printed captures console output, so tests can check for OpenURL lines
 * and error text. Engine, MadLevel, Time and PlayerPrefs are static: loading a level replaces the
 * scene objects but leaves PlayerPrefs as it was, so tests that depend on a stored value set it
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MadLevelManager;
using UnityEngine;
using Xunit;

// One class, so that the tests, which share the engine's static state, never run in parallel.
public class GameplayTests {
	// Loads the level from a fresh scene as the example does, runs its commands and returns the
	// state that the example prints.
	static Dictionary<string, string> Play (string level, MadLevelConfiguration configuration, params string[] commands) {
		// Begin installs the scene builder, loads the level and runs one frame, so the returned
		// state already reflects Start and the first Update.
		Program.Begin (level, configuration);
		return Run (commands);
	}
	static Dictionary<string, string> Play (string level, params string[] commands) {
		return Play (level, Program.Configuration (), commands);
	}
	static Dictionary<string, string> Run (params string[] commands) {
		foreach (string command in commands)
			Program.Command (command);
		// Splitting with a limit of 2 keeps any '=' inside a value, for example a text field.
		// ToDictionary throws if two State lines share a name.
		return Program.State ().Split ('\n').Select (line => line.Split ('=', 2)).ToDictionary (pair => pair [0], pair => pair [1]);
	}
	static string[] Pick (Dictionary<string, string> state, params string[] names) {
		return names.Select (name => state [name]).ToArray ();
	}
	// Civilian hits, one a frame.
	static string[] Hits (int count) {
		// Repeat yields the same two-element array count times and SelectMany flattens it, so
		// Hits(2) gives set civildead, wait 0.02, set civildead, wait 0.02: one flag per
		// 0.02-second frame.
		return Enumerable.Repeat (new[] { "set civildead", "wait 0.02" }, count).SelectMany (pair => pair).ToArray ();
	}
	// Starts play on Level 1 and reaches its target of 150, then lets the win finish.
	static readonly string[] Win = new[] { "click ok" }.Concat (Hits (8)).Concat (new[] { "wait 5.2" }).ToArray ();
	/// <summary>
	/// The 2.1-second wait goes past the delay that NextLevelLoadsTheNextInTheGroupAfterTwoSeconds
	/// pins between 1.9 and 2.1 seconds.
	/// </summary>
	static readonly string[] WinThenNext = Win.Concat (new[] { "click nextLevel", "wait 2.1" }).ToArray ();
	// What the action prints, to standard output or error.
	static string Printed (Action action) {
		StringWriter writer = new StringWriter ();
		TextWriter output = Console.Out, error = Console.Error;
		Console.SetOut (writer);
		Console.SetError (writer);
		// Standard output and standard error both go to the same writer, so Debug.LogError text is
		// captured along with Console and OpenURL lines.
		action ();
		Console.SetOut (output);
		Console.SetError (error);
		return writer.ToString ();
	}

	[Fact]
	public void LevelStartShowsTheTargetAndPlacesThePlayer () {
		// Level 3 carries the argument A3, and the test expects the target and MyTimer to be 350
		// and the player to stand on Player_pos[2].
		Dictionary<string, string> state = Play ("Level 3");
		Assert.Equal ("True", state ["Startcanvas"]);
		Assert.Contains ("350", state ["lvl"]);
		Assert.Equal ("350", state ["MyTimer"]);
		// The position is compared as text because State prints it through Vector3.ToString.
		Assert.Equal (Program.game.Player_pos [2].transform.position.ToString (), state ["position"]);
		Assert.Equal ("0", state ["car"]);
		Assert.Equal (new[] { "False", "False", "False", "False", "False", "True", "False" },
			Pick (state, "RateWind", "successwind", "failwind", "pausewind", "joystick", "cam1", "cam2"));
	}

	[Fact]
	public void AnotherArgumentKeepsTheInspectorTimerAndNoStartCanvas () {
		MadLevelConfiguration configuration = Program.Configuration ();
		// An argument that is not of the form "A" plus a number leaves MyTimer at the 120 that
		// BuildScene sets and keeps the start canvas closed.
		configuration.FindLevelByName ("Level 1").arguments = "Bonus";
		Dictionary<string, string> state = Play ("Level 1", configuration);
		Assert.Equal ("120", state ["MyTimer"]);
		Assert.Equal ("False", state ["Startcanvas"]);
	}

	[Fact]
	public void OkStartsTheCountdown () {
		Dictionary<string, string> state = Play ("Level 1", "click ok", "wait 0.5");
		Assert.Equal ("False", state ["Startcanvas"]);
		Assert.Equal ("True", state ["joystick"]);
		// Half a second into the countdown, the shown whole seconds drop from 150 to 149.
		Assert.Equal ("149", state ["Time1"]);
	}

	[Fact]
	public void TimeOutShowsTheStoredTotalAndFreezesTime () {
		// TotalScore is stored before the level loads because failed_txt is expected to show the
		// stored total.
		PlayerPrefs.SetInt ("TotalScore", 70);
		Dictionary<string, string> state = Play ("Level 1", "click ok", "wait 150");
		Assert.Equal ("True", state ["failwind"]);
		Assert.Equal ("70", state ["failed_txt"]);
		Assert.Equal ("False", state ["joystick"]);
		Assert.Equal ("0", state ["timeScale"]);
	}

	[Fact]
	public void TimeOutStallsAWinUnderWay () {
		Play ("Level 1", new[] { "click ok" }.Concat (Hits (7)).ToArray ());
		// Seven hits leave Level 1 one hit short of its target. With about a second left, the
		// timer runs out during the win that the eighth hit below starts.
		Program.game.MyTimer = 1.05f;
		Dictionary<string, string> state = Run ("set civildead", "wait 6");
		Assert.Equal ("True", state ["failwind"]);
		Assert.Equal ("False", state ["cam2"]);
		Assert.Equal ("False", state ["successwind"]);
	}

	[Fact]
	public void EachHitFlagCountsOncePerFrame () {
		// All three flags are set in the same frame and a second frame follows. A score of 27
		// shows that each flag counted once and was not counted again in the second frame.
		Dictionary<string, string> state = Play ("Level 1", "click ok", "set ForcTrig", "set civildead", "set Lamposttrig", "wait 0.02", "wait 0.02");
		Assert.Equal ("27", state ["levelsore"]);
		Assert.Equal ("27", state ["leveltxt"]);
	}

	[Fact]
	public void ReachingTheTargetWinsOnceWithTheBonus () {
		PlayerPrefs.SetInt ("TotalScore", 1000);
		// Completion lives in PlayerPrefs, which survives from earlier tests, so it is cleared
		// here to prove that this win sets it.
		MadLevelProfile.SetCompleted ("Level 1", false);
		// Thirteen hits go past the target of 150, yet the assertions below expect a single win
		// and a single bonus.
		Dictionary<string, string> state = Play ("Level 1", new[] { "click ok" }.Concat (Hits (13)).Append ("wait 0.1").ToArray ());
		Assert.Equal (new[] { "False", "True", "False", "True", "False" },
			Pick (state, "cam1", "cam2", "joystick", "completed", "successwind"));
		// The timer is recorded so the test can check that it stays frozen over the five seconds
		// after the win.
		string timer = state ["MyTimer"];
		state = Run ("wait 5");
		Assert.Equal (timer, state ["MyTimer"]);
		Assert.Equal ("True", state ["successwind"]);
		Assert.Equal ("1510", state ["totltxt"]);
		Assert.Equal (1510, PlayerPrefs.GetInt ("TotalScore"));
	}

	[Fact]
	public void PauseAndEscapeOpenThePauseCanvasAndResumeCloses () {
		Dictionary<string, string> state = Play ("Level 1", "click ok", "click pausebutton");
		Assert.Equal (new[] { "True", "0", "False" }, Pick (state, "pausewind", "timeScale", "joystick"));
		state = Run ("click ResumeButton");
		Assert.Equal (new[] { "False", "1", "True" }, Pick (state, "pausewind", "timeScale", "joystick"));
		// The Escape key is held for one frame only. It opens the pause canvas like pausebutton
		// does, but timeScale is expected to stay at 1.
		state = Run ("key Escape");
		Assert.Equal (new[] { "True", "1", "False" }, Pick (state, "pausewind", "timeScale", "joystick"));
	}

	[Theory]
	[InlineData ("Startcanvas")]
	[InlineData ("failwind")]
	[InlineData ("successwind")]
	public void PauseIsRefusedOverAnotherCanvas (string canvas) {
		Play ("Level 1", "click ok");
		((Canvas)typeof (gameplay).GetField (canvas).GetValue (Program.game)).enabled = true;
		Dictionary<string, string> state = Run ("click pausebutton");
		Assert.Equal ("False", state ["pausewind"]);
		Assert.Equal ("1", state ["timeScale"]);
	}

	[Fact]
	public void NextLevelLoadsTheNextInTheGroupAfterTwoSeconds () {
		// After 1.9 seconds the level has not changed yet; the extra 0.2 seconds below crosses the
		// 2-second mark.
		Assert.Equal ("Level 1", Play ("Level 1", Win.Concat (new[] { "click nextLevel", "wait 1.9" }).ToArray ()) ["level"]);
		Dictionary<string, string> state = Run ("wait 0.2");
		Assert.Equal ("Level 2", state ["level"]);
		Assert.Equal ("True", state ["Startcanvas"]);
	}

	[Fact]
	public void NextLevelPrefersTheExtensionAndFallsBackToTheSelectScreen () {
		MadLevelConfiguration configuration = Program.Configuration ();
		// Once the level has an extension scene, nextLevel loads that scene through
		// MadLevel.Continue instead of Level 2.
		configuration.FindLevelByName ("Level 1").extension.Add ("Outro");
		Assert.Equal ("Outro", Play ("Level 1", configuration, WinThenNext) ["scene"]);
		configuration = Program.Configuration ();
		// Only MainLevel (order 0) and Level 1 are left, so no next Level exists in the group and
		// nextLevel falls back to MainLevel.
		configuration.levels.RemoveAll (level => level.order > 1);
		Assert.Equal ("MainLevel", Play ("Level 1", configuration, WinThenNext) ["scene"]);
		// Without a win, nextLevel still ends on MainLevel.
		Assert.Equal ("MainLevel", Play ("Level 1", "click ok", "click nextLevel", "wait 2.1") ["scene"]);
	}

	[Fact]
	public void LevelSelectScreenPrefersMainLevelThenTheFirstOtherOfTheGroup () {
		Assert.Equal ("MainLevel", Play ("Level 1", "click LoadLevelSelectScreen") ["scene"]);
		MadLevelConfiguration configuration = Program.Configuration ();
		configuration.levels.RemoveAll (level => level.name == "MainLevel");
		configuration.groups.Add (new MadLevelConfiguration.Group { id = 2, name = "Bonus" });
		configuration.levels.Add (new MadLevelConfiguration.Level { name = "Shop", type = MadLevel.Type.Other, groupId = 1, order = 30, sceneName = "Shop" });
		configuration.levels.Add (new MadLevelConfiguration.Level { name = "Menu", type = MadLevel.Type.Other, groupId = 1, order = 25, sceneName = "Menu" });
		configuration.levels.Add (new MadLevelConfiguration.Level { name = "Extras", type = MadLevel.Type.Other, groupId = 2, order = 0, sceneName = "Extras" });
		// Menu wins over Shop even though Shop was added first, which shows the choice goes by
		// order (25 before 30). Extras sits in group 2 and is never considered.
		Assert.Equal ("Menu", Play ("Level 1", configuration, "click LoadLevelSelectScreen") ["scene"]);
		// Removing every Other entry of group 1 leaves no select screen. The expected result is an
		// error message while the gameplay scene stays loaded.
		configuration.levels.RemoveAll (level => level.groupId == 1 && level.type == MadLevel.Type.Other);
		Play ("Level 1", configuration);
		string error = Printed (() => Program.Command ("click LoadLevelSelectScreen"));
		// Run with no commands only reads the current state.
		Assert.Equal ("gameplay", Run () ["scene"]);
		Assert.Contains ("Cannot found level", error);
	}

	[Fact]
	public void RestartStartsTheLevelAgain () {
		// The restart comes after a hit, and the expected score of 0 and the timer of 350 show
		// that Level 3 was loaded again from scratch.
		Dictionary<string, string> state = Play ("Level 3", "click ok", "set civildead", "wait 0.1", "click RestartButton", "wait 0.02");
		Assert.Equal (new[] { "Level 3", "True", "0", "350" }, Pick (state, "level", "Startcanvas", "levelsore", "MyTimer"));
	}

	[Fact]
	public void HomeLoadsTheMainMenu () {
		Assert.Equal ("MainMenu", Play ("Level 1", "click HomeButton") ["scene"]);
	}

	[Fact]
	public void RateOpensTheStoreAndBothAnswersReturnToTheStartCanvas () {
		Play ("Level 1", "click ok");
		Assert.Contains ("OpenURL", Printed (() => Program.Command ("click RateButton")));
		foreach (string answer in new[] { "Rate1", "NoRate" }) {
			Play ("Level 1", "click ok");
			Program.game.RateWind.enabled = true;
			// timeScale is set to 0 as a paused rate window would have it, so the check below
			// proves that each answer sets it back to 1.
			Time.timeScale = 0;
			string printed = Printed (() => Program.Command ("click " + answer));
			Assert.Equal (answer == "Rate1", printed.Contains ("OpenURL"));
			Dictionary<string, string> state = Run ();
			Assert.Equal (new[] { "False", "True", "1" }, Pick (state, "RateWind", "Startcanvas", "timeScale"));
		}
	}
}
