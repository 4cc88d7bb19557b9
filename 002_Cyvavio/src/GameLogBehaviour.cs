/*
 * Lists game logs kept by the native rushhour library, newest first, with one GameLogButton per
 * log, and offers a two-step delete-all. WillTransitionIn fetches the names through the native
 * count and name calls, looks up each log's date, sorts the names, creates the buttons and wires
 * the delete and confirm buttons. Delete toggles a confirmation state, and Confirm asks each
 * button to delete its log before destroying it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

public class GameLogBehaviour : Cyvavio.BaseBehaviour
{
	public GameObject _logButtonBar;
	public UIGrid _logGrid;
	public UIButton _deleteButton;
	public UIButton _confirmButton;
	public UILabel _deleteLabel;

	private List<string> _logNames;
	private string _originalDeleteText;
	private List<GameLogButton> _logButtons;

	[DllImport("rushhour")]
	private static extern uint NativeMetaGameGetNumGameLogs();
	
	[DllImport("rushhour")]
	private static extern ulong NativeMetaGameGetGameLogDate(System.Text.StringBuilder sb);
	
	[DllImport("rushhour")]
	private static extern uint NativeMetaGameGetGameLogNames(
		[Out] System.IntPtr[] sb, uint arraySize, uint stringSize);
	/// <summary>
	/// Adapts the managed StringBuilder array to the IntPtr buffer form that the native call fills,
	/// through StringBuilderArray.Call.
	/// </summary>
	private static uint NativeMetaGameGetGameLogNames(System.Text.StringBuilder[] sb, uint arraySize, uint stringSize)
	{
		return StringBuilderArray.Call(sb, stringSize, buffers => NativeMetaGameGetGameLogNames(buffers, arraySize, stringSize));
	}

	static void GetGameLogNames(ref List<string> logNames)
	{

		logNames.Clear();
		
		// Every builder gets capacity 64, and that capacity is passed as the per-name size, so 3
		// logs mean 3 buffers of 64 characters.
		var stringBuilders = new System.Text.StringBuilder[NativeMetaGameGetNumGameLogs()];
		for (int i = 0; i < stringBuilders.Length; ++i)
		{
			stringBuilders[i] = new System.Text.StringBuilder(64);
		}

		// With no logs the array is empty and stringBuilders[0] would throw, so the native fetch
		// is skipped and the list stays empty.
		if (stringBuilders.Length > 0)
		{
			uint actualCount = NativeMetaGameGetGameLogNames(stringBuilders, (uint)stringBuilders.Length, (uint)stringBuilders[0].Capacity);
			// The count returned by the native call, not the array length, decides how many names
			// are kept.
			for (int i = 0; i < actualCount; ++i)
			{
				logNames.Add(stringBuilders[i].ToString());
			}
		}
	}

	protected override void WillTransitionIn()
	{
		DAS.Info("GameLogBehaviour", "Log screen started");
		
		base.WillTransitionIn();
		
		_logNames = new List<string>();
		_logButtons  = new List<GameLogButton>();
		GetGameLogNames(ref _logNames);

		// Names serve as dictionary keys, so two logs with the same name would make Add throw
		// ArgumentException. The sort compares y to x, giving descending dates: dates 9 and 5 put
		// the log dated 9 first.
		var logDates = new Dictionary<string, ulong>();
		_logNames.ForEach((name) => 
		   {
			   // Each date is fetched once here, so the sort comparator only does dictionary
			   // lookups.
			   logDates.Add(name, NativeMetaGameGetGameLogDate(new System.Text.StringBuilder(name)));
		   }
		);
		// sort newest first
		_logNames.Sort((x, y) => logDates[y].CompareTo(logDates[x]));
		
		
		_logNames.ForEach((name) =>
		{
			GameObject logButtonObj = NGUITools.AddChild(_logGrid.gameObject, _logButtonBar);
			logButtonObj.transform.parent = _logGrid.gameObject.transform;
			var logButton = logButtonObj.GetComponent<GameLogButton>();
			logButton.SetLogData(name);
			_logButtons.Add(logButton);
		});


		// Clearing before adding keeps repeated transitions from stacking a second handler on each
		// button.
		_deleteButton.onClick.Clear();
		_confirmButton.onClick.Clear();
		
		_deleteButton.onClick.Add(new EventDelegate(this, "OnDeleteButtonPressed"));
		_confirmButton.onClick.Add(new EventDelegate(this, "OnConfirmButtonPressed"));
		// The screen starts outside the confirmation state.
		_confirmButton.gameObject.SetActive(false);
		
		// Captured from the label as authored so the delete button can switch back from Cancel.
		_originalDeleteText = _deleteLabel.text;
		
		DeviceBackButtonIgnore = false;
		
		DAS.Info("GameLogBehaviour", "Log screen finished initializing");
	}

	public void OnDeleteButtonPressed()
	{
		// The confirm button's visibility is the only record of whether a deletion is pending.
		if (_confirmButton.gameObject.activeSelf)
		{
			_confirmButton.gameObject.SetActive(false);
			_deleteLabel.text = _originalDeleteText;
		}
		else
		{
			_confirmButton.gameObject.SetActive(true);
			_deleteLabel.text = "Cancel";	
		}
	}

	public void OnConfirmButtonPressed()
	{
		// Deletes every listed log, not a selection, and clears _logButtons so a second confirm
		// finds nothing to delete.
		foreach (var logButton in _logButtons)
		{
			logButton.DeleteLog();
			NGUITools.Destroy(logButton.gameObject);
		}
		_logButtons.Clear();
		
		_confirmButton.gameObject.SetActive(false);
		_deleteLabel.text = _originalDeleteText;
	}

	public virtual void OnBackButtonPressed()
	{
		PopScene(null, null);
	}

}
