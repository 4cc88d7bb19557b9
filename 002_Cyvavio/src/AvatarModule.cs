/*
 * Shows one selectable avatar: Setup binds the button to OnAvatarClicked, stores the id and loads
 * its sprite, so each click raises OnAvatarClickedEvent with that id.
 */
using UnityEngine;

public class AvatarModule : MonoBehaviour {

	public UI2DSprite AvatarSprite;
	public UILabel SelectLabel;
	public UI2DSprite SelectLabelBackground;
	public UI2DSprite Stand;

	public UIButton AvatarButton;
	private int AvatarId;

	public TweenAlpha StandTweenAlpha;

	public event System.Action<int> OnAvatarClickedEvent;

	public void Setup(int avatarId)
	{
		// The handler is bound by its method name, so renaming OnAvatarClicked silently breaks the
		// click.
		var callback = new EventDelegate (this, "OnAvatarClicked");
		AvatarButton.onClick.Add (callback);
		this.AvatarId = avatarId;
		SetSprite (avatarId);
	}

	void SetSprite(int index)
	{
		AvatarSprite.sprite2D = AvatarService.GetFullBodySprite (index);
		AvatarSprite.MakePixelPerfect ();
	}

	public void SetFocused(bool isFocused)
	{
		if (isFocused) {       
			// Rewinding first makes the stand's fade replay from the start every time focus is
			// gained.
			StandTweenAlpha.ResetToBeginning();
			StandTweenAlpha.duration = 0.8f;
			StandTweenAlpha.enabled = true;
		}
		Stand.gameObject.SetActive(isFocused);
	}

	public void SetScale(Vector3 scale)
	{
		this.transform.localScale = scale;
	}

	void OnAvatarClicked()
	{
		if (OnAvatarClickedEvent != null)
		{
			OnAvatarClickedEvent(AvatarId);
		}
	}

}
