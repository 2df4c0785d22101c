/*
 * Wraps the Electron auto-updater. CheckUpdate compares the running version with the one the
 * updater finds and keeps any newer result in UpdateData. DownloadUpdate starts the download
 * without waiting for it, and updater errors appear in an error box.
 */
namespace Jalveren;

using System.Threading.Tasks;
using ElectronNET.API;

public class UpdateData {
	public string CurrentVersion { get; set; }
	public string AvailableVersion { get; set; }
}

public class UpdateService {
	public UpdateData UpdateData;
	public bool IsChecked = false;

	public UpdateService() {
		Electron.AutoUpdater.OnError += (message) => {
			Electron.Dialog.ShowErrorBox("Error", message);
		};
	}

	public async Task<UpdateData> CheckUpdate() {
		string currentVersion = await Electron.App.GetVersionAsync();

		var result = await Electron.AutoUpdater.CheckForUpdatesAndNotifyAsync();
		// Both a missing result and an equal version return null, leaving UpdateData as it was.
		if (result == null) {
			return null;
		}
		string availableVersion = result.UpdateInfo.Version;

		if (currentVersion == availableVersion) {
			return null;
		}

		this.UpdateData = new UpdateData {
			CurrentVersion = currentVersion,
			AvailableVersion = availableVersion
		};
		return this.UpdateData;
	}

	public void DownloadUpdate() {
		_ = Electron.AutoUpdater.DownloadUpdateAsync();
	}
}
