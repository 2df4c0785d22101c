/*
 * Renders a modal listing local drives followed by network drives from ScanningService. Each entry
 * shows an icon chosen by the exact runtime type of its DriveSystem, plus the drive's name, and
 * clicking it raises OnSelect with that drive. When IsAdd is true, an extra first entry raises
 * OnSelect with null, so the parent must read null as a request to add a drive. Network drives
 * whose type is in ExcludedDriveTypes are skipped. The drive lists are queried again on every
 * render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalveren.Components.SelectDriveModal
{
    public class SelectDriveModal : ComponentBase
    {
        [Inject] private ScanningService ScanningService { get; set; }

        /// <summary>
        /// When true, an "add" entry that selects null is placed before the drives.
        /// </summary>
        [Parameter] public bool IsAdd { get; set; }
        /// <summary>
        /// This list is only consulted for drives that have NetworkDriveInfo. It must be non-null
        /// whenever such a drive is listed, or Contains throws.
        /// </summary>
        [Parameter] public List<NetworkDriveDataType> ExcludedDriveTypes { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Parameter]
        public EventCallback<DriveInfoData> OnSelect { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "selectDriveModal");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "selectDriveModalContainer");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "selectDriveModalHeader");
            builder.OpenElement(6, "p");
            builder.AddContent(7, TranslateService.GetTranslate("selectDriveModalTitle"));
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n            ");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "selectDriveModalHeaderClose");
            // The parent's OnClose callback is wired straight to the click, so the mouse arguments
            // are ignored.
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
            builder.AddMarkupContent(12, "<svg width=\"10\" height=\"10\" viewBox=\"0 0 10 10\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M8.95065 7.93404C9.23855 8.22222 9.23855 8.67051 8.95065 8.9587C8.80669 9.10279 8.63076 9.16683 8.43882 9.16683C8.24688 9.16683 8.07094 9.10279 7.92699 8.9587L4.99992 6.02882L2.07285 8.9587C1.92889 9.10279 1.75296 9.16683 1.56102 9.16683C1.36908 9.16683 1.19314 9.10279 1.04919 8.9587C0.761283 8.67051 0.761283 8.22222 1.04919 7.93404L3.97624 5.00417L1.04919 2.07429C0.761283 1.78611 0.761283 1.33782 1.04919 1.04963C1.3371 0.761448 1.78494 0.761448 2.07285 1.04963L4.99992 3.97951L7.92699 1.04963C8.2149 0.761448 8.66274 0.761448 8.95065 1.04963C9.23855 1.33782 9.23855 1.78611 8.95065 2.07429L6.02358 5.00417L8.95065 7.93404Z\" fill=\"white\"></path></svg>");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(13, "\r\n        ");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "selectDriveModalBody");
            builder.OpenElement(16, "ul");

            if (IsAdd)
            {
                builder.OpenElement(17, "li");
                builder.AddAttribute(18, "class", "selectDriveModalBodyPlus");
                // Null stands for "add a new drive" rather than a real drive.
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSelectDrive(null)));
                builder.AddMarkupContent(20, "<svg width=\"32\" height=\"30\" viewBox=\"0 0 32 30\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path fill-rule=\"evenodd\" clip-rule=\"evenodd\" d=\"M16.5171 6.69316H29.2308C30.7577 6.69316 32 7.93538 32 9.46239V26.6922C32 28.2191 30.7577 29.4614 29.2308 29.4614H2.76923C1.24228 29.4614 0 28.2191 0 26.6922V3.30756C0 1.78061 1.24228 0.53833 2.76923 0.53833H12.2308C12.5521 0.53833 12.8502 0.705345 13.018 0.979315L16.5171 6.69316ZM16.016 11H15.9855L16.0008 10.9999L16.016 11ZM16.5571 12C16.8412 12 17.0714 12.2303 17.0714 12.5143V16.4143C17.0714 16.6983 17.3017 16.9286 17.5857 16.9286H21.4857C21.7697 16.9286 22 17.1588 22 17.4429V18.5571C22 18.8412 21.7697 19.0714 21.4857 19.0714H17.5857C17.3017 19.0714 17.0714 19.3017 17.0714 19.5857V23.4857C17.0714 23.7697 16.8412 24 16.5571 24H15.4429C15.1588 24 14.9286 23.7697 14.9286 23.4857V19.5857C14.9286 19.3017 14.6983 19.0714 14.4143 19.0714H10.5143C10.2303 19.0714 10 18.8412 10 18.5571V17.4429C10 17.1588 10.2303 16.9286 10.5143 16.9286H14.4143C14.6983 16.9286 14.9286 16.6983 14.9286 16.4143V12.5143C14.9286 12.2303 15.1588 12 15.4429 12H16.5571Z\" fill=\"white\"></path>\r\n                            <path d=\"M29.2308 4.53827V4.84695H17.5514L15.6665 1.76904H26.4616C27.9885 1.76904 29.2308 3.01132 29.2308 4.53827Z\" fill=\"white\"></path></svg>\r\n                        ");
                builder.OpenElement(21, "span");
                builder.AddContent(22, TranslateService.GetTranslate("selectDriveModalAdd"));
                builder.CloseElement();
                builder.CloseElement();
            }

            // Local drives come first, then network drives. Nothing removes duplicates between the
            // two sequences.
            foreach (var drive in ScanningService.GetDrives(false).Concat(ScanningService.GetNetworkDrives(false)))
            {
                // A network drive whose Type appears in ExcludedDriveTypes is skipped. A drive
                // with no NetworkDriveInfo, such as a local disk, is always shown.
                if (drive.NetworkDriveInfo != null && ExcludedDriveTypes.Contains(drive.NetworkDriveInfo.Type))
                {
                    continue;
                }

                builder.OpenElement(23, "li");
                // Each iteration captures its own drive, so every item selects the drive it
                // displays.
                builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSelectDrive(drive)));

                // The comparison is by exact type, so a subclass of any system below falls through
                // to the generic disk icon. DriveSystem must be non-null, or GetType throws.
                var systemType = drive.DriveSystem.GetType();
                if (systemType == typeof(GoogleDriveSystem))
                {
                    builder.AddMarkupContent(25, "<img src=\"/icons/google-drive-icon.png\" alt=\"Google Drive\">");
                }
                else if (systemType == typeof(GooglePhotosSystem))
                {
                    builder.AddMarkupContent(26, "<img src=\"/icons/google-photos-icon.png\" alt=\"Google Photos\">");
                }
                else if (systemType == typeof(GmailSystem))
                {
                    builder.AddMarkupContent(27, "<img src=\"/icons/gmail-icon.png\" alt=\"Gmail\">");
                }
                else if (systemType == typeof(DropboxSystem))
                {
                    builder.AddMarkupContent(28, "<img src=\"/icons/dropbox-icon.png\" alt=\"Dropbox\">");
                }
                else if (systemType == typeof(OneDriveSystem))
                {
                    builder.AddMarkupContent(29, "<img src=\"/icons/one-drive-icon.png\" alt=\"OneDrive\">");
                }
                else if (systemType == typeof(AmazonSystem))
                {
                    builder.AddMarkupContent(30, "<img src=\"/icons/amazon-icon.png\" alt=\"Amazon\">");
                }
                else
                {
                    // This generic icon covers every other drive system, including local drives.
                    builder.AddMarkupContent(31, "<img src=\"/icons/diskIcon.png\" alt=\"Drive\">");
                }

                builder.OpenElement(32, "span");
                builder.AddContent(33, drive.Name);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Starts OnClose with a null argument and discards the returned task, so this method
        /// returns before an async handler finishes.
        /// </summary>
        private void OnCloseModal()
        {
            OnClose.InvokeAsync(null);
        }

        /// <summary>
        /// Passes the chosen drive, or null for the add entry, to OnSelect without awaiting it. The
        /// parent's handler may still be running when the click handling here completes.
        /// </summary>
        private void OnSelectDrive(DriveInfoData drive)
        {
            OnSelect.InvokeAsync(drive);
        }
    }
}
