// The start: does the engine's part and no more. It builds the level configuration and the gameplay
// scene as the Inspector wires it, loads the level named by its argument, then runs the commands
// read from standard input and prints the state after each.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MadLevelManager;
using UnityEngine;
using UnityEngine.UI;

public static class Program {
	/// <summary>
	/// Each simulated frame lasts 0.02 seconds. "wait S" runs S / 0.02 frames rounded, so wait 0.5
	/// runs 25 frames.
	/// </summary>
	public const float FrameLength = 0.02f;
	/// <summary>
	/// BuildScene sets this to the new component, or to null when the loaded scene is not
	/// "gameplay". Command and State skip anything game-specific while it is null.
	/// </summary>
	public static gameplay game;
	/// <summary>
	/// Only public instance members declared on gameplay itself are seen, so members inherited from
	/// MonoBehaviour never show up in commands or in State.
	/// </summary>
	const BindingFlags Declared = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;

	public static void Main (string[] args) {
		Begin (args.Length > 0 ? args [0] : "Level 1", Configuration ());
		Console.WriteLine (State ());
		string line;
		while ((line = Console.ReadLine ()) != null) {
			Command (line);
			Console.WriteLine (State ());
		}
	}

	public static MadLevelConfiguration Configuration () {
		MadLevelConfiguration configuration = new MadLevelConfiguration ();
		configuration.groups.Add (new MadLevelConfiguration.Group { id = 1, name = "Levels" });
		// MainLevel is the only Other entry in group 1. The 20 Level entries each load the
		// "gameplay" scene and differ only in order and argument, for example Level 3 gets order 3
		// and "A3".
		configuration.levels.Add (new MadLevelConfiguration.Level { name = "MainLevel", type = MadLevel.Type.Other, groupId = 1, sceneName = "MainLevel" });
		for (int i = 1; i <= 20; i++) {
			configuration.levels.Add (new MadLevelConfiguration.Level { name = "Level " + i, type = MadLevel.Type.Level, groupId = 1,
				order = i, sceneName = "gameplay", arguments = "A" + i });
		}
		return configuration;
	}

	/// <summary>
	/// Loads the named level of the configuration and runs the first frame, as a player sees it.
	/// </summary>
	public static void Begin (string levelName, MadLevelConfiguration configuration) {
		// The builder must be in place before loading, because the load clears the objects and
		// calls it right away to create the new scene.
		Engine.sceneBuilder = BuildScene;
		MadLevel.activeConfiguration = configuration;
		MadLevel.LoadLevelByName (levelName);
		// One frame runs Start and the first Update, so the first printed state shows the level as
		// it begins.
		Engine.Step (FrameLength);
	}

	static GameObject Spot (float x) {
		GameObject spot = new GameObject ();
		spot.transform.position = new Vector3 (x, 0, 0);
		return spot;
	}

	static void BuildScene (string name) {
		game = null;
		if (name != "gameplay")
			return;
		GameObject root = new GameObject ();
		root.AddComponent<AudioSource> ();
		game = root.AddComponent<gameplay> ();
		// Every Canvas, Text, GameObject and AudioClip field gets a fresh object, the way
		// Inspector references would. Fields of any other type keep their defaults or the values
		// set below.
		foreach (FieldInfo field in typeof (gameplay).GetFields (Declared)) {
			if (field.FieldType == typeof (Canvas))
				field.SetValue (game, new GameObject ().AddComponent<Canvas> ());
			else if (field.FieldType == typeof (Text))
				field.SetValue (game, new GameObject ().AddComponent<Text> ());
			else if (field.FieldType == typeof (GameObject))
				field.SetValue (game, new GameObject ());
			else if (field.FieldType == typeof (AudioClip))
				field.SetValue (game, new AudioClip ());
		}
		// This is the Inspector timer value, which stays in place when the level argument does not
		// set another.
		game.MyTimer = 120;
		game.Player_1 = new Transform[] { Spot (0).transform };
		// There is one start spot per level at x = 10, 20 … 200, so index 2, at x = 30, belongs to
		// Level 3.
		game.Player_pos = Enumerable.Range (1, 20).Select (i => Spot (i * 10)).ToArray ();
		game.Current_player = new GameObject[] { new GameObject (), new GameObject (), new GameObject () };
	}

	/// <summary>
	/// Runs one command: wait S, click METHOD, set FLAG or key KEY. Anything else is reported.
	/// </summary>
	public static void Command (string line) {
		// The split uses single spaces, so a doubled space gives more than two words, an empty
		// name, and an unknown command.
		string[] words = line.Trim ().Split (' ');
		string name = words.Length == 2 ? words [1] : "";
		float seconds;
		KeyCode key;
		MethodInfo method = typeof (gameplay).GetMethod (name, Declared);
		FieldInfo flag = typeof (gameplay).GetField (name, Declared);
		if (words [0] == "wait" && float.TryParse (name, out seconds)) {
			for (int frames = (int)Math.Round (seconds / FrameLength); frames > 0; frames--)
				Engine.Step (FrameLength);
		} else if (words [0] == "click" && game != null && method != null && method.GetParameters ().Length == 0) {
			method.Invoke (game, null);
		} else if (words [0] == "set" && game != null && flag != null && flag.FieldType == typeof (bool)) {
			// A flag can only be set to true; nothing in the command set clears it.
			flag.SetValue (game, true);
		} else if (words [0] == "key" && Enum.TryParse (name, out key) && key != KeyCode.None) {
			Engine.Step (FrameLength, key);
		} else {
			Console.WriteLine ("unknown command: " + line);
		}
	}

	public static string State () {
		List<string> lines = new List<string> { "scene=" + Application.loadedLevelName, "level=" + MadLevel.currentLevelName,
			"arguments=" + MadLevel.arguments, "timeScale=" + Time.timeScale };
		if (game != null) {
			lines.Add ("completed=" + MadLevelProfile.IsCompleted (MadLevel.currentLevelName));
			// FindIndex gives the index of the first active car, or -1 if none is active.
			lines.Add ("car=" + Array.FindIndex (game.Current_player, car => car.activeSelf));
			lines.Add ("position=" + game.Player_1 [0].position);
			// Each Text field prints its text and each Canvas field its enabled flag, under the
			// field's own name.
			foreach (FieldInfo field in typeof (gameplay).GetFields (Declared)) {
				if (field.FieldType == typeof (Text))
					lines.Add (field.Name + "=" + ((Text)field.GetValue (game)).text);
				else if (field.FieldType == typeof (Canvas))
					lines.Add (field.Name + "=" + ((Canvas)field.GetValue (game)).enabled);
			}
			lines.Add ("joystick=" + game.joystick.activeSelf);
			lines.Add ("cam1=" + game.cam1.activeSelf);
			lines.Add ("cam2=" + game.cam2.activeSelf);
			lines.Add ("MyTimer=" + game.MyTimer);
			lines.Add ("levelsore=" + game.levelsore);
			lines.Add ("totalscore=" + game.totalscore);
		}
		return string.Join ("\n", lines);
	}
}
