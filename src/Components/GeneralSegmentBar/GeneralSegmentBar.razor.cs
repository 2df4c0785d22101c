/*
 * Draws a horizontal usage bar in which each of the largest scanned directories and files gets a
 * coloured segment sized by its share of a total. Init merges the directory and file lists,
 * computes the total and sorts the units largest first. On each render,
 * RenderSpaceSegmentationSegment turns the sorted units into fragments: individual segments for
 * the first twelve, one combined "more" segment for the rest and, outside folder mode, a
 * free-space segment. Mouse handlers write the shared hover fields and the dropdown side, which
 * the fragments read on the next render to raise segments and show dropdowns. A click on a
 * directory segment goes to NavigationService.GoScannedRouteChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Jalveren.Components.GeneralSegmentBar
{
    /// <summary>
    /// ScannedDirectoryUnits and ScannedFileUnits must both be set before the first render, because
    /// Init copies both into one list; ScannedData is read only outside folder mode.
    /// </summary>
    public class GeneralSegmentBar : ComponentBase
    {
        [Inject] 
        private NavigationService NavigationService { get; set; }
        [Parameter]
        public int GeneralDirectoryColor { get; set; } = -1;
        [Parameter]
        public ScannedData ScannedData { get; set; }
        [Parameter]
        public List<ScannedDirectoryUnit> ScannedDirectoryUnits { get; set; }
        [Parameter]
        public List<ScannedFileUnit> ScannedFileUnits { get; set; }
        [Parameter]
        public ScannedDirectoryUnit DirectoryUnit { get; set; }

        [Parameter] 
        public EventCallback<Tuple<ScannedDirectoryUnit, int>> OnClickSegmentCallback { get; set; }

        /// <summary>
        /// Set by both hover handlers and cleared by OnOutHover; the render closures read it
        /// together with the two hover index fields.
        /// </summary>
        private bool isHovered { get; set; }
        /// <summary>
        /// Directories and files merged into one list and sorted largest first by Init; segments
        /// are drawn in this order.
        /// </summary>
        private List<ScannedBaseUnit> ScannedUnits { get; set; }
        /// <summary>
        /// Number of units drawn as their own segments; the thirteenth unit and any after it go
        /// into the "more" segment.
        /// </summary>
        private const int countSegments = 12;
        /// <summary>
        /// Denominator of every percentage: the drive's total size outside folder mode, otherwise
        /// the sum of all unit sizes, so that the segments add up to about 100%.
        /// </summary>
        private long TotalSize { get; set; }
        /// <summary>
        /// -1 means no top-level segment is hovered, -2 means the "more" segment is hovered, and
        /// any other value is the colour index of the hovered segment.
        /// </summary>
        private int colorIndexHovered = -1;
        /// <summary>
        /// Colour index of the hovered nested segment, or -1; it decides whether the nested
        /// dropdown is visible.
        /// </summary>
        private int colorIndexSecondLevelHovered = -1;
        /// <summary>
        /// Twelve entries, matching countSegments, so each individually drawn segment gets its own
        /// colour.
        /// </summary>
        private string[] Colors = new[] { "#EB756E", "#DE8C51", "#E1BB70", "#97D17B", "#73CDB7",
            "#77BAE0", "#8E80E0", "#CF8FB9", "#DA9E91", "#A7B5D1", "#E1D7B1", "#CBCBCB" };
        /// <summary>
        /// The trailing semicolon is kept because this value is placed last in a style string.
        /// </summary>
        private string freeSpaceColor = "rgba(255, 255, 255, 0.15);";
        private string moreColor = "linear-gradient(270deg, #71CE75 50%, rgba(74, 159, 77, 0.8) 100%);";
        private string moreBorderColor = "#71CE75";

        /// <summary>
        /// Result of the last JS fit check, passed to every dropdown; only the visible dropdown
        /// makes use of it.
        /// </summary>
        private bool IsLeftDropDownSide { get; set; }

        [Inject] 
        private IJSRuntime JS { get; set; }

        /// <summary>
        /// segmentIsFits returns false if the element is missing or if its page x position plus the
        /// dropdown width (385 for the "more" segment, 330 otherwise) exceeds the body width. For
        /// example, x 900 in a body 1200 wide gives 900 + 330 = 1230 &gt; 1200, so false.
        /// </summary>
        private const string SegmentFitsScript = @"
   window.exampleJsFunctionsGeneralBar = {
     segmentIsFits: function (id, isOther) {
         function getCoordX(elem) { // кроме IE8-
           var box = elem.getBoundingClientRect();
            return box.left + pageXOffset;
         }
       let windowSize = document.body.getBoundingClientRect();
       let segment = document.getElementById(id);
       let w = isOther ? 385 : 330;
      if (segment == null) return false;
      if (getCoordX(segment) + w > (windowSize.width)) {
           return false;
       }
       else {
           return true;
       }
     }
   };
";

        /// <summary>
        /// The outer div and the inner "bar" div both take the active height, so a raised segment
        /// does not shift the layout. The script text is emitted after the bar on every render.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "height: " + Helper.GeneralBarActiveSegmentHeight);
            builder.AddAttribute(2, "class", "generalSegmentBar");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style", "height: " + Helper.GeneralBarActiveSegmentHeight);
            builder.AddAttribute(5, "class", "bar");
            // The fragments are rebuilt on every render, so each one reads the current hover and
            // selection state.
            var segments = RenderSpaceSegmentationSegment();
            foreach (var segment in segments)
            {
                // All fragments share sequence number 6 and are added in the loop in sorted order.
                builder.AddContent(6, segment);
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n\r\n");
            builder.OpenElement(8, "script");
            builder.AddMarkupContent(9, SegmentFitsScript);
            builder.CloseElement();
        }
        
        /// <summary>
        /// The JS call needs the element id, so it only works once the segment has been rendered.
        /// StateHasChanged is called explicitly because the side is set after the await. The index
        /// is set before it, so a mouse-out while the call runs is not undone when it returns.
        /// </summary>
        private async void OnHover(int hoverSegmentColorIndex, String id, bool isOther = false)
        {
            isHovered = true;
            // Top-level segments pass their colour index here, and the "more" segment passes -2.
            colorIndexHovered = hoverSegmentColorIndex;
            IsLeftDropDownSide = await JS.InvokeAsync<bool>("exampleJsFunctionsGeneralBar.segmentIsFits", id, isOther);
            StateHasChanged();
        }
        /// <summary>
        /// Sets isHovered as OnHover does: the nested segment sits beside the parent's segment, so
        /// the parent's mouseout has just cleared it.
        /// </summary>
        private async void OnHoverSecondLevel(int hoverSegmentColorIndex, String id, bool isOther = false)
        {
            isHovered = true;
            // colorIndexHovered is left as the parent's mouseout set it (-1). Only the nested
            // dropdown becomes visible, while the parent segment stays raised through
            // GeneralDirectoryColor.
            colorIndexSecondLevelHovered = hoverSegmentColorIndex;
            IsLeftDropDownSide = await JS.InvokeAsync<bool>("exampleJsFunctionsGeneralBar.segmentIsFits", id, isOther);
            StateHasChanged();
        }

        /// <summary>
        /// Resets both indices. If an OnHover await is still pending, its later StateHasChanged
        /// re-renders with the indices at -1, so no dropdown shows.
        /// </summary>
        private void OnOutHover()
        {
            isHovered = false;
            colorIndexHovered = -1;
            colorIndexSecondLevelHovered = -1;
        }

        /// <summary>
        /// The component lifecycle calls OnParametersSet after OnInitialized, so Init runs twice on
        /// the first load; this is harmless because Init rebuilds all of its state from the
        /// parameters.
        /// </summary>
        protected override void OnInitialized()
        {
            Init();
        }
        
        protected override void OnParametersSet()
        {
            Init();
        }

        private void Init()
        {
            // Works on a new list, so the AddRange and the later sort leave the caller's parameter
            // lists untouched.
            ScannedUnits = new List<ScannedBaseUnit>(ScannedDirectoryUnits);
            ScannedUnits.AddRange(ScannedFileUnits);
            
            if (!NavigationService.IsFolderMode)
            {
                // The drive total is the denominator here so that the free-space segment can show
                // what the units do not use.
                TotalSize = ScannedData.DriveInfoData.TotalSize;
            }
            else
            {
                // Reset before summing because Init runs again whenever parameters change.
                TotalSize = 0;
                foreach (var unit in ScannedUnits)
                {
                    // This is an exact runtime type comparison: only units whose type is exactly
                    // ScannedDirectoryUnit count as directories, and every other unit is read as a
                    // file.
                    if (unit.GetType() == typeof(ScannedDirectoryUnit))
                    {
                        TotalSize += (unit as ScannedDirectoryUnit).TotalSize;
                    }
                    else
                    {
                        TotalSize += (unit as ScannedFileUnit).File.Length;
                    }
                }
            }
            
            // Sorts by the same size measure used for the total. For example, sizes 50, 900 and
            // 300 become 900, 300, 50, so the first twelve taken later are the largest.
            ScannedUnits = ScannedUnits.OrderByDescending(o => 
                o.GetType() == typeof(ScannedDirectoryUnit) 
                    ? (o as ScannedDirectoryUnit).TotalSize 
                    : (o as ScannedFileUnit).File.Length).ToList();

            // Clears a hover index left over from earlier data, so no segment starts raised.
            colorIndexHovered = -1;
        }

        /// <summary>
        /// Returns the fragments in drawing order: up to twelve unit segments, then the "more"
        /// segment if any units were left over, then free space outside folder mode. The lambdas
        /// only capture values here; they run when BuildRenderTree adds them.
        /// </summary>
        private List<RenderFragment> RenderSpaceSegmentationSegment()
        {
            var rendered_units = new List<RenderFragment>();
            var count_units = 0;
            var colorIterator = 0;
            var isMoreExist = false;
            // Sums the rounded percentages of every unit, overflow units included, so that free
            // space can be derived as 100 minus this sum.
            double percentSum = 0;

            double otherPercent = 0;
            // Collects the overflow units with their total size and their folder and file counts
            // for the "more" dropdown.
            var moreDropdownData = new MoreDropdownData();
            foreach (var unit in ScannedUnits)
            {
                count_units++;
                // count_units is 1 for the first unit, so units 1 to 12 are drawn individually.
                if (count_units <= countSegments)
                {
                    // Wraps the colour index. With twelve colours and twelve segments, the index
                    // here stays between 0 and 11.
                    if (colorIterator > (Colors.Length - 1))
                    {
                        colorIterator = 0;
                    }
                    if (unit.GetType() == typeof(ScannedDirectoryUnit))
                    {
                        var directoryUnit = unit as ScannedDirectoryUnit;

                        // Copies of the loop variables are taken because the lambdas below run
                        // later, at render time, and must see this iteration's values.
                        // Rounded to two decimals. For example, 250 out of a total of 1000 gives
                        // 25 (%). The min-width of 12px keeps tiny items visible and clickable.
                        var percent = Math.Round((double)directoryUnit.TotalSize / TotalSize * 100, 2);
                        var localColorIterator = colorIterator;
                        // The id is unique per position and is passed to the JS fit check on
                        // hover.
                        var id = "generalBarSegment" + count_units;

                        percentSum += percent;

                        // Depth of NavigationService's directory stack; at 2 or more the selected
                        // segment shows a nested segment for the last stack entry.
                        var localLevelDirectories = NavigationService.ScannedDirectoryUnits.Count;

                        var localSecondLevelColor = 0;
                        var localSecondLevelPercent = 0.0;
                        var secondLevelId = "generalBarSecondLevelSegment" + localSecondLevelColor;

                        var localSecondLevelDirectoryUnit = new ScannedDirectoryUnit();
                        // Each stack entry pairs a directory with its colour index; the last entry
                        // supplies the nested directory and its colour.
                        if (localLevelDirectories >= 2)
                        {
                            localSecondLevelColor = NavigationService.ScannedDirectoryUnits[localLevelDirectories - 1]
                                .Item2;
                            // Out-of-range colour indices fall back to 0, so the Colors lookups
                            // below stay in bounds.
                            if (localSecondLevelColor < 0 || localSecondLevelColor > Colors.Length - 1)
                            {
                                localSecondLevelColor = 0;
                            }
                            
                            localSecondLevelDirectoryUnit = NavigationService.ScannedDirectoryUnits[localLevelDirectories - 1].Item1;
                            // The nested directory's share of this segment's directory. For
                            // example, 200 out of 800 gives 25, so it fills a quarter of the
                            // parent segment's width.
                            localSecondLevelPercent = Math.Round((double)localSecondLevelDirectoryUnit.TotalSize / directoryUnit.TotalSize * 100,
                                2);
                        }
                        
                        rendered_units.Add((builder) =>
                        {
                            builder.AddContent(1, segmentBuilder =>
                            {
                                segmentBuilder.OpenElement(10, "div");
                                segmentBuilder.AddAttribute(11, "class", "segmentContainer");
                                // Invariant culture keeps a dot as the decimal separator in the
                                // CSS, for example "25.5%".
                                segmentBuilder.AddAttribute(12, "style", "min-width:12px; width: " + percent.ToString(System.Globalization.CultureInfo.InvariantCulture) + "%; position: relative");

                                segmentBuilder.OpenElement(13, "div");
                                // The handlers capture the local copies, so each segment reports
                                // its own colour index and id.
                                segmentBuilder.AddAttribute(14, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnHover(localColorIterator, id)));
                                segmentBuilder.AddAttribute(15, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOutHover()));
                                segmentBuilder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => onClickBar(directoryUnit, localColorIterator)));
                                segmentBuilder.AddAttribute(17, "class", "segment");
                                // The segment is dimmed when another segment is selected, or when
                                // it is itself selected while drilled in. It is raised and fully
                                // opaque when hovered, or when selected at the top level. The last
                                // clause dims every segment except the hovered one while any hover
                                // is active.
                                segmentBuilder.AddAttribute(18, "style", $@"
                                    height: {Helper.GeneralBarSegmentHeight};
                                    {(this.GeneralDirectoryColor == localColorIterator && localLevelDirectories >= 2 ? $"height: {Helper.GeneralBarActiveSegmentHeight} !important; border-radius: 0px 0px 3px 3px;" : "")} 
                                    {(this.GeneralDirectoryColor != -1 && this.GeneralDirectoryColor != localColorIterator || this.GeneralDirectoryColor == localColorIterator && localLevelDirectories >= 2 ? $"opacity: {Helper.SegmentBarOpacity.ToString(System.Globalization.CultureInfo.InvariantCulture)} !important;" : "")} 
                                    width: 100%; 
                                    {(this.isHovered && localColorIterator == this.colorIndexHovered || this.GeneralDirectoryColor == localColorIterator && localLevelDirectories < 2 ? $"height: {Helper.GeneralBarActiveSegmentHeight} !important; border-radius: 0px 0px 3px 3px; opacity: 1 !important;" : "")} 
                                    background-color: {Colors[localColorIterator]}; {(this.isHovered && this.colorIndexHovered != -1 && localColorIterator != this.colorIndexHovered ? $"opacity: {Helper.SegmentBarOpacity.ToString(System.Globalization.CultureInfo.InvariantCulture)}" : "opacity: 1;")}");
                                segmentBuilder.AddAttribute(19, "id", id);
                                segmentBuilder.CloseElement();

                                // Only the selected segment, and only when the stack depth is 2 or
                                // more, gets the nested segment and its dropdown.
                                if (this.GeneralDirectoryColor == localColorIterator && localLevelDirectories >= 2)
                                {
                                    segmentBuilder.OpenElement(20, "div");
                                    segmentBuilder.AddAttribute(21, "class", "segmentContainer");
                                    // Centres the nested segment inside its parent: left is (100 −
                                    // p) / 2, so p = 40 gives left 30% and width 40%.
                                    segmentBuilder.AddAttribute(22, "style", "top: 0; left:" + (((100 - localSecondLevelPercent) / 2).ToString(System.Globalization.CultureInfo.InvariantCulture)) + "%; opacity: 1 !important; min-width:6px; width: " + (localSecondLevelPercent.ToString(System.Globalization.CultureInfo.InvariantCulture)) + "%; position: absolute;");

                                    segmentBuilder.OpenElement(23, "div");
                                    segmentBuilder.AddAttribute(24, "class", "segment");
                                    segmentBuilder.AddAttribute(25, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnHoverSecondLevel(localSecondLevelColor, secondLevelId)));
                                    segmentBuilder.AddAttribute(26, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOutHover()));
                                    segmentBuilder.AddAttribute(27, "id", secondLevelId);
                                    // Stops the nested segment's mouseover from bubbling to the
                                    // elements that enclose it.
                                    segmentBuilder.AddEventPreventDefaultAttribute(28, "onmouseover", true);
                                    segmentBuilder.AddEventStopPropagationAttribute(29, "onmouseover", true);
                                    segmentBuilder.AddAttribute(30, "style", $"height: {Helper.GeneralBarSegmentHeight}; width: 100%; height: {Helper.GeneralBarActiveSegmentHeight} !important; border-radius: 0px 0px 3px 3px; background-color: {Colors[localSecondLevelColor]};");
                                    segmentBuilder.AddMarkupContent(31, "\r\n                                        &nbsp\r\n                                    ");
                                    segmentBuilder.CloseElement();
                                    segmentBuilder.AddMarkupContent(32, "\r\n                                    ");

                                    // Dropdown for the nested directory, shown only while the
                                    // nested segment is hovered.
                                    segmentBuilder.OpenComponent<Dropdown.Dropdown>(33);
                                    segmentBuilder.AddAttribute(34, "Top", Helper.GeneralBarTopOffset);
                                    segmentBuilder.AddAttribute(35, "TotalSize", this.TotalSize);
                                    segmentBuilder.AddAttribute(36, "ScannedDirectoryUnit", localSecondLevelDirectoryUnit);
                                    segmentBuilder.AddAttribute(37, "Type", Dropdown.Dropdown.DropdownType.Directory);
                                    segmentBuilder.AddAttribute(38, "Color", Colors[localSecondLevelColor]);
                                    segmentBuilder.AddAttribute(39, "IsLeftSide", IsLeftDropDownSide);
                                    segmentBuilder.AddAttribute(40, "IsVisible", this.isHovered && localSecondLevelColor == this.colorIndexSecondLevelHovered);
                                    segmentBuilder.CloseComponent();
                                    segmentBuilder.CloseElement();
                                }

                                // Every directory segment has its own dropdown, shown only while
                                // that segment's colour index is the hovered one.
                                segmentBuilder.OpenComponent<Dropdown.Dropdown>(41);
                                segmentBuilder.AddAttribute(42, "Top", Helper.GeneralBarTopOffset);
                                segmentBuilder.AddAttribute(43, "TotalSize", TotalSize);
                                segmentBuilder.AddAttribute(44, "ScannedDirectoryUnit", directoryUnit);
                                segmentBuilder.AddAttribute(45, "Type", Dropdown.Dropdown.DropdownType.Directory);
                                segmentBuilder.AddAttribute(46, "Color", Colors[localColorIterator]);
                                segmentBuilder.AddAttribute(47, "IsLeftSide", IsLeftDropDownSide);
                                segmentBuilder.AddAttribute(48, "IsVisible", this.isHovered && localColorIterator == this.colorIndexHovered);
                                segmentBuilder.CloseComponent();
                                segmentBuilder.CloseElement();
                                segmentBuilder.AddMarkupContent(49, "\r\n");
                            });
                        });
                    } 
                    else
                    {
                        // Files follow the same pattern as directories but get no click handler
                        // and no nested segment.
                        var fileUnit = unit as ScannedFileUnit;

                        var percent = Math.Round((double) fileUnit.File.Length / TotalSize * 100, 2);
                        var localColorIterator = colorIterator;
                        percentSum += percent;

                        var id = "generalBarSegment" + count_units;
                        
                        rendered_units.Add((builder) =>
                        {
                            builder.AddContent(1, segmentBuilder =>
                            {
                                segmentBuilder.OpenElement(50, "div");
                                segmentBuilder.AddAttribute(51, "class", "segmentContainer");
                                segmentBuilder.AddAttribute(52, "style", "min-width:12px; width: " + Math.Round(percent, 2).ToString(System.Globalization.CultureInfo.InvariantCulture) + "%; position: relative");

                                segmentBuilder.OpenElement(53, "div");
                                segmentBuilder.AddAttribute(54, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnHover(localColorIterator, id)));
                                segmentBuilder.AddAttribute(55, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOutHover()));
                                segmentBuilder.AddAttribute(56, "class", "segment");
                                // Unlike directories, a selected file segment is raised whatever
                                // the stack depth, and it is never dimmed for being selected.
                                segmentBuilder.AddAttribute(57, "style", $@"
                                    height: {Helper.GeneralBarSegmentHeight}; 
                                    {(this.GeneralDirectoryColor != -1 && this.GeneralDirectoryColor != localColorIterator ? $"opacity: {Helper.SegmentBarOpacity.ToString(System.Globalization.CultureInfo.InvariantCulture)} !important;" : "")}
                                    width: 100%;
                                    {(this.isHovered && localColorIterator == this.colorIndexHovered || this.GeneralDirectoryColor == localColorIterator ? $"height: {Helper.GeneralBarActiveSegmentHeight} !important; border-radius: 0px 0px 3px 3px; opacity: 1 !important;" : "")}
                                    background-color: {Colors[localColorIterator]};  {(this.isHovered && this.colorIndexHovered != -1 && localColorIterator != this.colorIndexHovered ? $"opacity: {Helper.SegmentBarOpacity.ToString(System.Globalization.CultureInfo.InvariantCulture)}" : "opacity: 1;")}");
                                segmentBuilder.AddAttribute(58, "id", id);
                                segmentBuilder.AddMarkupContent(59, "\r\n                                &nbsp\r\n                            ");
                                segmentBuilder.CloseElement();
                                segmentBuilder.AddMarkupContent(60, "\r\n                            ");

                                segmentBuilder.OpenComponent<Dropdown.Dropdown>(61);
                                segmentBuilder.AddAttribute(62, "Top", Helper.GeneralBarTopOffset);
                                segmentBuilder.AddAttribute(63, "TotalSize", TotalSize);
                                segmentBuilder.AddAttribute(64, "ScannedFileUnit", fileUnit);
                                segmentBuilder.AddAttribute(65, "Type", Dropdown.Dropdown.DropdownType.File);
                                segmentBuilder.AddAttribute(66, "Color", Colors[localColorIterator]);
                                segmentBuilder.AddAttribute(67, "IsLeftSide", IsLeftDropDownSide);
                                segmentBuilder.AddAttribute(68, "IsVisible", this.isHovered && localColorIterator == this.colorIndexHovered);
                                segmentBuilder.CloseComponent();
                                segmentBuilder.CloseElement();
                                segmentBuilder.AddMarkupContent(69, "\r\n");
                            });
                        });
                    }
                }
                else
                {
                    // Units beyond the twelfth are not drawn individually; they only add to the
                    // "more" data and to the percentage sums.
                    isMoreExist = true;
                    
                    moreDropdownData.ScannedBaseUnits.Add(unit);
                    if (unit.GetType() == typeof(ScannedDirectoryUnit))
                    {
                        var directoryUnit = unit as ScannedDirectoryUnit;
                        moreDropdownData.Size += directoryUnit.TotalSize;
                        moreDropdownData.CountFolders += 1;
                        // The "more" segment's width is the sum of these rounded shares. For
                        // example, overflow shares of 1.2, 0.8 and 0.5 give 2.5%.
                        var percent = Math.Round((double)directoryUnit.TotalSize / TotalSize * 100, 2);
                        otherPercent += percent;
                        percentSum += percent;
                    }
                    else
                    {
                        var fileUnit = unit as ScannedFileUnit;
                        moreDropdownData.Size += fileUnit.File.Length;
                        moreDropdownData.CountFiles += 1;
                        var percent = Math.Round((double)fileUnit.File.Length / TotalSize * 100, 2);
                        otherPercent += percent;
                        percentSum += percent;
                    }
                }
                // The colour index advances for every unit, but it is only read for the first
                // twelve.
                colorIterator++;
            }

            if (isMoreExist)
            {
                // There is at most one "more" segment, so a fixed id is enough.
                var otherId = "generalBarSegmentOtherSegment";
                rendered_units.Add((builder) =>
                {
                    builder.AddContent(1, segmentBuilder =>
                    {
                        segmentBuilder.OpenElement(70, "div");
                        segmentBuilder.AddAttribute(71, "class", "segmentContainer");
                        segmentBuilder.AddAttribute(72, "style", "min-width:12px; width: " + Math.Round(otherPercent, 2).ToString(System.Globalization.CultureInfo.InvariantCulture) + "%; position: relative");

                        segmentBuilder.OpenElement(73, "div");
                        // -2 identifies the "more" segment in colorIndexHovered, and isOther makes
                        // the fit check use the wider 385 width.
                        segmentBuilder.AddAttribute(74, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnHover(-2, otherId, true)));
                        segmentBuilder.AddAttribute(75, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOutHover()));
                        segmentBuilder.AddAttribute(76, "class", "segment");
                        // A GeneralDirectoryColor of -10 marks this segment as selected: it stays
                        // raised and undimmed, and hover dimming is skipped for it.
                        segmentBuilder.AddAttribute(77, "style", $@"
                            height: {Helper.GeneralBarSegmentHeight}; 
                            {(this.GeneralDirectoryColor != -1 && this.GeneralDirectoryColor != -10 && -2 != this.colorIndexHovered ? $"opacity: {Helper.SegmentBarOpacity.ToString(System.Globalization.CultureInfo.InvariantCulture)} !important;" : "")}
                            width: 100%; 
                            {(this.isHovered && -2 == this.colorIndexHovered || this.GeneralDirectoryColor == -10 ? $"height: {Helper.GeneralBarActiveSegmentHeight} !important; border-radius: 0px 0px 3px 3px;" : "")}
                            background: {this.moreColor}; {(this.isHovered && this.colorIndexHovered != -1 && -2 != this.colorIndexHovered && this.GeneralDirectoryColor != -10 ? $"opacity: {Helper.SegmentBarOpacity.ToString(System.Globalization.CultureInfo.InvariantCulture)};" : "opacity: 1;")}");
                        segmentBuilder.AddAttribute(78, "id", otherId);
                        segmentBuilder.AddMarkupContent(79, "\r\n                        &nbsp\r\n                    ");
                        segmentBuilder.CloseElement();
                        segmentBuilder.AddMarkupContent(80, "\r\n                    ");

                        segmentBuilder.OpenComponent<Dropdown.Dropdown>(81);
                        // This dropdown uses a fixed top offset of 6 instead of the Helper offset
                        // used by the others.
                        segmentBuilder.AddAttribute(82, "Top", 6);
                        segmentBuilder.AddAttribute(83, "MoreDropdownData", moreDropdownData);
                        segmentBuilder.AddAttribute(84, "TotalSize", TotalSize);
                        segmentBuilder.AddAttribute(85, "Type", Dropdown.Dropdown.DropdownType.More);
                        segmentBuilder.AddAttribute(86, "Color", moreBorderColor);
                        segmentBuilder.AddAttribute(87, "IsLeftSide", IsLeftDropDownSide);
                        segmentBuilder.AddAttribute(88, "IsVisible", this.isHovered && -2 == this.colorIndexHovered);
                        segmentBuilder.CloseComponent();
                        segmentBuilder.CloseElement();
                    });
                });
            }

            // Free space is drawn only against the drive total. For example, a percentSum of 72.35
            // leaves a 27.65% segment. It has no handlers and no dropdown.
            if (!NavigationService.IsFolderMode)
            {
                var freePercent = (100 - percentSum);
                rendered_units.Add((builder) => 
                                {
                                    builder.AddContent(1, segmentBuilder =>
                                    {
                                        segmentBuilder.OpenElement(89, "div");
                                        segmentBuilder.AddAttribute(90, "class", "segmentContainer");
                                        segmentBuilder.AddAttribute(91, "style", "width: " + Math.Round(freePercent, 2).ToString(System.Globalization.CultureInfo.InvariantCulture) + "%;");
                                        segmentBuilder.OpenElement(92, "div");
                                        segmentBuilder.AddAttribute(93, "class", "segment");
                                        segmentBuilder.AddAttribute(94, "style", "height: " + Helper.GeneralBarSegmentHeight + "; width: 100%; background: " + this.freeSpaceColor);
                                        segmentBuilder.AddMarkupContent(95, "\r\n                        &nbsp\r\n                    ");
                                        segmentBuilder.CloseElement();
                                        segmentBuilder.CloseElement();
                                        segmentBuilder.AddMarkupContent(96, "\r\n");
                                    });
                                });
            }

            return rendered_units;
        }

        /// <summary>
        /// Wraps the clicked directory with its colour index and sends it to NavigationService with
        /// 0 outside folder mode and 1 in folder mode. Only directory segments are wired to this
        /// handler.
        /// </summary>
        private void onClickBar(ScannedDirectoryUnit unit, int colorIterator)
        {
            var clickedUnitValue = new Tuple<ScannedDirectoryUnit, int>(unit, colorIterator);
            if (!NavigationService.IsFolderMode)
            {
                NavigationService.GoScannedRouteChange(clickedUnitValue, 0);
            }
            else
            {
                NavigationService.GoScannedRouteChange(clickedUnitValue, 1);
            }
        }
        
    }
}
