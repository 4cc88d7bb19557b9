/*
 * Runs the end-of-game score tally: the total label counts up in three stages (bounty, then
 * medals, then star points) while each stage's text slides in and out. Setup stores the result,
 * sets the avatar and vehicle sprites, and starts the chain. From then on, each stage's finish
 * method starts a timed coroutine that calls the next stage's start method, and the last one hides
 * the overlay. playerScore is the running total, so each stage's target is its points plus
 * whatever that total holds when the stage starts.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Cyvavio.Models;
using Cyvavio.UI;

public class CommanderScoreTallyOverlay : MonoBehaviour
{
  /// <summary>
  /// Each count must finish within the 2.5 s between one stage's start and the next. If it did not,
  /// the next count would cut it short, and the new target would be added to a partial total.
  /// </summary>
  private static readonly float            COUNT_ANIMATION_DURATION = 2.0f;

  public UILabel TotalScoreLabel;
  public UI2DSprite CommanderSprite;
  public UI2DSprite VehicleSprite;
  public UI2DSprite OrdinalSprite;

  public GameObject BountyTextObject;
  public GameObject MedalsTextObject;
  public GameObject StarsTextObject;

  public UILabel BountyLabel;
  public UILabel MedalsLabel;
  public UILabel StarsLabel;

  public GameObject MedalObject;
  public GameObject CommanderObject;

  public UIGrid MedalsGrid;
  public UIGrid CommanderGrid;

  private List<GameObject> MedalsCreated;
  private List<GameObject> CommandersCreated;

  private uint playerScore;
  private uint bountyScore;
  private uint medalScore;
  private uint starsScore;

  private GamePlayerResultData data;

  void Start()
  {

  }

  /// <summary>
  /// Must run before InitBountyAnim is called from anywhere, since it creates the card lists and
  /// stores the result every stage reads.
  /// </summary>
  public void Setup(GamePlayerResultData result)
  {
    MedalsCreated = new List<GameObject>();
    CommandersCreated = new List<GameObject>();
    // The first count starts from the current playerScore, which Setup leaves as it is.
    TotalScoreLabel.text = "[i]"+playerScore;
    PlayerData playerInfo = PlayerServiceUtils.GetPlayer((byte) result.PlayerId);
    data = result;
    // eventually going to need a headshot thing, until then the avatar is fine :)
    CommanderSprite.sprite2D = AvatarService.GetTorsoSprite(playerInfo.AvatarId);
    SetVehicleSprite(string.Format("{0}-side", result.VehicleImage));
    InitBountyAnim();
  }

  private void CountUpTo(uint value)
  {
    // Stopping by name ends a count still running, so only one coroutine writes the label; the
    // stop only finds coroutines started with the string form, as here.
    StopCoroutine("CountTo");
    StartCoroutine("CountTo", value);
  }

  private IEnumerator CountTo(uint value)
  {
      float timer = 0f;
      uint start = this.playerScore;
      while (timer < COUNT_ANIMATION_DURATION)
      {
          // Example: counting from 1,000 to 1,500, one second in gives progress 0.5 and shows
          // 1,250. The loop stops before progress reaches 1, so the exact target is set after it.
          float progress = timer / COUNT_ANIMATION_DURATION;
          this.playerScore = (uint)Mathf.Lerp(start, value, progress);
          TotalScoreLabel.text = "[i]" + string.Format("{0:n0}", this.playerScore);
          yield return null;
          timer += Time.deltaTime;
      }
      this.playerScore = value;
      TotalScoreLabel.text = "[i]" + string.Format("{0:n0}", this.playerScore);
  }

	IEnumerator WaitToBountyEndAnim(float duration)
	{
		yield return new WaitForSeconds(duration);
    BountyAnimFinished();
	}

	IEnumerator WaitToStartMedalsAnim(float duration)
	{
		yield return new WaitForSeconds(duration);
    InitMedalsAnim();
	}

  IEnumerator WaitToMedalsEndAnim(float duration)
  {
    yield return new WaitForSeconds(duration);
    MedalsAnimFinished();
  }

  IEnumerator WaitToStartStarsAnim(float duration)
  {
    yield return new WaitForSeconds(duration);
    InitStarsAnim();
  }

  IEnumerator WaitToStarsEndAnim(float duration)
  {
    yield return new WaitForSeconds(duration);
    StarsAnimFinished();
  }

	IEnumerator WaitToTransition(float duration)
	{
		yield return new WaitForSeconds(duration);
		this.gameObject.SetActive(false);
	}

  /// <summary>
  /// Timeline from here: bounty text slides in over 1.25 s and leaves at 1.25 s. Medals start at
  /// 2.5 s and leave at 3.75 s. Stars start at 5 s and leave at 6.25 s, and the overlay hides at
  /// 9.25 s. This method is public so the end-animation overlay can restart the tally once a Setup
  /// has stored the result.
  /// </summary>
  public void InitBountyAnim()
  {
    DAS.Info("CommanderScoreTallyOverlay","Starting Tally Animation");
    uint bounty = data.GetBountyPointsEarned();
    CountUpTo(bounty + this.playerScore);
    BountyLabel.text = bounty.ToString();
    TweenPosition.Begin(BountyTextObject, 1.25f, new Vector3(608, -134, 0));
    TweenAlpha.Begin(BountyTextObject, 1.0f, 1.0f);
    TweenPosition.Begin(OrdinalSprite.gameObject, 1.0f, new Vector3(806, -3 ,0));
    TweenAlpha.Begin(OrdinalSprite.gameObject, 1.0f, 1.0f);
    StartCoroutine("WaitToBountyEndAnim", 1.25f);
  }

  private void BountyAnimFinished()
  {
    // Each exit lifts its text 86 units above the resting point while fading it out in 0.2 s.
    TweenPosition.Begin(BountyTextObject, 0.3f, new Vector3(608, -48, 0));
    TweenAlpha.Begin(BountyTextObject, 0.2f, 0.0f);
    TweenPosition.Begin(OrdinalSprite.gameObject, 0.3f, new Vector3(806, 105, 0));
    TweenAlpha.Begin(OrdinalSprite.gameObject, 0.2f, 0.0f);
    StartCoroutine("WaitToStartMedalsAnim", 1.25f);
  }

  private void InitMedalsAnim()
  {
    uint medalPoints = data.GetMedalPointsEarned();
    Debug.Log("Init Medals Anim Called");
    MedalsTextObject.SetActive(true);
    MedalsLabel.text = medalPoints.ToString();

    SetupMedals(data.Medals);
    TweenPosition.Begin(MedalsTextObject, 1.25f, new Vector3(608, -134, 0));
    TweenAlpha.Begin(MedalsTextObject, 1.0f, 1.0f);
    CountUpTo(medalPoints + this.playerScore);
    StartCoroutine("WaitToMedalsEndAnim", 1.25f);
  }

  private void MedalsAnimFinished()
  {
    TweenPosition.Begin(MedalsTextObject, 0.3f, new Vector3(608, -48, 0));
    TweenAlpha.Begin(MedalsTextObject, 0.2f, 0.0f);
    StartCoroutine("WaitToStartStarsAnim", 1.25f);
  }

  private void InitStarsAnim()
  {
    DAS.Info("CommanderScoreTallyOverlay","Begining Stars Tally Animation " + data.StarPoints);
    uint starPoints = data.StarPoints;
    StarsTextObject.SetActive(true);
    SetupCommanders(data.Stars);
    TweenPosition.Begin(StarsTextObject, 1.25f, new Vector3(608, -134, 0));
    TweenAlpha.Begin(StarsTextObject, 1.0f, 1.0f);
    CountUpTo(starPoints + this.playerScore);
    StarsLabel.text = starPoints.ToString();
    StartCoroutine("WaitToStarsEndAnim", 1.25f);
  }

  private void StarsAnimFinished()
  {
    TweenPosition.Begin(StarsTextObject, 0.3f, new Vector3(608, -48, 0));
    TweenAlpha.Begin(StarsTextObject, 0.2f, 0.0f);
    StartCoroutine("WaitToTransition", 3.0f);
  }

  /// <summary>
  /// The name must match a sprite under Resources/Textures/CarSides; Setup builds it as the
  /// result's vehicle image plus "-side". Every call loads the whole folder to look it up.
  /// </summary>
  public void SetVehicleSprite(string name)
  {
    Sprite[] loadedSprites = Resources.LoadAll<Sprite>("Textures/CarSides");
    string[] spriteNames = new string[loadedSprites.Length];
    for (int i = 0; i < spriteNames.Length; ++i)
    {
      spriteNames[i] = loadedSprites[i].name;
    }
    VehicleSprite.alpha = 1;
    VehicleSprite.sprite2D = loadedSprites[Array.IndexOf(spriteNames,name)];
  }

  private void SetupMedals(List<MedalData> medals)
  {
    // Old cards are destroyed first, so a repeated stage shows only the current result's medals.
    foreach(GameObject obj in MedalsCreated)
    {
      NGUITools.Destroy(obj);
    }
    MedalsCreated.Clear();

    foreach(MedalData m in medals)
    {
      GameObject obj = NGUITools.AddChild(MedalsGrid.gameObject,MedalObject);
      UIWidget medalPanel = obj.GetComponent<UIWidget>();
      medalPanel.width = 150;
      MedalPrefab medalModule = obj.GetComponent<MedalPrefab>();
      medalModule.Setup(m);
      MedalsCreated.Add(obj);
    }
    MedalsGrid.Reposition();
  }

  private void SetupCommanders(List<CommanderStarData> commanders)
  {
    foreach(GameObject obj in CommandersCreated)
    {
      NGUITools.Destroy(obj);
    }
    CommandersCreated.Clear();

    DAS.Info("ResultsScreenBehaviour","Commander Count: " + commanders.Count);
    foreach(CommanderStarData c in commanders)
    {
      GameObject obj = NGUITools.AddChild(CommanderGrid.gameObject, CommanderObject);
      CommanderMiniPrefab commanderModule = obj.GetComponent<CommanderMiniPrefab>();
      // Each mini card takes its stars and headshot from one commander's star data.
      commanderModule.Setup(c);
      CommandersCreated.Add(obj);
    }
    CommanderGrid.Reposition();
  }
}
