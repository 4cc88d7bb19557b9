using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Cyvavio.Models;

/// <summary>
/// Scrollable grid of challenge and unlock cards, shown either as a closable popup or as a timed
/// slideshow.
/// </summary>
public class CommanderUnlockOverlay : MonoBehaviour
{
  public UIGrid CommanderUnlockGrid;
  public UIScrollView UnlockScrollView;
  public UICenterOnChild CenterOnChild;
  public GameObject UnlockPrefab;
  public GameObject ChallengePrefab;
  public UIButton CloseButton;

  public bool hideCloseButton = false;
  public int showCounter;
  public int showIndex;
  List<CommanderUnlockModule> UnlockModules;

  public void Setup(List<uint> unlocks, List<CommanderStarData> commanders, bool coraxUnlocked, bool playAudio)
  {
    DAS.Event("NavigationStack.AlertView","Results.CommanderUnlockPopup.Show");
    hideCloseButton = false;
    SetCloseButton();
    ClearGrid();
    UnlockModules = new List<CommanderUnlockModule>();
    foreach (CommanderStarData commander in commanders)
    {
      GameObject challenge = NGUITools.AddChild(CommanderUnlockGrid.gameObject, ChallengePrefab);
      CommanderChallengesModule challengeModule = challenge.GetComponent<CommanderChallengesModule>();
      challengeModule.hideCloseButton = true;
      challengeModule.Setup(commander);
      challengeModule.SetScrollable(true);
      // Null keeps UnlockModules aligned with grid child indices, since challenge cards have no
      // unlock module.
      UnlockModules.Add(null);
    }
    foreach (uint unlock in unlocks)
    {
      GameObject unlockObject = NGUITools.AddChild(CommanderUnlockGrid.gameObject, UnlockPrefab);
      CommanderUnlockModule unlockModule = unlockObject.GetComponent<CommanderUnlockModule>();

      unlockModule.SetupCommander(unlock, playAudio);
      UnlockModules.Add(unlockModule);
    }
    if (coraxUnlocked)
    {
      GameObject unlock = NGUITools.AddChild(CommanderUnlockGrid.gameObject, UnlockPrefab);
      CommanderUnlockModule unlockModule = unlock.GetComponent<CommanderUnlockModule>();

      unlockModule.SetupCorax(playAudio);
      UnlockModules.Add(unlockModule);
    }
    CommanderUnlockGrid.Reposition();
    CenterOnChild.Recenter();
  }

  public void SetupAnimation(List<uint> unlocks, List<CommanderStarData> commanders, bool coraxUnlocked)
  {
    // Contents are the same as in Setup, but the actual animation driven by this Overlay is slightly different
    // Setup logs the show event.
    Setup(unlocks, commanders, coraxUnlocked, true);
    hideCloseButton = true;
    SetCloseButton();
    // One three-second step per grid child; when the counter reaches zero the root receives
    // InitTallyOverlay.
    showCounter = CommanderUnlockGrid.GetChildList().Count;
    showIndex = 0;
    // The first card is in view from the start, so its audio plays now.
    if ((UnlockModules.Count > 0) && (null != UnlockModules[0])) UnlockModules[0].WillTransitionIn();
    StartCoroutine("ShowObjectForTime");
  }

  IEnumerator ShowObjectForTime()
  {
    yield return new WaitForSeconds(3.0f);
    TransitionToNextItem();
  }

  private void TransitionToNextItem()
  {
    showCounter--;
    if (getCurrentIndex() < (CommanderUnlockGrid.GetChildList().Count - 1))
    {
      // showIndex starts at the first card on each SetupAnimation.
      int newIndex = ++showIndex;
      if ((newIndex < UnlockModules.Count) && (newIndex >= 0))
      {
        CommanderUnlockModule module = UnlockModules[newIndex];
        // Audio plays for the card being scrolled to; SetupAnimation plays the first card's.
        if (null != module) module.WillTransitionIn();
      }
      UnlockScrollView.MoveXRight();
      CenterOnChild.Recenter();
    }
    if(showCounter > 0)
    {
      StartCoroutine("ShowObjectForTime");
    }
    else
    {
      // Go to the next overlay, which means the next animation
      GameObject Root = NGUITools.GetRoot(this.gameObject);
      Root.SendMessage("InitTallyOverlay");
      gameObject.SetActive(false);
    }
  }

  public int getCurrentIndex()
  {
    GameObject centeredObject = CenterOnChild.centeredObject;
    // Returns -1 when nothing is centred, which still passes the index check above.
    if(null == centeredObject) return -1;
    return CommanderUnlockGrid.GetIndex(centeredObject.transform);
  }

  private void CloseButtonPressed()
  {
    DAS.Info("CommanderUnlockOverlay","Close Button Pressed");
    ClearGrid();
    this.gameObject.SetActive(false);
  }

  private void SetCloseButton()
  {
    if (hideCloseButton)
    {
      CloseButton.gameObject.SetActive(false);
    }
    else
    {
      CloseButton.gameObject.SetActive(true);
      // EventDelegate.Add skips an equal delegate, so repeated setups keep one close handler.
      EventDelegate.Add(CloseButton.onClick, new EventDelegate(this, "CloseButtonPressed"));
    }
  }

  private void ClearGrid()
  {
    List<GameObject> children = new List<GameObject>();
    foreach (Transform child in CommanderUnlockGrid.transform)
    {
      children.Add(child.gameObject);
    }
    // NGUITools.Destroy takes each child out of the grid at once (the destroy itself waits for the
    // end of the frame), so Reposition in the same Setup call counts only the new cards.
    children.ForEach(child => NGUITools.Destroy(child));
  }
}
