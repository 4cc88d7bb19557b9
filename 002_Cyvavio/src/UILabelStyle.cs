/*
 * Applies a preset look once, in Start, to the UILabel on the same GameObject. Colour comes from
 * mFontType, gradient from mFontEffect, outline from mFontBorder, size from mFontSize and italics
 * from mFontFace. The fields are read only there, so later changes to them are not applied.
 */
using UnityEngine;

public class UILabelStyle : MonoBehaviour {

	// Use this for initialization
	void Start () {


		UILabel label = GetComponent<UILabel>();

		// ACCENT has no branch, so an ACCENT label keeps the colour it already had.
		if(mFontType == FontType.NORMAL) {
			Color normalColor = new Color(0.98f,0,0);
			label.color = normalColor;
		}
		else if(mFontType == FontType.BRIGHT) {
      Color brightColor = new Color(0.98f, 0.98f, 0.98f);
			label.color = brightColor;
		}
    else if (mFontType == FontType.CYAN) {
      Color cyanColor = new Color(0.3f, 0.79f, 1f);
      label.color = cyanColor;
    }

		if(mFontEffect == FontEffect.GRADIENT) {
			label.applyGradient = true; 
		}
		else {
			label.applyGradient = false;
		}

		// Both strong borders draw an outline at distance 3,3, in black or red. NONE turns the
		// effect off.
		if(mFontBorder == FontBorder.DARKSTRONG) {
			label.effectStyle = UILabel.Effect.Outline;
			label.effectColor = new Color(0,0,0);
			label.effectDistance = new Vector2(3,3);
		}
		else if(mFontBorder == FontBorder.ACCENTSTRONG) {
			label.effectStyle = UILabel.Effect.Outline;
			label.effectColor = new Color(1,0,0);
			label.effectDistance = new Vector2(3,3);
		}
		else {
			label.effectStyle = UILabel.Effect.None;
		}

		// NONE keeps the label's existing size. HEADING and NAME share 90, and DETAIL and BUTTON
		// share 50.
		if(mFontSize == FontSize.BODY) {
			label.fontSize = 70;
		}
		else if(mFontSize == FontSize.HEADING) {
			label.fontSize = 90;
		}
    else if (mFontSize == FontSize.NAME) {
      label.fontSize = 90;
    }
    else if (mFontSize == FontSize.SUBHEADING) {
			label.fontSize = 80;
		}
		else if(mFontSize == FontSize.DETAIL) {
			label.fontSize = 50;
		}
    else if (mFontSize == FontSize.BUTTON) {
      label.fontSize = 50;
    }
    else if (mFontSize == FontSize.LARGE) {
      label.fontSize = 120;
    }
    else if (mFontSize == FontSize.EXTRASMALL) {
      label.fontSize = 24;
    }


		// The NORMAL face leaves fontStyle as it was rather than resetting it.
		if(mFontFace == FontFace.ITALIC) {
			label.fontStyle = FontStyle.Italic;
		}

	}

	//used to determine which type of font style we are using
	public enum FontType {
		NORMAL,
    BRIGHT,
		ACCENT,
    CYAN
	}

	public enum FontEffect {
		NONE,
		GRADIENT
	}

	public enum FontFace {
		NORMAL,
		ITALIC
	}
	
	public enum FontBorder {
		NONE,
		DARKSTRONG,
		ACCENTSTRONG
	}

	public enum FontSize {
		NONE,
		BODY,
    HEADING,
    SUBHEADING,
    NAME,
    DETAIL,
    BUTTON,
    LARGE,
    EXTRASMALL
	}

	public FontType mFontType;
	public FontEffect mFontEffect;
	public FontFace mFontFace;
	public FontBorder mFontBorder;
	public FontSize mFontSize;
}
