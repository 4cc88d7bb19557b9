/*
 * Binds one list cell to a game log file. The button starts playback of that file, and DeleteLog
 * hands the same name to a native function.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System.Text;

public class GameLogButton : MonoBehaviour 
{
	public UILabel _LogName;
	public UIButton _PlayButton;
	
	private string _Filename;
	
	public void SetLogData(string Filename)
	{
		_Filename = Filename;
		_LogName.text = Filename;
		// Clearing first means a cell reused through SetLogData keeps a single handler, bound to
		// the newest file.
		_PlayButton.onClick.Clear();
		_PlayButton.onClick.Add(new EventDelegate(this, "HandleButtonPressed"));
	}
	
	//Delegate from the game log list.
	public void HandleButtonPressed(GameObject cellElement)
	{
		DAS.Info("GameLogButton","Button pressed for "+_Filename);
		GameServiceDataSender.SendStartPlaybackGame(new StringBuilder(_Filename));
	}
	
	public void DeleteLog()
	{
		NativeMetaGameDeleteGameLog(new StringBuilder(_Filename));
	}
	
	[DllImport("rushhour")]
	private static extern void NativeMetaGameDeleteGameLog(StringBuilder sb);
}
