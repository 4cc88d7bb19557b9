/*
 * Builds one unlock card, for either a commander or Corax. SetupCommander fills the name, level
 * and style text and the head sprite from the commander's type; SetupCorax switches to the Corax
 * sprite and fixed text. Both store whether audio may play and which id to use, and
 * WillTransitionIn reads them when the card comes into view.
 */
using UnityEngine;
using System;
using Cyvavio.Models;

public class CommanderUnlockModule : MonoBehaviour
{
  public UILabel LeftLabel;
  public UILabel RightLabel;
  public UI2DSprite UnlockSprite;
  public UILabel NameLabel;
  public UILabel InfoLabel;
  public UI2DSprite CoraxSprite;
  private bool PlayAudio;
  private uint CommanderId;

  public void SetupCommander(uint commander, bool playAudio)
  {
    DAS.Info("CommanderUnlockModule","Setting up Commander Unlocked Module");
    CommanderType comm = CommanderType.GetCommanderType(commander);
    PlayAudio = playAudio;
    CommanderId = commander;

    SetCommanderText(comm.VehicleLevel, comm.Style, comm.Name);
    SetSprite(comm.GetImageHead());
  }

  public void SetupCorax(bool playAudio)
  {
    DAS.Info("CommanderUnlockModule","Setting up Corax Unlocked Module");
    UnlockSprite.enabled = false;
    CoraxSprite.enabled = true;
    PlayAudio = playAudio;
    // The invalid id marks this card as Corax, so WillTransitionIn plays the Corax sound rather
    // than a commander line.
    CommanderId = CommanderType.CommanderDefinitionIdInvalid;

    RightLabel.text = "VEHICLE";
    NameLabel.text = "CORAX";
    InfoLabel.text = "You can now Command Corax!";
  }

  private void SetCommanderText(uint level, string style, string name)
  {
    NameLabel.text = Localization.Get(name);
    // Name and style are localization keys; for example, level 3 gives "Level 3 " followed by the
    // localized style.
    InfoLabel.text = "Level " + level + " " + Localization.Get(style);
  }

  private void SetSprite(string name)
  {
    Sprite[] loadedSprites = Resources.LoadAll<Sprite>("Textures/CommanderHeads");
    string[] spriteNames = new string[loadedSprites.Length];
    for (int i = 0; i < spriteNames.Length; ++i)
    {
      spriteNames[i] = loadedSprites[i].name;
    }
    // Swapping the sprites back lets a card first set up as Corax show a commander.
    CoraxSprite.enabled = false;
    UnlockSprite.enabled = true;
    UnlockSprite.sprite2D = loadedSprites[Array.IndexOf(spriteNames,name)];
    UnlockSprite.MakePixelPerfect();
  }

  // Use this to trigger the audio
  public void WillTransitionIn()
  {
    if (PlayAudio)
    {
      if (CommanderId != CommanderType.CommanderDefinitionIdInvalid)
      {
        AudioController.PlayCommanderEmotionEvent(ECharacterEmotionEvent.CEE_CharacterUnlocked, CommanderId);
      }
      else
      {
        AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsCoraxUnlocked);
      }
    }
  }
}
