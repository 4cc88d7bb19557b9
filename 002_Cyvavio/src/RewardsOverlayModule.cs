/*
 * SetupRewardsOverlay rebuilds the medal and bounty grids from a GamePlayerResultData and writes
 * the star, medal and total point labels. Each grid destroys the objects it made on the previous
 * call before adding new prefab children, so repeated calls don't stack entries. Pressing a medal
 * opens the MedalPopup with that medal's data. The back button hides the popup and fades the panel
 * to zero alpha. Start must have run first, since it creates the lists the grids use.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class RewardsOverlayModule : MonoBehaviour {

  // Top labels
  public UILabel BackButtonLabel;
  public UILabel TopBannerLabel;

  // Back Button
  public UIButton BackButton;

  // Medals
  public UIGrid MedalsGrid;
  public GameObject MedalPrefab;
  public MedalPopup Popup;

  // Bounty
  public UIGrid BountyGrid;
  public UILabel StarsBountyLabel;
  public UILabel MedalsBountyLabel;
  public UILabel TotalBountyLabel;
  public GameObject BountyObjectPrefab;

  /// <summary>
  /// Objects this module instantiated, kept so the next setup can destroy them; both lists are
  /// created in Start.
  /// </summary>
  private List<GameObject> MedalsCreated;
  private List<GameObject> BountiesCreated;

  private void Start() {
    BackButtonLabel.text = "RESULTS";
    TopBannerLabel.text = "REWARDS";

    MedalsCreated = new List<GameObject>();
    BountiesCreated = new List<GameObject>();

    BackButton.onClick.Add(new EventDelegate(this, "BackButtonPressed"));
  }

  public void SetupRewardsOverlay(GamePlayerResultData data) {
    SetupMedalsGrid(data.Medals);
    SetupBountyGrid(data.Bounties);
    DAS.Info("RewardsOverlayModule", "Points From Medals: " + data.GetMedalPointsEarned() + "Points From Stars: " + data.StarPoints + " Points Total: " + data.GetPointsEarned());
    // Labels are cleared and then appended to, so each ends up holding only the number as text;
    // for example, StarPoints 40 gives "40".
    StarsBountyLabel.text = string.Empty;
    MedalsBountyLabel.text = string.Empty;
    TotalBountyLabel.text = string.Empty;

    StarsBountyLabel.text += data.StarPoints;
    MedalsBountyLabel.text += data.GetMedalPointsEarned();
    TotalBountyLabel.text += data.GetPointsEarned();
  }

  private void SetupMedalsGrid(List<MedalData> medals) {
    foreach (var go in MedalsCreated) {
      NGUITools.Destroy(go);
    }
    MedalsCreated.Clear();

    foreach (MedalData medal in medals) {
      MedalType medalType = medal.Type;
      // Count is cast to int for ProfileMedal.Setup, which greys the medal and blanks its label
      // when the count is zero or less.
      int medalCount = (int)medal.Count;

      GameObject readyToGoMedalObject = NGUITools.AddChild(MedalsGrid.gameObject, MedalPrefab);
      ProfileMedal medalScript = readyToGoMedalObject.GetComponent<ProfileMedal>();
      medalScript.Setup(medalType, medalCount);
      MedalsCreated.Add(readyToGoMedalObject);

      // Pass this object to the button pressed function as a parameter
      UIButton btn = readyToGoMedalObject.GetComponent<UIButton>();
      EventDelegate ev = new EventDelegate(this, "OnMedalPressed");
      // Binds this medal's GameObject as OnMedalPressed's only argument, so one handler serves
      // every medal and finds the pressed one through it.
      ev.parameters[0] = new EventDelegate.Parameter(readyToGoMedalObject, "value");
      btn.onClick.Add(ev);
    }

    // Grid layout is run once, after all children have been added.
    MedalsGrid.Reposition();
  }

  private void SetupBountyGrid(List<BountyData> bounties) {
    foreach (var go in BountiesCreated) {
      NGUITools.Destroy(go);
    }
    BountiesCreated.Clear();

    foreach (var bounty in bounties) {
      DAS.Info("RewardsOverlayModule", "PlayerID: " + bounty.PlayerId + ", BountyValue: " + bounty.Value);
      GameObject bountyItem = NGUITools.AddChild(BountyGrid.gameObject, BountyObjectPrefab);
      BountyGridObject bountyObject = bountyItem.GetComponent<BountyGridObject>();
      bountyObject.SetupBountyObject(bounty);

      BountiesCreated.Add(bountyItem);
    }

    BountyGrid.Reposition();
  }

  private void OnMedalPressed(GameObject medalGameObject) {
    DAS.Info("RewardsOverlayModule", "Medal pressed");
    AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);
    ProfileMedal medal = medalGameObject.GetComponent<ProfileMedal>();
    Popup.Setup(medal.Medal, medal.Count);
    Popup.gameObject.SetActive(true);
  }

  private void BackButtonPressed() {
    DAS.Info("RewardsOverlayModule", "Rewards back button pressed");
    AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuBack);

    Popup.gameObject.SetActive(false);
    // The overlay is hidden by fading its UIPanel to zero rather than deactivating the GameObject.
    gameObject.GetComponent<UIPanel>().alpha = 0;
  }
}
