/*
 * Fills one small commander card with a star rating and a headshot. Setup looks up the commander's
 * type from the id in the star data, then gives the star type and that type's star-challenge count
 * to the stars module, and loads the head sprite by the name the type returns.
 */
using System;
using Cyvavio.Models;
using Cyvavio.UI;
using UnityEngine;

public class CommanderMiniPrefab : MonoBehaviour
{
  public CommanderStarsModule StarsModule;
  public UI2DSprite CommanderHeadshotSprite;

  void Start()
  {
    // Start runs later than a Setup made in the same frame as instantiation, so that Setup uses
    // the reference assigned in the inspector.
    StarsModule = gameObject.GetComponent<CommanderStarsModule>();
  }

  public void Setup(CommanderStarData commander)
  {
    DAS.Info("CommanderMiniPrefab","CommanderID: "+commander.CommanderId+ " " );
    ECommanderStarType stars = commander.StarType;
    var commanderData = CommanderType.GetCommanderType(commander.CommanderId);
    SetStars(stars, commanderData);
    SetSprite(commanderData.GetImageHead());
  }

  private void SetStars(ECommanderStarType type, CommanderType commanderData)
  {
    switch(type)
    {
      case ECommanderStarType.eCST_Invalid:
        StarsModule.gameObject.SetActive(false);
      break;
      case ECommanderStarType.eCST_1:
      case ECommanderStarType.eCST_2:
      case ECommanderStarType.eCST_3:

      // Only the three rated types show stars; invalid and any other value hide the whole module.
      for(int i=0;i<StarsModule.Stars.Count;i++)
      {
        StarsModule.Stars[i].gameObject.SetActive(true);
      }
        StarsModule.Setup(type, commanderData.NumStarChallenges);
      break;
    default:
      StarsModule.gameObject.SetActive(false);
    break;
    }
  }

 private void SetSprite(string name)
 {
   Sprite[] loadedSprites = Resources.LoadAll<Sprite>("Textures/CommanderHeads");
   string[] spriteNames = new string[loadedSprites.Length];
   for (int i = 0; i < spriteNames.Length; ++i)
   {
     spriteNames[i] = loadedSprites[i].name;
   }
   // The name must match a sprite in Resources/Textures/CommanderHeads, and every call loads the
   // whole folder to find it.
   CommanderHeadshotSprite.sprite2D = loadedSprites[Array.IndexOf(spriteNames,name)];
   CommanderHeadshotSprite.MakePixelPerfect();
 }
}
