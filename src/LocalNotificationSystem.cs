/// <summary>
/// Abstract contract for notification backends: permission prompt, clearing, and delayed
/// scheduling.
/// </summary>
public abstract class LocalNotificationSystem
{
	public abstract void ShowPermissionWindow();
	public abstract void ClearNotifications();
	public abstract void ScheduleLocalNotification(string message, int seconds);
}
