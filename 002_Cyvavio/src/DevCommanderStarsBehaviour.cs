/*
 * Builds a developer screen that lists every commander type as a button in a grid. Clicking one
 * stores it in Commander and loads its matching game data into the commander module. The delete
 * button is wired to OnPlayButtonPressed, which moves the selected commander's star rank up by one
 * and reloads the data. Commander and CommanderData are the shared state between the handlers.
 */
using UnityEngine;
using System.Collections.Generic;

public class DevCommanderStarsBehaviour : Cyvavio.BaseBehaviour
{
    public GameObject _logButtonBar;
  public UIGrid CommanderGrid;
  public UIButton _deleteButton;
  public UILabel _deleteLabel;
  public DevButton Button;
  public CommanderModule MyCommanderModule;
  
  /// <summary>
  /// Stays null until a grid button is clicked; while it is null, OnPlayButtonPressed does nothing.
  /// </summary>
  private CommanderType Commander = null;
  private CommanderGameData CommanderData = null;

  protected override void WillTransitionIn()
  {
    DAS.Info("DevCommanderStarsBehaviour", "dev commander audio screen started" );
    base.WillTransitionIn();


    // Each transition in starts with no selection, so the UpdateCommanderData call below does
    // nothing until a commander is clicked.
    Commander = null;
    Dictionary<uint, CommanderType> commanders = CommanderType.GetCommanderTypes();
    foreach (var commander in commanders)
    {
      DAS.Info("DevCommanderStarsBehaviour", "commander " + commander.Key + " " + commander.Value.Name );

      // Each commander gets a copy of the template Button under the grid. The click handler casts
      // its argument to CommanderType, which is why SetUp is given the commander itself.
      GameObject option = NGUITools.AddChild(CommanderGrid.gameObject, Button.gameObject);

      option.transform.parent = CommanderGrid.gameObject.transform;

      DevButton dev_button = option.GetComponent<DevButton>();

      dev_button.SetUp( commander.Value, commander.Value.Name );
      dev_button.OnClickedEvent += HandleOnCommanderClickedEvent;
    }


    UpdateCommanderData();
    // Clearing first keeps repeated transitions from adding the same handler to the button more
    // than once.
    _deleteButton.onClick.Clear();
    _deleteButton.onClick.Add( new EventDelegate( this, "OnPlayButtonPressed" ) );

    base.DeviceBackButtonIgnore = false;
    DAS.Info("GameLogBehaviour", "dev commander audio screen finished initializing" );
  }

  private void UpdateCommanderData()
  {
    if ( Commander != null )
    {
      DAS.Info("GameLogBehaviour", "working on commander " + Commander.Name );
      GameServiceDataReceiver.UpdateCommanderGameData(GameType.GAME_DEFINITION_ID_INVALID);
      List<CommanderGameData> CommanderData_list = GameServiceDataReceiver.CurrentCommanderData;
      if ( CommanderData_list == null )
      {
        // A null list leaves the previous CommanderData in place.
        return;
      }

      // Reset before the search, so a commander missing from the list leaves CommanderData null
      // and the play button inactive. If two entries share an Id, the last one wins.
      CommanderData = null;

      foreach( var candidate in CommanderData_list )
      {
        if ( candidate.Id == Commander.CommanderId )
        {
          CommanderData = candidate;
        }
      }

      if ( CommanderData != null )
      {
        MyCommanderModule.Setup( CommanderData );
      }

    }

  }

  void HandleOnCommanderClickedEvent(object obj)
  {

    if ( obj == null )
    {
      return;
    }

    Commander = (CommanderType)obj;

    DAS.Info("GameLogBehaviour", "got a click on commander " + Commander.Name );


    UpdateCommanderData();

  
  }

  public void OnPlayButtonPressed()
  {

    if ( Commander == null )
    {
      return;
    }

    if ( CommanderData != null )
    {
      DAS.Info("GameLogBehaviour", "playing " + Commander.Name );
      // Step to the next star rank. When the current rank is the highest, adding one reaches
      // eCST_Max, so the rank wraps back to eCST_Invalid.
      ECommanderStarType NextStarType = (ECommanderStarType) (((int)CommanderData.StarType)+1);
      if ( NextStarType >= ECommanderStarType.eCST_Max )
      {
        NextStarType = ECommanderStarType.eCST_Invalid;
      }

      CommanderSender.SetStars( CommanderData.Id,  NextStarType );
      // Reads the receiver's data again, so the module shows whatever rank it now holds.
      UpdateCommanderData();
    }
  }

  public virtual void OnBackButtonPressed()
  {
    this.PopScene();
  }
}
