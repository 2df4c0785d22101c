/*
 * Blazor component that summarises disk usage for either a whole drive or one scanned directory.
 * It shows an overall bar, a bar that splits space by unit, a bar that splits space by file type
 * category, and an info panel below them. Init runs on initialisation and on every parameter
 * update: it builds the unit list, the total size, the formatted size and the sum of category
 * sizes, and BuildRenderTree only reads that state. Clicking either bar container flips
 * IsActiveSpaceBar, which swaps the active bar and switches the panel between file and folder
 * counts and per-category sizes.
 */
using Jalveren.Components.GeneralSegmentBar;
using Jalveren.Pages;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using System;
using System.Collections.Generic;
using System.IO;

namespace Jalveren.Components
{
	public class SegmentSection : ComponentBase
	{
		[Inject]
		private FileTypesService FileTypesService { get; set; }

		[Parameter]
		public ScannedData ScannedData { get; set; }

		[Parameter]
		public List<ScannedDirectoryUnit> ScannedDirectoryUnits { get; set; }

		[Parameter]
		public List<ScannedFileUnit> ScannedFileUnits { get; set; }

		[Parameter]
		public ScannedDirectoryUnit DirectoryUnit { get; set; }

		/// <summary>
		/// The value -1 makes Init use drive-wide data from ScannedData and the scanned lists. Any
		/// other value makes Init read DirectoryUnit, which must then be non-null.
		/// </summary>
		[Parameter]
		public int LastSegmentColor { get; set; } = -1;

		[Parameter]
		public int GeneralDirectoryColor { get; set; } = -1;

		[Parameter]
		public EventCallback<Tuple<ScannedDirectoryUnit, int>> OnClickSegmentCallback { get; set; }
		/// <summary>
		/// Init enumerates this dictionary, so it must not be null. When the type panel is shown,
		/// every one of the seven categories must be a key with a non-null value, because
		/// RenderFileTypeItem reads info.Size for each.
		/// </summary>
		[Parameter]
		public Dictionary<FileTypesCategory, FileTypeSegmentInfo> TypesInfoData { get; set; }

		[Parameter]
		public EventCallback<FileTypesCategory> OnFileTypeClick { get; set; }

		/// <summary>
		/// Starts true, so the space bar is active and the panel shows counts and size on first
		/// render.
		/// </summary>
		private bool IsActiveSpaceBar { get; set; } = true;

		private string Size { get; set; }
		private List<ScannedBaseUnit> ScannedUnits { get; set; }

		/// <summary>
		/// Denominator for the space bar: the drive capacity in drive mode, or the directory's
		/// total size in directory mode.
		/// </summary>
		private long TotalSize { get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "segmentSection");

			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "allSegmentsContainer");
			builder.OpenComponent<GeneralSegmentBar.GeneralSegmentBar>(4);
			builder.AddAttribute(5, "GeneralDirectoryColor", GeneralDirectoryColor);
			builder.AddAttribute(6, "OnClickSegmentCallback", OnClickSegmentCallback);
			builder.AddAttribute(7, "DirectoryUnit", DirectoryUnit);
			builder.AddAttribute(8, "ScannedData", ScannedData);
			builder.AddAttribute(9, "ScannedDirectoryUnits", ScannedDirectoryUnits);
			builder.AddAttribute(10, "ScannedFileUnits", ScannedFileUnits);
			builder.CloseComponent();
			builder.CloseElement();
			builder.AddMarkupContent(11, "\n");

			builder.OpenElement(12, "div");
			builder.AddAttribute(13, "class", "segmentsContainer");

			builder.OpenElement(14, "div");
			// The handler is an EventCallback created with this component as receiver, so the
			// component re-renders after the toggle.
			builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeBarState));
			builder.AddAttribute(16, "class", "spaceSegmentationContainer");
			builder.OpenComponent<SegmentBar>(17);
			builder.AddAttribute(18, "ScannedUnits", ScannedUnits);
			builder.AddAttribute(19, "TotalSize", TotalSize);
			builder.AddAttribute(20, "OnClickSegmentCallback", OnClickSegmentCallback);
			builder.AddAttribute(21, "DirectoryUnit", DirectoryUnit);
			builder.AddAttribute(22, "LastSegmentColor", LastSegmentColor);
			builder.AddAttribute(23, "ScannedData", ScannedData);
			builder.AddAttribute(24, "ScannedDirectoryUnits", ScannedDirectoryUnits);
			builder.AddAttribute(25, "ScannedFileUnits", ScannedFileUnits);
			builder.AddAttribute(26, "IsActive", IsActiveSpaceBar);
			builder.AddAttribute(27, "SegmentBarType", SegmentBar.SegmentBarTypes.SpaceSegmentation);
			builder.CloseComponent();
			builder.CloseElement();
			builder.AddMarkupContent(28, "\n");

			builder.OpenElement(29, "div");
			// Explicitly leaves click propagation enabled, so the click still bubbles after
			// ChangeBarState runs.
			builder.AddEventStopPropagationAttribute(30, "onclick", false);
			builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeBarState));
			builder.AddAttribute(32, "class", "fileTypesContainer");
			// The type bar is omitted when no category has any bytes. This also keeps the
			// percentage division in RenderFileTypeItem from running with a zero FilesSize.
			if (FilesSize > 0)
			{
				builder.OpenComponent<SegmentBar>(33);
				builder.AddAttribute(34, "TypesInfoData", TypesInfoData);
				builder.AddAttribute(35, "ScannedUnits", ScannedUnits);
				builder.AddAttribute(36, "TotalSize", FilesSize);
				builder.AddAttribute(37, "OnClickSegmentCallback", OnClickSegmentCallback);
				builder.AddAttribute(38, "DirectoryUnit", DirectoryUnit);
				builder.AddAttribute(39, "LastSegmentColor", LastSegmentColor);
				builder.AddAttribute(40, "ScannedData", ScannedData);
				builder.AddAttribute(41, "ScannedDirectoryUnits", ScannedDirectoryUnits);
				builder.AddAttribute(42, "ScannedFileUnits", ScannedFileUnits);
				builder.AddAttribute(43, "IsActive", !IsActiveSpaceBar);
				builder.AddAttribute(44, "SegmentBarType", SegmentBar.SegmentBarTypes.TypesSegmentation);
				builder.CloseComponent();
			}
			builder.CloseElement();

			if (IsActiveSpaceBar)
			{
				// The branch depends on DirectoryUnit being null, while Init chooses its mode by
				// LastSegmentColor, so the two tests can disagree. Init resets appCount to zero
				// and no other member assigns it, so these counts equal the plain file and
				// directory counts.
				var filesCount = DirectoryUnit == null
					? ScannedFileUnits.Count + appCount
					: DirectoryUnit.Files.Count + appCount;
				var foldersCount = DirectoryUnit == null
					? ScannedDirectoryUnits.Count - appCount
					: DirectoryUnit.Directories.Count - appCount;

				builder.OpenElement(45, "div");
				builder.AddAttribute(46, "class", "infoContainer");
				RenderInfoItem(builder, 47, filesCount, "segmentSectionFiles");
				RenderInfoItem(builder, 48, foldersCount, "segmentSectionFolders");
				RenderInfoItem(builder, 49, Size, "segmentSectionTotalSize");
				builder.CloseElement();
			}
			else if (FilesSize > 0)
			{
				// Reached only when the type bar is active and categories hold bytes. With the
				// type bar active and FilesSize at zero, no info panel is rendered.
				builder.OpenElement(50, "div");
				builder.AddAttribute(51, "class", "infoContainer");
				RenderFileTypeItem(builder, 52, FileTypesCategory.Audio, "audio", "segmentSectionAudio");
				RenderFileTypeItem(builder, 53, FileTypesCategory.Video, "video", "segmentSectionVideo");
				RenderFileTypeItem(builder, 54, FileTypesCategory.Images, "images", "segmentSectionImages");
				RenderFileTypeItem(builder, 55, FileTypesCategory.Documents, "document", "segmentSectionDocuments");
				RenderFileTypeItem(builder, 56, FileTypesCategory.Applications, "application", "segmentSectionApplications");
				RenderFileTypeItem(builder, 57, FileTypesCategory.Archive, "archive", "segmentSectionArchive");
				RenderFileTypeItem(builder, 58, FileTypesCategory.Other, "other", "segmentSectionOther");
				builder.CloseElement();
			}

			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Wraps the item in a region so its own sequence numbers, starting from 0, do not clash
		/// with the caller's numbers. Data is taken as object so both int counts and the formatted
		/// size string can be passed.
		/// </summary>
		private void RenderInfoItem(RenderTreeBuilder builder, int sequence, object data, string labelKey)
		{
			builder.OpenRegion(sequence);
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "infoItem");

			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "dataContainer");
			builder.OpenElement(4, "p");
			builder.AddAttribute(5, "class", "data medium12");
			builder.AddContent(6, data);
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(7, "\n");

			builder.OpenElement(8, "div");
			builder.AddAttribute(9, "class", "labelContainer");
			builder.OpenElement(10, "p");
			builder.AddAttribute(11, "class", "medium12");
			builder.AddContent(12, TranslateService.GetTranslate(labelKey));
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
			builder.AddMarkupContent(13, "\n");
			builder.CloseRegion();
		}

		private void RenderFileTypeItem(RenderTreeBuilder builder, int sequence, FileTypesCategory category, string icon, string labelKey)
		{
			// The dictionary indexer throws if the category is not a key.
			var info = TypesInfoData[category];

			builder.OpenRegion(sequence);
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "infoItem");
			// Each lambda captures its own category, so a click reports the item that was clicked.
			builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnFileTypeClick.InvokeAsync(category)));

			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "class", "dataContainer");
			builder.OpenElement(5, "p");
			builder.AddAttribute(6, "class", "data medium12");
			builder.AddContent(7, Helper.ByteToStringFormat(info.Size));
			builder.CloseElement();
			builder.AddMarkupContent(8, "\n");
			builder.OpenElement(9, "p");
			builder.AddAttribute(10, "class", "extraData medium12");
			builder.AddContent(11, "(");
			// For example, 250 bytes of 1000 gives 25. Math.Round uses banker's rounding by
			// default, so 12.5 shows as 12 and 13.5 as 14.
			builder.AddContent(12, Math.Round((double)info.Size / FilesSize * 100));
			builder.AddContent(13, "%)");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(14, "\n");

			builder.OpenElement(15, "div");
			builder.AddAttribute(16, "class", "labelContainer");
			// The icon name becomes part of a raw markup image path under /icons/fileTypes.
			builder.AddMarkupContent(17, $"<img src=\"/icons/fileTypes/{icon}.svg\" alt>\n");
			builder.OpenElement(18, "p");
			builder.AddAttribute(19, "class", "medium12");
			builder.AddContent(20, TranslateService.GetTranslate(labelKey));
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
			builder.AddMarkupContent(21, "\n");
			builder.CloseRegion();
		}

		protected override void OnInitialized()
		{
			Init();
		}

		/// <summary>
		/// Blazor calls OnInitialized and then OnParametersSet before the first render, so Init
		/// runs twice then. It runs again on each later parameter update.
		/// </summary>
		protected override void OnParametersSet()
		{
			Init();
		}

		private void Init()
		{

			if (LastSegmentColor == -1)
			{
				// Used space is capacity minus free space; 500 GB total with 120 GB free shows 380
				// GB. TotalSize stays at capacity, so the bar's proportions are relative to the
				// whole drive.
				var used = ScannedData.DriveInfoData.TotalSize - ScannedData.DriveInfoData.TotalFreeSize;

				Size = Helper.ByteToStringFormat(used);
				// Directories come first, then files, and this order is passed to both segment
				// bars.
				ScannedUnits = new List<ScannedBaseUnit>(ScannedDirectoryUnits);
				ScannedUnits.AddRange(ScannedFileUnits);
				TotalSize = ScannedData.DriveInfoData.TotalSize;
			}
			else
			{
				Size = Helper.ByteToStringFormat(DirectoryUnit.TotalSize);
				ScannedUnits = new List<ScannedBaseUnit>(DirectoryUnit.Directories);
				ScannedUnits.AddRange(DirectoryUnit.Files);
				TotalSize = DirectoryUnit.TotalSize;
			}

			// Reset before summing so repeated Init calls do not accumulate. Null category values
			// are skipped here.
			FilesSize = 0;
			foreach (var type in TypesInfoData)
			{
				if (type.Value != null)
				{
					FilesSize += type.Value.Size;
				}
			}

			appCount = 0;
		}
		#region filetypeInfo

		/// <summary>
		/// Sum of all category sizes. It serves as TotalSize for the type bar and as the
		/// denominator for each category percentage.
		/// </summary>
		private long FilesSize;

		private int appCount;

		#endregion
		/// <summary>
		/// Bound to both bar containers, so a click on either one switches the active bar and the
		/// panel contents.
		/// </summary>
		private void ChangeBarState()
		{
			IsActiveSpaceBar = !IsActiveSpaceBar;
		}
	}
}
