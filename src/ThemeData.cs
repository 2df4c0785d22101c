namespace Jalveren
{
    /// <summary>
    /// The chosen theme ("dark" or "light"), stored in theme.dat; by default it follows the system.
    /// </summary>
    public class ThemeData
    {
        public string Theme { get; set; } = "dark";
        public bool IsSystemTheme { get; set; } = true;
    }
}
