using System.Collections.Generic;
using System.Timers;

namespace Jalveren
{
  public class Notification
  {
    public NotificationTypes Type { get; set; }
    public string Text { get; set; }
  }

  /// <summary>
  /// Static, so every component shares one notification list. The list is never changed in place:
  /// each add or removal sets a new one under a lock, so a render can go through the list it took
  /// while a timer thread removes an item.
  /// </summary>
  public static class NotificationService
  {
    public delegate void UpdateNotificationsDelegate();
    public static List<Notification> Notifications { get; set; }

    public static event UpdateNotificationsDelegate OnUpdateNotifications;

    private static object locker = new object();

    static NotificationService()
    {
      Notifications = new List<Notification>();
    }

    public static void Add(NotificationTypes type, string text)
    {
      var notification = new Notification
      {
        Type = type,
        Text = text
      };

      lock (locker) Notifications = new List<Notification>(Notifications) { notification };
      OnUpdateNotifications?.Invoke();

      // Each notification removes itself after 5 seconds; AutoReset false makes the timer fire
      // once, and it disposes itself after removing.
      var timer = new Timer(5000);
      timer.AutoReset = false;
      timer.Elapsed += (sender, args) =>
      {
        // Runs on a timer thread, so listeners must marshal back to the UI themselves.
        lock (locker) Notifications = Notifications.FindAll(item => item != notification);
        OnUpdateNotifications?.Invoke();
        timer.Dispose();
      };
      timer.Start();
    }
  }
}
