/*
 * Avatar picker. On transition in it adds one AvatarModule per avatar id to a grid, centres on the
 * profile's current avatar, and scales each module by its distance from the centre. Dragging
 * rescales from the scroll offset, and when a drag ends the centred module is refocused. Clicking
 * a module stores its avatar id on the profile and pops the scene.
 */
using Cyvavio;
using System;
using System.Collections.Generic;
using UnityEngine;

public class AvatarSelectBehaviour : BaseBehaviour {
  public UIScrollView AvatarScrollView;
  public AvatarModule AvatarModulePrefab;
  public UIGrid AvatarGrid;
  public UICenterOnChild GridCenterOnChild;
  private float GridCellWidth;
  private int CurrentIndex;

  public UIButton BackButton;

  private static readonly float SCALE_DISTANCE_CONSTANT = 0.15f;
  private static readonly float SCALE_CONSTANT = 1.5f;

  private List<AvatarModule> AvatarModulesList;

  protected override void WillTransitionIn() {
    GridCellWidth = AvatarGrid.cellWidth;
    AvatarModulesList = new List<AvatarModule>();

    // AvatarModulesList is later indexed with AvatarService's index for an id, which relies on
    // this order matching.
    foreach (var avatarId in AvatarService.GetAvatarIds()) {
      GameObject avatarModuleObj = NGUITools.AddChild(AvatarGrid.gameObject, AvatarModulePrefab.gameObject);
      AvatarModule avatarModule = avatarModuleObj.GetComponent<AvatarModule>();
      avatarModule.Setup(avatarId);
      avatarModule.OnAvatarClickedEvent += HandleOnAvatarClicked;
      AvatarModulesList.Add(avatarModule);
    }

    AvatarGrid.Reposition();
    GridCenterOnChild.Recenter();

    if (AvatarModulesList.Count > 0) {
      uint currentAvatarId = ProfileServiceDataReceiver.GetLocalProfile().AvatarId;
      int currentIndex = AvatarService.GetIndexFromAvatarId(currentAvatarId);

      // An index beyond the list falls back to the first module.
      if (currentIndex < AvatarModulesList.Count) {
        GridCenterOnChild.CenterOn(AvatarModulesList[currentIndex].transform);
      }
      else {
        GridCenterOnChild.CenterOn(AvatarModulesList[0].transform);
      }

      // GetCurrentIndex gives -1 when no child is centred; then no module is focused.
      CurrentIndex = GetCurrentIndex();
      // With no centred child, CurrentIndex -1 puts the centre one cell before the first module.
      UpdateUI(CurrentIndex * GridCellWidth);
      if (CurrentIndex >= 0) {
        AvatarModulesList[CurrentIndex].SetFocused(true);
      }

    }
    AvatarScrollView.OnDraggingEvent += HandleOnDraggingEvent;
    AvatarScrollView.onDragFinished += HandleDragFinished;
  }

  protected override void DidTransitionIn() {
    BackButton.onClick.Add(new EventDelegate(this, "PopScene"));
  }

  protected override void WillTransitionOut() {
    AvatarScrollView.OnDraggingEvent -= HandleOnDraggingEvent;
    AvatarScrollView.onDragFinished -= HandleDragFinished;
    foreach (var avatarModule in AvatarModulesList) {
      avatarModule.OnAvatarClickedEvent -= HandleOnAvatarClicked;
    }
  }

  private void HandleOnDraggingEvent(UIScrollView scrollview, Vector3 contentOffset, UIScrollView.DragDirection dragDirection) {
    // During a drag only scaling changes; no module is focused until HandleDragFinished.
    UpdateUI(contentOffset.x);
  }

  private void HandleDragFinished() {
    CurrentIndex = GetCurrentIndex();
    UpdateUI(CurrentIndex * GridCellWidth);
    if (CurrentIndex >= 0) {
      AvatarModulesList[CurrentIndex].SetFocused(true);
    }
  }

  private int GetCurrentIndex() {
    var centeredGameObject = GridCenterOnChild.centeredObject;
    if (centeredGameObject == null) {
      return -1;
    }
    return AvatarGrid.GetIndex(centeredGameObject.transform);
  }

  private void HandleOnAvatarClicked(int avatarId) {

    ProfileServiceDataSender.SetAvatarId((uint)avatarId);

    DAS.Info("AvatarSelectBehaviour", "Avatar id selected is: " + ProfileServiceDataReceiver.GetLocalProfile().AvatarId.ToString());

    PopScene();
  }

  private void UpdateUI(float currentCenter) {
    var count = AvatarModulesList.Count;
    for (var i = 0; i < count; i++) {
      AvatarModule module = AvatarModulesList[i];
      var itemPosition = i * GridCellWidth;
      var itemDistanceFromCenterPoint = Mathf.Abs(itemPosition - currentCenter);

      // Scale is 1.5 at the centre and falls by 0.225 per cell of distance: one cell away gives
      // 1.275, two cells 1.05, and it reaches 0 about 6.7 cells away, where Max clamps it.
      float scaling = 1.0f - ((itemDistanceFromCenterPoint / GridCellWidth) * SCALE_DISTANCE_CONSTANT);
      scaling = scaling * SCALE_CONSTANT;
      scaling = Mathf.Max(0, scaling);

      var scale = new Vector3(scaling, scaling);
      module.SetScale(scale);
      // Every module is unfocused here, so callers that want one focused must call SetFocused
      // after UpdateUI.
      module.SetFocused(false);
    }
  }
}
