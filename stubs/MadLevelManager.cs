// A small working replacement for the level-management code that gameplay calls, written from those
// calls, not the package itself. The host builds the configuration; loading a level makes it the
// current level and loads its scene, and completion is kept in PlayerPrefs.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MadLevelManager {
	public class MadLevelConfiguration {
		public class Group {
			public int id;
			public string name;
		}

		public class Level {
			public string name;
			public MadLevel.Type type;
			public int groupId;
			public int order;
			public string sceneName;
			public string arguments;
			// Scenes that follow the level, loaded one by one by MadLevel.Continue.
			public List<string> extension = new List<string> ();
		}

		public List<Group> groups = new List<Group> ();
		public List<Level> levels = new List<Level> ();

		public Level FindLevelByName (string name) { return levels.Find (level => level.name == name); }
		public Group FindGroupByName (string name) { return groups.Find (group => group.name == name); }
	}

	public static class MadLevel {
		public enum Type { Level, Other }

		public static MadLevelConfiguration activeConfiguration;
		public static string currentLevelName;
		public static string currentGroupName;
		public static string arguments;
		static int extensionIndex;

		static MadLevelConfiguration.Level currentLevel {
			get { return activeConfiguration.FindLevelByName (currentLevelName); }
		}

		public static void LoadLevelByName (string name) {
			MadLevelConfiguration.Level level = activeConfiguration.FindLevelByName (name);
			if (level == null) {
				Debug.LogError ("No level named " + name);
				return;
			}
			currentLevelName = level.name;
			currentGroupName = activeConfiguration.groups.First (group => group.id == level.groupId).name;
			arguments = level.arguments;
			extensionIndex = -1;
			Application.LoadLevel (level.sceneName);
		}

		static MadLevelConfiguration.Level NextInGroup (Type type) {
			MadLevelConfiguration.Level current = currentLevel;
			return activeConfiguration.levels.Where (level => level.groupId == current.groupId
				&& level.type == type && level.order > current.order).OrderBy (level => level.order).FirstOrDefault ();
		}
		public static bool HasNextInGroup (Type type) { return NextInGroup (type) != null; }
		public static void LoadNextInGroup (Type type) { LoadLevelByName (NextInGroup (type).name); }

		public static bool hasExtension { get { return currentLevel.extension.Count > 0; } }
		public static bool CanContinue () { return extensionIndex + 1 < currentLevel.extension.Count; }
		public static void Continue () {
			extensionIndex++;
			Application.LoadLevel (currentLevel.extension [extensionIndex]);
		}
	}

	public static class MadLevelProfile {
		public static void SetCompleted (string levelName, bool completed) {
			PlayerPrefs.SetInt ("completed " + levelName, completed ? 1 : 0);
		}
		public static bool IsCompleted (string levelName) { return PlayerPrefs.GetInt ("completed " + levelName) == 1; }
	}
}
