using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Cyvavio.UI
{
  /// <summary>
  /// Horizontal scroller that keeps at most two item objects and moves them to whichever index
  /// comes into view.
  /// </summary>
  public class ScrollView : MonoBehaviour
  {
    public delegate void ItemDelegate(ScrollView scrollView, int itemIndex, ReusableScrollViewItem item);
    public delegate uint NumberOfItemsInScrollViewDelegate(ScrollView scrollView);

    // PUBLIC INTERFACE FOR EXTERNAL WORLD =====================================

    public ReusableScrollViewItem ItemPrefab;
    public int SelectedItemIndex;
    public UIScrollView NGUIScrollView;

    // PRIVATE SERVICE AREA ====================================================

    private UIGrid _Grid;

    private uint _DesiredItemCount = 0;
    private int _LastItemIndex;
    private bool _DraggingInProgress;
    private int _ImmediateIndex;
    private bool _ImmediateMode;
    private System.Action<ScrollView> _ReloadDataCompletionBlock;

    public event ItemDelegate ItemNeedsSetupEvent;
    public event ItemDelegate DidScrollToItemEvent;
    public event NumberOfItemsInScrollViewDelegate NumberOfItemsEvent;

    // =========================================================================
    void Start()
    {
      _Grid = GetComponentInChildren<UIGrid>();
      UICenterOnChild center = _Grid.GetComponent<UICenterOnChild>();

      // when the child moves into the center, calc which item is now centered and notify external world if they want to know
      center.OnCenteredEvent += delegate(Transform t)
      {
        // "prevent spam events while recentering & or there is no items show
        if (DidScrollToItemEvent != null && _Grid.GetChildList().Count > 0)
        {
          // Item index is the x position in cell widths, rounded up.
          int itemIndex = Mathf.CeilToInt(t.localPosition.x / _Grid.cellWidth);
          if (itemIndex != SelectedItemIndex)
          {
            SelectedItemIndex = itemIndex;
            DidScrollToItemEvent(this, SelectedItemIndex, t.gameObject.GetComponent<ReusableScrollViewItem>());
          }
        }
      };

      // pre cache the 3rd item needed which is the trailing edge
      NGUIScrollView.OnDraggingEvent += delegate(UIScrollView scrollview, Vector3 contentOffset, UIScrollView.DragDirection dragDirection)
      {
        int newItemIndex = 0;
        // are we in smooth scroll mode? (taking over control to ensure correct behavior)
        if (_ImmediateMode)
        {
          newItemIndex = _ImmediateIndex;
        }
        // calculate where we are, are we right or left moving etc...
        else
        {
          if (dragDirection == UIScrollView.DragDirection.Left)
          {
            // Drag left uses the offset floored and clamped at 0; drag right uses the absolute
            // offset rounded up.
            newItemIndex = Mathf.Max(0, (int)(contentOffset.x / _Grid.cellWidth));
          }
          else if (dragDirection == UIScrollView.DragDirection.Right)
          {
            newItemIndex = Mathf.CeilToInt(Mathf.Abs(contentOffset.x) / _Grid.cellWidth);
          }
        }

        // preload any child that became visible
        if (newItemIndex < _DesiredItemCount && newItemIndex != SelectedItemIndex && newItemIndex != _LastItemIndex)
        {
          _LastItemIndex = newItemIndex;

          // With two pooled objects, even indices use child 0 and odd ones child 1.
          Transform newItem = _Grid.GetChild(newItemIndex % 2);
          // reset stale behaviors
          newItem.GetComponent<ReusableScrollViewItem>().PrepareForReuse();

          newItem.localPosition = new Vector3(_Grid.cellWidth * newItemIndex, 0, 0);
          // tell external world to setup this item
          if (ItemNeedsSetupEvent != null)
          {
            ItemNeedsSetupEvent(this, newItemIndex, newItem.GetComponent<ReusableScrollViewItem>());
          }
        }
      };
    }

    // async reload to prompt child and other to correct themselfs
    public void ReloadData(System.Action<ScrollView> completionBlock=null)
    {
      if (NumberOfItemsEvent != null)
      {
        _DesiredItemCount = NumberOfItemsEvent(this);

        int actualItemCount = _Grid.GetChildList().Count;
        bool needToResetCenteredObject = false;

        if (_DesiredItemCount > actualItemCount)
        {
          // Creates only enough to reach two objects, e.g. 5 wanted and 0 present creates 2.
          int newItems = Mathf.Min((int)_DesiredItemCount - actualItemCount, 2 - actualItemCount);
          int nextItemIndex = actualItemCount;

          if (newItems > 0) needToResetCenteredObject = true;

          while (newItems > 0)
          {
            Transform newItem = (Instantiate(ItemPrefab.gameObject) as GameObject).transform;
            newItem.parent = _Grid.gameObject.transform;
            newItem.localPosition = new Vector3(_Grid.cellWidth * nextItemIndex, 0, 0);
            newItem.localRotation = Quaternion.identity;
            newItem.localScale = Vector3.one;
            newItem.gameObject.layer = _Grid.gameObject.layer;
            newItems--;
            nextItemIndex++;
          }
        }
        else if (actualItemCount > _DesiredItemCount)
        {
          for (int i = actualItemCount - (int)_DesiredItemCount; i > 0; i--)
          {
            NGUITools.Destroy(_Grid.GetChild(actualItemCount - 1).gameObject);
            actualItemCount--;
          }
        }

        // setup control objects if they are new
        if (needToResetCenteredObject && ItemNeedsSetupEvent != null)
        {
          // New objects only set up index 0; further items are set up during drags.
          ItemNeedsSetupEvent(this, 0, _Grid.GetChild(0).GetComponent<ReusableScrollViewItem>());
          
          _Grid.repositionNow = true;
          // recenter the center control object
          _Grid.GetComponent<UICenterOnChild>().Recenter();
          GameObject centeredObject = _Grid.GetComponent<UICenterOnChild>().centeredObject;
          
          // negate wrapcontent and force center on the control item
          SelectedItemIndex = Mathf.CeilToInt(centeredObject.transform.localPosition.x / _Grid.cellWidth);
          if (DidScrollToItemEvent != null)
          {
            DidScrollToItemEvent(this, SelectedItemIndex, centeredObject.GetComponent<ReusableScrollViewItem>());
          }
        }

        _ReloadDataCompletionBlock = completionBlock;
        // The completion block runs once, on the reposition requested above (subscribed once however
        // often this runs before it), or at once when none was requested.
        _Grid.onReposition -= HandleReposition;
        if (needToResetCenteredObject && ItemNeedsSetupEvent != null)
        {
          _Grid.onReposition += HandleReposition;
        }
        else
        {
          HandleReposition();
        }
      }
    }
    private void HandleReposition()
    {
      _Grid.onReposition -= HandleReposition;
      if (_ReloadDataCompletionBlock != null)
      {
        _ReloadDataCompletionBlock(this);
      }
    }

    public void ScrollToItemAtIndex(int itemIndex, bool animated = true)
    {
      StartCoroutine(AnimateScrollToItemAtIndex(itemIndex, animated));
    }

    private IEnumerator AnimateScrollToItemAtIndex(int itemIndex, bool animated=true)
    {
      if (!_DraggingInProgress && itemIndex != SelectedItemIndex && !NGUIScrollView.isDragging)
      {
        _DraggingInProgress = true;
        float translationIncrement = 0;
        float translationStep = 0.3f;
        Vector3 translationVector = Vector3.zero;
        float translationAmount = 0;
        // Travel is 3.2 units per item, moved 0.3 per frame when animated or in one step
        // otherwise.
        float translationGoal = 3.2f * Mathf.Abs(SelectedItemIndex - itemIndex);

        _ImmediateMode = !animated;
        _ImmediateIndex = itemIndex;

        // Acts like a press so the drag callbacks run; while immediate mode is on they load
        // _ImmediateIndex directly.
        NGUIScrollView.Press(true);

        while (translationAmount < translationGoal)
        {
          translationIncrement = animated ? Mathf.Min(translationStep, translationGoal - translationAmount) : translationGoal;
          translationAmount += translationIncrement;

          translationVector.x = Mathf.Sign(SelectedItemIndex - itemIndex) * translationIncrement;
          NGUIScrollView.MoveAbsolute(translationVector);
          
          yield return null;
        }
        NGUIScrollView.Press(false);
        
        _DraggingInProgress = false;
        _ImmediateMode = false;
      }
    }
  }
}
