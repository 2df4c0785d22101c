/*
 * Draws a horizontal bar that splits either disk space or file categories into coloured segments,
 * each with a hover dropdown. In space mode, Init sorts ScannedUnits by size, largest first. It
 * runs on initialisation and again whenever parameters arrive. The first twelve units get their
 * own segments, sized as percentages of TotalSize; later units are merged into one "more" segment,
 * and a free-space segment can close the bar. In types mode there is one segment per file category
 * that has files, coloured from FileTypesService. Hover can start from a segment's mouseover or
 * from a scanning-table row via ScanningService events, which store a path that the next render
 * matches against unit paths; Dispose detaches those events.
 */
using Jalveren.Components.Dropdown;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Jalveren.Components
{
    /// <summary>
    /// Implements IDisposable so that the two ScanningService handlers attached in OnInitialized
    /// can be detached again.
    /// </summary>
    public class SegmentBar : ComponentBase, IDisposable
    {
        [Inject]
        private IJSRuntime JS { get; set; }

        [Inject]
        private NavigationService NavigationService { get; set; }

        [Inject]
        private FileTypesService FileTypesService { get; set; }

        [Inject] 
        private ScanningService ScanningService { get; set; }

        [Parameter]
        public ScannedData ScannedData { get; set; }

        [Parameter]
        public List<ScannedDirectoryUnit> ScannedDirectoryUnits { get; set; }

        [Parameter]
        public List<ScannedFileUnit> ScannedFileUnits { get; set; }

        [Parameter]
        public ScannedDirectoryUnit DirectoryUnit { get; set; }

        /// <summary>
        /// Gates hover and click handling, turns on click stopPropagation, and picks the
        /// "activeText" and "barActive" CSS classes.
        /// </summary>
        [Parameter]
        public bool IsActive { get; set; }

        /// <summary>
        /// Raised by onClickBar with the clicked directory and the palette index of its segment.
        /// </summary>
        [Parameter]
        public EventCallback<Tuple<ScannedDirectoryUnit, int>> OnClickSegmentCallback { get; set; }

        /// <summary>
        /// Replaced by Init with a new sorted list. Any element whose runtime type is not exactly
        /// ScannedDirectoryUnit is cast to ScannedFileUnit.
        /// </summary>
        [Parameter]
        public List<ScannedBaseUnit> ScannedUnits { get; set; }

        /// <summary>
        /// Divisor for every segment percentage in both modes, and also passed to each Dropdown.
        /// </summary>
        [Parameter]
        public long TotalSize { get; set; }

        /// <summary>
        /// Enumerated in dictionary order, so that order sets the order of the type segments.
        /// </summary>
        [Parameter]
        public Dictionary<FileTypesCategory, FileTypeSegmentInfo> TypesInfoData { get; set; }

        /// <summary>
        /// When it is -1, the palette starts at index 0 and a free-space segment may be added.
        /// Otherwise the palette continues from this index, as set out in
        /// RenderSpaceSegmentationSegment.
        /// </summary>
        [Parameter]
        public int LastSegmentColor { get; set; } = -1;

        [Parameter]
        public SegmentBarTypes SegmentBarType { get; set; } = SegmentBarTypes.SpaceSegmentation;

        /// <summary>
        /// Holds the full path of the scanning-table row under the mouse, or null. It is compared
        /// with unit FullName values while space segments render.
        /// </summary>
        private string hoveredItemPath { get; set; }

        /// <summary>
        /// Hovered space segment: -1 means none, -2 means the "more" segment, and any other value
        /// is a palette index into Colors.
        /// </summary>
        private int colorIndexHovered = -1;
        /// <summary>
        /// Colour string of the hovered type segment, or "" when none is hovered. Type segments are
        /// matched by colour, not by category.
        /// </summary>
        private string colorTypeSegmentHovered = "";

        /// <summary>
        /// Twelve colours, the same number as countSegments. Palette indexes wrap back to 0 past
        /// the last entry.
        /// </summary>
        private string[] Colors = new string[] { "#EB756E", "#DE8C51", "#E1BB70",
            "#97D17B", "#73CDB7", "#77BAE0", "#8E80E0", "#CF8FB9", "#DA9E91", "#A7B5D1", "#E1D7B1", "#CBCBCB" };

        /// <summary>
        /// The trailing semicolon ends the CSS declaration when the value is placed into a style
        /// attribute.
        /// </summary>
        private string freeSpaceColor = "rgba(255, 255, 255, 0.15);";

        /// <summary>
        /// A gradient, so it is applied with the "background" shorthand rather than
        /// "background-color".
        /// </summary>
        private string moreColor = "linear-gradient(270deg, #71CE75 50%, rgba(74, 159, 77, 0.8) 100%);";

        private string moreBorderColor = "#71CE75";

        /// <summary>
        /// Space mode shows a dropdown only when this is true and colorIndexHovered matches the
        /// segment.
        /// </summary>
        private bool isHovered { get; set; }

        private long TotalFilesSize { get; set; }

        /// <summary>
        /// One value shared by every dropdown: the last result of the JS fit check, passed as
        /// IsLeftSide.
        /// </summary>
        private bool IsLeftDropDownSide { get; set; }

        /// <summary>
        /// Most units drawn as their own segment; every unit after this count goes into the "more"
        /// segment.
        /// </summary>
        private const int countSegments = 12;

        /// <summary>
        /// Hand-built render tree with fixed sequence numbers. It holds a header with an icon and
        /// label chosen by SegmentBarType, then a bar div holding the segment fragments. Sequence
        /// numbers must stay constant per position so the diffing can match elements between
        /// renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "segmentBar");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "textContainer");
            if (SegmentBarType == SegmentBarTypes.SpaceSegmentation)
            {
                builder.AddMarkupContent(4, "<svg width=\"12\" height=\"11\" viewBox=\"0 0 12 11\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M10.7569 1.43225H5.38358L5.16658 1.01415C4.96661 0.566232 4.52196 0.277786 4.03144 0.277786H1.24312C0.556556 0.277816 0 0.834342 0 1.52094V4.71802V7.41327V9.62472C0 10.231 0.491387 10.7223 1.09759 10.7223H10.9024C11.5086 10.7223 12 10.231 12 9.62472V7.41327V4.71802V2.67538C12 1.98884 11.4434 1.43225 10.7569 1.43225ZM4.02781 1.5265C4.03735 1.54776 4.04752 1.56872 4.05825 1.58938L4.27526 2.00751C4.49003 2.42124 4.91738 2.68091 5.38355 2.68091L10.7513 2.68097V3.62039H1.24868V1.52647H4.02781V1.5265Z\" fill=\"white\" fill-opacity=\"0.9\"></path></svg>");
            }
            else
            {
                builder.AddMarkupContent(5, "<svg width=\"12\" height=\"13\" viewBox=\"0 0 12 13\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M10.6434 0.875H1.35723C0.608697 0.875 0 1.4835 0 2.23291V10.7675C0 11.516 0.608697 12.1239 1.35723 12.1239H10.6434C11.3919 12.1239 12 11.516 12 10.7675V2.23291C12 1.4835 11.3919 0.875 10.6434 0.875ZM7.75981 2.89447C8.48367 2.89447 9.07072 3.48155 9.07072 4.20538C9.07072 4.9292 8.48363 5.51629 7.75981 5.51629C7.03574 5.51629 6.4489 4.9292 6.4489 4.20538C6.4489 3.48155 7.03574 2.89447 7.75981 2.89447ZM10.2178 10.8693H5.99988H1.9699C1.60785 10.8693 1.4466 10.6073 1.60981 10.2842L3.85958 5.82809C4.02259 5.50496 4.33326 5.47612 4.55328 5.76362L6.81549 8.71997C7.0355 9.00751 7.42005 9.03197 7.67457 8.77436L8.22799 8.21395C8.48231 7.95634 8.85701 7.98823 9.06457 8.28473L10.4976 10.3318C10.7048 10.6287 10.5798 10.8693 10.2178 10.8693Z\" fill=\"white\" fill-opacity=\"0.9\"></path></svg>");
            }
            builder.OpenElement(6, "p");
            builder.AddAttribute(7, "class", "medium12 " + (IsActive ? "activeText" : "text"));
            // Label text is looked up by a key that depends on the bar type.
            builder.AddContent(8, SegmentBarType == SegmentBarTypes.SpaceSegmentation ? TranslateService.GetTranslate("segmentBarSpaceSegmentation") : TranslateService.GetTranslate("segmentBarFileTypes"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(9, "\r\n    ");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "bar " + (IsActive ? "barActive" : ""));
            if (SegmentBarType == SegmentBarTypes.SpaceSegmentation)
            {
                // Each fragment is added at the same sequence number inside the loop; the
                // fragments hold their own sequence numbers.
                foreach (var segment in RenderSpaceSegmentationSegment())
                {
                    builder.AddContent(12, segment);
                }
            }
            else
            {
                foreach (var segment in RenderTypeSegmentationSegment())
                {
                    builder.AddContent(13, segment);
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n");
        }

        /// <summary>
        /// Does nothing when inactive. It sets isHovered first, awaits the JS fit check for the
        /// element with this id, and only then stores the index. The dropdown therefore appears
        /// after the JS call returns. It is also called from within RenderSpaceSegmentationSegment
        /// when a table row is hovered.
        /// </summary>
        private async void OnHover(int hoverSegmentColorIndex, string id, bool isOther = false)
        {
            if (IsActive)
            {
                isHovered = true;
                IsLeftDropDownSide = await JS.InvokeAsync<bool>("exampleJsFunctions.segmentIsFits", id, isOther);
                colorIndexHovered = hoverSegmentColorIndex;
                StateHasChanged();
            }
        }

        /// <summary>
        /// isHovered is cleared because type segments decide visibility from colorTypeSegmentHovered
        /// alone. The colour is stored before the JS call, so a mouse-out while it runs is not
        /// undone when it returns.
        /// </summary>
        private async void OnHoverTypeSegment(string hoverSegmentColor, string id, bool isOther = false)
        {
            if (IsActive)
            {
                isHovered = false;
                colorTypeSegmentHovered = hoverSegmentColor;
                IsLeftDropDownSide = await JS.InvokeAsync<bool>("exampleJsFunctions.segmentIsFits", id, isOther);
                StateHasChanged();
            }
        }

        /// <summary>
        /// Clears hover state for both modes. It does not call StateHasChanged: through an
        /// EventCallback bound to this component, Blazor re-renders after the handler. The call
        /// from TableScanningRowMouseLeave triggers no render here.
        /// </summary>
        private void OnOutHover()
        {
            colorIndexHovered = -1;
            colorTypeSegmentHovered = "";
            isHovered = false;
        }
        /// <summary>
        /// Sorts the units before subscribing, so the first render already sees sorted data.
        /// </summary>
        protected override void OnInitialized()
        {
            Init();
            ScanningService.TableScanningRowMouseEnter += TableScanningRowMouseEnter;
            ScanningService.TableScanningRowMouseLeave += TableScanningRowMouseLeave;
        }
        /// <summary>
        /// Only stores the path. The hover takes effect the next time this component renders.
        /// </summary>
        private void TableScanningRowMouseEnter(string path)
        {
            hoveredItemPath = path;
        }
        private void TableScanningRowMouseLeave(string path)
        {
            hoveredItemPath = null;
            OnOutHover();
        }

        /// <summary>
        /// Runs after each parameter update, so the units are re-sorted and the space-mode hover
        /// index is reset every time the parent passes parameters.
        /// </summary>
        protected override void OnParametersSet()
        {
            Init();
        }
        private void Init()
        {
            // Sort key is TotalSize for directories and File.Length for files. For example,
            // directory 500, file 800, directory 300 becomes file 800, directory 500, directory
            // 300.
            ScannedUnits = this.ScannedUnits.OrderByDescending(o => o.GetType() == typeof(ScannedDirectoryUnit) ? ((ScannedDirectoryUnit)o).TotalSize : ((ScannedFileUnit)o).File.Length).ToList();
            colorIndexHovered = -1;
        }

        /// <summary>
        /// Returns one fragment per shown unit, then an optional "more" fragment and an optional
        /// free-space fragment. Along the way it rebuilds
        /// NavigationService.ShownScannedDirectoryUnits and may start a hover for a path hovered in
        /// the table.
        /// </summary>
        private List<RenderFragment> RenderSpaceSegmentationSegment()
        {
            var bar = new List<RenderFragment>();

            var countShowSegments = 0;

            // Chooses the first palette index. For example, with LastSegmentColor 3 it starts at
            // 4. It stays at 3 in folder mode when NavigationService holds exactly one directory
            // unit, so that child keeps the parent's colour.
            var activeColorIter = 0;
            if (LastSegmentColor == -1)
            {
                activeColorIter = 0;
            }
            else if (NavigationService.IsFolderMode && NavigationService.ScannedDirectoryUnits.Count == 1)
            {
                activeColorIter = LastSegmentColor;
            }
            else
            {
                activeColorIter = LastSegmentColor + 1;
            }

            var isMore = false;
            // Turns false once a coloured segment has started a hover from hoveredItemPath in this
            // pass. That stops the "more" segment from claiming the same table hover.
            var isOnHover = true;
            // Adds up the percentages of every unit, including those merged into "more", so the
            // free-space width can be taken from it.
            double totalPercent = 0;
            double otherPercent = 0;
            var moreDropdownData = new MoreDropdownData();
            // Reset on each render, so it lists only this render's directory segments, each with
            // its full path and palette index.
            NavigationService.ShownScannedDirectoryUnits = new List<Tuple<string, int>>();
            foreach (var scannedUnit in ScannedUnits)
            {
                // One-based counter, so element ids run "segment1", "segment2" and so on, and the
                // 13th unit is the first to go into "more".
                countShowSegments++;
                ScannedDirectoryUnit directoryUnit;
                ScannedFileUnit fileUnit;

                if (countShowSegments <= countSegments)
                {

                    // road back to staring loop in colors array
                    if (activeColorIter > Colors.Length - 1)
                    {
                        activeColorIter = 0;
                    }

                    // Fragments run after the loop has moved activeColorIter on, so each closure
                    // needs its own copy of the index.
                    var localColorIterator = activeColorIter;

                    // if is scannedDirectoryUnit then render directory segment 
                    // else render file segment
                    if (scannedUnit.GetType() == typeof(ScannedDirectoryUnit))
                    {
                        directoryUnit = scannedUnit as ScannedDirectoryUnit;
                        // Rounded to two decimals. For example, 333 of a TotalSize of 2000 gives
                        // 16.65.
                        var percent = Math.Round((double)directoryUnit.TotalSize / TotalSize * 100, 2);
                        totalPercent += percent;
                        // Also used as the element id, and passed to the JS fit check so it can
                        // find this segment.
                        var id = "segment" + countShowSegments;
                        NavigationService.ShownScannedDirectoryUnits.Add(new Tuple<string, int>(directoryUnit.DirectoryInfo.FullName, activeColorIter));

                        // Starts a hover when the table row's path is this directory. The index
                        // check stops a repeat on the render that OnHover itself triggers through
                        // StateHasChanged.
                        if(hoveredItemPath == directoryUnit.DirectoryInfo.FullName && localColorIterator != colorIndexHovered)
                        {
                            OnHover(localColorIterator, id);
                            isOnHover = false;
                        }

                        bar.Add(builder =>
                        {
                            builder.AddContent(1, segmentBuilder =>
                            {
                                segmentBuilder.OpenElement(17, "div");
                                segmentBuilder.AddAttribute(18, "class", "segmentContainer");
                                // The 12px minimum keeps very small units visible and hoverable.
                                // Invariant culture keeps a dot as the decimal separator that CSS
                                // needs.
                                segmentBuilder.AddAttribute(19, "style", "min-width:12px; width: " + Math.Round(percent, 2).ToString(CultureInfo.InvariantCulture) + "%; position: relative");
                                segmentBuilder.OpenElement(20, "div");
                                segmentBuilder.AddAttribute(21, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => { OnHover(localColorIterator, id); }));
                                segmentBuilder.AddAttribute(22, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => { OnOutHover(); }));
                                // While active, a click on the segment does not bubble to the
                                // bar's parents.
                                segmentBuilder.AddEventStopPropagationAttribute(23, "onclick", IsActive);
                                // onClickBar checks IsActive again, so clicks while inactive are
                                // ignored.
                                segmentBuilder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => onClickBar(directoryUnit, localColorIterator)));
                                segmentBuilder.AddAttribute(25, "class", "segment");
                                // While one segment is hovered, every other segment is dimmed to
                                // Helper.SegmentBarOpacity, and the hovered one stays at full
                                // opacity.
                                segmentBuilder.AddAttribute(26, "style", String.Format("width: 100%; background-color: {0}; {1}", Colors[localColorIterator], isHovered && colorIndexHovered != -1 && localColorIterator != colorIndexHovered ? "opacity: " + Helper.SegmentBarOpacity.ToString(CultureInfo.InvariantCulture) : "opacity: 1"));
                                segmentBuilder.AddAttribute(27, "id", id);
                                segmentBuilder.AddMarkupContent(28, "&nbsp");
                                segmentBuilder.CloseElement();
                                segmentBuilder.OpenComponent<Dropdown.Dropdown>(30);
                                segmentBuilder.AddAttribute(31, "Top", 18);
                                segmentBuilder.AddAttribute(32, "TotalSize", TotalSize);
                                segmentBuilder.AddAttribute(33, "ScannedDirectoryUnit", directoryUnit);
                                segmentBuilder.AddAttribute(34, "Type", Dropdown.Dropdown.DropdownType.Directory);
                                segmentBuilder.AddAttribute(35, "Color", Colors[localColorIterator]);
                                segmentBuilder.AddAttribute(36, "IsLeftSide", IsLeftDropDownSide);
                                // Only the dropdown whose palette index equals the hovered index
                                // is visible.
                                segmentBuilder.AddAttribute(37, "IsVisible", isHovered && localColorIterator == colorIndexHovered);
                                segmentBuilder.CloseComponent();
                                segmentBuilder.CloseElement();
                                segmentBuilder.AddMarkupContent(38, "\r\n");
                            });
                        });
                    }
                    else
                    {
                        // File segments get no click handler and are not added to
                        // ShownScannedDirectoryUnits.
                        fileUnit = scannedUnit as ScannedFileUnit;
                        // Same two-decimal percentage, taken from the file length.
                        var percent = Math.Round((double)fileUnit.File.Length / TotalSize * 100, 2);
                        totalPercent += percent;
                        var id = "segment" + countShowSegments;

                        // Same hover trigger as for directories, matched on the file's full path.
                        if (hoveredItemPath == fileUnit.File.FullName && localColorIterator != colorIndexHovered)
                        {
                            OnHover(localColorIterator, id);
                            isOnHover = false;
                        }

                        bar.Add(builder =>
                        {
                            builder.AddContent(1, segmentBuilder =>
                            {
                                segmentBuilder.OpenElement(39, "div");
                                segmentBuilder.AddAttribute(40, "class", "segmentContainer");
                                segmentBuilder.AddAttribute(41, "style", "min-width:12px; width: " + Math.Round(percent, 2).ToString(CultureInfo.InvariantCulture) + "%; position: relative");
                                segmentBuilder.OpenElement(42, "div");
                                segmentBuilder.AddAttribute(43, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => { OnHover(localColorIterator, id); }));
                                segmentBuilder.AddAttribute(44, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => { OnOutHover(); }));
                                segmentBuilder.AddEventStopPropagationAttribute(45, "onclick", IsActive);
                                segmentBuilder.AddAttribute(46, "class", "segment");
                                // Same dimming rule as for directory segments.
                                segmentBuilder.AddAttribute(47, "style", String.Format("width: 100%; background-color: {0}; {1}", Colors[localColorIterator], isHovered && colorIndexHovered != -1 && localColorIterator != colorIndexHovered ? "opacity: " + Helper.SegmentBarOpacity.ToString(CultureInfo.InvariantCulture) : "opacity: 1"));
                                segmentBuilder.AddAttribute(48, "id", id);
                                segmentBuilder.AddMarkupContent(49, "&nbsp");
                                segmentBuilder.CloseElement();
                                segmentBuilder.OpenComponent<Dropdown.Dropdown>(51);
                                segmentBuilder.AddAttribute(52, "Top", 18);
                                segmentBuilder.AddAttribute(53, "TotalSize", TotalSize);
                                segmentBuilder.AddAttribute(54, "ScannedFileUnit", fileUnit);
                                segmentBuilder.AddAttribute(55, "Type", Dropdown.Dropdown.DropdownType.File);
                                segmentBuilder.AddAttribute(56, "Color", Colors[localColorIterator]);
                                segmentBuilder.AddAttribute(57, "IsLeftSide", IsLeftDropDownSide);
                                // Visible only for the hovered palette index.
                                segmentBuilder.AddAttribute(58, "IsVisible", isHovered && localColorIterator == colorIndexHovered);
                                segmentBuilder.CloseComponent();
                                segmentBuilder.CloseElement();
                                segmentBuilder.AddMarkupContent(59, "\r\n");
                            });
                        });
                    }

                }
                else
                {
                    // Every unit after the twelfth is gathered into MoreDropdownData, with its
                    // size and a count of folders or files.
                    isMore = true;

                    moreDropdownData.ScannedBaseUnits.Add(scannedUnit);

                    if(scannedUnit.GetType() == typeof(ScannedDirectoryUnit))
                    {
                        directoryUnit = scannedUnit as ScannedDirectoryUnit;
                        moreDropdownData.Size += directoryUnit.TotalSize;
                        moreDropdownData.CountFolders++;
                        // Each merged unit's rounded percentage is added both to the "more" width
                        // and to the overall total.
                        var percent = Math.Round((double)directoryUnit.TotalSize / TotalSize * 100, 2);
                        otherPercent = otherPercent + percent;
                        totalPercent += percent;
                    }
                    else
                    {
                        fileUnit = scannedUnit as ScannedFileUnit;
                        moreDropdownData.Size +=  fileUnit.File.Length;
                        moreDropdownData.CountFiles++;
                        var percent = Math.Round((double)fileUnit.File.Length / TotalSize * 100, 2);
                        otherPercent = otherPercent + percent;
                        totalPercent += percent;
                    }
                
                }

                // Advances for every unit. Past the twelfth unit the value is no longer used for
                // colours.
                activeColorIter++;
            }

            // Drawn only if at least one unit was merged. Its hover index -2 is never a palette
            // index.
            if(isMore)
            {
                var otherId = "otherSegment";
                // Takes the table hover when a row path is set, no segment is hovered yet, and no
                // coloured segment matched the path in this pass. In that case it hovers the
                // "more" segment with isOther false, while mouseover passes true.
                if(hoveredItemPath != null && colorIndexHovered == -1)
                {
                    if(isOnHover)
                    {
                        OnHover(-2, otherId, false);
                    }
                    
                }
                bar.Add(builder =>
                {
                    builder.AddContent(1, segmentBuilder =>
                    {
                        segmentBuilder.OpenElement(60, "div");
                        segmentBuilder.AddAttribute(61, "class", "segmentContainer");
                        // Width is the sum of the merged units' percentages, again with a 12px
                        // minimum.
                        segmentBuilder.AddAttribute(62, "style", "min-width:12px; width: " + Math.Round(otherPercent, 2).ToString(CultureInfo.InvariantCulture) + "%; position: relative");
                        segmentBuilder.OpenElement(63, "div");
                        segmentBuilder.AddAttribute(64, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => { OnHover(-2, otherId, true); }));
                        segmentBuilder.AddAttribute(65, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => { OnOutHover(); }));
                        segmentBuilder.AddEventStopPropagationAttribute(66, "onclick", IsActive);
                        segmentBuilder.AddAttribute(67, "class", "segment");
                        // Dimmed when another segment is hovered, by the same opacity rule as
                        // coloured segments, with -2 as its own index.
                        segmentBuilder.AddAttribute(68, "style", String.Format("width: 100%; background: {0}; {1}", moreColor, isHovered && colorIndexHovered != -1 && -2 != colorIndexHovered ? "opacity: " + Helper.SegmentBarOpacity.ToString(CultureInfo.InvariantCulture) : "opacity: 1"));
                        segmentBuilder.AddAttribute(69, "id", otherId);
                        segmentBuilder.AddMarkupContent(70, "&nbsp");
                        segmentBuilder.CloseElement();
                        segmentBuilder.OpenComponent<Dropdown.Dropdown>(72);
                        segmentBuilder.AddAttribute(73, "Top", 18);
                        // The dropdown gets the merged units and their totals instead of a single
                        // unit.
                        segmentBuilder.AddAttribute(74, "MoreDropdownData", moreDropdownData);
                        segmentBuilder.AddAttribute(75, "TotalSize", TotalSize);
                        segmentBuilder.AddAttribute(76, "Type", Dropdown.Dropdown.DropdownType.More);
                        segmentBuilder.AddAttribute(77, "Color", moreBorderColor);
                        segmentBuilder.AddAttribute(78, "IsLeftSide", IsLeftDropDownSide);
                        segmentBuilder.AddAttribute(79, "IsVisible", isHovered && -2 == colorIndexHovered);
                        segmentBuilder.CloseComponent();
                        segmentBuilder.CloseElement();
                    });
                });
            }

            // Shown only when LastSegmentColor is -1 and NavigationService is not in folder mode.
            // Its width is what the units leave of 100%. For example, a total of 72.35 leaves
            // 27.65. It has no minimum width, no hover handlers and no dropdown.
            if (LastSegmentColor == -1 && !NavigationService.IsFolderMode)
            {
                var freePercent = 100 - totalPercent;
                bar.Add(builder =>
                {
                    builder.AddContent(1, segmentBuilder =>
                    {
                        segmentBuilder.OpenElement(80, "div");
                        segmentBuilder.AddAttribute(81, "class", "segmentContainer");
                        segmentBuilder.AddAttribute(82, "style", "width: " + Math.Round(freePercent, 2).ToString(CultureInfo.InvariantCulture) + "%;");
                        segmentBuilder.OpenElement(83, "div");
                        segmentBuilder.AddEventStopPropagationAttribute(84, "onclick", IsActive);
                        segmentBuilder.AddAttribute(85, "class", "segment");
                        segmentBuilder.AddAttribute(86, "style", String.Format("width: 100%; background: {0}", freeSpaceColor));
                        segmentBuilder.AddMarkupContent(87, "&nbsp");
                        segmentBuilder.CloseElement();
                        segmentBuilder.CloseElement();
                        segmentBuilder.AddMarkupContent(88, "\r\n");
                    });
                });
            }

            return bar;
        }

        /// <summary>
        /// One segment per category whose CountFiles is non-zero, sized by the category's Size over
        /// TotalSize. Hover here goes through OnHoverTypeSegment and colorTypeSegmentHovered
        /// instead of palette indexes.
        /// </summary>
        private List<RenderFragment> RenderTypeSegmentationSegment()
        {
            var bar = new List<RenderFragment>();

            foreach (var typeInfo in TypesInfoData)
            {
                if (typeInfo.Value.CountFiles == 0)
                {
                    continue;
                }

                var percent = Math.Round((double)typeInfo.Value.Size / TotalSize * 100, 2);
                // The id is built from the category enum's name, for example "segment" plus the
                // key's ToString().
                var id = "segment" + typeInfo.Key.ToString();

                // The colour is looked up per category; it is both the fill and the hover key.
                var localColor = FileTypesService.TypeSegmentColors[typeInfo.Key];
                var localFileTypeSegmentInfo = typeInfo.Value;
                bar.Add(builder =>
                {
                    builder.AddContent(1, segmentBuilder =>
                    {
                        segmentBuilder.OpenElement(89, "div");
                        segmentBuilder.AddAttribute(90, "class", "segmentContainer");
                        segmentBuilder.AddAttribute(91, "style", "min-width:12px; width: " + Math.Round(percent, 2).ToString(CultureInfo.InvariantCulture) + "%; position: relative");
                        segmentBuilder.OpenElement(92, "div");
                        segmentBuilder.AddAttribute(93, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => { OnHoverTypeSegment(localColor, id); }));
                        segmentBuilder.AddAttribute(94, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => { OnOutHover(); }));
                        segmentBuilder.AddEventStopPropagationAttribute(95, "onclick", IsActive);
                        segmentBuilder.AddAttribute(96, "class", "segment");
                        // While a type segment is hovered, every segment with a different colour
                        // is dimmed.
                        segmentBuilder.AddAttribute(97, "style", String.Format("width: 100%; background-color: {0}; {1}", localColor, colorTypeSegmentHovered != "" && localColor != colorTypeSegmentHovered
                            ? "opacity: " + Helper.SegmentBarOpacity.ToString(CultureInfo.InvariantCulture) : "opacity: 1"));
                        segmentBuilder.AddAttribute(98, "id", id);
                        segmentBuilder.AddMarkupContent(99, "&nbsp");
                        segmentBuilder.CloseElement();
                        segmentBuilder.OpenComponent<Dropdown.Dropdown>(101);
                        segmentBuilder.AddAttribute(102, "Top", 18);
                        segmentBuilder.AddAttribute(103, "TotalSize", TotalSize);
                        segmentBuilder.AddAttribute(104, "FileTypeSegmentInfo", localFileTypeSegmentInfo);
                        segmentBuilder.AddAttribute(105, "Type", Dropdown.Dropdown.DropdownType.Type);
                        segmentBuilder.AddAttribute(106, "Color", localColor);
                        segmentBuilder.AddAttribute(107, "IsLeftSide", IsLeftDropDownSide);
                        // The dropdown shows when this segment's colour equals the hovered colour.
                        // It does not use isHovered, which is why OnHoverTypeSegment clears it.
                        segmentBuilder.AddAttribute(108, "IsVisible", localColor == colorTypeSegmentHovered);
                        segmentBuilder.CloseComponent();
                        segmentBuilder.CloseElement();
                        segmentBuilder.AddMarkupContent(109, "\r\n");
                    });
                });
            }

            return bar;
        }

        /// <summary>
        /// Bound only on directory segments. It passes the directory together with its palette
        /// index, so the receiver can continue colouring from that index.
        /// </summary>
        private void onClickBar(ScannedDirectoryUnit unit, int colorIterator)
        {
            if (!IsActive)
            {
                return;
            }

            var pack = new Tuple<ScannedDirectoryUnit, int>(unit, colorIterator);
            // The returned task is not awaited here.
            OnClickSegmentCallback.InvokeAsync(pack);
        }

        /// <summary>
        /// Removes the same two handlers added in OnInitialized.
        /// </summary>
        void IDisposable.Dispose()
        {
            ScanningService.TableScanningRowMouseEnter -= TableScanningRowMouseEnter;
            ScanningService.TableScanningRowMouseLeave -= TableScanningRowMouseLeave;
        }

        /// <summary>
        /// Explicit values 1 and 2. The SegmentBarType parameter defaults to SpaceSegmentation.
        /// </summary>
        public enum SegmentBarTypes
        {
            SpaceSegmentation = 1,
            TypesSegmentation = 2,
        }
    }
}
