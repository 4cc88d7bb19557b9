using System.Runtime.InteropServices;
using UnityEngine;

/**
* This class pushes controller requests to the native layer. Since the
* requests being sent are few, we just define the extern methods here.
* The native game state library will be loaded independently and will
* handle these requests.
*/
public class GamepadDataSender
{
    // Methods to push data onto game state

	[DllImport ("rushhour", EntryPoint = "NativeGamepadRequestBayAction")]
    public static extern void SendBayAction(uint playerId, uint bayType, uint itemType, BayAction action);

    /// <summary>
    /// steeringDecision gives the direction and absSteeringValue gives the unsigned amount.
    /// </summary>
    [DllImport("rushhour", EntryPoint = "NativeGamepadRequestSteeringChange")]
    public static extern void SendSteeringDecision(uint playerId, SteeringDecision steeringDecision, float absSteeringValue);

    [DllImport("rushhour", EntryPoint = "NativeGamepadRequestThrottleChange")]
    public static extern void SendThrottleChange(uint playerId, float throttle);

    [DllImport("rushhour", EntryPoint = "NativeGamepadRequestPause")]
    public static extern void SendPause(uint playerId);

    [DllImport("rushhour", EntryPoint = "NativeGamepadRequestResume")]
    public static extern void SendResume(uint playerId);

    [DllImport("rushhour", EntryPoint = "NativeGamepadRequestQuit")]
    public static extern void SendQuit(uint playerId);

    /// <summary>
    /// This takes no player id, so it answers on behalf of every controller.
    /// </summary>
    [DllImport("rushhour", EntryPoint = "NativeGamepadUserRespondedOK")]
    public static extern void UserRespondedOK();

    [DllImport("rushhour", EntryPoint = "NativeGamepadRequestNormalGameEnd")]
    public static extern void RequestNormalGameEnd();

    /// <summary>
    /// These requests end the game with a chosen outcome, and no player id is needed.
    /// </summary>
    [DllImport("rushhour", EntryPoint = "NativeGamepadRequestGameEndOneStar")]
    public static extern void RequestGameEndOneStar();

    [DllImport("rushhour", EntryPoint = "NativeGamepadRequestGameEndThreeStars")]
    public static extern void RequestGameEndThreeStars();

    [DllImport("rushhour", EntryPoint = "NativeGamepadRequestGameEndFakeData")]
    public static extern void RequestGameEndFakeData();
}
