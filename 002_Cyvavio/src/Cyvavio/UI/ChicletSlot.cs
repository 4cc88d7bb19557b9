/*
 * Switches a slot sprite between the UI_chiclet_full and UI_chiclet_empty atlas images according
 * to its Equipped flag. The sprite is fetched in Awake, so Equipped must not be changed before
 * then.
 */
using UnityEngine;

namespace Cyvavio.UI {
  public class ChicletSlot : MonoBehaviour {
		
    private UISprite _Sprite;
    private bool _Equipped;

    private void Awake() {
      this._Sprite = GetComponent<UISprite>();
    }

    public bool Equipped {
      get {
        return this._Equipped;
      }
      set {
        // Only a change swaps the image, so setting false first keeps whatever sprite the prefab
        // had.
        if (this._Equipped != value) {
          this._Equipped = value;

          if (this._Equipped) {
            this._Sprite.SetAtlasSprite(this._Sprite.atlas.GetSprite("UI_chiclet_full"));
          } else {
            this._Sprite.SetAtlasSprite(this._Sprite.atlas.GetSprite("UI_chiclet_empty"));
          }
        }
      }
    }
  }
}
