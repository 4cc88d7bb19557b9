/// <summary>
/// One pending push notification, as the profile service reports it.
/// </summary>
public class PushNotification
{
	public string Title;
	public string Message;
	public string DismissButtonText;

	public override string ToString()
	{
		return "PushNotification Title: " + Title + " Message: " + Message + " DismissButtonText: " + DismissButtonText;
	}
}
