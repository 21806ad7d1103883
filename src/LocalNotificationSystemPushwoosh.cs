/*
 * Adapts the Pushwoosh plugin to the LocalNotificationSystem interface: the constructor sets the
 * application code, scheduling forwards a message and a delay in seconds, clearing empties the
 * notification center, and the permission request does nothing.
 */
using UnityEngine;
using System;

public class LocalNotificationSystemPushwoosh : LocalNotificationSystem
{
  public LocalNotificationSystemPushwoosh() : base()
  {
    Pushwoosh.ApplicationCode = "PUSHWOOSH_APP_CODE";
  }

  public override void ShowPermissionWindow()
  {
  }

  public override void ScheduleLocalNotification(string message, int seconds)
  {
    var id = Pushwoosh.Instance.ScheduleLocalNotification(message, seconds);
    // Local clock time, used only for the log line.
    var date = DateTime.Now.AddSeconds(seconds);

    PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, "==> PushWoosh Notification ID: "+id+" time: "+date+" message: "+message);
  }

  public override void ClearNotifications()
  {
    PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, "==> PushWoosh Clear all Notification");
    ((Pushwoosh)Pushwoosh.Instance).ClearNotificationCenter();
  }
}
