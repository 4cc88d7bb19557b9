/*
 * Scene flow for a local game. The constructor sends the create-local request, and Start goes
 * straight to Home, which clears lobbies and vehicle filters and unsets the current navigator.
 * Next follows GameTypeSelect, CarSelect, CarConnecting, PreGameLobby, GamePadInput and
 * ResultsScreen, with an AI branch through the commander and AI connecting scenes that rejoins at
 * the lobby. Previous walks back and leaves the whole flow via Home from game type choice, while
 * unlisted scenes map to ErrorScene.
 */
using UnityEngine;

public class LocalNavigator : Navigator
{

    public LocalNavigator()
    {
        GameServiceDataSender.SendCreateLocalGame();
        DAS.Info("LocalNavigator", "Created Local Navigator ");
    }

    public override string Start()
    {
        // Home also calls SetCurrent(null), so after Start, GetCurrent no longer returns this
        // navigator unless it is set again.
        return Home();
    }

    public override string Next()
    {
        Scene currentScene = GetSceneFromString(Application.loadedLevelName);
        Scene nextScene;
        switch (currentScene)
        {
            // There is no HostSetupScene here, because a local game begins at game type choice.
            case Scene.GameTypeSelectScene:
                nextScene = Scene.CarSelectScene;
                break;

            case Scene.CarSelectScene:
                nextScene = Scene.CarConnectingScene;
                break;

            case Scene.AiScene:
                nextScene = Scene.AiConnectingScene;
                break;

            case Scene.CarConnectingScene:
                nextScene = Scene.PreGameLobbyScene;
                break;

            case Scene.PreGameLobbyScene:
                nextScene = Scene.GamePadInputScene;
                break;

            case Scene.CommanderSelectScene:
                nextScene = Scene.CommanderDetailScene;
                break;

            case Scene.CommanderDetailScene:
                nextScene = Scene.AiConnectingScene;
                break;

            case Scene.AiConnectingScene:
                nextScene = Scene.CommanderCarSelectAnimationScene;
                break;

            case Scene.CommanderCarSelectAnimationScene:
                nextScene = Scene.PreGameLobbyScene;
                break;

            case Scene.GamePadInputScene:
                nextScene = Scene.ResultsScreenScene;
                break;

            // HostSetupScene, HostSettingsScene, JoinWaitScene and ResultsScreenScene all map to
            // ErrorScene.
            default:
                nextScene = Scene.ErrorScene;
                break;

        }


        DAS.Info("LocalNavigator", "Next From : " + currentScene.ToString() + " To: " + nextScene.ToString());

        return nextScene.ToString();
    }

    public override string Previous()
    {
        Scene currentScene = GetSceneFromString(Application.loadedLevelName);
        Scene prevScene;
        switch (currentScene)
        {
            case Scene.GameTypeSelectScene:
                // We want to clean up the state of the game so that someone else can create a new game.
                return Home();

            case Scene.CarSelectScene:
                prevScene = Scene.GameTypeSelectScene;
                break;

            case Scene.CarConnectingScene:
                prevScene = Scene.CarSelectScene;
                break;

            // Going back from the lobby skips CarConnectingScene.
            case Scene.PreGameLobbyScene:
                prevScene = Scene.CarSelectScene;
                break;

            case Scene.AiConnectingScene:
                prevScene = Scene.CommanderDetailScene;
                break;

            case Scene.CommanderDetailScene:
                prevScene = Scene.CommanderSelectScene;
                break;

            case Scene.CommanderSelectScene:
                prevScene = Scene.PreGameLobbyScene;
                break;

            // AiScene has no backward step and also lands here.
            default:
                prevScene = Scene.ErrorScene;
                break;

        }

        DAS.Info("LocalNavigator", "Previous From: " + currentScene.ToString() + " To: " + prevScene.ToString());

        return prevScene.ToString();
    }
}
