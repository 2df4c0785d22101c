/*
 * Shows a modal that lists local and network drives, each with a checkbox, and reports the ticked
 * ones to the parent. OnInitialized loads both lists from ScanningService and starts an empty
 * selection. BuildRenderTree then draws one row per drive, and each checkbox toggles its drive in
 * CheckedDrives through OnDriveCheck. The close icon and the Cancel button raise OnClose, while
 * the submit button hands CheckedDrives to OnConfirm. The selection lives only in this component
 * instance and starts empty each time an instance is initialized.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalveren.Components.SelectDrivesModal
{
    public partial class SelectDrivesModal : ComponentBase
    {
        /// <summary>
        /// ScanningService is the only source of both drive lists, and it is read just once, in
        /// OnInitialized.
        /// </summary>
        [Inject] private ScanningService ScanningService { get; set; }

        [Parameter] public EventCallback OnClose { get; set; }
        [Parameter] public EventCallback<List<DriveInfoData>> OnConfirm { get; set; }

        /// <summary>
        /// Holds the selected drives from both lists in the order they were ticked. Membership is
        /// tested with List.Contains, so it relies on the Equals of DriveInfoData. Duplicates do
        /// not build up, because OnDriveCheck removes a drive that is already present instead of
        /// adding it again.
        /// </summary>
        private List<DriveInfoData> CheckedDrives { get; set; }
        private List<DriveInfoData> Drives { get; set; }
        private List<DriveInfoData> NetworkDrives { get; set; }

        /// <summary>
        /// The markup is built by hand. Sequence numbers are fixed per source position so Blazor's
        /// diff can match nodes between renders. This is why rows inside the loops reuse the same
        /// numbers on every iteration and are matched by position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "selectDrivesModal");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "selectDrivesModalContainer");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "selectDrivesModalHeader");
            builder.OpenElement(6, "p");
            builder.AddContent(7, TranslateService.GetTranslate("selectDrivesModalTitle"));
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n            ");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "selectDrivesModalHeaderClose");
            // The header close icon and the Cancel button both forward straight to the parent's
            // OnClose; nothing here hides the modal itself.
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
            builder.AddMarkupContent(12, "<svg width=\"10\" height=\"10\" viewBox=\"0 0 10 10\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M8.95065 7.93404C9.23855 8.22222 9.23855 8.67051 8.95065 8.9587C8.80669 9.10279 8.63076 9.16683 8.43882 9.16683C8.24688 9.16683 8.07094 9.10279 7.92699 8.9587L4.99992 6.02882L2.07285 8.9587C1.92889 9.10279 1.75296 9.16683 1.56102 9.16683C1.36908 9.16683 1.19314 9.10279 1.04919 8.9587C0.761283 8.67051 0.761283 8.22222 1.04919 7.93404L3.97624 5.00417L1.04919 2.07429C0.761283 1.78611 0.761283 1.33782 1.04919 1.04963C1.3371 0.761448 1.78494 0.761448 2.07285 1.04963L4.99992 3.97951L7.92699 1.04963C8.2149 0.761448 8.66274 0.761448 8.95065 1.04963C9.23855 1.33782 9.23855 1.78611 8.95065 2.07429L6.02358 5.00417L8.95065 7.93404Z\" fill=\"white\"></path></svg>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n        ");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "selectDrivesModalBody");

            // Drives and NetworkDrives are assigned in OnInitialized, which Blazor runs before the
            // first render, so both lists are already set when this loop runs.
            foreach (var drive in Drives)
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "selectDrivesModalBodyDrive");
                // The checked state is recomputed from CheckedDrives on every render rather than
                // being kept inside the checkbox.
                builder.OpenComponent<Checkbox.Checkbox>(18);
                builder.AddAttribute(19, "IsChecked", CheckedDrives.Contains(drive));
                // The bool that the checkbox reports is ignored, and each click just flips the
                // drive's membership. Because the callback is bound to this component, Blazor
                // re-renders it after the handler runs, which refreshes IsChecked.
                builder.AddAttribute(20, "OnCheck", EventCallback.Factory.Create<bool>(this, () => OnDriveCheck(drive)));
                builder.CloseComponent();
                builder.AddMarkupContent(21, "\r\n                    <img src=\"/icons/diskIcon.png\" alt=\"Alternate Text\">\r\n                    ");
                builder.OpenElement(22, "span");
                builder.AddContent(23, drive.Name);
                builder.CloseElement();
                builder.CloseElement();
            }

            foreach (var networkDrive in NetworkDrives)
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "selectDrivesModalBodyDrive");
                builder.OpenComponent<Checkbox.Checkbox>(26);
                builder.AddAttribute(27, "IsChecked", CheckedDrives.Contains(networkDrive));
                builder.AddAttribute(28, "OnCheck", EventCallback.Factory.Create<bool>(this, () => OnDriveCheck(networkDrive)));
                builder.CloseComponent();

                // Only the listed types get an icon. A network drive of any other type still gets
                // its checkbox and name, but no image.
                switch (networkDrive.NetworkDriveInfo.Type)
                {
                    case NetworkDriveDataType.NetworkDrive:
                        builder.AddMarkupContent(29, "<img src=\"/icons/network-drive-icon.png\" alt=\"Alternate Text\">");
                        break;
                    case NetworkDriveDataType.GoogleDrive:
                        builder.AddMarkupContent(30, "<img src=\"/icons/google-drive-icon.png\" alt=\"Alternate Text\">");
                        break;
                    case NetworkDriveDataType.Gmail:
                        builder.AddMarkupContent(31, "<img src=\"/icons/gmail-icon.png\" alt=\"Alternate Text\">");
                        break;
                    case NetworkDriveDataType.GooglePhotos:
                        builder.AddMarkupContent(32, "<img src=\"/icons/google-photos-icon.png\" alt=\"Alternate Text\">");
                        break;
                    case NetworkDriveDataType.OneDrive:
                        builder.AddMarkupContent(33, "<img src=\"/icons/one-drive-icon.png\" alt=\"Alternate Text\">");
                        break;
                    case NetworkDriveDataType.Dropbox:
                        builder.AddMarkupContent(34, "<img src=\"/icons/dropbox-icon.png\" alt=\"Alternate Text\">");
                        break;
                    case NetworkDriveDataType.Amazon:
                        builder.AddMarkupContent(35, "<img src=\"/icons/amazon-icon.png\" alt=\"Alternate Text\">");
                        break;
                }

                builder.OpenElement(36, "span");
                builder.AddContent(37, networkDrive.Name);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.AddMarkupContent(38, "\r\n        ");

            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "selectDrivesModalFooter");
            builder.OpenElement(41, "button");
            builder.AddAttribute(42, "class", "buttonGray");
            builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
            builder.AddContent(44, TranslateService.GetTranslate("selectDrivesModalCancel"));
            builder.CloseElement();
            builder.AddMarkupContent(45, "\r\n            ");
            builder.OpenElement(46, "button");
            builder.AddAttribute(47, "class", "buttonDef");
            builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmClick));
            builder.AddContent(49, TranslateService.GetTranslate("selectDrivesModalSubmit"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// This runs once per component instance, before the first render. Starting with a fresh
        /// empty list means a newly created modal shows nothing ticked.
        /// </summary>
        protected override void OnInitialized()
        {
            CheckedDrives = new List<DriveInfoData>();
            
            Drives = ScanningService.GetDrives(true);
            NetworkDrives = ScanningService.GetNetworkDrives(false);
        }

        /// <summary>
        /// Acts as a toggle: a drive already in the list is removed, and any other drive is
        /// appended. For example, ticking C, then D, then C again leaves just [D].
        /// </summary>
        private void OnDriveCheck(DriveInfoData drive)
        {
            if (CheckedDrives.Contains(drive))
            {
                CheckedDrives.Remove(drive);
            }
            else
            {
                CheckedDrives.Add(drive);
            }
        }

        /// <summary>
        /// The parent receives the same list instance that this component keeps editing, not a
        /// snapshot. Any later ticks while the modal is still shown also change the list the parent
        /// holds.
        /// </summary>
        private void OnConfirmClick()
        {
            OnConfirm.InvokeAsync(CheckedDrives);
        }
    }
}
