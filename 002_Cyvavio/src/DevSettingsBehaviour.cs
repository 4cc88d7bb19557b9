/*
 * Builds a developer menu of labelled buttons at runtime and routes each press to a scene push, a
 * service call or a deliberate crash. WillTransitionIn shows the app version and caches the UIGrid
 * from GridObject. DidTransitionIn then clones ButtonPrefab under that grid once per entry and
 * repositions it, so the grid must be cached before any button is added. Each Add method pairs
 * with a handler that NGUI invokes by method name. The crash handlers either raise a managed
 * NullReferenceException or call into the native rushhour library.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class DevSettingsBehaviour : Cyvavio.BaseBehaviour
{	
	/// <summary>
	/// Template cloned for every menu entry; it must carry a DevSettingsButton component with
	/// SettingsButton and ButtonLabel assigned, or each Add method throws when it wires the click.
	/// </summary>
	public GameObject ButtonPrefab;
	public UILabel VersionLabel;
	public GameObject GridObject;
	/// <summary>
	/// Cached in WillTransitionIn and used by AddCarPool and DidTransitionIn; it stays null until
	/// WillTransitionIn has run.
	/// </summary>
	private UIGrid Grid;

	/// <summary>
	/// Native entry points in the rushhour library, reached only through crashCPlusPlus and
	/// crashJava below.
	/// </summary>
	[DllImport("rushhour")]
	private static extern void NativeUnityComponentCrashCPlusPlus();
	
	[DllImport("rushhour")]
	private static extern void NativeUnityComponentCrashJava();

	protected override void WillTransitionIn()
	{
		base.WillTransitionIn();
		VersionLabel.text = GetAppVersionName();
		DeviceBackButtonIgnore = false;
		Grid = GridObject.GetComponent<UIGrid>();
	}

	protected override void DidTransitionIn()
	{
		base.DidTransitionIn();
		// Each Add call appends one child under GridObject, and the Reposition after the last call
		// lays all of them out at once.
		AddCarPool();
		AddCrashNull();
		AddCrashJava();
		AddCrashCplusPlus();
		AddGameLog();
		AddEnableDAS();
		AddDisableDAS();
		AddUnLockCorax();
		AddLockCorax();
		AddDevStars();
		AddCommanderAudio();
		Grid.Reposition();
	}

	private void AddCarPool()
	{
		GameObject buttonObj = NGUITools.AddChild(GridObject, ButtonPrefab);
		// Only this first entry repositions right away; the remaining buttons are placed by the
		// Reposition at the end of DidTransitionIn.
		Grid.Reposition();
		DevSettingsButton button = buttonObj.GetComponent<DevSettingsButton>();
		// EventDelegate binds the handler by its name as a string, so renaming a Pressed method
		// without updating this string breaks the click with no compile error.
		button.SettingsButton.onClick.Add(new EventDelegate(this, "CarPoolButtonPressed"));
		button.ButtonLabel.text = "Car Pool";
	}

	private void CarPoolButtonPressed()
	{
		PushScene("CarPoolScene", null);
	}

	private void AddCrashNull()
	{
		GameObject buttonObj = NGUITools.AddChild(GridObject, ButtonPrefab);
		DevSettingsButton button = buttonObj.GetComponent<DevSettingsButton>();
		button.SettingsButton.onClick.Add(new EventDelegate(this, "CrashNullPressed"));
		button.ButtonLabel.text = "Crash Null";
	}

	private void CrashNullPressed()
	{
		CrashNullReferenceException();
	}
	
	private void AddCrashCplusPlus()
	{
		GameObject buttonObj = NGUITools.AddChild(GridObject, ButtonPrefab);
		DevSettingsButton button = buttonObj.GetComponent<DevSettingsButton>();
		button.SettingsButton.onClick.Add(new EventDelegate(this, "CrashCplusPlusPressed"));
		button.ButtonLabel.text = "Crash C++";
	}

	private void CrashCplusPlusPressed()
	{
		crashCPlusPlus();
	}
	
	private void AddCrashJava()
	{
		GameObject buttonObj = NGUITools.AddChild(GridObject, ButtonPrefab);
		DevSettingsButton button = buttonObj.GetComponent<DevSettingsButton>();
		button.SettingsButton.onClick.Add(new EventDelegate(this, "CrashJavaPressed"));
		button.ButtonLabel.text = "Crash Java";
	}

	private void CrashJavaPressed()
	{
		crashJava();
	}

	private void AddGameLog()
	{
		GameObject buttonObj = NGUITools.AddChild(GridObject, ButtonPrefab);
		DevSettingsButton button = buttonObj.GetComponent<DevSettingsButton>();
		button.SettingsButton.onClick.Add(new EventDelegate(this, "GameLogPressed"));
		button.ButtonLabel.text = "Game Log";
	}

	private void GameLogPressed()
	{
		PushScene("GameLogScene", null);
	}

	
	private void AddCommanderAudio()
	{
		GameObject buttonObj = NGUITools.AddChild(GridObject, ButtonPrefab);
		DevSettingsButton button = buttonObj.GetComponent<DevSettingsButton>();
		button.SettingsButton.onClick.Add(new EventDelegate(this, "CommanderAudioPressed"));
		button.ButtonLabel.text = "Commander Audio";
	}

	private void CommanderAudioPressed()
	{
		PushScene("DevCommanderAudioScene", null);
	}
	
	private void AddEnableDAS()
	{
		GameObject buttonObj = NGUITools.AddChild(GridObject, ButtonPrefab);
		DevSettingsButton button = buttonObj.GetComponent<DevSettingsButton>();
		button.SettingsButton.onClick.Add(new EventDelegate(this, "EnableDASPressed"));
		button.ButtonLabel.text = "Enable DAS";
	}

	private void EnableDASPressed()
	{
		// Enabling and disabling both pass the same kUseProdAppKey flag.
		DAS.EnableNetwork(DAS.InitNetworkFlags.kUseProdAppKey);
	}
	
	private void AddDisableDAS()
	{
		GameObject buttonObj = NGUITools.AddChild(GridObject, ButtonPrefab);
		DevSettingsButton button = buttonObj.GetComponent<DevSettingsButton>();
		button.SettingsButton.onClick.Add(new EventDelegate(this, "DisableDASPressed"));
		button.ButtonLabel.text = "Disable DAS";
	}

	private void DisableDASPressed()
	{
		DAS.DisableNetwork(DAS.InitNetworkFlags.kUseProdAppKey);
	}

	private void AddLockCorax()
	{
		GameObject buttonObj = NGUITools.AddChild(GridObject, ButtonPrefab);
		DevSettingsButton button = buttonObj.GetComponent<DevSettingsButton>();
		button.SettingsButton.onClick.Add(new EventDelegate(this, "LockCoraxPressed"));
		button.ButtonLabel.text = "Lock Corax";
	}

	private void LockCoraxPressed()
	{
		ProfileServiceDataSender.LockCoraxOverride();
	}

	private void AddUnLockCorax()
	{
		GameObject buttonObj = NGUITools.AddChild(GridObject, ButtonPrefab);
		DevSettingsButton button = buttonObj.GetComponent<DevSettingsButton>();
		button.SettingsButton.onClick.Add(new EventDelegate(this, "UnlockCoraxPressed"));
		button.ButtonLabel.text = "Unlock Corax";
	}

	private void UnlockCoraxPressed()
	{
		ProfileServiceDataSender.UnlockCoraxOverride();
	}

	private void AddDevStars()
	{
		GameObject buttonObj = NGUITools.AddChild(GridObject, ButtonPrefab);
		DevSettingsButton button = buttonObj.GetComponent<DevSettingsButton>();
		button.SettingsButton.onClick.Add(new EventDelegate(this, "DevStarsPressed"));
		button.ButtonLabel.text = "Stars";
	}

	private void DevStarsPressed()
	{
		PushScene("DevCommanderStarsScene", null);
	}
	
	private Rect GetRect(float x, float y, float width, float height)
	{
		float buttonRatio = 0.5f;
		return new Rect(x * buttonRatio, y * buttonRatio, width * buttonRatio, height * buttonRatio);
	}
	
	protected string GetAppVersionName()
	{
		// Read on every WillTransitionIn, so the label shows the version of the running build.
		return Cyvavio.Bridge.ApplicationServices.GetAppDisplayVersion();
	}

	private void CrashNullReferenceException()
	{
		// The null string is dereferenced on purpose so the button raises a
		// NullReferenceException; the assignment only gives the call a place to go.
		string s = null;
		s = s.ToLower();
	}

	private void crashCPlusPlus()
	{
		// The managed side only forwards the press; whatever happens next is decided inside the
		// native library.
		NativeUnityComponentCrashCPlusPlus();
	}

	private void crashJava()
	{
		NativeUnityComponentCrashJava();
	}
}
