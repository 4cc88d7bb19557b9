/*
 * Scene flow for a client game. Construction sends the create-client request, and Start clears
 * lobbies, sends it again and names JoinWaitScene. Next goes JoinWait, CarSelect, CarConnecting,
 * PreGameLobby, GamePadInput, ResultsScreen, with no AI branch. Previous walks that chain back,
 * and unlisted scenes map to ErrorScene.
 */
using UnityEngine;
using Cyvavio.Models;

public class RemoteNavigator : Navigator
{

    public RemoteNavigator()
    {
        DAS.Info("RemoteNavigator", "Created RemoteNavigator Navigator ");
        GameServiceDataSender.SendCreateClientGame();
    }

    public override string Start()
    {
        GameServiceDataReceiver.RemoveAllLobbies();
        GameServiceDataSender.SendCreateClientGame();
        return Scene.JoinWaitScene.ToString();
    }

    public override string Next()
    {
        Scene currentScene = GetSceneFromString(Application.loadedLevelName);
        DAS.Info("RemoteNavigator", "Called Next " + currentScene.ToString());
        Scene nextScene;
        switch (currentScene)
        {

            case Scene.JoinWaitScene:
                nextScene = Scene.CarSelectScene;
                break;

            case Scene.CarSelectScene:
                nextScene = Scene.CarConnectingScene;
                break;

            case Scene.CarConnectingScene:
                nextScene = Scene.PreGameLobbyScene;
                break;

            case Scene.PreGameLobbyScene:
                nextScene = Scene.GamePadInputScene;
                break;

            case Scene.GamePadInputScene:
                nextScene = Scene.ResultsScreenScene;
                break;

            default:
                nextScene = Scene.ErrorScene;
                break;

        }


        DAS.Info("RemoteNavigator", "Next From : " + currentScene.ToString() + " To: " + nextScene.ToString());

        return nextScene.ToString();
    }

    public override string Previous()
    {
        Scene currentScene = GetSceneFromString(Application.loadedLevelName);
        Scene prevScene;
        switch (currentScene)
        {
            // Leaving the wait scene drops received lobbies and returns to host settings without
            // sending a new client request.
            case Scene.JoinWaitScene:
                DAS.Info("RemoteNavigator", "Cleaning up");
                GameServiceDataReceiver.RemoveAllLobbies();
                prevScene = Scene.HostSettingsScene;
                break;

            // Returning to the wait scene discards the old lobbies and then sends a fresh client
            // request, so the wait starts over from nothing.
            case Scene.CarSelectScene:
                GameServiceDataReceiver.RemoveAllLobbies();
                GameServiceDataSender.SendCreateClientGame();
                prevScene = Scene.JoinWaitScene;
                break;

            case Scene.CarConnectingScene:
                prevScene = Scene.CarSelectScene;
                break;

            // Going back from the lobby skips CarConnectingScene.
            case Scene.PreGameLobbyScene:
                prevScene = Scene.CarSelectScene;
                break;

            // GamePadInputScene, ResultsScreenScene and every AI or commander scene have no
            // backward step here.
            default:
                prevScene = Scene.ErrorScene;
                break;

        }

        DAS.Info("RemoteNavigator", "Previous From: " + currentScene.ToString() + " To: " + prevScene.ToString());

        return prevScene.ToString();
    }
}
