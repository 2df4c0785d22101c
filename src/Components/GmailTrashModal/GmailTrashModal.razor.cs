/*
 * Renders a modal, only while IsOpen is true, that lists each Gmail attachment in AttachmentsItems
 * whose name has no match in Attachments, with an eye button per entry that asks the matching
 * Gmail drive to show that attachment. The component keeps no state of its own: the parent owns
 * both lists and the open flag. The footer buttons hand control back to the parent through OnClose
 * or OnAccept. Each eye click looks the drive up again through ScanningService.
 */
using Jalveren.Components.TableWrapper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalveren.Components.GmailTrashModal
{
    public class GmailTrashModal : ComponentBase
    {
        [Inject] private ScanningService ScanningService { get; set; }
        [Parameter] public bool IsOpen { get; set; }
        [Parameter] public List<TableWrapperData> Attachments { get; set; }
        [Parameter] public List<GmailAttachment> AttachmentsItems { get; set; }

        [Parameter]
        public EventCallback<(List<TableWrapperData>, List<GmailAttachment>)> OnAccept { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // When closed, nothing at all is rendered, so the parent controls visibility entirely
            // through IsOpen.
            if (!IsOpen)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "gmailTrashModal");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "gmailTrashModalContainer");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "gmailTrashModalBody");
            builder.AddMarkupContent(6, "<div class=\"gmailTrashModalBodyOuter\"><div class=\"gmailTrashModalBodyInner\"><svg width=\"14\" height=\"14\" viewBox=\"0 0 14 14\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M7 0C3.13395 0 0 3.13406 0 7C0 10.8662 3.13395 14 7 14C10.8661 14 14 10.8662 14 7C14 3.13406 10.8661 0 7 0ZM7 10.5C6.51673 10.5 6.125 10.1084 6.125 9.625C6.125 9.14178 6.51673 8.75 7 8.75C7.48327 8.75 7.875 9.14178 7.875 9.625C7.875 10.1084 7.48327 10.5 7 10.5ZM7.875 7.4375H6.125L5.6875 3.9375C5.6875 3.69589 5.88339 3.5 6.125 3.5H7.875C8.11661 3.5 8.3125 3.69589 8.3125 3.9375L7.875 7.4375Z\"></path></svg></div></div>\r\n                ");
            builder.OpenElement(7, "p");
            builder.AddContent(8, TranslateService.GetTranslate("gmailTrashModalDescription"));
            builder.CloseElement();
            builder.AddMarkupContent(9, "\r\n                ");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "gmailTrashModalBodyAttachments");
            builder.OpenElement(12, "ul");

            // While open, both AttachmentsItems and Attachments must be non-null, since the loop
            // enumerates one and searches the other.
            foreach (var attachment in AttachmentsItems)
            {
                // SingleOrDefault throws if Attachments holds two entries with this name. One
                // match skips the item and no match lists it. For example, Attachments {a.pdf} and
                // AttachmentsItems {a.pdf, b.png} list only b.png.
                if (Attachments.SingleOrDefault(item => item.Name == attachment.Name) != null)
                {
                    continue;
                }

                // Sequence numbers 13 to 19 repeat on every iteration, so the renderer diffs list
                // items by position.
                builder.OpenElement(13, "li");
                builder.OpenElement(14, "span");
                builder.AddContent(15, attachment.Name);
                builder.CloseElement();
                builder.AddMarkupContent(16, "\r\n                                ");
                builder.OpenComponent<Jalveren.Components.RoundButton.RoundButton>(17);
                builder.AddAttribute(18, "Type", Jalveren.Components.RoundButton.RoundButton.RoundButtonType.Eye);
                // The foreach variable is fresh per iteration, so each button's lambda views its
                // own attachment.
                builder.AddAttribute(19, "OnClick", EventCallback.Factory.Create(this, () => OnViewClick(attachment)));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(20, "\r\n            ");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "gmailTrashModalFooter");
            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync()));
            builder.AddContent(25, TranslateService.GetTranslate("gmailTrashModalClose"));
            builder.CloseElement();
            builder.AddMarkupContent(26, "\r\n                ");
            builder.OpenElement(27, "button");
            // OnAccept receives the same list references that were passed in, unfiltered,
            // including attachments hidden from the list above.
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAccept.InvokeAsync((Attachments, AttachmentsItems))));
            builder.AddContent(29, TranslateService.GetTranslate("gmailTrashModalAccept"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Finds the network drive whose Name equals attachment.Drive and, if its DriveSystem is a
        /// GmailSystem, calls ShowInFolder with the id "MessageId|AttachmentId". A missing drive or
        /// a non-Gmail system makes the call do nothing. Two drives with the same name make
        /// SingleOrDefault throw.
        /// </summary>
        private void OnViewClick(GmailAttachment attachment)
        {
            var drive = ScanningService.GetNetworkDrives(false).SingleOrDefault(item => item.Name == attachment.Drive);

            (drive?.DriveSystem as GmailSystem)?.ShowInFolder(attachment.MessageId + "|" + attachment.AttachmentId);
        }
    }
}
