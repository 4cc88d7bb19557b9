/*
 * Horizontal picker whose choices are the children of a grid in a scroll view. Callers call
 * AddSetting once per element and then setup, which lays out, recenters and updates the arrows.
 * The current index is the grid index of the centred child, and each arrow shows only when an
 * element exists on that side.
 */
using UnityEngine;

public class num_selector : MonoBehaviour {

  public UIScrollView mUIScrollView;
  public UICenterOnChild mUICenterOnChild;
  public UIGrid mUIGrid;

  public GameObject mContents;

  public GameObject mLeftArrow;
  public GameObject mRightArrow;

  /// <summary>
  /// Counted by AddSetting, not read from the grid, so it must match the number of children for the
  /// right arrow to hide at the last element.
  /// </summary>
  private int mNumElements = 0;

  public void setup() {
    mUIGrid.Reposition();
    mUIScrollView.ResetPosition();
    mUICenterOnChild.Recenter();
    changeArrowState();
    mUIScrollView.onDragFinished += changeArrowState;
  }

  public GameObject getContents() {
    return mContents;
  }

  public int getCurrentIndex() {

    GameObject currentObject = mUICenterOnChild.centeredObject;

    // Returns -1 when nothing is centred, which hides the left arrow and shows the right one
    // whenever any elements were added.
    if(currentObject == null) {
      return -1;
    }

    return mUIGrid.GetIndex(currentObject.transform);
  }


 public void ScrollRight() {
    DAS.Info("num_selector", "Scrolling right, current index is: " + getCurrentIndex());
    AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);
    if(getCurrentIndex() < mNumElements - 1) {
      mUIScrollView.MoveXRight();
      mUICenterOnChild.Recenter();
    }
    changeArrowState();
 }

 public void ScrollLeft() {
    DAS.Info("num_selector", "Scrolling left, current index is: " + getCurrentIndex());
    AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);
    if(getCurrentIndex() > 0) {
      mUIScrollView.MoveXLeft();
      mUICenterOnChild.Recenter();
    }
    changeArrowState();
 }

 public void AddSetting() {
	  mNumElements++;
 }

 private void changeArrowState() {
    DAS.Info("num_selector", "Changed arrow state");
    if(getCurrentIndex() > 0) {
      mLeftArrow.SetActive(true);
    }
    else {
      mLeftArrow.SetActive(false);
    }

    if(getCurrentIndex() < mNumElements - 1) {
      mRightArrow.SetActive(true);
    }
    else {
      mRightArrow.SetActive(false);
    }
  }

}
