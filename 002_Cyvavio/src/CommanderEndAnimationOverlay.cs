using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Cyvavio.Models;

/// <summary>
/// Shows end-of-match challenge and unlock modules, then hands off to the score tally overlay held
/// in ScoreOverlay.
/// </summary>
public class CommanderEndAnimationOverlay : MonoBehaviour
{
  public GameObject CommanderChallengePrefab;
  public GameObject UnlockPrefab;
  public GameObject ScoreOverlay;
  private List<CommanderStarData> Challenges;
  private List<uint> Unlocks;
  private bool isCoraxUnlocked = false;

  public void Setup(List<uint> unlocks, List<CommanderStarData> commanders, bool coraxUnlocked)
  {
    DAS.Info("CommanderEndAnimationOverlay","Setting up Commander End Animation Overlay");
    Challenges = new List<CommanderStarData>();
    Unlocks = new List<uint>();

    // Every entry is queued first; the modules are then shown one at a time, each after the one
    // before has faded out.
    foreach (CommanderStarData commander in commanders)
    {
      Challenges.Add(commander);
    }
    foreach (uint unlock in unlocks)
    {
      Unlocks.Add(unlock);
    }
    if (coraxUnlocked)
    {
      isCoraxUnlocked = coraxUnlocked;
    }
    // The tally starts only once the queue is empty.
    ShowNextObject();
  }

  private void ShowNextObject()
  {
    if (Challenges.Count > 0) ShowChallengeObject();
    else if (Unlocks.Count > 0) ShowUnlockObject();
    else if (isCoraxUnlocked) ShowCoraxUnlock();
    else ShowNextOverlay();
  }

  private void ShowChallengeObject()
  {
    DAS.Info("CommanderEndAnimationOverlay","Challenges.Count: " + Challenges.Count);
    GameObject challenge = AddObjectToScene(CommanderChallengePrefab);
    CommanderChallengesModule challengeModule = challenge.GetComponent<CommanderChallengesModule>();
    challengeModule.hideCloseButton = true;
    // Always reads index 0 and removes it, so the lists act as first-in-first-out queues; an empty
    // list here would throw.
    challengeModule.Setup(Challenges[0]);
    Challenges.RemoveAt(0);
    StartCoroutine(ShowObjectForTime(challenge));
  }

  private void ShowUnlockObject()
  {
    DAS.Info("CommanderEndAnimationOverlay","Unlocks.Count: " + Unlocks.Count);
    GameObject unlock = AddObjectToScene(UnlockPrefab);
    CommanderUnlockModule unlockModule = unlock.GetComponent<CommanderUnlockModule>();

    unlockModule.SetupCommander(Unlocks[0], false);
    Unlocks.RemoveAt(0);
    StartCoroutine(ShowObjectForTime(unlock));
  }

  private void ShowCoraxUnlock()
  {
    DAS.Info("CommanderEndAnimationOverlay","Corax Unlocked: " + isCoraxUnlocked);
    GameObject unlock = AddObjectToScene(UnlockPrefab);
    CommanderUnlockModule unlockModule = unlock.GetComponent<CommanderUnlockModule>();

    unlockModule.SetupCorax(false);
    isCoraxUnlocked = false;
    StartCoroutine(ShowObjectForTime(unlock));
  }

  private void ShowNextOverlay()
  {
    DAS.Info("CommanderEndAnimationOverlay","No more modules to show, showing next Overlay");
    ScoreOverlay.SetActive(true);
    CommanderScoreTallyOverlay scoreOverlay = ScoreOverlay.GetComponent<CommanderScoreTallyOverlay>();
    scoreOverlay.InitBountyAnim();
    // Every module has faded out and been destroyed by now.
    gameObject.SetActive(false);
  }

  IEnumerator ShowObjectForTime(GameObject module)
  {
    // Three seconds visible, then a two-second fade; destruction waits three seconds so the fade
    // finishes first, and the next module follows it.
    yield return new WaitForSeconds(3.0f);
    StartCoroutine(RemoveObjectInTime(module));
  }

  IEnumerator RemoveObjectInTime(GameObject module)
  {
    TweenAlpha.Begin(module, 2.0f, 0.0f);
    yield return new WaitForSeconds(3.0f);
    NGUITools.Destroy(module);
    ShowNextObject();
  }

  private GameObject AddObjectToScene(GameObject obj)
  {
    // Add prefab to view
    GameObject newObj = NGUITools.AddChild(gameObject, obj);
    UIPanel panel = newObj.GetComponent<UIPanel>();
    // Assumes the prefab root carries a UIPanel; starting at zero alpha lets the tween fade it in.
    panel.alpha = 0;
    // Fade in
    TweenAlpha.Begin(newObj, 2.0f, 1.0f);

    return newObj;
  }

}
