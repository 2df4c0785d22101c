using System;
using System.Threading.Tasks;
using ElectronNET.API;
using Microsoft.AspNetCore.Components;
using Sentry;

namespace Jalveren.Components.AddCloudAccountModal
{
    /// <summary>
    /// Adds a cloud account of Type and saves it as a NetworkDriveData, which
    /// ScanningService.GetNetworkDrives turns into a drive card. Google's accounts sign in in the
    /// browser while AddGoogleDriveModal is open, OneDrive with the device code shown here, Dropbox
    /// with the code its consent page shows, Amazon S3 with an access key and its secret. The
    /// sign-in runs off the render thread; when it gives no account, Google's and OneDrive's modal
    /// closes and the others say so and stay open.
    /// </summary>
    public partial class AddCloudAccountModal
    {
        [Inject] private SettingsService SettingsService { get; set; }

        [Parameter] public NetworkDriveDataType Type { get; set; }
        [Parameter] public EventCallback OnClose { get; set; }
        [Parameter] public EventCallback<NetworkDriveData> OnAddDrive { get; set; }

        private string UserCode { get; set; }
        private string VerificationUri { get; set; }
        private string Code { get; set; }
        private string Login { get; set; }
        private string Password { get; set; }
        private bool IsError { get; set; }

        protected override Task OnInitializedAsync()
        {
            switch (Type)
            {
                case NetworkDriveDataType.GoogleDrive:
                    return SignIn(() => GoogleDriveSystem.Initialize() is { } drive ? Account(drive, drive.DriveFolder) : null);
                case NetworkDriveDataType.Gmail:
                    return SignIn(() => GmailSystem.Initialize() is { } gmail ? Account(gmail, gmail.Folder) : null);
                case NetworkDriveDataType.GooglePhotos:
                    return SignIn(() => GooglePhotosSystem.Initialize() is { } photos ? Account(photos, photos.Folder) : null);
                case NetworkDriveDataType.OneDrive:
                    return SignIn(SignInOneDrive);
                case NetworkDriveDataType.Dropbox:
                    DropboxSystem.StartOAuth2();
                    break;
            }
            return Task.CompletedTask;
        }

        private NetworkDriveData Account(DriveSystem system, string folder) =>
            new NetworkDriveData { Type = Type, Name = system.DriveName, Folder = folder };

        /// <summary>
        /// Blocks until the code shown here is entered on the page opened outside, or the sign-in
        /// fails.
        /// </summary>
        private NetworkDriveData SignInOneDrive()
        {
            var oneDrive = OneDriveSystem.Initialize();
            oneDrive.NotifyAuthData += isStarted =>
            {
                if (isStarted)
                {
                    UserCode = oneDrive.UserCode;
                    VerificationUri = oneDrive.VerificationUri;
                    Electron.Shell.OpenExternalAsync(oneDrive.VerificationUri);
                    InvokeAsync(StateHasChanged);
                }
            };
            oneDrive.GetAccessToken().Wait();
            return oneDrive.UserAccount == null ? null : new NetworkDriveData { Type = Type, Name = "onedrive:" + oneDrive.UserAccount.Username };
        }

        private Task Add()
        {
            if (Type == NetworkDriveDataType.Dropbox)
            {
                return SignIn(() =>
                {
                    var token = DropboxSystem.EndOAuth2(Code);
                    return new NetworkDriveData { Type = Type, Name = DropboxSystem.Initialize(token).DriveName, AuthToken = token };
                });
            }
            return SignIn(() => new NetworkDriveData { Type = Type, Name = AmazonSystem.Initialize(Login, Password).DriveName, Login = Login, Password = Password });
        }

        /// <summary>
        /// The account replaces a saved one of the same type and name, since drives are found by name.
        /// </summary>
        private async Task SignIn(Func<NetworkDriveData> signIn)
        {
            IsError = false;
            NetworkDriveData account = null;
            try
            {
                account = await Task.Run(signIn);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                Console.WriteLine(ex);
            }

            if (account == null)
            {
                IsError = Type == NetworkDriveDataType.Dropbox || Type == NetworkDriveDataType.Amazon;
                if (!IsError)
                {
                    await OnClose.InvokeAsync();
                }
                return;
            }

            SettingsService.Settings.NetworkDrivesData.RemoveAll(drive => drive.Type == account.Type && drive.Name == account.Name);
            SettingsService.Settings.NetworkDrivesData.Add(account);
            SettingsService.SaveSettings(SettingsService.Settings);
            await OnAddDrive.InvokeAsync(account);
            await OnClose.InvokeAsync();
        }
    }
}
