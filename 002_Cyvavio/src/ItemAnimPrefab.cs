/*
 * Holds a game item id on an animation prefab instance.
 */
using UnityEngine;

public class ItemAnimPrefab : MonoBehaviour {

	public int GameItemId;
}
