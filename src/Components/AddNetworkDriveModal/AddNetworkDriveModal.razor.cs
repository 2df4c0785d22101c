/*
 * A two-step dialog for adding or editing a network drive. AddDrive validates the address and
 * credentials, normalizes the address for the current OS and first tries to register it directly
 * through SimplifiedAddDrive. If that fails, it runs a platform share-listing command through
 * Helper.Bash, parses the share names into NamesFolders and switches to the disk-selection step.
 * SelectDisk then appends the chosen share and retries registration. NetworkDriveData is built by
 * AddDrive and must exist before SelectDisk is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using System.Runtime.InteropServices;

namespace Jalveren.Components.AddNetworkDriveModal
{
    public partial class AddNetworkDriveModal
    {
        [Inject] private SettingsService SettingsService { get; set; }
        [Inject] private ScanningService ScanningService { get; set; }

        [Parameter] public bool IsOpen { get; set; }
        [Parameter] public bool IsActiveError { get; set; }
        [Parameter] public DriveInfoData EditableDrive { get; set; }
        [Parameter] public EventCallback OnClose { get; set; }
        [Parameter] public EventCallback<NetworkDriveData> OnAddDrive { get; set; }

        private string NetworkDriveAddress { get; set; }
        private string Login { get; set; }
        private string Password { get; set; }

        /// <summary>
        /// Raised when validation, share listing or registration fails; AddDrive and OnCloseModal
        /// reset it.
        /// </summary>
        bool isError = false;
        NetworkDriveData NetworkDriveData { get; set; }
        /// <summary>
        /// The dialog starts on the credentials step and moves to DiskSelection only after a share
        /// list has been parsed.
        /// </summary>
        private Step CurrentStep = Step.Credentials;
        /// <summary>
        /// Share names shown on the disk-selection step, rebuilt from scratch on each successful
        /// listing.
        /// </summary>
        private List<string> NamesFolders = new List<string>();

        private enum Step
        {
            Credentials = 1,
            DiskSelection
        }

        /// <summary>
        /// When editing, the inputs are prefilled from the existing drive so it can be resubmitted
        /// unchanged.
        /// </summary>
        protected override void OnInitialized()
        {
            if (EditableDrive != null)
            {
                NetworkDriveAddress = EditableDrive.NetworkDriveInfo.NetworkDriveAddress;
                Login = EditableDrive.NetworkDriveInfo.Login;
                Password = EditableDrive.NetworkDriveInfo.Password;
            }
        }

        private void AddDrive()
        {
            IsActiveError = false;
            // The address is required, and login and password must be both filled or both empty.
            // Because && binds tighter than ||, the inner test means (login without password) or
            // (password without login).
            if (string.IsNullOrEmpty(NetworkDriveAddress) ||
 (!string.IsNullOrEmpty(Login) && string.IsNullOrEmpty(Password) ||
 string.IsNullOrEmpty(Login) && !string.IsNullOrEmpty(Password)))
            {
                isError = true;
                return;
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                if (!NetworkDriveAddress.StartsWith("\\\\"))
                    NetworkDriveAddress = "\\\\" + NetworkDriveAddress;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                NetworkDriveAddress = NetworkDriveAddress.Replace("smb://", "");
            }

            isError = false;

            NetworkDriveData = new NetworkDriveData()
            {
                NetworkDriveAddress = NetworkDriveAddress,
                Name = NetworkDriveAddress,
                Login = Login,
                Password = Password,
                Type = NetworkDriveDataType.NetworkDrive
            };

            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                if (NetworkDriveData.Login != null && NetworkDriveData.Password != null)
                {
                    // Each credential is passed through printf '%q' so later shell commands get a
                    // shell-escaped form; the trailing newline from echo is stripped afterwards.
                    string loginEscaping = Helper.Bash("echo $(printf '%q' $'" + EscapeForAnsiCQuote(NetworkDriveData.Login) + "')");
                    string passwordEscaping = NetworkDriveData.Password = Helper.Bash("echo $(printf '%q' $'" + EscapeForAnsiCQuote(NetworkDriveData.Password) + "')");
                    NetworkDriveData.Login = loginEscaping.Replace(Environment.NewLine, "");
                    NetworkDriveData.Password = passwordEscaping.Replace(Environment.NewLine, "");
                }

                // A full share address may register directly; only when that fails does the
                // share-listing step run.
                if (SimplifiedAddDrive(NetworkDriveData))
                    return;

                // The listing is expected to carry two header lines and three trailing lines; with
                // 10 lines, indexes 2 to 6 give five share names, each taken as the text before
                // the first space.
                List<string> diskInfoLines = Helper.Bash("smbutil view //" + NetworkDriveData.Login + ":" + NetworkDriveData.Password + "@" + QuoteForShell(NetworkDriveData.NetworkDriveAddress)).Split('\n').ToList();
                if (diskInfoLines == null || diskInfoLines.Count <= 2)
                {
                    isError = true;
                    return;
                }
                NamesFolders = new List<string>();
                for (int i = 2; i < diskInfoLines.Count - 3; i++)
                {
                    NamesFolders.Add(diskInfoLines[i].Split(' ')[0]);
                }
                CurrentStep = Step.DiskSelection;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                if (!SimplifiedAddDrive(NetworkDriveData))
                {
                    // The address is wrapped in double quotes in the net view command, so an
                    // embedded quote would break that quoting and is rejected.
                    if (NetworkDriveData.NetworkDriveAddress.Contains('"'))
                    {
                        isError = true;
                        return;
                    }
                    List<string> diskInfoLines = Helper.Bash("net view \"" + NetworkDriveData.NetworkDriveAddress + "\"").Split("\r\n").ToList();
                    if (diskInfoLines == null || diskInfoLines.Count <= 6)
                    {
                        isError = true;
                        return;
                    }
                    NamesFolders = new List<string>();
                    // Share rows start after seven header lines and exclude the last three; with
                    // 12 lines only indexes 7 and 8 are read.
                    for (int i = 7; i < diskInfoLines.Count - 3; i++)
                    {
                        NamesFolders.Add(diskInfoLines[i].Split(' ')[0]);
                    }
                    CurrentStep = Step.DiskSelection;
                }
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                if (NetworkDriveData.Login != null && NetworkDriveData.Password != null)
                {
                    string loginEscaping = Helper.Bash("echo $(printf '%q' $'" + EscapeForAnsiCQuote(NetworkDriveData.Login) + "')");
                    string passwordEscaping = NetworkDriveData.Password = Helper.Bash("echo $(printf '%q' $'" + EscapeForAnsiCQuote(NetworkDriveData.Password) + "')");
                    NetworkDriveData.Login = loginEscaping.Replace(Environment.NewLine, "");
                    NetworkDriveData.Password = passwordEscaping.Replace(Environment.NewLine, "");
                }
                // When either credential is still missing, fixed default credentials are filled in
                // before the share listing.
                if (NetworkDriveData.Login == null || NetworkDriveData.Password == null)
                {
                    NetworkDriveData.Login = "Admin";
                    NetworkDriveData.Password = "123";
                }
                if (SimplifiedAddDrive(NetworkDriveData))
                    return;

                var startInfoFormat = "smbclient -L {0} --user {1}%{2}";
                List<string> diskInfoLines = Helper.Bash(String.Format(startInfoFormat, QuoteForShell(NetworkDriveData.NetworkDriveAddress), NetworkDriveData.Login, NetworkDriveData.Password)).Split("\n").ToList();
                if (diskInfoLines == null || diskInfoLines.Count <= 4)
                {
                    isError = true;
                    return;
                }
                NamesFolders = new List<string>();
                // Only rows mentioning "Disk" are kept, and names containing "$" are skipped; the
                // share name is the first space-separated token.
                foreach (string diskInfo in diskInfoLines)
                {
                    if (diskInfo.Contains("Disk") && !diskInfo.Contains("$"))
                    {
                        NamesFolders.Add(diskInfo.Split(' ')[0].Trim());
                    }
                }
                CurrentStep = Step.DiskSelection;
            }
        }

        /// <summary>
        /// Prepares text for a bash $'...' literal: backslashes are doubled and single quotes
        /// become \', so "it's" becomes "it\'s".
        /// </summary>
        private static string EscapeForAnsiCQuote(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Wraps text in single quotes and rewrites each inner quote as '\'' so the shell reads it
        /// literally; "a'b" becomes 'a'\''b'.
        /// </summary>
        private static string QuoteForShell(string value)
        {
            return "'" + value.Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Appends the chosen share to both the address and the display name using the OS path
        /// separator, for example "\\host" plus "docs" gives "\\host\docs" on Windows.
        /// </summary>
        private void SelectDisk(string diskName)
        {
            var prevNetworkAddress = NetworkDriveData.NetworkDriveAddress;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                NetworkDriveData.NetworkDriveAddress += "/" + diskName;
                NetworkDriveData.Name += "/" + diskName;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                NetworkDriveData.NetworkDriveAddress += "\\" + diskName;
                NetworkDriveData.Name += "\\" + diskName;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                NetworkDriveData.NetworkDriveAddress += "/" + diskName;
                NetworkDriveData.Name += "/" + diskName;
            }
            // On failure both the address and Name are restored to the previous address, so the
            // user can pick another share without repeated suffixes.
            if (!SimplifiedAddDrive(NetworkDriveData))
            {
                isError = true;
                NetworkDriveData.NetworkDriveAddress = prevNetworkAddress;
                NetworkDriveData.Name = prevNetworkAddress;
            }
        }

        /// <summary>
        /// Returns false without side effects when ScanningService rejects the drive. On success it
        /// updates the stored drive list, notifies the parent with the drive and asks it to close
        /// the dialog.
        /// </summary>
        private bool SimplifiedAddDrive(NetworkDriveData networkDriveData)
        {
            bool isValidDrive = ScanningService.InitNetworkDrive(networkDriveData);
            if (isValidDrive)
            {
                if (EditableDrive != null)
                {
                    // When editing, the original entry is removed first so the edited drive
                    // replaces it rather than sitting beside it.
                    SettingsService.Settings.NetworkDrivesData.Remove(EditableDrive.NetworkDriveInfo);
                    SettingsService.SaveSettings(SettingsService.Settings);
                }

                // Any stored drive with the same address is dropped, so each address appears at
                // most once after the Add.
                var sameDisks = SettingsService.Settings.NetworkDrivesData.FirstOrDefault(item => item.NetworkDriveAddress == networkDriveData.NetworkDriveAddress);
                if (sameDisks != null)
                {
                    SettingsService.Settings.NetworkDrivesData.Remove(sameDisks);
                    SettingsService.SaveSettings(SettingsService.Settings);
                }
                SettingsService.Settings.NetworkDrivesData.Add(networkDriveData);
                SettingsService.SaveSettings(SettingsService.Settings);
                OnAddDrive.InvokeAsync(networkDriveData);
                OnClose.InvokeAsync(null);
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clears the entered address and credentials and the error flag before notifying the
        /// parent.
        /// </summary>
        private void OnCloseModal()
        {
            NetworkDriveAddress = "";
            Login = "";
            Password = "";
            isError = false;
            OnClose.InvokeAsync(null);
        }
    }
}
