// The player: does the engine player's part. It starts the first scene, runs frames and delivers the user's taps,
// read one command a line from standard input (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

public class GamePlayer {
  private readonly TextWriter _Out;
  // The taps the scenes bind in their data (a part's button onClick list), keyed "Class.Field" (the part on that field)
  // or "Class" (the class's own object): the method of that class.
  private static readonly Dictionary<string, string> FieldClicks = new Dictionary<string, string> {
    { "GameTypeSelectBehaviour.LeftArrow", "ScrollLeft" }, { "GameTypeSelectBehaviour.RightArrow", "ScrollRight" },
    { "num_selector.mLeftArrow", "ScrollLeft" }, { "num_selector.mRightArrow", "ScrollRight" },
    { "HomeBehaviour.DevSettingsButton", "OnDevSettingsTapped" },
    { "GarageVehicleSelectBehaviour.VehicleNameButton", "OnVehicleNameButtonPressed" }, { "GarageVehicleCell", "OnVehicleTapped" },
    { "CategoryChiclet.Background", "OnChicletTapped" }, { "ArmoryChiclet.Background", "OnChicletTapped" },
    { "UpgradeCategoryChoice", "OnTapped" }, { "ItemBayGenericSlot", "OnTapped" }, { "ItemBayDetailSlot.ActionButton", "OnTransactionTapped" },
    { "GarageVehicleSelectBehaviour.BackButtonLabel", "OnBackButtonPressed" }, { "GarageUpgradeCategoryBehaviour.BackButtonLabel", "OnBackButtonPressed" },
    { "GarageItemBayBehaviour.BackButtonLabel", "OnBackButtonPressed" } };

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
      new[] { "ScrollView.NGUIScrollView", "with:Grid:UIGrid,UICenterOnChild" },
      new[] { "GamePadInputBehaviour.ResumeButton", "under:PauseDialog" }, new[] { "GamePadInputBehaviour.QuitButton", "under:PauseDialog" },
      new[] { "PauseDialogModule.ResumeButton", "scene:ResumeButton" }, new[] { "PauseDialogModule.QuitButton", "scene:QuitButton" },
      new[] { "ThrottleSlider.Throttle", "scene:Throttle" }, new[] { "BayButton.GamePadBayButton", "self" },
      new[] { "PauseButtonModule.PauseButton", "has:UIButton" }, new[] { "GamePadInputBehaviour.VSCommanderGrid", "under:VSCommanderPanel" },
      new[] { "GamePadInputBehaviour.ScoreBoardGridObject", "under:DisabledPanel" },
      new[] { "DisabledViewModule.ScoreboardGrid", "scene:ScoreBoardGridObject" }, new[] { "ResultsScreenBehaviour.RewardsOverlayObject", "has:RewardsOverlayModule" } }) {
      Host.FieldPlaces[place[0]] = place[1];
    }
    // The race's popups and overlays the scenes hold hidden until shown; the start lights' animation ends in its event.
    foreach (string part in new[] { "PauseDialog", "LightsObject", "RaceFinishedModule", "AccessoryPanel",
      "LocalDelocalizationPanel", "DemoPanel", "RotateLeftOverlay", "RotateRightOverlay" }) {
      Host.InactiveFields.Add ("GamePadInputBehaviour." + part);
    }
    foreach (string part in new[] { "CommanderUnlockOverlayObject", "FinalCommanderDefeatedObject", "ResultsAnimationOverlay" }) {
      Host.InactiveFields.Add ("ResultsScreenBehaviour." + part);
    }
    Host.InactiveFields.Add ("RewardsOverlayModule.Popup");
    Host.FieldAnimations["GamePadInputBehaviour.LightsObject"] = "3:OnAnimationFinished";
    foreach (string prefab in new[] { "GamePadInputBehaviour.VSCommanderModule", "GamePadInputBehaviour.ScoreBoardItem",
      "EnergyBarModule.gem", "ResultsScreenBehaviour.TabObject", "ResultsScreenBehaviour.MedalObject",
      "ResultsScreenBehaviour.CommanderObject", "RewardsOverlayModule.MedalPrefab", "RewardsOverlayModule.BountyObjectPrefab",
      "CommanderScoreTallyOverlay.MedalObject", "CommanderScoreTallyOverlay.CommanderObject", "CommanderUnlockOverlay.UnlockPrefab",
      "CommanderUnlockOverlay.ChallengePrefab" }) {
      Host.PrefabFields.Add (prefab);
    }
    Host.FieldCounts["VSCommander.BackgroundSpriteTextures"] = 4;
    // The commander screens' alerts, firmware popup and star overlay start hidden, their buttons and labels in them;
    // a commander's star row holds three stars.
    Host.FieldPlaces["CommanderSelectBehaviour.CommanderLockedAlertViewModuleOkButton"] = "under:CommanderLockedAlertViewModule";
    Host.FieldPlaces["CommanderDetailBehaviour.CoraxUnavailableAlertModuleOkButton"] = "under:CoraxUnavailableAlertModule";
    Host.FieldPlaces["CommanderDetailBehaviour.OTALabel"] = "under:OTAPopup";
    Host.FieldPlaces["CommanderDetailBehaviour.OTAProgressBar"] = "under:OTAPopup";
    foreach (string part in new[] { "CommanderSelectBehaviour.CommanderLockedAlertViewModule", "CommanderDetailBehaviour.StarsOverlay",
      "CommanderDetailBehaviour.OTAPopup", "CommanderDetailBehaviour.CoraxUnavailableAlertModule" }) {
      Host.InactiveFields.Add (part);
    }
    Host.FieldCounts["CommanderStarsModule.Stars"] = 3;
    // The commander and developer buttons the code copies stay out of the scenes; a settings checkbox is its own button.
    foreach (string prefab in new[] { "DevCommanderAudioBehaviour.Button", "DevCommanderStarsBehaviour.Button", "CommanderSelectBehaviour.CommanderModulePrefab" }) {
      Host.PrefabFields.Add (prefab);
    }
    Host.FieldPlaces["Checkbox.CheckboxButton"] = "self";
    // The garage's car cells hold a chiclet per upgrade category. The armory's bays list compact slots in the overview
    // and detail slots in a bay's edit mode. The prefabs the code copies stay out of the scenes.
    Host.FieldCounts["GarageVehicleSelectScene:BaseVehicleCell.CategoriesChiclets"] = 4;
    Host.FieldTypes["ItemBayContainer.OverviewSlotPrefab"] = "ItemBaySlot";
    Host.FieldTypes["ItemBayContainer.EditSlotPrefab"] = "ItemBayDetailSlot";
    foreach (string prefab in new[] { "ScrollView.ItemPrefab", "CategoryChiclet.ChicletSlot", "ArmoryChiclet.ChicletSlot",
      "UpgradeCategoryGraph.ChoicePrefab", "UpgradeCategoryGraph.UpgradeDialogView", "GarageItemBayBehaviour.DialogView",
      "ItemBayContainer.OverviewSlotPrefab", "ItemBayContainer.EditSlotPrefab" }) {
      Host.PrefabFields.Add (prefab);
    }
    // The car lists' firmware popup (its label and bar in it), their turn-on alert, the garage's name editor, the
    // connection-lost alerts and an armory slot's details (its name, texts and action button in them) start hidden; the
    // garage shows the car's name above its cell, not in it.
    foreach (string part in new[] { "ItemNameLabel", "ItemTypeLabel", "ItemDescriptionLabel", "ActionButton", "AnimContainer" }) {
      Host.FieldPlaces["ItemBayDetailSlot." + part] = "under:DetailContainer";
    }
    Host.FieldPlaces["ItemBayDetailSlot.ActionButtonLabel"] = "under:ActionButton";
    Host.FieldPlaces["BaseVehicleSelectBehaviour.OTALabel"] = "under:OTAPopup";
    Host.FieldPlaces["BaseVehicleSelectBehaviour.OTAProgressBar"] = "under:OTAPopup";
    foreach (string part in new[] { "BaseVehicleSelectBehaviour.OTAPopup", "BaseVehicleSelectBehaviour.TurnOnCarAlert",
      "GarageVehicleSelectBehaviour.ChangeVehicleNameModule", "GarageUpgradeCategoryBehaviour.ConnectionLostAlert",
      "GarageItemBayBehaviour.ConnectionLostAlert", "GarageVehicleSelectScene:BaseVehicleCell.VehicleNameLabel",
      "ItemBayDetailSlot.DetailContainer" }) {
      Host.InactiveFields.Add (part);
    }
    // Home's decorative animation; the popups and the name editor of home, profile, medals and settings start hidden.
    Host.SceneParts["HomeScene"] = new[] { "HomeScreenAnim" };
    foreach (string part in new[] { "HomeBehaviour.PushNotificationPopup", "ProfileBehaviour.ChangeProfileNameModule",
      "ProfileMedalsBehaviour.Popup", "ReleaseSettingsBehaviour.DisablePushPopup" }) {
      Host.InactiveFields.Add (part);
    }
    // The lobby's waiting panel (its module in it), car-lost popup (its OK button) and commander hint start hidden; the
    // start button is in the bottom bar. The game and lobby slots the code copies stay out of the scenes.
    Host.FieldPlaces["PreGameLobbyBehaviour.ClientWaitModule"] = "on:WaitingForHostPanel";
    Host.FieldPlaces["PreGameLobbyBehaviour.VehicleDisconnectedPopupOKButton"] = "on:VehicleDisconnectedPopup.OkButton";
    Host.FieldPlaces["PreGameLobbyBehaviour.StartGameButton"] = "under:BottomBar";
    foreach (string part in new[] { "WaitingForHostPanel", "VehicleDisconnectedPopup", "GameTypeHintObject" }) {
      Host.InactiveFields.Add ("PreGameLobbyBehaviour." + part);
    }
    foreach (string prefab in new[] { "GameTypeSelectBehaviour.GameElement", "GameTypeElement.mSelector", "GameTypeElement.mSettings",
      "PreGameLobbyBehaviour.PlayerSlot" }) {
      Host.PrefabFields.Add (prefab);
    }
    // Host setup's popup for a guest on another version starts hidden.
    Host.InactiveFields.Add ("HostSetupBehaviour.BundleMismatchPopup");
    Host.SceneLoaded += name => {
      _Out.WriteLine ("Scene: " + name);
      // The UI root's scale: a 200-unit cell is 3.2 world units, as the scroll views move by.
      foreach (GameObject root in Host.Roots) {
        if (root.name == name) {
          root.transform.localScale = Vector3.one * 0.016f;
        }
      }
      // The race's art: the start lights, the off-track and tutorial demo panels and the energy bar's gem.
      GamePadInputBehaviour pad = UnityEngine.Object.FindObjectOfType<GamePadInputBehaviour> ();
      if (pad != null) {
        pad.LightsObject.GetComponent<UISprite> ().spriteName = "UI_driving-start-lights";
        pad.LocalDelocalizationPanel.GetComponent<UISprite> ().spriteName = "UI_driving-off-track";
        pad.DemoPanel.GetComponent<UISprite> ().spriteName = "UI_driving-demo";
        pad.EnergyBar.gem.GetComponent<EnergyBarGem> ().gemSprite.spriteName = "UI_driving-energy-gem";
      }
      // The garage's scene data: the upgrade tree's grid is three rows high; the armory's bays start with the overview's
      // slot prefab, and it holds an animation per item.
      Cyvavio.UI.UpgradeCategoryGraph graph = UnityEngine.Object.FindObjectOfType<Cyvavio.UI.UpgradeCategoryGraph> ();
      if (graph != null) {
        graph.Grid.maxPerLine = 3;
      }
      GarageItemBayBehaviour armory = UnityEngine.Object.FindObjectOfType<GarageItemBayBehaviour> ();
      if (armory != null) {
        Cyvavio.UI.ItemBayContainer bays = armory.ItemBayContainer;
        bays.AttackBay.SlotPrefab = bays.SupportBay.SlotPrefab = bays.OverviewSlotPrefab;
      }
      foreach (uint item in armory == null ? new uint[0] : (IEnumerable<uint>)GameItem.GetGameItemDict ().Keys) {
        GameObject animation = new GameObject ("ItemAnimation" + item);
        animation.transform.parent = armory.transform;
        animation.AddComponent<UISprite> ();
        animation.AddComponent<ItemAnimPrefab> ().GameItemId = (int)item;
        armory.animationList.Add (animation.GetComponent<ItemAnimPrefab> ());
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
      BindClicks ();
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
      Collider touched = Get<Collider> (bar.gameObject);
      if (touched != null && !touched.enabled) {
        _Out.WriteLine ("error: " + bar.name + " is disabled");
        return;
      }
      bar.value = float.Parse (words.Length > 2 ? words[2] : "0", CultureInfo.InvariantCulture);
      break;
    case "hold":
      GameObject held = words.Length > 1 ? Find (words[1]) : null;
      if (held == null) {
        return;
      }
      held.SendMessage ("OnPress", true, SendMessageOptions.DontRequireReceiver);
      Host.Run (float.Parse (words.Length > 2 ? words[2] : "1", CultureInfo.InvariantCulture));
      held.SendMessage ("OnPress", false, SendMessageOptions.DontRequireReceiver);
      break;
    case "drag":
      GameObject dragged = words.Length > 1 ? Find (words[1]) : null;
      if (dragged == null) {
        return;
      }
      dragged.SendMessage ("OnPress", true, SendMessageOptions.DontRequireReceiver);
      UICamera.currentTouch.totalDelta = new Vector2 (float.Parse (words.Length > 2 ? words[2] : "0", CultureInfo.InvariantCulture), 0);
      dragged.SendMessage ("OnDragOver", SendMessageOptions.DontRequireReceiver);
      UICamera.currentTouch.totalDelta = Vector2.zero;
      dragged.SendMessage ("OnPress", false, SendMessageOptions.DontRequireReceiver);
      break;
    case "wait":
      Host.Run (float.Parse (words.Length > 1 ? words[1] : "1", CultureInfo.InvariantCulture));
      return;
    case "back":
      Host.PressBack ();
      break;
    case "tilt":
      Host.Tilt (float.Parse (words.Length > 1 ? words[1] : "0", CultureInfo.InvariantCulture));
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

  // NAME#K names the K-th active object called NAME, counted from 1 in the order `show` lists them (rows of a list).
  private GameObject Find (string name) {
    int hash = name.LastIndexOf ('#'), index;
    GameObject found = null;
    if (hash > 0 && int.TryParse (name.Substring (hash + 1), out index)) {
      foreach (GameObject root in Host.Roots) {
        found = found ?? FindNth (root.transform, name.Substring (0, hash), ref index);
      }
    } else {
      found = Host.FindActive (name);
    }
    if (found == null) {
      _Out.WriteLine ("error: no active object named " + name);
    }
    return found;
  }

  private static GameObject FindNth (Transform node, string name, ref int index) {
    if (!node.gameObject.activeInHierarchy) {
      return null;
    }
    if (node.name == name && --index == 0) {
      return node.gameObject;
    }
    for (int i = 0; i < node.childCount; i++) {
      GameObject found = FindNth (node.GetChild (i), name, ref index);
      if (found != null) {
        return found;
      }
    }
    return null;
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

  // Gives each part a scene binds a tap to its button, before the screen is read or tapped.
  private static void BindClicks () {
    foreach (GameObject root in Host.Roots) {
      foreach (MonoBehaviour owner in root.GetComponentsInChildren<MonoBehaviour> (true)) {
        for (Type type = owner.GetType (); type != typeof(MonoBehaviour); type = type.BaseType) {
          foreach (KeyValuePair<string, string> click in FieldClicks) {
            string[] key = click.Key.Split ('.');
            object value = key[0] != type.Name ? null : key.Length == 1 ? owner : type.GetField (key[1]).GetValue (owner);
            GameObject part = value is Component ? ((Component)value).gameObject : value as GameObject;
            EventDelegate handler = new EventDelegate (owner, click.Value);
            UIButton button = part == null ? null : Get<UIButton> (part) ?? part.AddComponent<UIButton> ();
            if (button != null && !button.onClick.Contains (handler)) {
              button.onClick.Add (handler);
            }
          }
        }
      }
    }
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
    BindClicks ();
    _Out.WriteLine ("scene " + Application.loadedLevelName);
    foreach (GameObject root in Host.Roots) {
      Show (root.transform, 1f);
    }
  }

  // Leaves out what is inactive or fully transparent (its alpha times that of the widgets and panels above it).
  private void Show (Transform node, float alpha) {
    foreach (UIRect rect in node.GetComponents<UIRect> ()) {
      alpha *= rect.alpha;
    }
    if (!node.gameObject.activeInHierarchy || alpha <= 0.001f) {
      return;
    }
    UILabel label = Get<UILabel> (node.gameObject);
    if (label != null && !string.IsNullOrEmpty (label.text)) {
      _Out.WriteLine ("label " + node.name + ": " + label.text);
    }
    UIBasicSprite sprite = Get<UIBasicSprite> (node.gameObject);
    UI2DSprite sprite2D = sprite as UI2DSprite;
    string spriteName = sprite is UISprite ? ((UISprite)sprite).spriteName : sprite2D != null && sprite2D.sprite2D != null ? sprite2D.sprite2D.name : "";
    if (sprite != null && sprite.enabled && spriteName != "") {
      _Out.WriteLine ("sprite " + node.name + ": " + spriteName);
    }
    UIButton button = Get<UIButton> (node.gameObject);
    if (button != null) {
      _Out.WriteLine ("button " + node.name + (button.isEnabled ? "" : " (disabled)"));
    }
    UISlider slider = Get<UISlider> (node.gameObject);
    if (slider != null) {
      _Out.WriteLine ("slider " + node.name + ": " + slider.value.ToString ("0.00", CultureInfo.InvariantCulture));
    }
    for (int i = 0; i < node.childCount; i++) {
      Show (node.GetChild (i), alpha);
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
