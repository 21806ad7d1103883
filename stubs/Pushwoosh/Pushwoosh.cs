// Stand-in for the Pushwoosh SDK's Pushwoosh class (push and local notifications): sends and shows nothing; keeps
// the scheduled local notifications in a list readable by tests.
using System;
using System.Collections.Generic;

public class Pushwoosh
{
    public class LocalNotification
    {
        public int Id;
        public string Message;
        public int Seconds;
        public DateTime DueUtc;
    }

    private static Pushwoosh s_instance;

    public static string ApplicationCode { get; set; }

    public static Pushwoosh Instance
    {
        get { return s_instance ?? (s_instance = new Pushwoosh()); }
    }

    private readonly List<LocalNotification> m_scheduled = new List<LocalNotification>();
    private int m_lastId;

    public List<LocalNotification> ScheduledLocalNotifications
    {
        get { return new List<LocalNotification>(m_scheduled); }
    }

    // Returns the id given to the notification.
    public int ScheduleLocalNotification(string message, int seconds)
    {
        var n = new LocalNotification { Id = ++m_lastId, Message = message, Seconds = seconds, DueUtc = DateTime.UtcNow.AddSeconds(seconds) };
        m_scheduled.Add(n);
        return n.Id;
    }

    // Removes every local notification, shown or still pending.
    public void ClearNotificationCenter()
    {
        m_scheduled.Clear();
    }

    public static void Reset()
    {
        s_instance = null;
        ApplicationCode = null;
    }
}
