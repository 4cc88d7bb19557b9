/*
 * Drives the scene sequence for hosting a game. Construction sends the create-host request, and
 * Start clears received lobbies, sends that request again and names the setup scene. Next and
 * Previous read the loaded level, map it through GetSceneFromString and return the name of the
 * scene to go to, falling back to ErrorScene for any scene not listed. A few backward steps also
 * clear lobbies or remove AI players.
 */
using UnityEngine;
using Cyvavio.Models;

public class HostNavigator : Navigator
{

    public HostNavigator()
    {
        GameServiceDataSender.SendCreateHostGame();
        DAS.Info("HostNavigator", "Created HostNavigator Navigator ");
    }

    public override string Start()
    {
        GameServiceDataReceiver.RemoveAllLobbies();
        GameServiceDataSender.SendCreateHostGame();
        return Scene.HostSetupScene.ToString();
    }

    public override string Next()
    {
        // The result depends on Application.loadedLevelName, so the scene being left has to still
        // be the loaded one when this runs.
        Scene currentScene = GetSceneFromString(Application.loadedLevelName);
        DAS.Info("HostNavigator", "Called Next " + currentScene.ToString());
        Scene nextScene;
        switch (currentScene)
        {
            // Main path: HostSetup, GameTypeSelect, CarSelect, CarConnecting, PreGameLobby,
            // GamePadInput, ResultsScreen.
            case Scene.HostSetupScene:
                nextScene = Scene.GameTypeSelectScene;
                break;

            case Scene.GameTypeSelectScene:
                nextScene = Scene.CarSelectScene;
                break;

            case Scene.CarSelectScene:
                nextScene = Scene.CarConnectingScene;
                break;

            case Scene.CarConnectingScene:
                nextScene = Scene.PreGameLobbyScene;
                break;

            // The AI branch reaches AiConnectingScene, then passes through the commander animation
            // scene and rejoins the main path at PreGameLobbyScene.
            case Scene.AiScene:
                nextScene = Scene.AiConnectingScene;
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

            case Scene.PreGameLobbyScene:
                nextScene = Scene.GamePadInputScene;
                break;

            case Scene.GamePadInputScene:
                nextScene = Scene.ResultsScreenScene;
                break;

            // ResultsScreenScene, HomeScene and any unmapped level end up here.
            default:
                nextScene = Scene.ErrorScene;
                break;

        }

        DAS.Info("HostNavigator", "Next From : " + currentScene.ToString() + " To: " + nextScene.ToString());

        return nextScene.ToString();
    }

    public override string Previous()
    {
        Scene currentScene = GetSceneFromString(Application.loadedLevelName);
        Scene prevScene;
        switch (currentScene)
        {
            // Leaving setup discards received lobbies before returning to host settings.
            case Scene.HostSetupScene:
                GameServiceDataReceiver.RemoveAllLobbies();
                prevScene = Scene.HostSettingsScene;
                break;

            case Scene.GameTypeSelectScene:
                // Going back from game type choice removes every AI player added to this game.
                GameServiceDataSender.SendRemoveAllAi();
                prevScene = Scene.HostSetupScene;
                break;

            case Scene.CarSelectScene:
                prevScene = Scene.GameTypeSelectScene;
                break;

            case Scene.CarConnectingScene:
                prevScene = Scene.CarSelectScene;
                break;

            // Going back from the lobby skips CarConnectingScene and returns straight to car
            // choice.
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

            // AiScene, ResultsScreenScene and CommanderCarSelectAnimationScene have no backward
            // step and fall through to ErrorScene.
            default:
                prevScene = Scene.ErrorScene;
                break;
        }

        DAS.Info("HostNavigator", "Previous From: " + currentScene.ToString() + " To: " + prevScene.ToString());

        return prevScene.ToString();
    }
}
