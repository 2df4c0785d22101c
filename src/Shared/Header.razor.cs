/*
 * Builds the desktop window's title bar as a Blazor component: platform-specific window buttons,
 * back and forward arrows, and a breadcrumb trail chosen by the current route. Route, block and
 * language events from the navigation and translate services, plus the Electron window's maximize,
 * full-screen and resize events, update private fields and request a re-render through
 * InvokeAsync. Breadcrumb collapsing is a feedback loop: the rendered trail is measured through a
 * JS call, and the result adjusts hiddenBreadcrumbMode and countVisibleBreadcrumb for the next
 * render. A scanned-route change only sets a flag, and the measurement runs in OnAfterRenderAsync
 * once the new crumbs are in the DOM.
 */
using Jalveren.Components.Breadcrumb;
using ElectronNET.API;
using ElectronNET.API.Entities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Jalveren.Shared
{
    /// <summary>
    /// Event subscriptions made in OnInitialized are released in Dispose.
    /// </summary>
    public class Header : ComponentBase, IDisposable
    {
        #region Props
        /// <summary>
        /// When true, the scanned-folder crumbs are collapsed: the last one stays, the
        /// second-to-last becomes "...", and only those with an index below countVisibleBreadcrumb
        /// - 1 are drawn.
        /// </summary>
        private bool hiddenBreadcrumbMode = false;
        //Отображение всех Breadcrumb
        private bool isNextBreadcrumbSetHiddenMode = false;
        /// <summary>
        /// Only meaningful while hiddenBreadcrumbMode is true; the two width routines move it up
        /// and down one step at a time and reset it to the scanned-unit count or zero.
        /// </summary>
        private int countVisibleBreadcrumb = 0;
        //Кол. видимых Breadcrumb
        private bool isNeedReCalc = false;
        [Inject]
        private IJSRuntime JS { get; set; }
        [Inject]
        private NavigationService NavigationService { get; set; }
        [Inject]
        private ThemeService ThemeService { get; set; }
        /// <summary>
        /// Chooses between the restore and maximize buttons. On Windows and Linux the maximize
        /// events set it; on every platform the full-screen events set it.
        /// </summary>
        private bool IsMaximized { get; set; } = false;
        /// <summary>
        /// Tracks the macOS maximized state used by OnDBlclick; OnMaximize and OnUnmaximize write
        /// it only on macOS.
        /// </summary>
        private bool IsMaximizedOSX { get; set; } = false;
        #endregion

        #region Interface
        private BrowserWindow browserWindow { get; set; }
        /// <summary>
        /// Mirrors the last RouteChangeBlock value; it is passed to several crumbs as IsBlocked and
        /// checked by the GoTo handlers before they navigate.
        /// </summary>
        private bool BlockChangeRoute { get; set; }
        #endregion

        #region Layout
        /// <summary>
        /// Renders the bar as three regions: a left container (a logo on Windows and Linux, window
        /// buttons on macOS), the centre with arrows and crumbs, and a right container of window
        /// buttons on Windows or Linux only.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "headerComponent");

            // The platform is checked on every render; a platform that matches none of Windows,
            // Linux or macOS gets no left container.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                builder.AddMarkupContent(2, "<div class=\"leftContainerWin\"><img src=\"/img/headerLogo.svg\" alt=\"Alternate Text\"></div>");
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "leftContainerOSX");
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "windowButtons");

                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                builder.AddAttribute(9, "class", "windowButton windowButtonClose");
                builder.CloseElement();

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Minimize));
                builder.AddAttribute(12, "class", "windowButton windowButtonHide");
                builder.CloseElement();

                // On macOS OnMaximize writes only IsMaximizedOSX, so this button follows
                // IsMaximized as set by the full-screen events, matching Maximize and Unmaximize,
                // which enter and leave full screen on macOS.
                if (IsMaximized)
                {
                    builder.OpenElement(13, "div");
                    builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Unmaximize));
                    builder.AddAttribute(15, "class", "windowButton windowButtonMinimize");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(16, "div");
                    builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Maximize));
                    builder.AddAttribute(18, "class", "windowButton windowButtonExpland");
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            // Double-clicking the empty title area calls OnDBlclick, which acts only on macOS.
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDBlclick));
            builder.AddAttribute(22, "class", "centerContainer");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "breadcrumbsContainer");
            // Default handling and propagation of double-clicks are stopped on the crumb area, so
            // double-clicking a crumb does not reach the centre container's handler and toggle the
            // window.
            builder.AddEventPreventDefaultAttribute(25, "ondblclick", true);
            builder.AddEventStopPropagationAttribute(26, "ondblclick", true);

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "navigationContainer");
            // The arrows are only drawn on the home page; other routes leave the navigation
            // container empty.
            if (NavigationService.HomePage == NavigationService.CurrentRoute)
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigationService.TakeStepBack));
                // The back arrow is marked inactive when the history step is 0, but the click
                // handler is attached either way.
                builder.AddAttribute(31, "class", "leftArrow " + (NavigationService.CurrentScannedHistoryStep != 0 ? "" : "leftArrowInactive"));
                builder.AddMarkupContent(32, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 20 20\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M16.3374 10C16.3374 10.3667 16.0374 10.6667 15.6708 10.6667H5.93744L8.95411 13.7C9.22078 13.9667 9.22078 14.3834 8.95411 14.65C8.82078 14.7834 8.65411 14.85 8.48744 14.85C8.32078 14.85 8.13744 14.7834 8.02078 14.65L3.87078 10.4833C3.60411 10.2167 3.60411 9.80001 3.87078 9.55001L8.02078 5.38335C8.28744 5.11668 8.70411 5.11668 8.97077 5.38335C9.23744 5.65001 9.23744 6.06668 8.97077 6.33335L5.93744 9.33335H15.6708C16.0374 9.33335 16.3374 9.63335 16.3374 10Z\" fill=\"white\" fill-opacity=\"0.8\"></path></svg>");
                builder.CloseElement();

                // Forward is possible when history is non-empty and the current step is not its
                // last index; with 3 entries, step 2 is inactive and step 1 is active.
                bool canStepForward = NavigationService.HistoryScannedDirectoryUnits.Count != 0
                    && NavigationService.CurrentScannedHistoryStep != NavigationService.HistoryScannedDirectoryUnits.Count - 1;
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigationService.TakeStepForward));
                builder.AddAttribute(35, "class", "rightArrow " + (canStepForward ? "" : "rightArrowInactive"));
                builder.AddMarkupContent(36, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 20 20\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M3.66256 9.99998C3.66256 9.63332 3.96256 9.33332 4.32922 9.33332L14.0626 9.33332L11.0459 6.29998C10.7792 6.03332 10.7792 5.61665 11.0459 5.34998C11.1792 5.21665 11.3459 5.14999 11.5126 5.14999C11.6792 5.14999 11.8626 5.21665 11.9792 5.34998L16.1292 9.51665C16.3959 9.78332 16.3959 10.2 16.1292 10.45L11.9792 14.6167C11.7126 14.8833 11.2959 14.8833 11.0292 14.6167C10.7626 14.35 10.7626 13.9333 11.0292 13.6667L14.0626 10.6667L4.32922 10.6667C3.96256 10.6667 3.66256 10.3667 3.66256 9.99998Z\" fill=\"white\" fill-opacity=\"0.8\"></path></svg>");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "breadcrumbsContentContainer");

            if (NavigationService.HomePage == NavigationService.CurrentRoute)
            {
                // The @2x icon is used when no drive is chosen or the theme is "dark"; only a
                // chosen drive with a non-dark theme gets the light-folder icon.
                string scanIcon = NavigationService.DriveInfo == null || ThemeService.ThemeData.Theme == "dark"
                    ? "/icons/menu/scan@2x.png"
                    : "/icons/menu/light/scan.png";
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToHomeRoute));
                // AddBreadcrumb uses sequence numbers 42 to 46 here, which is why the next block
                // starts at 50; every call site leaves a gap of at least five.
                AddBreadcrumb(builder, 42, TranslateService.GetTranslate("headerScanAndAnalyze"),
                    NavigationService.DriveInfo != null ? Breadcrumb.BreadcrumbType.Default : Breadcrumb.BreadcrumbType.Green,
                    scanIcon, BlockChangeRoute);
                builder.CloseElement();

                // The drive crumb is skipped in folder mode even when DriveInfo is set.
                if (NavigationService.DriveInfo != null && !NavigationService.IsFolderMode)
                {
                    builder.OpenElement(50, "div");
                    builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToDriveRoute));
                    // The drive crumb is green only while no scanned folder follows it, so it
                    // marks the end of the trail in that case.
                    AddBreadcrumb(builder, 52, NavigationService.DriveInfo.Name,
                        NavigationService.ScannedDirectoryUnits.Count != 0 ? Breadcrumb.BreadcrumbType.Default : Breadcrumb.BreadcrumbType.Green,
                        null, BlockChangeRoute);
                    builder.CloseElement();
                }

                // Worked trace with 5 units (lastIndex 4): unhidden, 0 to 3 are default and 4 is
                // green. Hidden with countVisibleBreadcrumb 3, indexes 0 and 1 are drawn, 2 is
                // skipped, 3 becomes "..." and 4 is green.
                for (int i = 0; i < NavigationService.ScannedDirectoryUnits.Count; i++)
                {
                    // The for-loop variable is shared by all iterations, so each click lambda
                    // captures its own copy; capturing i would hand every handler the value left
                    // after the loop.
                    int index = i;
                    int lastIndex = NavigationService.ScannedDirectoryUnits.Count - 1;
                    // The last unit is always drawn, green and clickable, whatever the collapse
                    // state.
                    if (i == lastIndex)
                    {
                        builder.OpenElement(60, "div");
                        builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            NavigationService.GoScannedRouteChange(NavigationService.ScannedDirectoryUnits[index], index);
                        }));
                        AddBreadcrumb(builder, 62, NavigationService.ScannedDirectoryUnits[i].Item1.DirectoryInfo.Name, Breadcrumb.BreadcrumbType.Green);
                        builder.CloseElement();
                    }
                    else if (hiddenBreadcrumbMode && i == lastIndex - 1)
                    {
                        builder.OpenElement(70, "div");
                        AddBreadcrumb(builder, 71, "...", Breadcrumb.BreadcrumbType.Default);
                        builder.CloseElement();
                    }
                    else if (!hiddenBreadcrumbMode && i != lastIndex)
                    {
                        builder.OpenElement(80, "div");
                        builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            NavigationService.GoScannedRouteChange(NavigationService.ScannedDirectoryUnits[index], index);
                        }));
                        AddBreadcrumb(builder, 82, NavigationService.ScannedDirectoryUnits[i].Item1.DirectoryInfo.Name, Breadcrumb.BreadcrumbType.Default);
                        builder.CloseElement();
                    }
                    else if (hiddenBreadcrumbMode && i < countVisibleBreadcrumb - 1 && i != lastIndex)
                    {
                        builder.OpenElement(90, "div");
                        builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            NavigationService.GoScannedRouteChange(NavigationService.ScannedDirectoryUnits[index], index);
                        }));
                        AddBreadcrumb(builder, 92, NavigationService.ScannedDirectoryUnits[i].Item1.DirectoryInfo.Name, Breadcrumb.BreadcrumbType.Default);
                        builder.CloseElement();
                    }
                }
            }

            if (NavigationService.DuplicatesPage == NavigationService.CurrentRoute)
            {
                // Same icon rule as the scan crumb, keyed on whether a duplicates list is set.
                string duplicatesIcon = NavigationService.DuplicatesList == null || ThemeService.ThemeData.Theme == "dark"
                    ? "/icons/menu/duplicates@2x.png"
                    : "/icons/menu/light/duplicates.png";
                builder.OpenElement(100, "div");
                // This click goes straight to the navigation service without the BlockChangeRoute
                // check the other GoTo handlers apply.
                builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigationService.GoToDuplicatesRoute));
                AddBreadcrumb(builder, 102, TranslateService.GetTranslate("headerFindDuplicates"),
                    NavigationService.DuplicatesList != null ? Breadcrumb.BreadcrumbType.Default : Breadcrumb.BreadcrumbType.Green,
                    duplicatesIcon);
                builder.CloseElement();

                if (NavigationService.DuplicatesList != null)
                {
                    // The list crumb is added without a wrapping div and has no click handler.
                    AddBreadcrumb(builder, 110, NavigationService.DuplicatesList, Breadcrumb.BreadcrumbType.Green);
                }
            }

            if (NavigationService.ImportantPage == NavigationService.CurrentRoute)
            {
                AddBreadcrumb(builder, 120, TranslateService.GetTranslate("headerImportant"), Breadcrumb.BreadcrumbType.Green, "/icons/menu/important@2x.png");
            }

            if (NavigationService.LargeFilePage == NavigationService.CurrentRoute)
            {
                // An empty active disk name means no disk is chosen; the crumb and icon choice
                // follow from that.
                bool noActiveDisk = NavigationService.LargeFileActiveDiskName == "";
                string largeFilesIcon = noActiveDisk || ThemeService.ThemeData.Theme == "dark"
                    ? "/icons/menu/largefiles@2x.png"
                    : "/icons/menu/light/largefiles.png";
                builder.OpenElement(130, "div");
                // Clicking the large-files crumb clears the active disk name instead of changing
                // route, returning that page to its top level.
                builder.AddAttribute(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToHomeLargeFiles));
                AddBreadcrumb(builder, 132, TranslateService.GetTranslate("headerLargeFiles"),
                    noActiveDisk ? Breadcrumb.BreadcrumbType.Green : Breadcrumb.BreadcrumbType.Default,
                    largeFilesIcon, BlockChangeRoute);
                builder.CloseElement();

                if (!noActiveDisk)
                {
                    builder.OpenElement(140, "div");
                    // The disk crumb is the end of the trail here and has no click handler.
                    AddBreadcrumb(builder, 141, NavigationService.LargeFileActiveDiskName, Breadcrumb.BreadcrumbType.Green, null, BlockChangeRoute);
                    builder.CloseElement();
                }
            }

            if (NavigationService.BackupPage == NavigationService.CurrentRoute)
            {
                AddBreadcrumb(builder, 150, TranslateService.GetTranslate("headerBackup"), Breadcrumb.BreadcrumbType.Green, "/icons/menu/active/backup@2x.png");
            }

            if (NavigationService.SettingsPage == NavigationService.CurrentRoute)
            {
                AddBreadcrumb(builder, 160, TranslateService.GetTranslate("headerSettings"), Breadcrumb.BreadcrumbType.Green, "/icons/menu/settings@2x.png");
            }

            if (NavigationService.TrashPage == NavigationService.CurrentRoute)
            {
                AddBreadcrumb(builder, 170, TranslateService.GetTranslate("headerTrash"), Breadcrumb.BreadcrumbType.Red, "/icons/menu/trash-empty@2x.png");
            }

            // These close, in order, breadcrumbsContentContainer, breadcrumbsContainer and
            // centerContainer.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Windows gets minimize, maximize or restore, and close on the right; the button order
            // matches the handlers Minimize, Maximize or Unmaximize, and Close.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                builder.OpenElement(180, "div");
                builder.AddAttribute(181, "class", "rightContainer");

                builder.OpenElement(182, "div");
                builder.AddAttribute(183, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Minimize));
                builder.AddAttribute(184, "class", "windowButton");
                builder.AddMarkupContent(185, "<svg width=\"40\" height=\"20\" viewBox=\"0 0 40 20\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><rect x=\"14\" y=\"10\" width=\"12\" height=\"1\" fill=\"white\"></rect></svg>");
                builder.CloseElement();

                if (IsMaximized)
                {
                    builder.OpenElement(186, "div");
                    builder.AddAttribute(187, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Unmaximize));
                    builder.AddAttribute(188, "class", "windowButton");
                    builder.AddMarkupContent(189, "<svg width=\"40\" height=\"20\" viewBox=\"0 0 40 20\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path fill-rule=\"evenodd\" clip-rule=\"evenodd\" d=\"M22 8H14V16H22V8ZM21 9H15V15H21V9Z\" fill=\"#AFAFAF\"></path>\r\n                        <path fill-rule=\"evenodd\" clip-rule=\"evenodd\" d=\"M26 4H16V14H26V4ZM25 5H17V13H25V5Z\" fill=\"white\"></path></svg>");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(190, "div");
                    builder.AddAttribute(191, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Maximize));
                    builder.AddAttribute(192, "class", "windowButton");
                    builder.AddMarkupContent(193, "<svg width=\"40\" height=\"20\" viewBox=\"0 0 40 20\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path fill-rule=\"evenodd\" clip-rule=\"evenodd\" d=\"M26 4H14V16H26V4ZM25 5H15V15H25V5Z\" fill=\"white\"></path></svg>");
                    builder.CloseElement();
                }

                builder.OpenElement(194, "div");
                builder.AddAttribute(195, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                builder.AddAttribute(196, "class", "windowButton");
                builder.AddMarkupContent(197, "<svg width=\"40\" height=\"20\" viewBox=\"0 0 40 20\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M19.9419 10.4571L24.1846 14.6998L24.8917 13.9927L20.649 9.75004L24.8917 5.5074L24.1846 4.80029L19.9419 9.04293L15.6993 4.80029L14.9922 5.5074L19.2348 9.75004L14.9922 13.9927L15.6993 14.6998L19.9419 10.4571Z\" fill=\"white\"></path></svg>");
                builder.CloseElement();

                builder.CloseElement();
            }

            // Linux gets the same three buttons as Windows with its own sizes and markup.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                builder.OpenElement(200, "div");
                builder.AddAttribute(201, "class", "rightContainer");

                builder.OpenElement(202, "div");
                builder.AddAttribute(203, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Minimize));
                builder.AddAttribute(204, "class", "windowButton");
                builder.AddMarkupContent(205, "<svg width=\"48\" height=\"47\" viewBox=\"0 0 48 47\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><rect x=\"20\" y=\"27\" width=\"8\" height=\"1\" rx=\"0.25\" fill=\"white\"></rect></svg>");
                builder.CloseElement();

                if (IsMaximized)
                {
                    builder.OpenElement(206, "div");
                    builder.AddAttribute(207, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Unmaximize));
                    builder.AddAttribute(208, "class", "windowButton");
                    builder.AddMarkupContent(209, "<svg width=\"48\" height=\"47\" viewBox=\"0 0 48 47\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path fill-rule=\"evenodd\" clip-rule=\"evenodd\" d=\"M21 23V27H25V23H21ZM20.25 22C20.1119 22 20 22.1119 20 22.25V27.75C20 27.8881 20.1119 28 20.25 28H25.75C25.8881 28 26 27.8881 26 27.75V22.25C26 22.1119 25.8881 22 25.75 22H20.25Z\" fill=\"white\"></path>\r\n                             <path d=\"M22.25 20C22.1119 20 22 20.1119 22 20.25V20.75C22 20.8881 22.1119 21 22.25 21H26.75C26.8881 21 27 21.1119 27 21.25V25.75C27 25.8881 27.1119 26 27.25 26H27.75C27.8881 26 28 25.8881 28 25.75V20.25C28 20.1119 27.8881 20 27.75 20H22.25Z\" fill=\"#AFAFAF\"></path></svg>");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(210, "div");
                    builder.AddAttribute(211, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Maximize));
                    builder.AddAttribute(212, "class", "windowButton");
                    builder.AddMarkupContent(213, "<svg width=\"48\" height=\"47\" viewBox=\"0 0 48 47\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path fill-rule=\"evenodd\" clip-rule=\"evenodd\" d=\"M21 21V27H27V21H21ZM20.25 20C20.1119 20 20 20.1119 20 20.25V27.75C20 27.8881 20.1119 28 20.25 28H27.75C27.8881 28 28 27.8881 28 27.75V20.25C28 20.1119 27.8881 20 27.75 20H20.25Z\" fill=\"white\"></path></svg>");
                    builder.CloseElement();
                }

                builder.OpenElement(214, "div");
                builder.AddAttribute(215, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                builder.AddAttribute(216, "class", "windowButton");
                builder.AddMarkupContent(217, "<svg width=\"48\" height=\"47\" viewBox=\"0 0 48 47\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><circle cx=\"24\" cy=\"24\" r=\"9\" fill=\"#E14900\"></circle>\r\n                        <path d=\"M23.7175 25.0607C23.9128 24.8654 24.2294 24.8654 24.4246 25.0607L26.8995 27.5355C27.0948 27.7308 27.4113 27.7308 27.6066 27.5355C27.8019 27.3403 27.8019 27.0237 27.6066 26.8284L25.1317 24.3536C24.9365 24.1583 24.9365 23.8417 25.1317 23.6464L27.6066 21.1716C27.8019 20.9763 27.8019 20.6597 27.6066 20.4645C27.4113 20.2692 27.0948 20.2692 26.8995 20.4645L24.4246 22.9393C24.2294 23.1346 23.9128 23.1346 23.7175 22.9393L21.2426 20.4645C21.0474 20.2692 20.7308 20.2692 20.5355 20.4645C20.3403 20.6597 20.3403 20.9763 20.5355 21.1716L23.0104 23.6464C23.2057 23.8417 23.2057 24.1583 23.0104 24.3536L20.5355 26.8284C20.3403 27.0237 20.3403 27.3403 20.5355 27.5355C20.7308 27.7308 21.0474 27.7308 21.2426 27.5355L23.7175 25.0607Z\" fill=\"white\"></path></svg>");
                builder.CloseElement();

                builder.CloseElement();
            }

            // Closes the outer headerComponent div opened at sequence 0.
            builder.CloseElement();
        }

        /// <summary>
        /// Adds one Breadcrumb component using fixed offsets from sequence: +1 IsBlocked, +2 Text,
        /// +3 Icon, +4 BreadcrumbTypeParam. Null icon or isBlocked omits that parameter, so the
        /// component keeps its own default rather than receiving null.
        /// </summary>
        private static void AddBreadcrumb(RenderTreeBuilder builder, int sequence, string text, Breadcrumb.BreadcrumbType type, string icon = null, bool? isBlocked = null)
        {
            builder.OpenComponent<Breadcrumb>(sequence);
            if (isBlocked.HasValue)
            {
                builder.AddAttribute(sequence + 1, "IsBlocked", isBlocked.Value);
            }
            builder.AddAttribute(sequence + 2, "Text", text);
            if (icon != null)
            {
                builder.AddAttribute(sequence + 3, "Icon", icon);
            }
            builder.AddAttribute(sequence + 4, "BreadcrumbTypeParam", type);
            builder.CloseComponent();
        }
        #endregion

        #region EventHandlers 
        /// <summary>
        /// Runs once when the component starts: it stores the window and subscribes to every event
        /// this header listens to.
        /// </summary>
        protected override void OnInitialized()
        {
            // First throws if Electron has no window open yet, so the header assumes the main
            // window exists before it initialises; it must be assigned before the browserWindow
            // subscriptions below.
            browserWindow = Electron.WindowManager.BrowserWindows.First();
            NavigationService.RouteChange += ChangeRoute;
            NavigationService.RouteChangeBlock += BlockChangeRouteEvent;
            browserWindow.OnUnmaximize += OnUnmaximize;
            browserWindow.OnMaximize += OnMaximize;
            browserWindow.OnEnterFullScreen += OnEnterFullScreen;
            browserWindow.OnLeaveFullScreen += OnLeaveFullScreen;
            NavigationService.ScannedRouteChange += ChangeScannedRoute;
            browserWindow.OnResize += OnOnResize;

            TranslateService.ChangeLanguageEvent += OnChangeLanguage;
        }

        /// <summary>
        /// The language event can arrive outside the renderer's dispatcher, so the re-render is
        /// queued through InvokeAsync to pick up new translated strings.
        /// </summary>
        private void OnChangeLanguage()
        {
            InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }

        /// <summary>
        /// The services and the window outlive the header, so its handlers are removed with it.
        /// </summary>
        public void Dispose()
        {
            // Each subscription in OnInitialized has a matching removal here; any handler added
            // there needs one added here too.
            NavigationService.RouteChange -= ChangeRoute;
            NavigationService.RouteChangeBlock -= BlockChangeRouteEvent;
            browserWindow.OnUnmaximize -= OnUnmaximize;
            browserWindow.OnMaximize -= OnMaximize;
            browserWindow.OnEnterFullScreen -= OnEnterFullScreen;
            browserWindow.OnLeaveFullScreen -= OnLeaveFullScreen;
            NavigationService.ScannedRouteChange -= ChangeScannedRoute;
            browserWindow.OnResize -= OnOnResize;
            TranslateService.ChangeLanguageEvent -= OnChangeLanguage;
        }

        /// <summary>
        /// Resize measurement runs through InvokeAsync so the JS call and state changes happen on
        /// the renderer's dispatcher.
        /// </summary>
        private void OnOnResize()
        {
            InvokeAsync(() =>
            {
                CalculateBreadcrumbWidthResize();
            });
        }

        /// <summary>
        /// Every route change triggers a fresh measurement; the route string itself is not used.
        /// </summary>
        private async void ChangeRoute(string route)
        {
            CalculateBreadcrumbWidth();
        }

        /// <summary>
        /// Only flags a recalculation; measuring now would read the crumbs of the previous render.
        /// </summary>
        private void ChangeScannedRoute(Tuple<ScannedDirectoryUnit, int> scannedDirectoryUnitTuple)
        {
            isNeedReCalc = true;
        }

        #region Breadcrumbs
        /// <summary>
        /// Measures after a route change and sets the collapse state, then re-renders in every
        /// branch. The thresholds here use 250, while the resize path uses 200.
        /// </summary>
        private async void CalculateBreadcrumbWidth()
        {
            InvokeAsync(async () =>
            {
                // The JS function returns an integer width; zero or less is treated as the crumbs
                // not fitting.
                int width = await JS.InvokeAsync<int>("exampleJsFunctions.calcBreadcrumbsSize");
                // Overflow: collapsing starts, and each repeated overflow drops one more visible
                // crumb. From 0 the count jumps to the full unit count, e.g. 5, and later
                // overflows step it to 4, 3 and so on.
                if (width <= 0)
                {
                    hiddenBreadcrumbMode = true;
                    if (countVisibleBreadcrumb > 0)
                    {
                        countVisibleBreadcrumb--;
                    }
                    else { countVisibleBreadcrumb = NavigationService.ScannedDirectoryUnits.Count; }
                    StateHasChanged();
                }
                else if (!hiddenBreadcrumbMode && width < 250)
                {
                    hiddenBreadcrumbMode = true;
                    countVisibleBreadcrumb = NavigationService.ScannedDirectoryUnits.Count;
                    StateHasChanged();
                }
                else if (width > 250)
                {
                    hiddenBreadcrumbMode = false;
                    isNextBreadcrumbSetHiddenMode = false;
                    StateHasChanged();
                }
                else
                {
                    StateHasChanged();
                }
            });
        }
        /// <summary>
        /// Steps the collapse state one crumb per resize event. With 5 units and no collapse, an
        /// overflow sets countVisibleBreadcrumb to 4; a later width above 200 raises it to 5, and
        /// the next one, finding it equal to the count, resets it to 0 and leaves collapsed mode.
        /// </summary>
        private async void CalculateBreadcrumbWidthResize()
        {
            int width = await JS.InvokeAsync<int>("exampleJsFunctions.calcBreadcrumbsSize");
            if (width <= 0)
            {
                // The count is not taken below 1; once there, further overflows only re-render.
                if (hiddenBreadcrumbMode && countVisibleBreadcrumb > 1)
                {
                    countVisibleBreadcrumb--;
                }
                else if (!hiddenBreadcrumbMode)
                {
                    hiddenBreadcrumbMode = true;
                    countVisibleBreadcrumb = NavigationService.ScannedDirectoryUnits.Count - 1;
                }

                InvokeAsync(() =>
                {
                    StateHasChanged();
                });
            }
            else if (width > 200 && hiddenBreadcrumbMode)
            {
                if (countVisibleBreadcrumb == NavigationService.ScannedDirectoryUnits.Count)
                {
                    countVisibleBreadcrumb = 0;
                    hiddenBreadcrumbMode = false;
                }
                else
                {
                    countVisibleBreadcrumb++;
                }

                InvokeAsync(() =>
                {
                    StateHasChanged();
                });
            }
        }
        #endregion
        /// <summary>
        /// The first render is skipped because the crumbs have not been measured yet; the flag is
        /// cleared after starting the measurement, so the render that measurement triggers does not
        /// start another one.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender)
            {
                if (isNeedReCalc)
                {
                    CalculateBreadcrumbWidth();
                }
                isNeedReCalc = false;
            }
        }
        /// <summary>
        /// The block flag changes IsBlocked on the crumbs and gates the GoTo handlers; the render
        /// is queued because the event may arrive off the renderer's dispatcher.
        /// </summary>
        private void BlockChangeRouteEvent(bool block)
        {
            BlockChangeRoute = block;
            InvokeAsync(StateHasChanged);
        }
        #endregion

        #region Actions
        /// <summary>
        /// Window events update the state for the current platform and queue a render, since they
        /// come from Electron rather than from a Blazor UI event.
        /// </summary>
        private void OnUnmaximize()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                IsMaximized = false;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                IsMaximizedOSX = false;
            }

            InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }
        /// <summary>
        /// Navigation from the scan crumb is ignored while routes are blocked.
        /// </summary>
        private void GoToHomeRoute()
        {
            if (!BlockChangeRoute)
            {
                NavigationService.GoToHomeRoute();
            }
        }

        /// <summary>
        /// Clearing the disk name is how the large-files page returns to its top level; it is
        /// skipped while routes are blocked.
        /// </summary>
        private void GoToHomeLargeFiles()
        {
            if (!BlockChangeRoute)
            {
                NavigationService.SetLargeFileActiveDiskName(string.Empty);
            }
        }

        /// <summary>
        /// The drive crumb navigates only when routes are not blocked.
        /// </summary>
        private void GoToDriveRoute()
        {
            if (!BlockChangeRoute)
            {
                NavigationService.GoToDriveRoute();
            }
        }

        private void OnMaximize()
        {

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                IsMaximized = true;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                IsMaximizedOSX = true;
            }

            InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }
        /// <summary>
        /// Full-screen entry sets IsMaximized on all platforms, which is what drives the macOS
        /// button choice.
        /// </summary>
        private void OnEnterFullScreen()
        {
            IsMaximized = true;
            InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }
        /// <summary>
        /// Leaving full screen clears IsMaximized on all platforms, which also resets the Windows
        /// and Linux button to maximize.
        /// </summary>
        private void OnLeaveFullScreen()
        {
            IsMaximized = false;
            InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }
        private void Close()
        {
            browserWindow.Close();
        }
        /// <summary>
        /// Every platform other than Windows and Linux leaves full screen here instead of
        /// unmaximizing, matching how Maximize enters full screen on macOS.
        /// </summary>
        private void Unmaximize()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                browserWindow.Unmaximize();
            }
            else
            {
                browserWindow.SetFullScreen(false);
            }
        }
        /// <summary>
        /// On Windows and Linux this maximizes; on macOS it enters full screen; any other platform
        /// does nothing.
        /// </summary>
        private void Maximize()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                browserWindow.Maximize();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                browserWindow.SetFullScreen(true);
            }
        }
        private void Minimize()
        {
            browserWindow.Minimize();
        }
        /// <summary>
        /// Double-clicking the title area toggles maximize only on macOS, switching on
        /// IsMaximizedOSX and updating it right away rather than waiting for the window event;
        /// other platforms ignore it.
        /// </summary>
        private void OnDBlclick()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                if (IsMaximizedOSX)
                {
                    browserWindow.Unmaximize();
                    IsMaximizedOSX = false;
                }
                else
                {
                    browserWindow.Maximize();
                    IsMaximizedOSX = true;
                }
            }
        }
        #endregion
    }
}
