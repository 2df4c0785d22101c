/*
 * Settings page at /settings. On startup it creates an empty text buffer for each file-type
 * category and loads the app version from Electron in the background, re-rendering when the
 * version arrives. An update check sets either a flag that opens the update modal or a flag
 * marking the version as latest. Each file-type box keeps its typed text in its category's buffer.
 * That text is committed as an extension through FileTypesService when a separator or Enter
 * arrives, and it is thrown away on blur.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElectronNET.API;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Electron = ElectronNET.API.Electron;

namespace Jalveren.Pages.Settings
{
    [Route("/settings")]
    public partial class Settings
    {
        [Inject]
        private ThemeService ThemeService { get; set; }
        [Inject]
        private UpdateService UpdateService { get; set; }
        [Inject]
        private SettingsService SettingsService { get; set; }
        [Inject]
        private FileTypesService FileTypesService { get; set; }
        [Inject]
        private IJSRuntime JsRuntime { get; set; }

        private int Tab { get; set; }
        private bool IsShowUpdateModal;

        private string CurrentVersion = "";

        private bool IsLastedVersion;

        private Dictionary<FileTypesCategory, string> FileTypes { get; set; }

        protected override void OnInitialized()
        {
            // The change, key and blur handlers index this dictionary directly, so a category left
            // out here would throw KeyNotFoundException there.
            FileTypes = new Dictionary<FileTypesCategory, string>
            {
                { FileTypesCategory.Audio, ""},
                { FileTypesCategory.Video, ""},
                { FileTypesCategory.Images, ""},
                { FileTypesCategory.Documents, ""},
                { FileTypesCategory.Applications, ""},
                { FileTypesCategory.Archive, ""},
            };
            base.OnInitialized();
            // InitVersion is async void, so OnInitialized returns before the version arrives and
            // CurrentVersion stays empty until the await completes.
            InitVersion();
        }

        private async void CheckUpdate()
        {
            var updateData = await UpdateService.CheckUpdate();
            // A non-null result opens the update modal, and null marks the current version as
            // latest.
            if (updateData != null)
            {
                IsShowUpdateModal = true;
            }
            else
            {
                IsLastedVersion = true;
            }
            // The returned task is discarded, so a failure inside it is not observed here.
            _ = InvokeAsync(StateHasChanged);
        }

        private async void InitVersion()
        {
            CurrentVersion = await Electron.App.GetVersionAsync();
            StateHasChanged();
        }

        private void OnOpenLink(string link)
        {
            // The open request is not awaited, so the handler returns at once.
            Electron.Shell.OpenExternalAsync(link);
        }

        private async void OnFileTypeDataClick(string id)
        {
            await JsRuntime.InvokeVoidAsync("jsfunction.focusElement", id);
        }

        private void OnSelectLanguage(ChangeEventArgs e)
        {
            TranslateService.ChangeLanguage(e.Value.ToString());
            StateHasChanged();
        }

        private void OnFileTypeChange(ChangeEventArgs e, FileTypesCategory category)
        {
            // Input events carry the whole box text. A space or comma, or the Enter marker from
            // the key handler, commits the text buffered before it. The separator itself is not
            // added: with nothing buffered, the box's first word is buffered without separators.
            if (e.Value.ToString() == "Enter" || e.Value.ToString().Contains(' ') || e.Value.ToString().Contains(','))
            {
                if (FileTypes[category].Length == 0)
                {
                    // Example: with an empty buffer and the box reading "mp3 wav", the buffer
                    // becomes "mp3". A bare Enter with nothing buffered leaves it empty.
                    FileTypes[category] = e.Value.ToString() == "Enter" ? "" : e.Value.ToString().Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "";
                }
                else
                {
                    // The buffer is non-empty here, so index 0 exists. Example: "mp3" is sent as
                    // ".mp3", and ".mp3" is sent unchanged.
                    if (FileTypes[category][0] != '.')
                    {
                        FileTypesService.AddFileExtension(category, "." + FileTypes[category]);
                    }
                    else
                    {
                        FileTypesService.AddFileExtension(category, FileTypes[category]);
                    }

                    // Clearing after the commit lets the next word start a fresh buffer.
                    FileTypes[category] = "";
                }
            }
            else
            {
                // Without a separator, the buffer mirrors the whole box text.
                FileTypes[category] = e.Value.ToString();
            }
        }

        private void OnFileTypeKeyDown(KeyboardEventArgs e, FileTypesCategory category)
        {
            // Both Enter keys send the "Enter" marker through the change handler as a synthetic
            // event.
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                OnFileTypeChange(new ChangeEventArgs { Value = "Enter" }, category);
            }
        }

        private void OnFileTypeBlur(FileTypesCategory category)
        {
            // Text that was never committed is dropped, not added.
            FileTypes[category] = "";
        }
    }
}
