/*
 * Fills one pre-game player slot. Setup derives the public status flags from the vehicle's
 * connection state, its battery state and the AI checks. It then sets names, level text and
 * sprites. Last it runs four helpers that colour the slot, pick the status text, show or hide the
 * container background and switch the selected and add-AI modules. The helpers read only the
 * flags, so they must run after the flags are final.
 */
using System;
using Cyvavio;
using UnityEngine;

public class PreGamePlayerModule : MonoBehaviour {

  public UISprite              BGSprite;
  public UI2DSprite            VehicleSprite;
  public UILabel               ProfileLabel;
  public UILabel               VehicleLabel;
  public UILabel               StatusLabel;
  public UILabel               ExclamationLabel;
  public UIButton              VehicleSelectButton;
  public UI2DSprite            ContainterBGSprite;
  public UI2DSprite            CommanderHeadshotSprite;
  public GameObject            AddAIModule;
  public GameObject            PlayerSelectedModule;
  public PlayerData            ModulePlayer;
  public TweenAlpha            ExclamationAlphaTween;

  /// <summary>
  /// MODULE STATUS
  /// </summary>
  public bool isSelected;
  public bool isSelectedAI;
  public bool isOnCharger;
  public bool isLowBattery;
  public bool isSelectingVehicle;
  public bool isOccupied;

  public void Setup(PlayerData playerData, GamePlayerData gamePlayer) {
    isSelected = true;
    var commander = CommanderType.GetCommanderType(playerData.CommanderId);
    ProfileLabel.text = PlayerServiceUtils.GetPlayerName(playerData.GamePlayerId).ToUpper();

    // A vehicle counts only when it is present, has a nonzero UuId and is Connected. Any other
    // case marks the slot as still choosing a vehicle.
    if (gamePlayer.Vehicle != null && gamePlayer.Vehicle.UuId != 0 && gamePlayer.Vehicle.ConnectionState == ConnectionState.Connected) {
      VehicleSprite.alpha = 1;
      SetVehicleSprite(string.Format("{0}_front", gamePlayer.Vehicle.Image));
      isSelectingVehicle = false;
      isOccupied = true;
      var status = gamePlayer.BatteryState;
      // BatteryState is tested as bit flags, so a status holding both bits sets both isLowBattery
      // and isOnCharger.
      isLowBattery = ((status & BatteryState.Low) == BatteryState.Low);
      isOnCharger = ((status & BatteryState.OnCharger) == BatteryState.OnCharger);
    }
    else {
      VehicleLabel.text = string.Empty;
      isLowBattery = false;
      isOnCharger = false;
      isSelectingVehicle = true;
      VehicleSprite.alpha = 0;
      CommanderHeadshotSprite.alpha = 0;
    }

    // This test uses gamePlayer's id, while the one below uses playerData's id. When both are AI,
    // the vehicle name written here is replaced by the commander name.
    if (PlayerServiceUtils.isAI(gamePlayer.GamePlayerId)) {
      ProfileLabel.text = gamePlayer.Vehicle.Name.ToUpper();
      isSelectingVehicle = false;
    }

    ModulePlayer = playerData;

    if (PlayerServiceUtils.isAI(playerData.GamePlayerId)) {
      isSelectedAI = true;
      isSelected = false;
      SetCommanderSprite(commander.GetImageHead());
      ProfileLabel.text = PlayerServiceUtils.getCommanderName(playerData.GamePlayerId);
      // Gives text such as LEVEL 3 [b]STYLE, where [b] is NGUI bold markup and the style name is
      // localized and upper-cased.
      VehicleLabel.text = "LEVEL " + commander.VehicleLevel + " [b]" + Localization.Get(commander.Style).ToUpper();
    }
    else {
      CommanderHeadshotSprite.alpha = 1;
      DAS.Info("PreGamePlayerModule", "Setting headshot to: " + ModulePlayer.AvatarId);
      CommanderHeadshotSprite.sprite2D = AvatarService.GetHeadSprite(ModulePlayer.AvatarId);
      // The non-AI branch also reads gamePlayer.Vehicle whether or not the connected check above
      // passed; a player with no vehicle keeps the empty label set above.
      if (gamePlayer.Vehicle != null) {
        VehicleLabel.text = "LEVEL " + gamePlayer.Vehicle.Level + " [b]" + gamePlayer.Vehicle.Model.ToUpper();
      }
    }
    ShowBGSprite(gamePlayer);
    SetStatusState();
    SetStatusLabel();
    ToggleVehicleSelected();
  }

  public void SetCommanderSprite(string name) {
    // Loads every sprite under Textures/CommanderHeads on each call and takes the one whose name
    // equals name exactly. If none matches, Array.IndexOf returns -1 and the indexer throws.
    var sprites = Resources.LoadAll<Sprite>("Textures/CommanderHeads");
    var spriteNames = new string[sprites.Length];
    for (int i = 0; i < spriteNames.Length; i++) {
      spriteNames[i] = sprites[i].name;
    }
    CommanderHeadshotSprite.alpha = 1;
    CommanderHeadshotSprite.sprite2D = sprites[Array.IndexOf(spriteNames, name)];
  }

  /// <summary>
  /// Same lookup as SetCommanderSprite, against Textures/CarFronts. Setup passes the vehicle image
  /// name with a _front suffix.
  /// </summary>
  public void SetVehicleSprite(string name) {
    var carSprites = Resources.LoadAll<Sprite>("Textures/CarFronts");
    var carSpriteNames = new string[carSprites.Length];
    for (int i = 0; i < carSpriteNames.Length; i++) {
      carSpriteNames[i] = carSprites[i].name;
    }
    VehicleSprite.alpha = 1;
    VehicleSprite.sprite2D = carSprites[Array.IndexOf(carSpriteNames, name)];
  }

  /// <summary>
  /// Red warning state when the car is on the charger or low on battery (or both), or when a
  /// vehicle is still being chosen.
  /// </summary>
  private void SetStatusState() {

    // The second condition is the exact negation of this one, so every call takes one of the two
    // branches.
    if (isOnCharger || isLowBattery || isSelectingVehicle) {
      BGSprite.color = Color.red;
      ProfileLabel.color = Color.red;
      VehicleLabel.enabled = false;
      StatusLabel.enabled = true;
      ExclamationLabel.enabled = true;
      ExclamationAlphaTween.enabled = true;
    }
    else if (!isOnCharger && !isLowBattery && !isSelectingVehicle) {
      BGSprite.color = Color.white;
      ProfileLabel.color = Color.white;
      VehicleLabel.enabled = true;
      StatusLabel.enabled = false;
      ExclamationLabel.enabled = false;
      ExclamationAlphaTween.enabled = false;
    }
  }

  private void SetStatusLabel() {

    // Later assignments overwrite earlier ones, so with several flags set, SELECTING VEHICLE beats
    // LOW BATTERY, which beats CAR ON CHARGER. The first test keeps the charger text when both
    // battery flags are set. With no flag set the text is left as it was, and SetStatusState has
    // hidden the label.
    if (isOnCharger && isLowBattery) {
      StatusLabel.text = "CAR ON CHARGER";
    }
    else {
      if (isOnCharger) {
        StatusLabel.text = "CAR ON CHARGER";
      }
      if (isLowBattery) {
        StatusLabel.text = "LOW BATTERY";
      }
      if (isSelectingVehicle) {
        StatusLabel.text = "SELECTING VEHICLE";
      }
    }

  }

  private void ShowBGSprite(GamePlayerData player) {

    // The host's slot never shows the container background. Other slots show it only when none of
    // the three warning flags is set.
    if (PlayerServiceUtils.isHost(player.GamePlayerId)) {
      ContainterBGSprite.enabled = false;
      return;
    }

    if (isOnCharger || isLowBattery || isSelectingVehicle) {
      ContainterBGSprite.enabled = false;
    }
    else if (!isOnCharger && !isLowBattery && !isSelectingVehicle) {
      ContainterBGSprite.enabled = true;
    }
  }

  /// <summary>
  /// Both flags lead to the same result: player module shown and add-AI module hidden. With neither
  /// flag set, both modules keep their current state.
  /// </summary>
  private void ToggleVehicleSelected() {
    if (isSelected) {
      PlayerSelectedModule.SetActive(true);
      AddAIModule.SetActive(false);
    }

    if (isSelectedAI) {
      AddAIModule.SetActive(false);
      PlayerSelectedModule.SetActive(true);
    }
  }

}
