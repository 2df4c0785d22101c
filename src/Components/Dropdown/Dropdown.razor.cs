/*
 * Renders an info popup for one of four kinds of entry, chosen by Type: a scanned file, a scanned
 * directory, a "more" group of several units, or a file-type segment. Only the data parameter that
 * matches Type is read (ScannedFileUnit, ScannedDirectoryUnit, MoreDropdownData or
 * FileTypeSegmentInfo). BuildRenderTree writes a heading from GetTitle and GetSubtitle, then
 * dispatches to one Render*Info method for the body. Those methods build rows through
 * RenderInfoItem and show sizes as a share of TotalSize via FormatShare.
 */
using System;
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalveren.Components.Dropdown
{
    public class Dropdown : ComponentBase
    {
        /// <summary>
        /// Numbering starts at 1, so default(DropdownType) is 0 and matches no branch: the heading
        /// texts come back null and the body stays empty. The Type property is initialised to File
        /// instead.
        /// </summary>
        public enum DropdownType
        {
            File = 1,
            Directory = 2,
            More = 3,
            Type = 4
        }

        /// <summary>
        /// Cap on rows in the "more" list; any units beyond it are summarised as a count.
        /// </summary>
        private const int MaxListedUnits = 5;

        [Parameter] public bool IsVisible { get; set; }
        [Parameter] public string Color { get; set; }
        [Parameter] public ScannedFileUnit ScannedFileUnit { get; set; }
        [Parameter] public ScannedDirectoryUnit ScannedDirectoryUnit { get; set; }
        [Parameter] public int Top { get; set; }
        [Parameter] public long TotalSize { get; set; }
        [Parameter] public MoreDropdownData MoreDropdownData { get; set; }
        [Parameter] public FileTypeSegmentInfo FileTypeSegmentInfo { get; set; }
        [Parameter] public bool IsLeftSide { get; set; } = true;

        [Parameter] public DropdownType Type { get; set; } = DropdownType.File;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", GetContainerStyle());
            builder.AddAttribute(2, "class", "dropDownComponent");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "headingInfoContainer");
            builder.OpenElement(5, "p");
            builder.AddAttribute(6, "class", "medium12 title");
            builder.AddContent(7, GetTitle());
            builder.CloseElement();
            builder.AddMarkupContent(8, "\n");
            builder.OpenElement(9, "p");
            builder.AddAttribute(10, "class", "miniRegular11 type");
            builder.AddContent(11, GetSubtitle());
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(12, "\n");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "dropdownInfoContainer");
            // Each body sits in its own region at sequence 15, 16 or 17, so switching Type
            // replaces the body instead of diffing one layout against another.
            if (Type == DropdownType.Directory || Type == DropdownType.File)
            {
                RenderUnitInfo(builder, 15);
            }
            else if (Type == DropdownType.More)
            {
                RenderMoreInfo(builder, 16);
            }
            else if (Type == DropdownType.Type)
            {
                RenderTypeInfo(builder, 17);
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Example: left side, Top 40, Color "#333", visible, File type gives "left: 0; top: 40px;
        /// border-top: 2px solid #333; ; ". A hidden dropdown stays in the DOM and is only styled
        /// with display: none; the More type also forces a 385px width.
        /// </summary>
        private string GetContainerStyle()
        {
            return (IsLeftSide ? "left: 0" : "right: 0")
                + "; top: " + Top + "px; border-top: 2px solid " + Color + "; "
                + (IsVisible ? "" : "display: none") + "; "
                + (Type == DropdownType.More ? "width: 385px !important;" : "");
        }

        /// <summary>
        /// Dereferences the data parameter for the current Type, so that parameter must be set; an
        /// undefined enum value returns null.
        /// </summary>
        private string GetTitle()
        {
            switch (Type)
            {
                case DropdownType.Directory:
                    return ScannedDirectoryUnit.DirectoryInfo.Name;
                case DropdownType.File:
                    return ScannedFileUnit.File.Name;
                case DropdownType.More:
                    return TranslateService.GetTranslate("dropdownMore");
                case DropdownType.Type:
                    return FileTypeSegmentInfo.Title;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only files and directories get a subtitle, and other types leave the paragraph empty. A
        /// directory flagged IsOSXApp gets the translated Application label instead of Folder.
        /// </summary>
        private string GetSubtitle()
        {
            switch (Type)
            {
                case DropdownType.Directory:
                    return ScannedDirectoryUnit.IsOSXApp
                        ? TranslateService.GetTranslate("Application")
                        : TranslateService.GetTranslate("Folder");
                case DropdownType.File:
                    return ScannedFileUnit.File.Extension;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The percentage uses double arithmetic and Math.Round's default round-half-to-even rule:
        /// 250 of 1000 gives 25, and an exact 12.5 shows as 12. With TotalSize 0 the division does
        /// not throw; it yields infinity or NaN.
        /// </summary>
        private string FormatShare(long size)
        {
            return Helper.ByteToStringFormat(size) + " (" + Math.Round((double)size / TotalSize * 100d) + "%)";
        }

        /// <summary>
        /// The en-US culture keeps month abbreviations in English whatever the current culture is.
        /// The format gives the day without a leading zero, the abbreviated month, a four-digit
        /// year and 24-hour time.
        /// </summary>
        private static string FormatDate(DateTime value)
        {
            return value.ToString("d MMM yyyy, HH:mm", CultureInfo.CreateSpecificCulture("en-US"));
        }

        /// <summary>
        /// The region lets each call reuse inner sequences 0 to 8, so callers need only a distinct
        /// outer sequence per pair. value is rendered through its string form, so counts can be
        /// passed as numbers.
        /// </summary>
        private static void RenderInfoItem(RenderTreeBuilder builder, int sequence, string head, object value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "infoItem");
            builder.OpenElement(2, "p");
            builder.AddAttribute(3, "class", "miniSemibold11 infoHead");
            builder.AddContent(4, head);
            builder.CloseElement();
            builder.AddMarkupContent(5, "\n");
            builder.OpenElement(6, "p");
            builder.AddAttribute(7, "class", "medium12 info");
            builder.AddContent(8, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The first line shows the size and last write time of whichever unit Type selects. Only
        /// directories add a second line, with the Count of their Directories and Files
        /// collections.
        /// </summary>
        private void RenderUnitInfo(RenderTreeBuilder builder, int sequence)
        {
            bool isDirectory = Type == DropdownType.Directory;

            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "infoLine");
            string size = isDirectory
                ? FormatShare(ScannedDirectoryUnit.TotalSize)
                : FormatShare(ScannedFileUnit.File.Length);
            RenderInfoItem(builder, 2, TranslateService.GetTranslate("dropdownSize"), size);
            builder.AddMarkupContent(3, "\n");
            DateTime lastWrite = isDirectory
                ? ScannedDirectoryUnit.DirectoryInfo.LastWriteTime
                : ScannedFileUnit.File.LastWriteTime;
            RenderInfoItem(builder, 4, TranslateService.GetTranslate("dropdownLastActivity"), FormatDate(lastWrite));
            builder.CloseElement();

            if (isDirectory)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "infoLine");
                RenderInfoItem(builder, 7, TranslateService.GetTranslate("dropdownFolders"), ScannedDirectoryUnit.Directories.Count);
                builder.AddMarkupContent(8, "\n");
                RenderInfoItem(builder, 9, TranslateService.GetTranslate("dropdownFiles"), ScannedDirectoryUnit.Files.Count);
                builder.CloseElement();
            }
            builder.CloseRegion();
        }

        /// <summary>
        /// Example: with 8 units the first 5 are listed, followed by "+3 ", the translated more
        /// text and an ellipsis. With 5 or fewer units, no trailing line appears.
        /// </summary>
        private void RenderMoreInfo(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "infoLine moreLine");
            RenderInfoItem(builder, 2, TranslateService.GetTranslate("dropdownTotalSize"), FormatShare(MoreDropdownData.Size));
            builder.AddMarkupContent(3, "\n");
            RenderInfoItem(builder, 4, TranslateService.GetTranslate("dropdownFolders"), MoreDropdownData.CountFolders);
            builder.AddMarkupContent(5, "\n");
            RenderInfoItem(builder, 6, TranslateService.GetTranslate("dropdownFiles"), MoreDropdownData.CountFiles);
            builder.CloseElement();
            builder.AddMarkupContent(7, "\n");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "moreList");
            var units = MoreDropdownData.ScannedBaseUnits;
            for (int index = 0; index < units.Count && index < MaxListedUnits; index++)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "moreListItem");
                // This is an exact type comparison: a type derived from ScannedDirectoryUnit does
                // not match, and every non-matching unit is cast to ScannedFileUnit.
                if (units[index].GetType() == typeof(ScannedDirectoryUnit))
                {
                    var directory = units[index] as ScannedDirectoryUnit;
                    // Directory and file rows use different region sequences (12 and 13), so a row
                    // that changes kind is rebuilt instead of patched.
                    RenderMoreItem(builder, 12, directory.DirectoryInfo.Name, directory.TotalSize);
                }
                else
                {
                    var file = units[index] as ScannedFileUnit;
                    RenderMoreItem(builder, 13, file.File.Name, file.File.Length);
                }
                builder.CloseElement();
            }
            if (units.Count > MaxListedUnits)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "medium12 moreElementsInfo");
                builder.AddContent(16, "+" + (units.Count - MaxListedUnits) + " " + TranslateService.GetTranslate("dropdownMore") + "...");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        private static void RenderMoreItem(RenderTreeBuilder builder, int sequence, string title, long size)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "p");
            builder.AddAttribute(1, "class", "medium12 moreItemTitle");
            builder.AddContent(2, title);
            builder.CloseElement();
            builder.AddMarkupContent(3, "\n");
            builder.OpenElement(4, "p");
            builder.AddAttribute(5, "class", "medium12 moreItemSize");
            builder.AddContent(6, Helper.ByteToStringFormat(size));
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Type segments show only the total size as a share of TotalSize and the file count.
        /// </summary>
        private void RenderTypeInfo(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "infoLine");
            RenderInfoItem(builder, 2, TranslateService.GetTranslate("dropdownTotalSize"), FormatShare(FileTypeSegmentInfo.Size));
            builder.AddMarkupContent(3, "\n");
            RenderInfoItem(builder, 4, TranslateService.GetTranslate("dropdownFiles"), FileTypeSegmentInfo.CountFiles);
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
