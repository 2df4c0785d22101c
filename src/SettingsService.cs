/*
 * Loads the stored settings once at construction, falling back to defaults when Load gives null,
 * and writes settings back through the same user-data repository.
 */
namespace Jalveren
{
    public class SettingsService
    {
        private StringFileRepository<SettingsData> SettingsDataRepository { get; set; }
        public SettingsData Settings { get; set; }

        public SettingsService()
        {
            SettingsDataRepository = new StringFileRepository<SettingsData>("settings.dat", saveInUserData: true);
            Settings = SettingsDataRepository.Load() ?? new SettingsData();
        }

        /// <summary>
        /// This saves the given object but does not replace Settings, so pass Settings itself to
        /// keep memory and file in step.
        /// </summary>
        public void SaveSettings(SettingsData settings)
        {
            SettingsDataRepository.Save(settings);
        }
    }
}
