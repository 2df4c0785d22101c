/*
 * Tracks the current theme and whether it follows the operating system, saving both to a user-data
 * file and raising OnChangeTheme whenever a theme is set. At startup and on every native theme
 * update it re-applies the system-theme flag, which, when on, asks Electron for dark colors and
 * picks "dark" or "light".
 */
using ElectronNET.API;
using System;

namespace Jalveren
{
    public class ThemeService
    {
        public delegate void ChangeThemeDelegate(string theme);
        public event ChangeThemeDelegate OnChangeTheme;
        private StringFileRepository<ThemeData> ThemeDataRepository { get; }
        public ThemeData ThemeData { get; }

        public ThemeService()
        {
            ThemeDataRepository = new StringFileRepository<ThemeData>("theme.dat", saveInUserData: true);
            ThemeData = ThemeDataRepository.Load() ?? new ThemeData();
            SetIsSystemTheme(ThemeData.IsSystemTheme);

            Electron.NativeTheme.Updated += () =>
            {
                SetIsSystemTheme(ThemeData.IsSystemTheme);
            };
        }

        public async void SetIsSystemTheme(bool isSystemTheme)
        {
            ThemeData.IsSystemTheme = isSystemTheme;
            ThemeDataRepository.Save(ThemeData);

            var isDark = await Electron.NativeTheme.ShouldUseDarkColorsAsync();
            // The flag is read after the await, so if it was turned off in the meantime, the
            // system colors do not override a manually chosen theme.
            if (!ThemeData.IsSystemTheme)
            {
                return;
            }
            SetTheme(isDark ? "dark" : "light");
        }

        public void SetTheme(string theme)
        {
            ThemeData.Theme = theme;
            ThemeDataRepository.Save(ThemeData);
            OnChangeTheme?.Invoke(theme);
        }
    }
}
