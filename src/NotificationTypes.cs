namespace Jalveren
{
    /// <summary>
    /// Notification Types.
    /// </summary>
    public enum NotificationTypes
    {
        /// <summary>
        /// Severity of a notification, ordered from Success at 0 to Error at 2.
        /// </summary>
        Success = 0,
        Warning = 1,
        Error = 2
    }
}
