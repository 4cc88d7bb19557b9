/*
 * Results screen shown after a game. On transition in it subscribes to lobby updates, which
 * re-evaluate the rematch and home buttons. It fills ResultCloneData with every player's result,
 * keyed by game player id, and builds one tab per player in rank order. Selecting a tab fills the
 * rewards, medals, commanders, rank and sprite panels for that player through
 * UpdateCurrentPlayerInfo; the local player's tab is selected first. The local player's
 * achievements decide whether the final commander overlay or the commander unlock animation opens.
 * Home and rematch unsubscribe from the lobby events before leaving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cyvavio;

public class ResultsScreenBehaviour : BaseBehaviour
{
    // begin inspector-assigned variables
    public UIButton HomeButton;
    public UIButton RematchButton;
    public UIButton MedalsButton;
    public UIButton PointsButton;
    public UIButton CommandersButton;
    public UILabel Rematch;
    public UILabel Home;

    public UIAtlas MainAtlas;
    public UIAtlas MedalAtlas;
    public UILabel PointsLabel;
    public UI2DSprite PlayerCar;
    public UISprite Place;
    /// <summary>
    /// Set by SetupAchievements when the local player earned the Corax unlock; passed to both
    /// commander unlock overlay calls.
    /// </summary>
    public bool isCoraxDefeated = false;
    /// <summary>
    /// Set the same way for the final commander achievement; when true, WillTransitionIn opens the
    /// final commander overlay instead of the unlock animation.
    /// </summary>
    private bool finalCommanderDefeated = false;
    public UI2DSprite PlayerSprite;

    public GameObject CommanderUnlockOverlayObject;
    public GameObject FinalCommanderDefeatedObject;
    public CommanderScoreTallyOverlay ResultsAnimationOverlay;
    public GameObject RewardsOverlayObject;
    public GameObject MedalObject;
    public UIGrid MedalsGrid;
    /// <summary>
    /// Medal instances for the selected player; SetupMedals destroys and rebuilds them on each tab
    /// change.
    /// </summary>
    List<GameObject> MedalsCreated;

    public GameObject CommanderObject;
    public UIGrid CommanderGrid;
    List<GameObject> CommandersCreated;

    public UIGrid TabsGrid;
    public GameObject TabObject;
    
    /// <summary>
    /// The local player's result, used by the unlock animation and the tally overlay.
    /// </summary>
    GamePlayerResultData MyData;
    Dictionary<uint,Tab> TabsCreated;
    /// <summary>
    /// Game player id of the tab shown last; CommandersButtonPressed reads this player's result.
    /// </summary>
    uint currentPlayerId;
    /// <summary>
    /// Results keyed by game player id, filled from GamePlayerResultData.Clone on transition in;
    /// every tab and button lookup reads from here rather than from the lobby.
    /// </summary>
    Dictionary<uint, GamePlayerResultData> ResultCloneData;

    // end inspector-assigned variables

    protected override void WillTransitionIn()
    {
        base.WillTransitionIn();
        GameServiceDataReceiver.OnLobbyFailedEvent += ReceiveLobbyFailedEvent;
        GameServiceDataReceiver.OnGameLobbyDataUpdated += ReceiveLobbyEvent;

        Rematch.text = "REMATCH";
        Home.text = "GO HOME";
        TabsCreated = new Dictionary<uint, Tab>();
        MedalsCreated = new List<GameObject>();
        CommandersCreated = new List<GameObject>();
        ResultCloneData = new Dictionary<uint, GamePlayerResultData>();
        MyData = new GamePlayerResultData();
        
        // The rewards panel starts invisible; MedalsButtonPressed raises its alpha to 1.
        RewardsOverlayObject.GetComponent<UIPanel>().alpha = 0.0f;

        // Runs once here for the current lobby state; later changes arrive through the two events
        // subscribed above.
        UpdateButtonStates();
            
        GameLobbyData currentLobby = GameServiceDataReceiver.CurrentLobbyData;

         // Rank 0 is first place, so maxRank is the last place in this lobby. PlayResultSound uses
         // it for the race game type.
         uint maxRank = 0;
         foreach( GamePlayerData data in currentLobby.GamePlayers.Values )
         {
            if(data.Result.Rank > maxRank)
            {
                maxRank = data.Result.Rank;
            }
            
         }


        foreach( GamePlayerData data in currentLobby.GamePlayers.Values )
        {
            // Dictionary.Add throws on a repeated key, so each game player id must appear only
            // once in the lobby.
            ResultCloneData.Add( (uint)data.GamePlayerId, GamePlayerResultData.Clone( data.Result ) );
        }
        List<GamePlayerData> gamePlayers = new List<GamePlayerData>(currentLobby.GamePlayers.Values);
        // Ascending rank, so the winner's tab (rank 0) is added to the grid first.
        gamePlayers = gamePlayers.OrderBy(player => player.Result.Rank).ToList();

        foreach( GamePlayerData data in gamePlayers)
        {
            // Tab Buttons
            GameObject tabGO = NGUITools.AddChild( TabsGrid.gameObject, TabObject );
            Tab tab = tabGO.GetComponent<Tab>();
            tab.SetBackgroundState( false );
            tab.TabText.color = Color.white;
            
            // Data initialization
            GamePlayerResultData result = data.Result;

            string playerName = PlayerServiceUtils.GetPlayerName(data.GamePlayerId);
            
            if( PlayerServiceUtils.isLocalPlayer(data.GamePlayerId) )
            {
                // Only the local player's tab triggers the result sound, once per transition in.
                PlayResultSound( result, maxRank, currentLobby.GameDefinitionId );
            }      

            // The race game type shows the finishing time as mm:ss, e.g. 125 s gives "02:05". A
            // time of 0 shows laps done out of ValueToReach instead. Other definitions show kills
            // as the score.
            if (currentLobby.GameDefinitionId == GameType.GAME_DEFINITION_ID_RACE)
            {
                TimeSpan ts = TimeSpan.FromSeconds((double)result.TotalTimeInMatch);
                string dt = string.Format("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds);
                dt = "Time: " + dt;

                if (result.TotalTimeInMatch == 0)
                {
                    dt = "Laps " + result.Laps + "/" + currentLobby.ValueToReach;
                }

                tab.Setup(dt, playerName.ToUpper(), data.GamePlayerId);
            }
            else
            {
                tab.Setup("Score: " + result.Kills, playerName.ToUpper(), data.GamePlayerId);
            }
            
            UIButton button = tabGO.GetComponent< UIButton >();
            var eventDelegate = new EventDelegate(this, "TabPressed");
            eventDelegate.parameters[0] = new EventDelegate.Parameter( tabGO, "value" );
            button.onClick.Add( eventDelegate );

            // The local player's tab starts selected, with the same background and red text that
            // TabPressed gives a pressed tab.
            if( data.GamePlayerId == PlayerServiceDataReceiver.MyPlayerId )
            {
                tab.SetBackgroundState( true );
                tab.TabText.color = Color.red;
                UpdateCurrentPlayerInfo( data.GamePlayerId );
            }

            // TabPressed walks these tabs to clear every highlight before selecting one.
            TabsCreated.Add( (uint)data.GamePlayerId, tab );
        }

        TabsGrid.Reposition();
        // Indexing throws if the local player has no entry among the lobby's players.
        MyData = ResultCloneData[(uint)PlayerServiceDataReceiver.MyPlayerId];

        // Must run before the check below, since it sets finalCommanderDefeated and
        // isCoraxDefeated for the local player.
        SetupAchievements(MyData.Achievements, PlayerServiceDataReceiver.MyPlayerId);

        if(finalCommanderDefeated)
        {
            PlayerData PlayerAchieving = PlayerServiceUtils.GetPlayer( PlayerServiceDataReceiver.MyPlayerId );
            FinalCommanderDefeatedObject.SetActive( true );
            FinalCommanderOverlay overlay = FinalCommanderDefeatedObject.GetComponent< FinalCommanderOverlay >();
            overlay.Setup( PlayerAchieving );
        }
        else
        {
            InitUnlockAnimOverlay();
        }
    }
    
    protected override void DidTransitionIn()
    {
        HomeButton.onClick.Add(     new EventDelegate( this, "HomeButtonPressed" ) );
        RematchButton.onClick.Add(  new EventDelegate( this, "RematchButtonPressed" ) );
        MedalsButton.onClick.Add(   new EventDelegate( this, "MedalsButtonPressed" ) );
        // The points button shares the medals handler, so both reveal the rewards overlay.
        PointsButton.onClick.Add(   new EventDelegate( this, "MedalsButtonPressed" ) );
        CommandersButton.onClick.Add( new EventDelegate( this, "CommandersButtonPressed"));
    }

    private void ClearEventListeners()
    {
        GameServiceDataReceiver.OnGameLobbyDataUpdated -= ReceiveLobbyEvent;
        GameServiceDataReceiver.OnLobbyFailedEvent -= ReceiveLobbyFailedEvent;
    }

    public void InitUnlockAnimOverlay()
    {
        CommanderUnlockOverlayObject.SetActive(true);
        CommanderUnlockOverlay overlay = CommanderUnlockOverlayObject.GetComponent< CommanderUnlockOverlay >();
        overlay.SetupAnimation(MyData.CommanderUnlocks, MyData.Stars, isCoraxDefeated);
    }
    
    private void InitTallyOverlay()
    {
        ResultsAnimationOverlay.gameObject.SetActive( true );
        ResultsAnimationOverlay.Setup(MyData);
    }
    public void HomeButtonPressed()
    {
        DAS.Event("NavigationStack.Button", "Results.Home");
        // Unsubscribing first stops lobby updates from touching this screen's buttons once it is
        // popped.
        ClearEventListeners();
        PopScene( Navigator.GetCurrent().Home() );
        AudioController.OnGameDestroyed();
    }

    public void RematchButtonPressed()
    {
        DAS.Event("NavigationStack.Button", "Results.Rematch");
        ClearEventListeners();
        // The rematch request is sent before popping back to the pre-game lobby.
        GameServiceDataSender.SendRematch();
        PopScene( Navigator.GetCurrent().PreGameLobby() );
        AudioController.OnGameDestroyed();
    }

    public void MedalsButtonPressed()
    {
        DAS.Event("NavigationStack.Button", "Results.Medals");
        AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);
        RewardsOverlayObject.GetComponent<UIPanel>().alpha = 1.0f;
    }

    public void CommandersButtonPressed()
    {
        DAS.Event("NavigationStack.Button", "Results.Commanders");
        // Uses the selected tab's player, not only the local one, and calls Setup rather than the
        // SetupAnimation used on transition in.
        GamePlayerResultData pData = ResultCloneData[currentPlayerId];

        AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);
        CommanderUnlockOverlayObject.SetActive(true);
        CommanderUnlockOverlay overlay = CommanderUnlockOverlayObject.GetComponent< CommanderUnlockOverlay >();
        overlay.Setup(pData.CommanderUnlocks, pData.Stars, isCoraxDefeated, false);
    }

    private void ReceiveLobbyFailedEvent()
    {
        // Both lobby handlers go through DispatchMain, so the button changes run on the main
        // thread.
        DispatchMain( () => {
            UpdateButtonStates();
        });
    }
    
    private void ReceiveLobbyEvent()
    {
        DispatchMain( () => {
            UpdateButtonStates();
        });
    }
    
    /// <summary>
    /// Null lobby: rematch off, home on. A state strictly between None and Done (the game still
    /// running): both off. Host disconnected: rematch off, home on. Anything else: both on. The
    /// in-game test depends on the declared order of GameLobbyState values.
    /// </summary>
    private void UpdateButtonStates()
    {
        GameLobbyData lobby = GameServiceDataReceiver.CurrentLobbyData;

        // startup case. Should not be seen after first op.
        if (lobby == null)
        {
            RematchButton.isEnabled = false;
            HomeButton.isEnabled = true;
            return;
        }
        // In game
        if( lobby.State > GameLobbyState.GameLobbyStateNone && 
            lobby.State < GameLobbyState.GameLobbyStateDone )
        {
            DAS.Info("ResultsScreenBehaviour", "disabling buttons");
            RematchButton.isEnabled = false;
            HomeButton.isEnabled = false;
        }
        // Failed case
        else if( lobby.FailedReason == GameLobbyFailedReason.GameLobbyFailedReasonHostDisconnected )
        {
            DAS.Info("ResultsScreenBehaviour", "disabling buttons - lobby failed");
            RematchButton.isEnabled = false;
            HomeButton.isEnabled = true;
        }
        // default case
        else
        {
            DAS.Info("ResultsScreenBehaviour", "enabling buttons");
            RematchButton.isEnabled = true;
            HomeButton.isEnabled = true;
        }
    }

    private void TabPressed( GameObject tabObject )
    {
        DAS.Info("ResultsScreenBehaviour", "Tab Pressed");
        // Deselect all tabs
        foreach( Tab tab in TabsCreated.Values )
        {
            tab.SetBackgroundState( false );
            tab.TabText.color = Color.white;
            
        }

        // Setup Press
        Tab pressedTab = tabObject.GetComponent< Tab >();
        uint PressedGamePlayerId = pressedTab.GamePlayerId;
        pressedTab.SetBackgroundState( true );
        pressedTab.TabText.color = Color.red;
        UpdateCurrentPlayerInfo( PressedGamePlayerId );
    }
    
    /// <summary>
    /// Refreshes every player panel from ResultCloneData for the given id and records it in
    /// currentPlayerId; throws if the id has no entry. The torso comes from the commander type for
    /// AI players and from the avatar for others; when no player data or commander type is found,
    /// the previous sprite stays.
    /// </summary>
    private void UpdateCurrentPlayerInfo( uint gamePlayerId  )
    {
        GamePlayerResultData result = ResultCloneData[gamePlayerId];
        RewardsOverlayModule rewardOverlay = RewardsOverlayObject.GetComponent< RewardsOverlayModule >();
        DAS.Info("ResultsScreenBevaviour", result.Stars.ToString() );
        currentPlayerId = gamePlayerId;
        rewardOverlay.SetupRewardsOverlay( result );
        PointsLabel.text = result.GetPointsEarned().ToString();
        SetRankLabel( result.Rank );
        SetupMedals( result.Medals );
        SetupCommanders( result.Stars );
        SetupAchievements(result.Achievements, gamePlayerId);
        // The vehicle image value with "-side" appended is the sprite name looked up in
        // Textures/CarSides.
        SetVehicleSprite( string.Format("{0}-side", result.VehicleImage ));

        PlayerData playerData = PlayerServiceUtils.GetPlayer((byte)result.PlayerId);
        if( playerData != null )
        {
            if( playerData.PlayerType == GamePlayerType.GamePlayerTypeAi )
            {
                CommanderType commanderType = CommanderType.GetCommanderType( playerData.CommanderId );
                if( commanderType != null )
                {
                    PlayerSprite.alpha = 1.0f;
                    PlayerSprite.sprite2D = GetCommanderSprite(commanderType.GetImageTorso());
                }
            }
            else
            {
                PlayerSprite.alpha = 1.0f;
                PlayerSprite.sprite2D = AvatarService.GetTorsoSprite( playerData.AvatarId );
            }
        }
        
    }

    /// <summary>
    /// Battle plays the win sound only for rank 0. Race plays it for everyone but the last rank;
    /// with ranks 0 to 3, only rank 3 hears the lose sound. Other definitions play nothing.
    /// </summary>
    private void PlayResultSound( GamePlayerResultData result, uint maxRank, uint gameDefinitionId )
    {
        if( gameDefinitionId == GameType.GAME_DEFINITION_ID_BATTLE )
        {
            if( 0 == result.Rank )
            {
                AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiTrackCrowdWin);
            }
            else
            {
                AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiTrackCrowdLose);
            }
        }
        else if( gameDefinitionId == GameType.GAME_DEFINITION_ID_RACE )
        {
            if( result.Rank != maxRank )
            {
                AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiTrackCrowdWin);
            }
            else
            {
                AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiTrackCrowdLose);
            }
        }
    }
    /// <summary>
    /// Destroys the previous player's medals before adding new ones, so switching tabs never stacks
    /// two players' medals; each medal widget is set to 150 wide before the grid repositions.
    /// </summary>
    private void SetupMedals( List< MedalData > medals )
    {
        foreach( GameObject go in MedalsCreated )
        {
            NGUITools.Destroy( go );
        }
        MedalsCreated.Clear();
        
        foreach( MedalData medal in medals )
        {
            GameObject go = NGUITools.AddChild( MedalsGrid.gameObject, MedalObject );
            UIWidget widget = go.GetComponent< UIWidget >();
            widget.width = 150;
            MedalPrefab medalPrefab = go.GetComponent< MedalPrefab >();
            medalPrefab.Setup( medal );
            MedalsCreated.Add( go );
        }
        MedalsGrid.Reposition();

    }

    /// <summary>
    /// Same rebuild as SetupMedals; afterwards the Commanders button component is turned off when
    /// the player has no commander stars.
    /// </summary>
    private void SetupCommanders( List< CommanderStarData > commanders )
    {
        foreach( GameObject go in CommandersCreated )
        {
            NGUITools.Destroy( go );
        }
        CommandersCreated.Clear();
        
        foreach( CommanderStarData commander in commanders )
        {
            GameObject go = NGUITools.AddChild( CommanderGrid.gameObject, CommanderObject );
            CommanderMiniPrefab commanderPrefab = go.GetComponent< CommanderMiniPrefab >();
            commanderPrefab.Setup( commander );
            CommandersCreated.Add( go );
        }
        CommanderGrid.Reposition();
        DAS.Info("ResultsScreenBehaviour", "Commander Count: " + commanders.Count);
        if( CommandersCreated.Count == 0 )
        {
            CommandersButton.enabled = false;
        }
        else
        {
            CommandersButton.enabled = true;
        }
    }
    /// <summary>
    /// Loads every sprite in Textures/CommanderTorsos on each call and returns the one whose name
    /// matches; Array.IndexOf gives -1 for an absent name, which makes the indexer throw.
    /// </summary>
    private Sprite GetCommanderSprite( string name )
    {
        Sprite[] myResources = Resources.LoadAll< Sprite >("Textures/CommanderTorsos");
        string[] spriteNames = new string[myResources.Length];
        
        for( int i = 0; i < spriteNames.Length; i++ )
        {
            spriteNames[i] = myResources[i].name;
        }
        return myResources[Array.IndexOf(spriteNames, name)];
    }

    /// <summary>
    /// Scans the list, where null means none, for the Corax unlock and final commander ids. The
    /// flags are only ever set to true and only for the local player's id, so viewing another
    /// player's tab can neither set nor clear them.
    /// </summary>
    private void SetupAchievements(List<AchievementType> achievements, uint gamePlayerId)
    {
            bool isCoraxAchievement = false;
            bool isFinalCommanderAchievement = false;
            bool isLocalPlayer = false;

            if (PlayerServiceUtils.isLocalPlayer((byte)gamePlayerId))
            {
                isLocalPlayer = true;
            }            

            if(achievements != null)
            {
                foreach( AchievementType earnedAchievement in achievements)
                {
                    DAS.Info("SetupAchievements", "earnedAchievement=" + earnedAchievement);
                if (earnedAchievement.AchievementTypeId == AchievementDefinitionIdValues.ACHIEVEMENT_DEFINITION_CORAX_UNLOCK)
                    {
                        isCoraxAchievement=true;
                    }
                    if (earnedAchievement.AchievementTypeId == AchievementDefinitionIdValues.ACHIEVEMENT_DEFINITION_FINAL_COMMANDER)
                    {
                        isFinalCommanderAchievement=true;
                    }
                }
            }

            if(isLocalPlayer)
               {
                    if(isCoraxAchievement)
                    {
                        isCoraxDefeated = isCoraxAchievement;
                    }

                    if(isFinalCommanderAchievement)
                    {
                        finalCommanderDefeated = isFinalCommanderAchievement;
                    }
               }
    }

    public void SetVehicleSprite(string name)
    {
        Sprite[] myResources = Resources.LoadAll< Sprite >("Textures/CarSides");
        string[] spriteNames = new string[myResources.Length];
        
        for( int i = 0; i < spriteNames.Length; i++ )
        {
            spriteNames[i] = myResources[i].name;
        }
        PlayerCar.alpha = 1.0f;
        PlayerCar.sprite2D = myResources[Array.IndexOf( spriteNames, name) ];

    }

    /// <summary>
    /// Ranks 0 to 3 map to the first- to fourth-place sprites; any higher rank also shows the
    /// fourth-place sprite.
    /// </summary>
    private void SetRankLabel (uint rank) 
    {
        switch (rank)
        {
            case 0: Place.SetAtlasSprite( MainAtlas.GetSprite( "UI_rank_1stPlace" )); break;
            case 1: Place.SetAtlasSprite( MainAtlas.GetSprite( "UI_rank_2ndPlace" )); break;
            case 2: Place.SetAtlasSprite( MainAtlas.GetSprite( "UI_rank_3rdPlace" )); break;
            case 3: Place.SetAtlasSprite( MainAtlas.GetSprite( "UI_rank_4thPlace" )); break;
            default : Place.SetAtlasSprite( MainAtlas.GetSprite( "UI_rank_4thPlace" )); break;
        }
    }

}
