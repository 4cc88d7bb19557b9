/*
 * Loads avatar sprites (full body, head, torso) from Unity Resources folders by array index, and
 * maps avatar ids to their position in a fixed, statically shared id order. Each sprite call
 * reloads its whole folder.
 */
using UnityEngine;
using System.Collections.Generic;

public class AvatarService {

	static List<int> AvatarIds = null;

	public static int GetNumAvatars() {
        var avatarSprites = Resources.LoadAll<Sprite>("Textures/AvatarsFullBody");
        return avatarSprites.Length;
    }

	public static List<int> GetAvatarIds() {
        if (AvatarIds == null) {
			// Ids 0 to 19 appear once each, so id 7 maps to index 1.
			AvatarIds =  new List<int> {0,7,1,8,13,19,6,2,4,17,5,15,10,11,3,16,18,14,9,12};
		}
		return AvatarIds;
	}

	public static int GetIndexFromAvatarId(uint avatarId) {
        if (AvatarIds == null) {
			GetAvatarIds ();
		}

		// Id 8 returns 3; an id not in the list returns -1.
		return AvatarIds.IndexOf ((int)avatarId);
	}

    public static Sprite GetFullBodySprite(int index){
		var avatarSprites = Resources.LoadAll<Sprite>("Textures/AvatarsFullBody");
		// An index outside the loaded array throws.
		return avatarSprites[index];
	}

	public static Sprite GetHeadSprite(int index){
		var avatarSprites = Resources.LoadAll<Sprite>("Textures/AvatarsHead");
		return avatarSprites[index];
	}

	public static Sprite GetTorsoSprite(int index){
		var avatarSprites = Resources.LoadAll<Sprite>("Textures/AvatarsTorso");
		return avatarSprites[index];
	}

	/// <summary>
	/// The uint overloads cast to int before indexing.
	/// </summary>
	public static Sprite GetFullBodySprite(uint index){
		return GetFullBodySprite ((int)index);
	}

	public static Sprite GetHeadSprite(uint index){
		return GetHeadSprite ((int)index);
	}

	public static Sprite GetTorsoSprite(uint index){
		return GetTorsoSprite ((int)index);
	}
}
