/*
 * Blanks a scroll slot's label and sprite on Awake until BayButton fills them.
 */
using UnityEngine;

public class BayScrollItem : MonoBehaviour {
    public UISprite ScrollItemSprite;
    public UILabel ScrollItemLabel;
    
    private void Awake()
    {   
        ScrollItemLabel.text = string.Empty;
        ScrollItemSprite.spriteName = string.Empty;
    }
}
