/*
 * Scene flow for the tutorial game. Construction clears lobbies and sends the create-tutorial
 * request, and Start opens TutorialSkipScene. Entering car choice resets the vehicle pool and adds
 * BosonFilter to its filter list. Finishing the gamepad scene records tutorial completion in
 * PlayerPrefs and returns Home. Previous undoes these steps, adding the filter again when backing
 * into car choice from the lobby and leaving it out when backing out to the skip scene.
 */
using UnityEngine;
using Cyvavio.Models;

public class TutorialNavigator : Navigator
{

    public TutorialNavigator()
    {
        GameServiceDataReceiver.RemoveAllLobbies();
        GameServiceDataSender.SendCreateTutorialGame();
        DAS.Info("TutorialNavigator", "Created Tutorial Navigator ");
    }

    public override string Start()
    {
        return Scene.TutorialSkipScene.ToString();
    }

    public override string Next()
    {
        Scene currentScene = GetSceneFromString(Application.loadedLevelName);
        Scene nextScene;
        switch (currentScene)
        {
            // The pool and filters are reset before BosonFilter is added, the same sequence used
            // when backing into CarSelectScene from the lobby.
            case Scene.TutorialSkipScene:
                nextScene = Scene.CarSelectScene;
                VehiclePool.Clear();
                VehiclePool.ClearAllFiltersButCarPool();
                VehiclePool.FilterDelegateList.Add(VehiclePool.BosonFilter);
                break;

            case Scene.CarSelectScene:
                nextScene = Scene.CarConnectingScene;
                break;

            case Scene.CarConnectingScene:
                nextScene = Scene.PreGameLobbyScene;
                break;

            case Scene.AiScene:
                nextScene = Scene.AiConnectingScene;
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

            // This is the last tutorial step, and it goes Home instead of to a results scene. It
            // clears state, stores 1 under TutorialCompletedKey and saves PlayerPrefs at once so
            // the flag persists, then calls Home, which unsets this navigator.
            case Scene.GamePadInputScene:
                GameServiceDataReceiver.RemoveAllLobbies();
                VehiclePool.Clear();
                VehiclePool.ClearAllFiltersButCarPool();
                PlayerPrefs.SetInt(TutorialConstants.TutorialCompletedKey, 1);
                PlayerPrefs.Save();
                return Home();

            // ResultsScreenScene and the setup, settings and join scenes map to ErrorScene.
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

            // Backing out of car choice clears the pool and filters but does not add BosonFilter
            // back.
            case Scene.CarSelectScene:
                DAS.Info("TutorialNavigator", "Cleaning up");
                GameServiceDataReceiver.RemoveAllLobbies();
                VehiclePool.Clear();
                VehiclePool.ClearAllFiltersButCarPool();
                prevScene = Scene.TutorialSkipScene;
                break;

            case Scene.CarConnectingScene:
                prevScene = Scene.CarSelectScene;
                break;

            // Unlike the other navigators, this one gives AiScene a backward step, to the lobby.
            case Scene.AiScene:
                prevScene = Scene.PreGameLobbyScene;
                break;

            // Returning to car choice repeats the reset and BosonFilter setup from the forward
            // step out of TutorialSkipScene.
            case Scene.PreGameLobbyScene:
                prevScene = Scene.CarSelectScene;
                VehiclePool.Clear();
                VehiclePool.ClearAllFiltersButCarPool();
                VehiclePool.FilterDelegateList.Add(VehiclePool.BosonFilter);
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

            // TutorialSkipScene, GamePadInputScene and CommanderCarSelectAnimationScene have no
            // backward step and map to ErrorScene.
            default:
                prevScene = Scene.ErrorScene;
                break;

        }

        DAS.Info("LocalNavigator", "Previous From: " + currentScene.ToString() + " To: " + prevScene.ToString());

        return prevScene.ToString();
    }
}
