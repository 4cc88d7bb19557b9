/*
 * Base class for the scene navigators and holder of the single active navigator. CreateNavigator
 * builds the subclass for the requested type, whose constructor sends the matching create-game
 * request, and records it as current. GetCurrent and SetCurrent read and replace that static slot.
 * Subclasses implement Start, Next and Previous as scene-name lookups on the loaded level, and
 * Home resets lobby, UI and vehicle pool state before clearing the current navigator.
 */
using UnityEngine;
using Cyvavio;
using Cyvavio.Models;

public abstract class Navigator
{
    protected GameLobbyData CurrLobbyData;
    public VehicleConnectRequest ConnectRequest = null;

    private static Navigator CurrentNavigator = null;

    public abstract string Next();
    public abstract string Previous();
    public abstract string Start();

    public static Navigator CreateNavigator(NavigatorType type)
    { 
        switch (type)
        {
            case NavigatorType.Host:
                CurrentNavigator = new HostNavigator();
                break;

            case NavigatorType.Local:
                CurrentNavigator = new LocalNavigator();
                break;

            case NavigatorType.Remote:
                CurrentNavigator = new RemoteNavigator();
                break;

            case NavigatorType.Tutorial:
                CurrentNavigator = new TutorialNavigator();
                break;

            // An unlisted type leaves the previous navigator in place and returns it, which may be
            // null.
            default:
                break;
                    
        }
        return CurrentNavigator;
    }

    public static Navigator GetCurrent()
    {
        return CurrentNavigator;
    }

    public static void SetCurrent(Navigator navigatorInstance)
    {
        CurrentNavigator = navigatorInstance;
    }

    /// <summary>
    /// After this runs, GetCurrent returns null until CreateNavigator or SetCurrent runs again.
    /// LocalNavigator and TutorialNavigator both leave their flows through here.
    /// </summary>
    public virtual string Home()
    {
        GameServiceDataReceiver.RemoveAllLobbies();
        BaseBehaviour.SetUIState(UIState.UIStateMenu);
        VehiclePool.Clear();
        VehiclePool.ClearAllFiltersButCarPool();
        DAS.Info("Navigator", "Going Home");
        SetCurrent(null);
        return Scene.HomeScene.ToString() ;
    }

    public virtual string PreGameLobby()
    {
        DAS.Info("Navigator", "Going Pre Game Lobby");
        return Scene.PreGameLobbyScene.ToString();
    }

    /// <summary>
    /// Matches the exact, case-sensitive level name. Any name not listed yields ErrorScene, which
    /// every subclass switch then also routes to ErrorScene.
    /// </summary>
    protected Scene GetSceneFromString(string name)
    {
        switch (name)
        {
            case "HomeScene":
                return Scene.HomeScene;

            case "GameTypeSelectScene":
                return Scene.GameTypeSelectScene;

            case "CarSelectScene":
                return Scene.CarSelectScene;

            case "CarConnectingScene":
                return Scene.CarConnectingScene;

            case "PreGameLobbyScene":
                return Scene.PreGameLobbyScene;

            case "AiScene":
                return Scene.AiScene;

            case "GamePadInputScene":
                return Scene.GamePadInputScene;

            case "ResultsScreenScene":
                return Scene.ResultsScreenScene;

            case "HostSetupScene":
                return Scene.HostSetupScene;

            case "JoinWaitScene":
                return Scene.JoinWaitScene;

            case "HostSettingsScene":
                return Scene.HostSettingsScene;

            case "TutorialSkipScene":
                return Scene.TutorialSkipScene;

            case "AiConnectingScene":
                return Scene.AiConnectingScene;

            case "CommanderCarSelectAnimationScene":
                return Scene.CommanderCarSelectAnimationScene;

            case "CommanderDetailScene":
                return Scene.CommanderDetailScene;

            case "CommanderSelectScene":
                return Scene.CommanderSelectScene;

            default:
                return Scene.ErrorScene;
        }
    }
}
