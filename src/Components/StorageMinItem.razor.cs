/*
 * Renders a compact row for a recently scanned entry, which may be a drive, a folder or a network
 * source. It shows an icon and name, optional free and total space, the scan date and the view,
 * rescan and bookmark buttons. Rendering uses two helpers that emit fixed-size blocks of sequence
 * numbers, so each caller reserves a numbered range. OnParametersSet derives the size strings from
 * the entry's DriveInfoData before rendering, and folders skip this because they never show space.
 * Clicks are forwarded to the parent with the whole RecentlyScannedData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Standart.Hash.xxHash;
using Task = System.Threading.Tasks.Task;

namespace Jalveren.Components
{
    public partial class StorageMinItem : ComponentBase
    {
        /// <summary>
        /// Consulted during rendering only, to decide whether the view button appears.
        /// </summary>
        [Inject]
        private ScanningService ScanningService { get; set; }
        
        /// <summary>
        /// Required, with a non-null DriveInfoData. Network entries also need NetworkDriveInfo,
        /// because the render reads it without checks.
        /// </summary>
        [Parameter]
        public RecentlyScannedData RecentlyScannedData { get; set; }
        
        [Parameter]
        public EventCallback<RecentlyScannedData> OnClickStartScanningCallback { get; set; }
        
        [Parameter]
        public EventCallback<RecentlyScannedData> OnClickStartReScanningCallback { get; set; }
        
        [Parameter]
        public EventCallback<RecentlyScannedData> OnClickBookmarkCallback { get; set; }

        [Parameter] public bool BookmarkIsActive { get; set; }
        
        private string TotalSize { get; set; }
        private string FreeSize { get; set; }
        private double PercentUsedDiskSpace { get; set; }

        /// <summary>
        /// Like the larger drive card, the tree is built by hand with constant sequence numbers.
        /// Ranges between calls are left free for what the helpers emit.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var driveData = RecentlyScannedData.DriveInfoData;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "storageMinItem");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "storageInfoContainer");
            // A non-network folder shows the folder icon and its shortened path, and a non-network
            // drive shows the disk icon and drive name. Network entries are handled by type
            // regardless of IsFolder, and show the drive name.
            if (RecentlyScannedData.IsFolder && driveData.DriveInfoType != DriveInfoType.NetworkDrive)
            {
                builder.AddMarkupContent(4, "<img src=\"/icons/folderIconMini.svg\" alt=\"Alternate Text\">\r\n            ");
                // Folders take their name from the shortened RecentlyScannedData.Name, while the
                // other branches use DriveInfoData.Name.
                AddName(builder, 5, GetName(RecentlyScannedData.Name));
            }
            else if (!RecentlyScannedData.IsFolder && driveData.DriveInfoType != DriveInfoType.NetworkDrive)
            {
                // Each branch reserves six numbers: one for the icon and five for AddName. For
                // example, 10 is the icon and 11 to 15 the name, so the next branch starts at 16.
                builder.AddMarkupContent(10, "<img src=\"/icons/diskIconMini.svg\" alt=\"Alternate Text\">\r\n            ");
                AddName(builder, 11, driveData.Name);
            }
            else if (driveData.DriveInfoType == DriveInfoType.NetworkDrive)
            {
                // A network type with no case here renders an empty info container, with neither
                // icon nor name.
                switch (driveData.NetworkDriveInfo.Type)
                {
                    case NetworkDriveDataType.GoogleDrive:
                        builder.AddMarkupContent(16, "<img src=\"/icons/google-drive-icon.png\" alt=\"Alternate Text\">\r\n                ");
                        AddName(builder, 17, driveData.Name);
                        break;
                    case NetworkDriveDataType.NetworkDrive:
                        builder.AddMarkupContent(22, "<img src=\"/icons/network-drive-icon.png\" alt=\"Alternate Text\">\r\n                ");
                        AddName(builder, 23, driveData.Name);
                        break;
                    case NetworkDriveDataType.OneDrive:
                        builder.AddMarkupContent(28, "<img src=\"/icons/one-drive-icon.png\" alt=\"Alternate Text\">\r\n                ");
                        AddName(builder, 29, driveData.Name);
                        break;
                    case NetworkDriveDataType.Gmail:
                        builder.AddMarkupContent(34, "<img src=\"/icons/gmail-icon.png\" alt=\"Alternate Text\">\r\n                ");
                        AddName(builder, 35, driveData.Name);
                        break;
                    case NetworkDriveDataType.GooglePhotos:
                        builder.AddMarkupContent(40, "<img src=\"/icons/google-photos-icon.png\" alt=\"Alternate Text\">\r\n                ");
                        AddName(builder, 41, driveData.Name);
                        break;
                    case NetworkDriveDataType.Dropbox:
                        builder.AddMarkupContent(46, "<img src=\"/icons/dropbox-icon.png\" alt=\"Alternate Text\">\r\n                ");
                        AddName(builder, 47, driveData.Name);
                        break;
                    case NetworkDriveDataType.Amazon:
                        builder.AddMarkupContent(52, "<img src=\"/icons/amazon-icon.png\" alt=\"Alternate Text\">\r\n                ");
                        AddName(builder, 53, driveData.Name);
                        break;
                }
            }
            builder.CloseElement();

            builder.AddMarkupContent(58, "\r\n    ");
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "storageSpace");

            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "storageSpaceInfoContainer");
            // Space is shown only for non-folder entries that are local drives or Google Drive.
            // Other network types show nothing here, and OneDrive is not included.
            if (!RecentlyScannedData.IsFolder)
            {
                if (driveData.DriveInfoType == DriveInfoType.LocalDrive)
                {
                    // AddSpaceInfo uses five numbers, so 63 to 67 and 68 to 72 do not overlap, and
                    // the next free number is 73.
                    AddSpaceInfo(builder, 63);
                }
                else if (driveData.DriveInfoType == DriveInfoType.NetworkDrive
                         && driveData.NetworkDriveInfo.Type == NetworkDriveDataType.GoogleDrive)
                {
                    AddSpaceInfo(builder, 68);
                }
            }
            builder.CloseElement();

            builder.AddMarkupContent(73, "\r\n        ");
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "storageSpaceInfoContainer");
            builder.OpenElement(76, "p");
            builder.AddAttribute(77, "class", "medium12 spaceInfoText");
            // The date is formatted with the current UI culture's date-time conventions, so its
            // text follows the user's locale.
            builder.AddContent(78, RecentlyScannedData.Date.ToString(CultureInfo.CurrentUICulture.DateTimeFormat));
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(79, "\r\n        ");
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "storageActionsContainer");
            // The eye button appears only when a result is kept for the entry (a folder's apart
            // from a drive's at the same path), while rescan is always offered.
            if (ScanningService.ScannedDataDrives.ContainsKey(ScanRunner.Key(driveData, RecentlyScannedData.IsFolder)))
            {
                builder.OpenElement(82, "div");
                builder.AddAttribute(83, "style", "margin-right: 8px");
                builder.OpenComponent<RoundButton.RoundButton>(84);
                builder.AddAttribute(85, "OnClick", EventCallback.Factory.Create(this, StartScan));
                builder.AddAttribute(86, "Type", RoundButton.RoundButton.RoundButtonType.Eye);
                builder.CloseComponent();
                builder.CloseElement();
            }

            // The rescan Play button is always rendered, whether or not a result is kept.
            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "style", "margin-right: 12px");
            builder.OpenComponent<RoundButton.RoundButton>(89);
            builder.AddAttribute(90, "OnClick", EventCallback.Factory.Create(this, StartReScan));
            builder.AddAttribute(91, "Type", RoundButton.RoundButton.RoundButtonType.Play);
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(92, "\r\n            \r\n            ");
            // The bookmark button always comes last in the actions row.
            builder.OpenComponent<StateButton.StateButton>(93);
            builder.AddAttribute(94, "IsActive", BookmarkIsActive);
            builder.AddAttribute(95, "OnClickCallback", EventCallback.Factory.Create(this, OnClickBookmark));
            builder.AddAttribute(96, "Type", StateButton.StateButton.StateButtonType.Bookmark);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Emits a textContainer div wrapping the name paragraph and uses sequence through
        /// sequence+4. Callers must leave those five numbers free.
        /// </summary>
        private static void AddName(RenderTreeBuilder builder, int sequence, string name)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "textContainer");
            builder.OpenElement(sequence + 2, "p");
            builder.AddAttribute(sequence + 3, "class", "medium12 diskName");
            builder.AddContent(sequence + 4, name);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Writes FreeSize, a slash, then TotalSize, so free space comes first. It uses sequence
        /// through sequence+4, and the strings must be set by OnParametersSet beforehand.
        /// </summary>
        private void AddSpaceInfo(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenElement(sequence, "p");
            builder.AddAttribute(sequence + 1, "class", "medium12 spaceInfoText");
            builder.AddContent(sequence + 2, FreeSize);
            builder.AddContent(sequence + 3, " / ");
            builder.AddContent(sequence + 4, TotalSize);
            builder.CloseElement();
        }

        /// <summary>
        /// This runs whenever the parent supplies parameters, so a different RecentlyScannedData
        /// passed to the same instance shows its own sizes. Folders show no sizes, so nothing is
        /// computed for them.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (RecentlyScannedData.IsFolder == false)
            {
                TotalSize = Helper.ByteToStringFormat(RecentlyScannedData.DriveInfoData.TotalSize);
                FreeSize = Helper.ByteToStringFormat(RecentlyScannedData.DriveInfoData.TotalFreeSize);
                // Used space is the total minus free, rounded to a whole percent. For example, 500
                // total with 200 free gives 300 used, or 60.
                var usedDiskSpace = RecentlyScannedData.DriveInfoData.TotalSize - RecentlyScannedData.DriveInfoData.TotalFreeSize;
                PercentUsedDiskSpace = Math.Round(((double)usedDiskSpace / (double)RecentlyScannedData.DriveInfoData.TotalSize) * 100, 0);
            }
        }

        /// <summary>
        /// Viewing and rescanning both hand the parent the whole entry, including IsFolder, so it
        /// can choose the matching result.
        /// </summary>
        private async Task StartScan()
        {
            await OnClickStartScanningCallback.InvokeAsync(RecentlyScannedData); 
        }
        
        private async Task StartReScan()
        {
            await OnClickStartReScanningCallback.InvokeAsync(RecentlyScannedData);
        }

        /// <summary>
        /// Shortens a long folder path to its root and last segment for display.
        /// </summary>
        private string GetName(string path)
        {
            var pathList = new List<string>();
            // The separator follows the host OS, so a path written with the other OS's separator
            // splits into a single part and is returned unchanged.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                pathList = path.Split('\\').ToList();
            }
            else
            {
                pathList = path.Split('/').ToList();
            }

            // Only paths with more than three parts are shortened. For example,
            // C:\Data\Photos\Trips\Summer splits into 5 parts and becomes C:\...\Summer, while
            // C:\Data\Photos has 3 parts and stays as it is.
            if (pathList.Count > 3)
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return $"{pathList[0]}\\...\\{pathList[pathList.Count-1]}";    
                }
                else
                {
                    // An absolute Unix path splits with an empty first element, so index 1 is the
                    // first real directory. For example, /home/data/docs/report becomes
                    // /home/.../report.
                    return $"/{pathList[1]}/.../{pathList[pathList.Count-1]}";
                }
            }
            else
            {
                return path;
            }
        }

        private async Task OnClickBookmark()
        {
            await OnClickBookmarkCallback.InvokeAsync(RecentlyScannedData);
        }
    }
}
