// The player: does the engine player's part. It starts the first scene, runs frames and delivers the user's taps,
// read one command a line from standard input (see README.md).
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public class GamePlayer {
  private readonly TextWriter _Out;

  public GamePlayer (TextWriter output) {
    _Out = output;
    Host.GameAssembly = typeof(LoadingBehaviour).Assembly;
    Host.SceneBehaviours["GameScene"] = "GameSceneBehaviour";
    Host.SceneBehaviours["OnBoardingVOScene"] = "OnBoardingVO";
    Host.SceneBehaviours["OnBoardingSoundScene"] = "OnBoardingSound";
    Host.FieldTypes["CarSelectScene:ScrollView.ItemPrefab"] = "CarSelectVehicleCell";
    Host.FieldTypes["AiScene:ScrollView.ItemPrefab"] = "AISelectVehicleCell";
    Host.FieldTypes["GarageVehicleSelectScene:ScrollView.ItemPrefab"] = "GarageVehicleCell";
    // Where the scenes put the parts that work together: grids and their centring under their scroll views.
    foreach (string[] place in new[] {
      new[] { "GameTypeSelectBehaviour.UIGrid", "under:UIScrollView" }, new[] { "GameTypeSelectBehaviour.UICenterOnChild", "on:UIGrid" },
      new[] { "GameTypeSelectBehaviour.GameElementContainer", "on:UIGrid" },
      new[] { "AvatarSelectBehaviour.AvatarGrid", "under:AvatarScrollView" }, new[] { "AvatarSelectBehaviour.GridCenterOnChild", "on:AvatarGrid" },
      new[] { "CommanderSelectBehaviour.CommanderGrid", "under:CommanderScrollView" }, new[] { "CommanderSelectBehaviour.GridCenterOnChild", "on:CommanderGrid" },
      new[] { "CommanderDetailBehaviour.FavoriteVehicleGrid", "under:FavoriteVehicleScrollView" },
      new[] { "CommanderDetailBehaviour.FavoriteVehicleCenterOnChild", "on:FavoriteVehicleGrid" },
      new[] { "CommanderUnlockOverlay.CommanderUnlockGrid", "under:UnlockScrollView" }, new[] { "CommanderUnlockOverlay.CenterOnChild", "on:CommanderUnlockGrid" },
      new[] { "CommandersFavoriteVehicleModule.CommanderGrid", "under:CommanderScrollView" },
      new[] { "CommandersFavoriteVehicleModule.GridCenterOnChild", "on:CommanderGrid" },
      new[] { "num_selector.mUIGrid", "under:mUIScrollView" }, new[] { "num_selector.mUICenterOnChild", "on:mUIGrid" }, new[] { "num_selector.mContents", "on:mUIGrid" },
      new[] { "ScrollView.NGUIScrollView", "with:Grid:UIGrid,UICenterOnChild" } }) {
      Host.FieldPlaces[place[0]] = place[1];
    }
    Host.SceneLoaded += name => {
      _Out.WriteLine ("Scene: " + name);
      // The UI root's scale: a 200-unit cell is 3.2 world units, as the scroll views move by.
      foreach (GameObject root in Host.Roots) {
        if (root.name == name) {
          root.transform.localScale = Vector3.one * 0.016f;
        }
      }
    };
  }

  public void Start (string sceneName) {
    Host.Start (sceneName);
    Host.Run (0.5f);
  }

  public void Run (string line) {
    string[] words = line.Trim ().Split (new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) {
      return;
    }
    switch (words[0]) {
    case "tap":
      if (words.Length < 2 || !Tap (Find (words[1]))) {
        return;
      }
      break;
    case "type":
      UIInput input = Find<UIInput> (words.Length > 1 ? words[1] : "");
      if (input == null) {
        return;
      }
      input.value = words.Length > 2 ? words[2] : "";
      input.Submit ();
      break;
    case "slide":
      UIProgressBar bar = Find<UIProgressBar> (words.Length > 1 ? words[1] : "");
      if (bar == null) {
        return;
      }
      bar.value = float.Parse (words.Length > 2 ? words[2] : "0", CultureInfo.InvariantCulture);
      break;
    case "wait":
      Host.Run (float.Parse (words.Length > 1 ? words[1] : "1", CultureInfo.InvariantCulture));
      return;
    case "back":
      Host.PressBack ();
      break;
    case "show":
      Show ();
      return;
    default:
      _Out.WriteLine ("error: unknown command " + words[0]);
      return;
    }
    Host.Run (0.5f);
  }

  private GameObject Find (string name) {
    GameObject found = Host.FindActive (name);
    if (found == null) {
      _Out.WriteLine ("error: no active object named " + name);
    }
    return found;
  }

  // The plural lookup: on a placeholder the singular one would add the component.
  private static T Get<T> (GameObject target) where T : Component {
    T[] components = target.GetComponents<T> ();
    return components.Length > 0 ? components[0] : null;
  }

  private T Find<T> (string name) where T : Component {
    GameObject found = Find (name);
    T component = found == null ? null : Get<T> (found);
    if (found != null && component == null) {
      _Out.WriteLine ("error: " + name + " is not a " + typeof(T).Name);
    }
    return component;
  }

  private bool Tap (GameObject target) {
    if (target == null) {
      return false;
    }
    UICamera touch = Camera.main == null ? null : Get<UICamera> (Camera.main.gameObject);
    if (touch != null && !touch.enabled) {
      _Out.WriteLine ("error: touch is off");
      return false;
    }
    UIButton button = Get<UIButton> (target);
    if (button != null && !button.isEnabled) {
      _Out.WriteLine ("error: " + target.name + " is disabled");
      return false;
    }
    target.SendMessage ("OnClick", SendMessageOptions.DontRequireReceiver);
    return true;
  }

  private void Show () {
    _Out.WriteLine ("scene " + Application.loadedLevelName);
    foreach (GameObject root in Host.Roots) {
      Show (root.transform);
    }
  }

  private void Show (Transform node) {
    if (!node.gameObject.activeInHierarchy) {
      return;
    }
    UILabel label = Get<UILabel> (node.gameObject);
    if (label != null && !string.IsNullOrEmpty (label.text)) {
      _Out.WriteLine ("label " + node.name + ": " + label.text);
    }
    UIButton button = Get<UIButton> (node.gameObject);
    if (button != null) {
      _Out.WriteLine ("button " + node.name + (button.isEnabled ? "" : " (disabled)"));
    }
    for (int i = 0; i < node.childCount; i++) {
      Show (node.GetChild (i));
    }
  }
}

public static class Program {
  public static void Main (string[] args) {
    GamePlayer player = new GamePlayer (Console.Out);
    player.Start (args.Length > 0 ? args[0] : "LoadingScene");
    string line;
    while ((line = Console.ReadLine ()) != null) {
      player.Run (line);
    }
  }
}
