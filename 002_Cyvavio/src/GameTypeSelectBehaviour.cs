using System;
using UnityEngine;
using Cyvavio.UI;
using System.Collections.Generic;

/////////////////////////////////////////////////////////////////
//Choose Game Type Page
////////////////////////////////////////////////////////////////
//Children Configurable Values
//  1. UI Label: Name
//  2. UI Label: Details
//////////////////////////////////////////////////////////////

public class GameTypeSelectBehaviour : Cyvavio.BaseBehaviour {

  public static readonly string DISPLAY_MODE_KEY = "DisplayMode";
  
  // For external configuration of the navigation style.
  public enum NavigationStyle : byte {
    Navigation = 0,
    Modal = 1,
  }
  public NavigationStyle DisplayStyle {
    get {return _DisplayStyle; } 
    private set { _DisplayStyle = value; } 
  }
  
  /////////////////////////////////////////////////////////////////
  //Members
  ////////////////////////////////////////////////////////////////
  #region Members

    // Assignments for page management. 
    Dictionary<uint, GameType> GameTypes;

    public UIButton BackButton;
    public UIButton NextButton;

    enum NavigationState : byte { 
      None = 0, 
      Next = 1, 
      Back = 2 
    }

    NavigationState NavState;
    NavigationStyle _DisplayStyle;

    #endregion

    /////////////////////////////////////////////////////////////////
    //Labels
    ////////////////////////////////////////////////////////////////
    #region Configurable Labels

    //Children References
    public UILabel PageTitle;             // Children Reference for the page's title

    // Elements for the settings pane
    public UILabel TopLeftButtonLabel;
    public UILabel BottomRightButtonLabel;
    public GameObject GameElement;
    public GameObject GameElementContainer;
    public GameObject LeftArrow;
    public GameObject RightArrow;
    public UIGrid UIGrid;
    public UIScrollView UIScrollView;
    public UICenterOnChild UICenterOnChild;

    protected override void OnBundleAvailable(Bundle b) {
      if (b == null) 
        return;

      /////////////////////////////////////////////////////////////////
      //Intialization
      ////////////////////////////////////////////////////////////////
      byte? styleValue = b.GetByte(DISPLAY_MODE_KEY);
      // Throws if the bundle carries no display mode byte, because .Value is read without a null
      // check; any byte outside 0 and 1 casts to an unnamed style, and then neither branch in
      // PopScene or ReceiveLobbyUpdateEvent runs.
      DisplayStyle = (NavigationStyle)styleValue.Value;
    }

    #endregion
    /////////////////////////////////////////////////////////////////
    //State Changes
    ////////////////////////////////////////////////////////////////
    #region State Changes

    protected override void WillTransitionIn() {
      // Set up text for the page
      PageTitle.text = "CHOOSE [FF0000]GAME[-]";
      TopLeftButtonLabel.text = "BACK";
      BottomRightButtonLabel.text = "SELECT";

      // Populate the list with options
      int savedGameTypeId = PlayerPrefs.GetInt("GameTypeId");
      GameTypes = GameType.GetGameTypes();

      // If a saved game + option exist, show it first
      if (savedGameTypeId != 0 && (GameTypes.ContainsKey((uint)savedGameTypeId))) {
        // The saved game is added first so that the initial Recenter lands on it; 0 from GetInt
        // means nothing has been saved yet.
        GameType savedGame = GameTypes[(uint)savedGameTypeId];
        GameObject gameElement = NGUITools.AddChild(GameElementContainer, GameElement);
        GameTypeElement element = gameElement.GetComponent<GameTypeElement>();
        element.setup(savedGame.GameTypeId, savedGame.Name, savedGame.Details, 
          savedGame.ScoreName, savedGame.ScoreOptions);
      }

      // Show the other games
      foreach (GameType game in GameTypes.Values) {
        // Skips the saved game, which was already added, and always leaves out the tutorial.
        if (game.GameTypeId != savedGameTypeId && game.GameTypeId != GameType.GAME_DEFINITION_ID_TUTORIAL) {
          GameObject gameElement = NGUITools.AddChild(GameElementContainer, GameElement);
          GameTypeElement element = gameElement.GetComponent<GameTypeElement>();
          element.setup(game.GameTypeId, game.Name, game.Details, 
            game.ScoreName, game.ScoreOptions);
        }
      }

      // Reposition has to run before Recenter so the children have their grid positions when
      // centering picks the first element.
      UIGrid.Reposition();
      // Center on the first element
      UICenterOnChild.Recenter();

      //Add Call Back function to update arrows 
      UIScrollView.onDragFinished += OnSelectionSwipe;

      // These handlers are removed in WillTransitionOut; the update handler is also removed once
      // it has navigated, so it never fires twice for one selection.
      GameServiceDataReceiver.OnGameLobbyDataUpdated += ReceiveLobbyUpdateEvent;
      GameServiceDataReceiver.OnLobbyFailedEvent += ReceiveLobbyFailedEvent;
    }

    protected override void DidTransitionIn() {
      // Attach back and start to hit action
      NextButton.onClick.Add(new EventDelegate(this, "OnStartPressed"));
      // These handlers are added on every DidTransitionIn and never removed here, so re-entering
      // the screen can stack duplicate click delegates.
      BackButton.onClick.Add(new EventDelegate(this, "PopScene"));

      changeArrowState();
    }

    protected override void WillTransitionOut() {
      GameServiceDataReceiver.OnGameLobbyDataUpdated -= ReceiveLobbyUpdateEvent;
      GameServiceDataReceiver.OnLobbyFailedEvent -= ReceiveLobbyFailedEvent;
    }

    // Logic performed when exiting the scene from select or back
    protected override void PopScene(string sceneName = null, Bundle bundle = null) {
      DAS.Event("NavigationStack.Button", "GameSelect.Back");

      if (DisplayStyle == NavigationStyle.Navigation) {
        NavState = NavigationState.Back;
        AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);
        GameServiceDataSender.SetHostState(HostPreGameLobbyState.HostPreGameLobbyStatePlayerSelection);
      }
      else if (DisplayStyle == NavigationStyle.Modal && sceneName == null) {
        // Return to the scene below the current one.
        int navStackIndex = Cyvavio.UI.NavigationStack.SharedInstance.Count - 2;
        sceneName = Cyvavio.UI.NavigationStack.SharedInstance[navStackIndex];
      }
      
      base.PopScene(sceneName);
    }

    #endregion

    /////////////////////////////////////////////////////////////////
    //UICenterOnChild method
    ////////////////////////////////////////////////////////////////
    #region UICenterOnChild custom modification

    //Method get Current Index on UI Grid based on Current Center view.
    public int getCurrentIndex() {
      GameObject centeredObject = this.UICenterOnChild.centeredObject;
      // Returns -1 when nothing is centered, which hides the left arrow and keeps the right arrow
      // visible while any children exist.
      if(centeredObject == null) return -1;
      return UIGrid.GetIndex(centeredObject.transform);
    }

    //Get Current GameTypeId
    private uint getCurrentGameTypeId() {
      GameObject centeredObject = this.UICenterOnChild.centeredObject;
      // Unlike getCurrentIndex this has no null check, so it throws when nothing is centered.
      GameTypeElement element = centeredObject.GetComponent<GameTypeElement>();
      return element.mGameTypeId;
    }

    #endregion

    /////////////////////////////////////////////////////////////////
    //Call Back Functions for UI List View scrolling
    ////////////////////////////////////////////////////////////////
    #region UI List View Scroll Call backs

    //CallBack for UIScrollView/SpringPanel.
    private void OnSelectionSwipe() {
      DAS.Event("NavigationStack.Button", "GameSelect.ScrollView.Swype");
      changeArrowState();
    }

    //CallBack to change Arrow state.
    private void changeArrowState() { 
      //Current Centered element is element 0 then hide LeftArrow
      //Else Set it Active
      if(getCurrentIndex() > 0) {
        LeftArrow.SetActive(true);
      }
      else {
        LeftArrow.SetActive(false);
      }
      //Current Centered element is last element then hide RightArrow
      //Else Set it Active
      if(getCurrentIndex() < UIGrid.GetChildList().Count  - 1) {
        RightArrow.SetActive(true);
      }
      else {
        RightArrow.SetActive(false);
      }
    }

    //Callback for Scrolling from Touch on Arrows.
    public void ScrollRight() {
      DAS.Event("NavigationStack.Button", "GameSelect.ScrollView.RightClick");
      AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);

      //Add Check for a valid Scroll Postion of the Grid.
      if(getCurrentIndex() < UIGrid.GetChildList().Count - 1) {
        UIScrollView.MoveXRight();
        // Recenter snaps onto the nearest child after the move, so getCurrentIndex reflects the
        // new selection.
        UICenterOnChild.Recenter();
      }
      changeArrowState();
    }

    //Callback for Scrolling from Touch on Arrows.
    public void ScrollLeft() {
      DAS.Event("NavigationStack.Button", "GameSelect.ScrollView.LeftClick");
      AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);

      //Add Check for a valid Scroll Postion of the Grid.
      if(getCurrentIndex() > 0) {
        UIScrollView.MoveXLeft();
        UICenterOnChild.Recenter();
      }
      changeArrowState();
    }

    #endregion
    /////////////////////////////////////////////////////////////////
    //Callback Methods for user actions
    ////////////////////////////////////////////////////////////////
    #region User Action callbacks 

    public void OnStartPressed() {
      DAS.Event("NavigationStack.Button", "GameSelect.Select");
      AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);

      //GameType on the UI Grid List view.
      uint currentGameTypeId = getCurrentGameTypeId();

      //Current GameObject/Animation on the UI Grid List view.
      GameObject centeredObject = this.UICenterOnChild.centeredObject;
      GameTypeElement element = centeredObject.GetComponent<GameTypeElement>();
      int ScoreValueIndex = element.getSettingIndex();

      // Saving the choice lets WillTransitionIn show it first on the next visit.
      PlayerPrefs.SetInt("GameTypeId", (int)currentGameTypeId);
      PlayerPrefs.SetInt("ScoreValueIndex", ScoreValueIndex);
      PlayerPrefs.Save();

      GameType type = GameType.GetGameType(currentGameTypeId);
      if (type != null) {
        uint scoreValue = 0;
        // An out-of-range or negative score index logs a score value of 0 rather than throwing.
        if (type.ScoreOptions != null && ScoreValueIndex >= 0 && ScoreValueIndex < type.ScoreOptions.Count) {
          scoreValue = type.ScoreOptions[ScoreValueIndex];
        }
        DAS.Event("NavigationStack.LobbyFlow.GameTypeSelected", string.Format("{0} to {1}", type.Name, scoreValue));
      }

      // Set before sending so that the lobby update reply is acted on only after a selection.
      NavState = NavigationState.Next;
      // GameTypes[currentGameTypeId] throws if the centered id is missing from the dictionary built
      // in WillTransitionIn.
      GameServiceDataSender.SendSelectGameType(GameTypes[currentGameTypeId].GameTypeId, ScoreValueIndex);
    }
      
    private void ReceiveLobbyUpdateEvent() {
      DAS.Info("GameTypeSelectBehaviour", "Received Lobby Update Event");
      // A GameDefinitionId of 0 is treated as "no game chosen yet", so earlier or unrelated lobby
      // updates are ignored.
      if (NavState == NavigationState.Next
          && GameServiceDataReceiver.CurrentLobbyData.GameDefinitionId != GameType.GAME_DEFINITION_ID_INVALID)
      {
        GameServiceDataReceiver.OnGameLobbyDataUpdated -= ReceiveLobbyUpdateEvent;
        // Navigator is read on the event's thread, but scene changes happen in DispatchMain on the
        // main thread.
        Navigator nav = Navigator.GetCurrent();
        DispatchMain(() => {
          if (nav != null) {
            if (DisplayStyle == NavigationStyle.Navigation) {
              PushScene(nav.Next());
            }
            else if (DisplayStyle == NavigationStyle.Modal) {
              PopScene();
            }
          }
        });
      }
    }

    /// <summary>
    /// Both handlers are removed before returning home, so a late update cannot push the next
    /// scene.
    /// </summary>
    private void ReceiveLobbyFailedEvent() {
      DAS.Info("GameTypeSelectBehaviour", "Received Lobby Failed Event");
      GameServiceDataReceiver.OnGameLobbyDataUpdated -= ReceiveLobbyUpdateEvent;
      GameServiceDataReceiver.OnLobbyFailedEvent -= ReceiveLobbyFailedEvent;
      DispatchMain(() => {
        GameServiceDataReceiver.RemoveAllLobbies();
        PopScene(Navigator.GetCurrent().Home());
      });
    }
    #endregion
}
