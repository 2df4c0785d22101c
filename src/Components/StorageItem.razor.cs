/*
 * Renders one drive as a card with an icon, name, type label, optional space bar and action
 * buttons, and turns button clicks into parent callbacks. The drive-kind branches on
 * DriveInfoType, and for network drives on NetworkDriveInfo.Type, pick the icon, the type text,
 * whether space is shown and which edit and trash buttons appear. The size strings and used
 * percentage come from Drive whenever parameters arrive, so the render always reads values derived
 * from the current Drive. Whether ScanningService already holds a result for Drive.Path decides
 * between a single scan button and a view-result plus rescan pair.
 */
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Threading.Tasks;
using Jalveren.Components.RoundButton;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Jalveren.Components
{
    public partial class StorageItem: ComponentBase
    {
        /// <summary>
        /// Read only while rendering, to test whether a scan result is kept under this drive's
        /// path.
        /// </summary>
        [Inject]
        private ScanningService ScanningService { get; set; }

        /// <summary>
        /// Required. Rendering reads DriveInfo for local drives and NetworkDriveInfo for network
        /// drives, so the field matching DriveInfoType must be filled.
        /// </summary>
        [Parameter]
        public DriveInfoData Drive { get; set; }

        [Parameter]
        public EventCallback<DriveInfoData> OnClickStartScanningCallback { get; set; }
        
        [Parameter]
        public EventCallback<DriveInfoData> OnClickStartReScanningCallback { get; set; }
        
        /// <summary>
        /// Receives a new RecentlyScannedData built in OnClickBookmark, not the Drive object
        /// itself.
        /// </summary>
        [Parameter]
        public EventCallback<RecentlyScannedData> OnClickBookmarkCallback { get; set; }
        
        [Parameter]
        public EventCallback<DriveInfoData> OnClickTrashCallback { get; set; }
        
        [Parameter]
        public EventCallback<DriveInfoData> OnClickEditCallback { get; set; }
        
        /// <summary>
        /// Passed straight to the bookmark StateButton's IsActive. This component never changes it,
        /// so the parent must update it after handling the bookmark callback.
        /// </summary>
        [Parameter] 
        public bool BookmarkIsActive { get; set; }

        /// <summary>
        /// These three values are filled from Drive in OnInitialized, which also runs on every
        /// parameter set, before each render that uses them.
        /// </summary>
        private string TotalSize { get; set; }
        private string FreeSize { get; set; }
        private double PercentUsedDiskSpace { get; set; }

        /// <summary>
        /// The render tree is built by hand. Each builder call has a constant sequence number
        /// unique to its call site, and the diffing matches elements across renders by these
        /// numbers. New calls need unused numbers, and the same number must not sit in two branches
        /// with different content.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "storageItem");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "storageInfoContainer");
            // Exactly one icon is chosen per drive kind. A network type with no case below adds no
            // icon at all.
            if (Drive.DriveInfoType == DriveInfoType.LocalDrive)
            {
                builder.AddMarkupContent(4, "<img src=\"/icons/diskIcon.png\" alt=\"Alternate Text\">");
            }
            else if (Drive.DriveInfoType == DriveInfoType.NetworkDrive)
            {
                switch (Drive.NetworkDriveInfo.Type)
                {
                    case NetworkDriveDataType.NetworkDrive:
                        builder.AddMarkupContent(5, "<img src=\"/icons/network-drive-icon.png\" alt=\"Alternate Text\">");
                        break;
                    case NetworkDriveDataType.GoogleDrive:
                        builder.AddMarkupContent(6, "<img src=\"/icons/google-drive-icon.png\" alt=\"Alternate Text\">");
                        break;
                    case NetworkDriveDataType.OneDrive:
                        builder.AddMarkupContent(7, "<img src=\"/icons/one-drive-icon.png\" alt=\"Alternate Text\">");
                        break;
                    case NetworkDriveDataType.Gmail:
                        builder.AddMarkupContent(8, "<img src=\"/icons/gmail-icon.png\" alt=\"Alternate Text\">");
                        break;
                    case NetworkDriveDataType.GooglePhotos:
                        builder.AddMarkupContent(9, "<img src=\"/icons/google-photos-icon.png\" alt=\"Alternate Text\">");
                        break;
                    case NetworkDriveDataType.Dropbox:
                        builder.AddMarkupContent(10, "<img src=\"/icons/dropbox-icon.png\" alt=\"Alternate Text\">");
                        break;
                    case NetworkDriveDataType.Amazon:
                        builder.AddMarkupContent(11, "<img src=\"/icons/amazon-icon.png\" alt=\"Alternate Text\">");
                        break;
                }
            }

            // The text block holds the drive name and, for the kinds handled below, one type line.
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "textContainer");
            builder.OpenElement(14, "p");
            builder.AddAttribute(15, "class", "medium12 diskName");
            builder.AddContent(16, Drive.Name);
            builder.CloseElement();
            if (Drive.DriveInfoType == DriveInfoType.LocalDrive)
            {
                // Only DriveType.Fixed gets the hard-drive label. Every other local DriveType,
                // such as removable or CD-ROM, falls to the flash-drive label.
                var diskType = Drive.DriveInfo.DriveType == DriveType.Fixed
                    ? TranslateService.GetTranslate("storageItemHardDrive")
                    : TranslateService.GetTranslate("storageItemFlashDrive");
                builder.OpenElement(17, "p");
                builder.AddAttribute(18, "class", "medium12 diskType");
                builder.AddContent(19, diskType);
                builder.CloseElement();
            }
            else if (Drive.DriveInfoType == DriveInfoType.NetworkDrive)
            {
                // Only plain network drives use a translated label. The cloud services show their
                // fixed names as raw markup, and a type with no case gets no type line.
                switch (Drive.NetworkDriveInfo.Type)
                {
                    case NetworkDriveDataType.NetworkDrive:
                        builder.OpenElement(20, "p");
                        builder.AddAttribute(21, "class", "medium12 diskType");
                        builder.AddContent(22, TranslateService.GetTranslate("storageItemNetworkDrive"));
                        builder.CloseElement();
                        break;
                    case NetworkDriveDataType.GoogleDrive:
                        builder.AddMarkupContent(23, "<p class=\"medium12 diskType\">Google drive</p>");
                        break;
                    case NetworkDriveDataType.Gmail:
                        builder.AddMarkupContent(24, "<p class=\"medium12 diskType\">Gmail</p>");
                        break;
                    case NetworkDriveDataType.GooglePhotos:
                        builder.AddMarkupContent(25, "<p class=\"medium12 diskType\">Google Photos</p>");
                        break;
                    case NetworkDriveDataType.Dropbox:
                        builder.AddMarkupContent(26, "<p class=\"medium12 diskType\">Dropbox</p>");
                        break;
                    case NetworkDriveDataType.Amazon:
                        builder.AddMarkupContent(27, "<p class=\"medium12 diskType\">Amazon</p>");
                        break;
                    case NetworkDriveDataType.OneDrive:
                        builder.AddMarkupContent(28, "<p class=\"medium12 diskType\">OneDrive</p>");
                        break;
                }
            }
            // The first close ends textContainer and the second ends storageInfoContainer, leaving
            // the storageItem root open for the space section.
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(29, "\r\n    ");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "storageSpace");

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "storageSpaceInfoContainer");
            // Local drives always show space. Google Drive and OneDrive show it only when
            // TotalSize is not null. For example, a Dropbox entry shows no indicator, and neither
            // does a OneDrive entry whose TotalSize is null.
            var isNetwork = Drive.DriveInfoType == DriveInfoType.NetworkDrive;
            var showSpace = Drive.DriveInfoType == DriveInfoType.LocalDrive
                            || (isNetwork && Drive.NetworkDriveInfo.Type == NetworkDriveDataType.GoogleDrive && TotalSize != null)
                            || (isNetwork && Drive.NetworkDriveInfo.Type == NetworkDriveDataType.OneDrive && TotalSize != null);
            if (showSpace)
            {
                // Gets the rounded used percentage computed in OnInitialized, for example 75 for a
                // drive with 125 of 500 bytes free.
                builder.OpenComponent<DiskSpaceIndicator>(34);
                builder.AddAttribute(35, "Percent", PercentUsedDiskSpace);
                builder.CloseComponent();
                builder.AddMarkupContent(36, "\r\n                ");
                builder.OpenElement(37, "p");
                builder.AddAttribute(38, "class", "medium12 spaceInfoText");
                builder.AddContent(39, TranslateService.GetTranslate("storageItemTotal"));
                builder.AddContent(40, " ");
                builder.AddContent(41, TotalSize);
                builder.AddContent(42, " (");
                builder.AddContent(43, TranslateService.GetTranslate("storageItemAvailable"));
                builder.AddContent(44, " ");
                builder.AddContent(45, FreeSize);
                builder.AddMarkupContent(46, ")\r\n                ");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(47, "\r\n        ");
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "storageActionsContainer");
            // The lookup key is the raw Drive.Path. A kept result switches the card to a gray view
            // button plus a Play round button for rescanning.
            if (ScanningService.ScannedDataDrives.ContainsKey(Drive.Path))
            {
                builder.OpenElement(50, "button");
                // Viewing a kept result fires the same callback as a first scan. The parent tells
                // the two cases apart on its own.
                builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartScan));
                builder.AddAttribute(52, "class", "buttonGray starageAvtionButton");
                builder.AddContent(53, TranslateService.GetTranslate("storageItemViewResult"));
                builder.CloseElement();

                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "style", "margin-right: 8px");
                builder.OpenComponent<RoundButton.RoundButton>(56);
                builder.AddAttribute(57, "OnClick", EventCallback.Factory.Create(this, StartReScan));
                builder.AddAttribute(58, "Type", RoundButton.RoundButton.RoundButtonType.Play);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                // Without a kept result, only this primary scan button is shown, and no rescan
                // button is offered.
                builder.OpenElement(59, "button");
                builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartScan));
                builder.AddAttribute(61, "class", "buttonDef starageAvtionButton");
                builder.AddContent(62, TranslateService.GetTranslate("storageItemScanStorage"));
                builder.CloseElement();
            }

            // Every drive kind gets the bookmark button, placed after the scan controls.
            builder.OpenComponent<StateButton.StateButton>(63);
            builder.AddAttribute(64, "Type", StateButton.StateButton.StateButtonType.Bookmark);
            builder.AddAttribute(65, "IsActive", BookmarkIsActive);
            builder.AddAttribute(66, "OnClickCallback", EventCallback.Factory.Create(this, OnClickBookmark));
            builder.CloseComponent();

            // Local drives get neither edit nor trash. Every network type gets trash, and only the
            // plain NetworkDrive type also gets edit.
            if (Drive.DriveInfoType == DriveInfoType.NetworkDrive)
            {
                if (Drive.NetworkDriveInfo.Type == NetworkDriveDataType.NetworkDrive)
                {
                    builder.OpenComponent<StateButton.StateButton>(67);
                    builder.AddAttribute(68, "SaveState", false);
                    builder.AddAttribute(69, "Type", StateButton.StateButton.StateButtonType.Edit);
                    builder.AddAttribute(70, "OnClickCallback", EventCallback.Factory.Create(this, OnEditDrive));
                    builder.CloseComponent();
                }

                builder.OpenComponent<StateButton.StateButton>(71);
                builder.AddAttribute(72, "Type", StateButton.StateButton.StateButtonType.Trash);
                builder.AddAttribute(73, "OnClickCallback", EventCallback.Factory.Create(this, OnRemoveDrive));
                builder.CloseComponent();
            }
            // The closes end storageActionsContainer, then storageSpace, then the storageItem
            // root, in the reverse order they were opened.
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The framework calls OnInitialized before the first OnParametersSet, so on first render
        /// the sizes are computed twice. Afterwards, each new Drive from the parent recomputes them
        /// here.
        /// </summary>
        protected override void OnParametersSet()
        {
            OnInitialized();
        }

        protected override void OnInitialized()
        {
            // Both strings come from Helper and are displayed as returned, with no further
            // formatting in this component.
            TotalSize = Helper.ByteToStringFormat(Drive.TotalSize);
            FreeSize = Helper.ByteToStringFormat(Drive.TotalFreeSize);
            Console.WriteLine(FreeSize);
            // Used space is the total minus free, and the percentage of total is rounded to a
            // whole number. For example, with total 3 and free 1, used is 2, giving 66.67 and then
            // 67.
            var usedDiskSpace = Drive.TotalSize - Drive.TotalFreeSize;
            PercentUsedDiskSpace = Math.Round(((double)usedDiskSpace / (double)Drive.TotalSize) * 100, 0);
        }

        private async Task StartScan()
        {
            await OnClickStartScanningCallback.InvokeAsync(Drive);
        }
        
        private async Task StartReScan()
        {
            await OnClickStartReScanningCallback.InvokeAsync(Drive);
        }

        private async Task OnClickBookmark()
        {
            // Both Path and Name are set from Drive.Path, so the bookmarked entry is named by its
            // path rather than Drive.Name.
            var recentScan = new RecentlyScannedData()
            {
                Path = Drive.Path,
                Name = Drive.Path
            };
            await OnClickBookmarkCallback.InvokeAsync(recentScan);
        }
        
        private async Task OnRemoveDrive()
        {
            // Removal is left to the parent. This component only reports which Drive was clicked.
            await OnClickTrashCallback.InvokeAsync(Drive);
        }
        
        private async Task OnEditDrive()
        {
            await OnClickEditCallback.InvokeAsync(Drive);
        }
        
    }
}
