/*
 * Decides, for rows the user sends to the trash or deletes for good, whether they can be handled
 * at once or must wait for confirmation in a modal. The modals cover rows marked important,
 * folders holding important rows, mail rows with attachments and, when adding, photos rows. Each
 * entry point fills the matching modal lists, sets their open flags and acts directly only on the
 * rows no check caught. The open flags and lists are shared state: the button callbacks built in
 * the constructor read them when clicked and clear their own flag. Every entry point and callback
 * ends by calling OnStateHasChanged so the view can redraw.
 */
using Jalveren.Components;
using Jalveren.Components.Modal;
using ElectronNET.API;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalveren
{
    /// <summary>
    /// Drives the confirmation modals for one direction, chosen by Type: moving items into the
    /// trash (Add) or removing them from it for good (Remove). Each OnXxx entry point can open
    /// several modals at once, and an item is acted on directly only when no modal is open for it;
    /// otherwise the modal buttons finish the work.
    /// </summary>
    public class TrashHelper
    {
        /// <summary>
        /// Set once in the constructor. ScanningService supplies the network drives used to look up
        /// mail attachments. ImportantService supplies the important list that every check compares
        /// against. TrashService receives the rows that are trashed, removed or restored.
        /// </summary>
        private ScanningService ScanningService { get; set; }
        private ImportantService ImportantService { get; set; }
        private TrashService TrashService { get; set; }

        /// <summary>
        /// True when path is below folder: "/a/bc/x" is not in "/a/b".
        /// </summary>
        private static bool IsInFolder(string path, string folder) =>
            path.StartsWith(folder + "/") || path.StartsWith(folder + "\\");

        /// <summary>
        /// Trash modal state. TrashModalItems holds the selected rows that were in the important
        /// list when the modal opened. Each entry point replaces the list rather than appending to
        /// it.
        /// </summary>
        public bool IsTrashModalOpen { get; set; }
        public List<ModalButtonData> TrashModalButtons { get; set; }
        public List<TableWrapper.TableWrapperData> TrashModalItems { get; set; }

        /// <summary>
        /// Folder modal state. TrashFolderModalItems holds the selected folder rows that have
        /// another important entry below them in the path tree.
        /// </summary>
        public bool IsTrashFolderModalOpen { get; set; }
        public List<ModalButtonData> TrashFolderModalButtons { get; set; }
        public List<TableWrapper.TableWrapperData> TrashFolderModalItems { get; set; }

        /// <summary>
        /// Mail modal state. GmailTrashModalAttachments holds the selected mail rows, and
        /// GmailTrashModalAttachmentsItems holds the attachment records fetched for them; the two
        /// are matched by message id. OnGmailTrashAccept sets both to null when it closes the
        /// modal.
        /// </summary>
        public bool IsGmailTrashModalOpen { get; set; }
        public List<TableWrapper.TableWrapperData> GmailTrashModalAttachments { get; set; }
        public List<GmailAttachment> GmailTrashModalAttachmentsItems { get; set; }

        /// <summary>
        /// Photos modal state. GooglePhotosTrashModalItems holds the selected rows whose drive name
        /// contains "gphotos:", and the accept button walks through their links ten at a time.
        /// </summary>
        public bool IsGooglePhotosTrashModalOpen { get; set; }
        public List<ModalButtonData> GooglePhotosTrashModalButtons { get; set; }
        public List<TableWrapper.TableWrapperData> GooglePhotosTrashModalItems { get; set; }
        /// <summary>
        /// Start of the next batch of ten photo links to open. It is reset to 0 when the last batch
        /// has been opened, and when new photos open the modal.
        /// </summary>
        public int GooglePhotosTrashModalIndex { get; set; }

        /// <summary>
        /// The constructor builds the button lists for this value only. Setting Type later changes
        /// what OnGmailTrashAccept does, but not which buttons exist.
        /// </summary>
        public TrashHelperType Type { get; set; }

        /// <summary>
        /// Render hook called at the end of each entry point and each button action. It may be
        /// null, hence the null-conditional calls.
        /// </summary>
        public Action OnStateHasChanged { get; set; }

        /// <summary>
        /// Add builds buttons for the trash, folder and photos modals. Remove builds them for the
        /// trash and folder modals only, so GooglePhotosTrashModalButtons stays null there. For any
        /// other value every button list stays null. The callbacks close over this instance, so
        /// they read the shared lists when clicked, not when built.
        /// </summary>
        public TrashHelper(
            ScanningService scanningService,
            ImportantService importantService,
            TrashService trashService,
            TrashHelperType type
        )
        {
            ScanningService = scanningService;
            ImportantService = importantService;
            TrashService = trashService;
            Type = type;

            if (type == TrashHelperType.Add)
            {
                TrashModalButtons = new List<ModalButtonData>
                {
                    new ModalButtonData
                    {
                        // Remove all trashes every row of the trash modal, important or not. Rows
                        // still listed in another open modal are left out, so that modal's own
                        // button handles them.
                        Label = TranslateService.GetTranslate("trashModalRemoveAll"),
                        Color = ModalButtonDataColor.GRAY,
                        OnClick = () =>
                        {
                            // removeAll starts as the same list object as TrashModalItems. Each
                            // Except and ToList makes a new list, so TrashModalItems itself is not
                            // changed here. Example: TrashModalItems {A, B} with the folder modal
                            // open on {B} gives removeAll {A}.
                            var removeAll = TrashModalItems;
                            if (IsTrashFolderModalOpen)
                            {
                                removeAll = removeAll.Except(
                                    TrashFolderModalItems, 
                                    new TableWrapper.TableWrapperDataComparer()
                                ).ToList();
                            }
                            if (IsGmailTrashModalOpen)
                            {
                                removeAll = removeAll.Except(
                                    GmailTrashModalAttachments,
                                    new TableWrapper.TableWrapperDataComparer()
                                ).ToList();
                            }
                            if (IsGooglePhotosTrashModalOpen)
                            {
                                removeAll = removeAll.Except(
                                    GooglePhotosTrashModalItems,
                                    new TableWrapper.TableWrapperDataComparer()
                                ).ToList();
                            }
                            // Each row is flagged IsDeleted on whichever of Data and FileData it
                            // carries before going to TrashService. A row with neither is still
                            // added.
                            foreach (TableWrapper.TableWrapperData removeAllItem in removeAll)
                            {
                                if (removeAllItem.Data != null)
                                {
                                    removeAllItem.Data.IsDeleted = true;
                                }
                                if (removeAllItem.FileData != null)
                                {
                                    removeAllItem.FileData.IsDeleted = true;
                                }
                            }
                            TrashService.AddRange(removeAll);
                            // Only this modal closes; the folder, mail and photos modals keep
                            // their flags and lists.
                            IsTrashModalOpen = false;
                            OnStateHasChanged?.Invoke();
                        }
                    },
                    new ModalButtonData
                    {
                        Label = TranslateService.GetTranslate("trashModalSkipImportant"),
                        Color = ModalButtonDataColor.RED,
                        OnClick = () =>
                        {
                            // The rows built from the important list carry only Drive and Path.
                            // The filters below therefore match rows through the comparer on what
                            // those two fields allow.
                            List<TableWrapper.TableWrapperData> importantData = new List<TableWrapper.TableWrapperData>();
                            foreach (ImportantItem importantItem in ImportantService.ImportantData)
                            {
                                importantData.Add(new TableWrapper.TableWrapperData
                                {
                                    Drive = importantItem.Drive,
                                    Path = importantItem.Path,
                                });
                            }

                            // TrashModalItems held the rows found important when the modal opened.
                            // So only rows whose important mark has been dropped since then pass
                            // this filter and get trashed.
                            List<TableWrapper.TableWrapperData> addItemsToTrash = TrashModalItems.Except(
                                importantData,
                                new TableWrapper.TableWrapperDataComparer()
                            ).ToList();

                            // The same filter prunes important rows from the other open modals, so
                            // skipping important rows here also spares them there. A modal whose
                            // list becomes empty is closed.
                            if (IsTrashFolderModalOpen)
                            {
                                TrashFolderModalItems = TrashFolderModalItems.Except(
                                    importantData,
                                    new TableWrapper.TableWrapperDataComparer()
                                ).ToList();

                                if (TrashFolderModalItems.Count == 0)
                                {
                                    IsTrashFolderModalOpen = false;
                                }
                            }

                            if (IsGmailTrashModalOpen)
                            {
                                GmailTrashModalAttachments = GmailTrashModalAttachments.Except(
                                    importantData,
                                    new TableWrapper.TableWrapperDataComparer()
                                ).ToList();
                                // Keeps only the attachments whose message id still belongs to a
                                // remaining mail row. The message id is the part of ExternalId
                                // before the first '|'; for example, an ExternalId "m1|a" yields
                                // "m1".
                                GmailTrashModalAttachmentsItems = GmailTrashModalAttachmentsItems.FindAll(
                                    attachmentItem => GmailTrashModalAttachments.FirstOrDefault(
                                        mailItem => mailItem.FileData.File.ExternalId.Split('|')[0] == attachmentItem.MessageId
                                    ) != null
                                );

                                if (GmailTrashModalAttachments.Count == 0)
                                {
                                    IsGmailTrashModalOpen = false;
                                }
                            }

                            if (IsGooglePhotosTrashModalOpen)
                            {
                                GooglePhotosTrashModalItems = GooglePhotosTrashModalItems.Except(
                                    importantData,
                                    new TableWrapper.TableWrapperDataComparer()
                                ).ToList();

                                if (GooglePhotosTrashModalItems.Count == 0)
                                {
                                    IsGooglePhotosTrashModalOpen = false;
                                }
                            }

                            foreach (TableWrapper.TableWrapperData addItemToTrash in addItemsToTrash)
                            {
                                // Photos rows are still handed to TrashService, but IsDeleted is
                                // not set on them.
                                if (!addItemToTrash.Drive.Contains("gphotos:"))
                                {
                                    if (addItemToTrash.Data != null)
                                    {
                                        addItemToTrash.Data.IsDeleted = true;
                                    }
                                    if (addItemToTrash.FileData != null)
                                    {
                                        addItemToTrash.FileData.IsDeleted = true;
                                    }
                                }
                            }
                            TrashService.AddRange(addItemsToTrash);
                            
                            IsTrashModalOpen = false;
                            OnStateHasChanged?.Invoke();
                        }
                    }
                };

                TrashFolderModalButtons = new List<ModalButtonData>
                {
                    new ModalButtonData
                    {
                        Label = TranslateService.GetTranslate("trashFolderModalAccept"),
                        Color = ModalButtonDataColor.RED,
                        OnClick = () =>
                        {
                            // The folder modal's accept trashes the listed folders as they stand,
                            // without setting IsDeleted as the trash modal buttons do.
                            TrashService.AddRange(TrashFolderModalItems);

                            IsTrashFolderModalOpen = false;
                            OnStateHasChanged?.Invoke();
                        }
                    }
                };
                
                GooglePhotosTrashModalButtons = new List<ModalButtonData>
                {
                    new ModalButtonData
                    {
                        Label = TranslateService.GetTranslate("googlePhotosTrashModalAccept"),
                        Color = ModalButtonDataColor.RED,
                        OnClick = () =>
                        {
                            // Opens the next batch of up to ten links, capping end at the list
                            // length. With 23 rows, the first click opens links 0 to 9, the second
                            // 10 to 19 and the third 20 to 22.
                            for (int i = GooglePhotosTrashModalIndex, end = GooglePhotosTrashModalIndex + 10 > GooglePhotosTrashModalItems.Count ? GooglePhotosTrashModalItems.Count : GooglePhotosTrashModalIndex + 10; i < end; ++i)
                            {
                                // The returned tasks are not awaited, so the loop moves to the
                                // next link without waiting for this one to open.
                                Electron.Shell.OpenExternalAsync(
                                    GooglePhotosTrashModalItems[i].Link
                                );
                            }

                            // After the third click in the 23-row example the index is 30, which
                            // is at least 23, so it resets to 0 and the modal closes. This button
                            // only opens links; it does not pass the rows to TrashService.
                            GooglePhotosTrashModalIndex += 10;
                            if (GooglePhotosTrashModalIndex >= GooglePhotosTrashModalItems.Count)
                            {
                                GooglePhotosTrashModalIndex = 0;
                                IsGooglePhotosTrashModalOpen = false;
                            }
                            OnStateHasChanged?.Invoke();
                        }
                    }
                };
            }
            else if (type == TrashHelperType.Remove)
            {
                // The Remove branch mirrors the Add buttons. Here rows are removed through
                // TrashService.RemoveRange and also dropped from the important list, no IsDeleted
                // flag is set, and there is no photos button.
                TrashModalButtons = new List<ModalButtonData>
                {
                    new ModalButtonData
                    {
                        Label = TranslateService.GetTranslate("trashModalRemoveAll"),
                        Color = ModalButtonDataColor.GRAY,
                        OnClick = () =>
                        {
                            // As in the Add branch, items pending in the folder or mail modal are
                            // left for that modal. There is no photos modal when removing for good.
                            var removeAll = TrashModalItems;
                            if (IsTrashFolderModalOpen)
                            {
                                removeAll = removeAll.Except(
                                    TrashFolderModalItems,
                                    new TableWrapper.TableWrapperDataComparer()
                                ).ToList();
                            }
                            if (IsGmailTrashModalOpen)
                            {
                                removeAll = removeAll.Except(
                                    GmailTrashModalAttachments,
                                    new TableWrapper.TableWrapperDataComparer()
                                ).ToList();
                            }

                            // Removing for good drops the important mark before removing from the
                            // trash, so removed items lose their important status.
                            ImportantService.RemoveRange(removeAll);
                            TrashService.RemoveRange(removeAll);

                            IsTrashModalOpen = false;
                            OnStateHasChanged?.Invoke();
                        }
                    },
                    new ModalButtonData
                    {
                        Label = TranslateService.GetTranslate("trashModalSkipImportant"),
                        Color = ModalButtonDataColor.RED,
                        OnClick = () =>
                        {
                            // As in the Add branch, this filter keeps only rows whose important
                            // mark was dropped after the modal opened. It also prunes important
                            // rows from the folder and mail modals and closes any modal that
                            // empties.
                            List<TableWrapper.TableWrapperData> importantData = new List<TableWrapper.TableWrapperData>();
                            foreach (ImportantItem importantItem in ImportantService.ImportantData)
                            {
                                importantData.Add(new TableWrapper.TableWrapperData
                                {
                                    Drive = importantItem.Drive,
                                    Path = importantItem.Path,
                                });
                            }

                            List<TableWrapper.TableWrapperData> removeItems = TrashModalItems.Except(
                                importantData,
                                new TableWrapper.TableWrapperDataComparer()
                            ).ToList();

                            if (IsTrashFolderModalOpen)
                            {
                                TrashFolderModalItems = TrashFolderModalItems.Except(
                                        importantData,
                                        new TableWrapper.TableWrapperDataComparer()
                                ).ToList();

                                if (TrashFolderModalItems.Count == 0)
                                {
                                    IsTrashFolderModalOpen = false;
                                }
                            }

                            if (IsGmailTrashModalOpen)
                            {
                                GmailTrashModalAttachments = GmailTrashModalAttachments.Except(
                                     importantData,
                                     new TableWrapper.TableWrapperDataComparer()
                                ).ToList();
                                // Uses the same message id match as the Add branch, so attachments
                                // of mail rows pruned above are dropped too.
                                GmailTrashModalAttachmentsItems = GmailTrashModalAttachmentsItems.FindAll(
                                    attachmentItem => GmailTrashModalAttachments.FirstOrDefault(
                                        mailItem => mailItem.FileData.File.ExternalId.Split('|')[0] == attachmentItem.MessageId
                                    ) != null
                                );

                                if (GmailTrashModalAttachments.Count == 0)
                                {
                                    IsGmailTrashModalOpen = false;
                                }
                            }

                            ImportantService.RemoveRange(removeItems);
                            TrashService.RemoveRange(removeItems);
                            
                            IsTrashModalOpen = false;
                            OnStateHasChanged?.Invoke();
                        }
                    }
                };

                TrashFolderModalButtons = new List<ModalButtonData>
                {
                    new ModalButtonData
                    {
                        Label = TranslateService.GetTranslate("trashFolderModalAccept"),
                        Color = ModalButtonDataColor.RED,
                        OnClick = () =>
                        {
                            // The folders are removed first. The important items found under them
                            // are then collected again from ImportantService.ImportantData.
                            ImportantService.RemoveRange(TrashFolderModalItems);
                            TrashService.RemoveRange(TrashFolderModalItems);

                            // Collects rows rebuilt from every important entry at or below each
                            // folder's path; non-folder rows are skipped. Example: folder "/a/b"
                            // picks up "/a/b/c.txt" but not "/a/bc".
                            List<TableWrapper.TableWrapperData> importantItems = new List<TableWrapper.TableWrapperData>();
                            TrashFolderModalItems.ForEach(item => {
                                if (item.Extension != "Folder")
                                {
                                    return;
                                }

                                // It also matches the folder itself.
                                List<ImportantItem> importantData = ImportantService.ImportantData.ToList().FindAll(
                                        importantItem => importantItem.Path == item.Path || IsInFolder(importantItem.Path, item.Path)
                                );

                                foreach (ImportantItem importantItem in importantData)
                                {
                                    importantItems.Add(
                                        new TableWrapper.TableWrapperData(importantItem)
                                    );
                                }
                            });

                            // The collected rows lose their important mark and are then passed to
                            // TrashService.RestoreRange with false as its second argument.
                            ImportantService.RemoveRange(importantItems);
                            TrashService.RestoreRange(importantItems, false);

                            IsTrashFolderModalOpen = false;
                            OnStateHasChanged?.Invoke();
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Checks one row against each modal rule independently, so a single row can open several
        /// modals at once. It is trashed here only when none of the four open flags is set
        /// afterwards. Otherwise the modal buttons or OnGmailTrashAccept finish the work.
        /// </summary>
        public void OnAddToTrash(TableWrapper.TableWrapperData item)
        {
            List<GmailAttachment> gmailAttachments = new List<GmailAttachment>();
            if (item.Drive.Contains("gmail:"))
            {
                // Mail rows look up their drive by exact name among the network drives.
                // SingleOrDefault throws when two drives share that name, and no matching drive
                // leaves the attachment list empty.
                List<DriveInfoData> networkDrives = ScanningService.GetNetworkDrives(false);
                DriveInfoData gmailDriveInfoData = networkDrives.SingleOrDefault(drive => drive.Name == item.Drive);
                if (gmailDriveInfoData != null)
                {
                    GmailSystem gmailDriveSystem = gmailDriveInfoData.DriveSystem as GmailSystem;
                    gmailAttachments = gmailDriveSystem.GetAttachmentsByMessageId(
                        item.FileData.File.ExternalId.Split('|')[0]
                    );
                }
            }

            // Matches on Drive and Path directly rather than through the comparer. SingleOrDefault
            // throws if two important entries share this Drive and Path.
            if (ImportantService.ImportantData.SingleOrDefault(importantItem => {
                return item.Drive == importantItem.Drive && item.Path == importantItem.Path;
            }) != null)
            {
                TrashModalItems = new List<TableWrapper.TableWrapperData>();
                TrashModalItems.Add(item);

                IsTrashModalOpen = true;
            }
            // An important entry with the folder's own path is excluded here, because the trash
            // modal check above covers it. Example: folder "/a/b" with an important "/a/b/c.txt"
            // opens the modal; with "/a/bc" it does not.
            if (item.Extension == "Folder" && ImportantService.ImportantData.ToList().Exists(importantItem => {
                return importantItem.Path != item.Path && IsInFolder(importantItem.Path, item.Path);
            }))
            {
                TrashFolderModalItems = new List<TableWrapper.TableWrapperData>();
                TrashFolderModalItems.Add(item);

                IsTrashFolderModalOpen = true;
            }
            // A mail with a single attachment opens no modal and can be trashed directly. Two or
            // more attachments need confirmation, and the modal list then holds only this row.
            if (gmailAttachments.Count > 1)
            {
                GmailTrashModalAttachments = new List<TableWrapper.TableWrapperData>{ item };
                GmailTrashModalAttachmentsItems = gmailAttachments;

                IsGmailTrashModalOpen = true;
            }
            // Every photos row opens the photos modal, so OnAddToTrash never trashes a photos row
            // directly. The index restarts at the first link.
            if (item.Drive.Contains("gphotos:"))
            {
                GooglePhotosTrashModalItems = new List<TableWrapper.TableWrapperData>();
                GooglePhotosTrashModalItems.Add(item);
                GooglePhotosTrashModalIndex = 0;

                IsGooglePhotosTrashModalOpen = true;
            }

            // These are the shared fields, so a flag still set from an earlier call that has not
            // been closed also stops the direct trash.
            if (!IsTrashModalOpen && !IsTrashFolderModalOpen 
                && !IsGmailTrashModalOpen && !IsGooglePhotosTrashModalOpen)
            {
                if (item.Data != null)
                {
                    item.Data.IsDeleted = true;
                }
                if (item.FileData != null)
                {
                    item.FileData.IsDeleted = true;
                }
                TrashService.Add(item);
            }

            OnStateHasChanged?.Invoke();
        }
        /// <summary>
        /// Batch form of OnAddToTrash. It sorts the rows into the modal lists and trashes directly
        /// the rows no rule caught. Unlike the single form, an open modal does not stop the other
        /// rows from being trashed.
        /// </summary>
        public void OnAddToTrashRange(List<TableWrapper.TableWrapperData> items)
        {
            List<TableWrapper.TableWrapperData> gmailItems = new List<TableWrapper.TableWrapperData>();
            List<GmailAttachment> gmailAttachments = new List<GmailAttachment>();
            foreach (TableWrapper.TableWrapperData tableCheckOptionsDataItem in items)
            {
                if (tableCheckOptionsDataItem.Drive.Contains("gmail:"))
                {
                    // The drive list is fetched again for each mail row. Only mail rows with at
                    // least one attachment join gmailItems.
                    List<DriveInfoData> networkDrives = ScanningService.GetNetworkDrives(false);
                    DriveInfoData gmailDriveInfoData = networkDrives.SingleOrDefault(drive => drive.Name == tableCheckOptionsDataItem.Drive);
                    if (gmailDriveInfoData != null)
                    {
                        GmailSystem gmailDriveSystem = gmailDriveInfoData.DriveSystem as GmailSystem;
                        List<GmailAttachment> itemDataAttachments = gmailDriveSystem.GetAttachmentsByMessageId(
                            tableCheckOptionsDataItem.FileData.File.ExternalId.Split('|')[0]
                        );
                        if (itemDataAttachments.Count > 0)
                        {
                            gmailItems.Add(tableCheckOptionsDataItem);
                            foreach (GmailAttachment itemDataAttachment in itemDataAttachments)
                            {
                                // Attachments are merged by Name across the whole batch, so two
                                // mails sharing an attachment name count it once.
                                if (gmailAttachments.SingleOrDefault(item => item.Name == itemDataAttachment.Name) == null)
                                {
                                    gmailAttachments.Add(itemDataAttachment);
                                }
                            }
                        }
                    }
                }
            }
            
            // These important rows are built with the TableWrapperData constructor, unlike the
            // Drive-and-Path rows that the trash modal buttons build.
            List<TableWrapper.TableWrapperData> importantData = new List<TableWrapper.TableWrapperData>();
            ImportantService.ImportantData.ToList().ForEach(item => {
                importantData.Add(new TableWrapper.TableWrapperData(item));
            });
            // The difference between items and nonImportantItems is the important set shown in the
            // trash modal.
            List<TableWrapper.TableWrapperData> nonImportantItems = items.Except(
                importantData,
                new TableWrapper.TableWrapperDataComparer()
            ).ToList();
            // Except returns distinct rows, so this count test assumes that items holds no
            // repeated row.
            if (nonImportantItems.Count != items.Count)
            {
                TrashModalItems = new List<TableWrapper.TableWrapperData>();
                TrashModalItems.AddRange(
                    items.Except(
                        nonImportantItems,
                        new TableWrapper.TableWrapperDataComparer()
                    ).ToList()
                );

                IsTrashModalOpen = true;
            }

            // itemsHoldingNoImportant holds the rows that are not folders containing other
            // important items. The rows that were taken out become the folder modal list.
            List<TableWrapper.TableWrapperData> itemsHoldingNoImportant = items.Except(
                items.FindAll(item => {
                    // Uses the same folder rule as OnAddToTrash: a folder is held back when some
                    // other important entry lies below its path.
                    return item.Extension == "Folder" && ImportantService.ImportantData.ToList().Exists(importantItem => {
                        return importantItem.Path != item.Path && IsInFolder(importantItem.Path, item.Path);
                    });
                }),
                new TableWrapper.TableWrapperDataComparer()
            ).ToList();
            if (itemsHoldingNoImportant.Count != items.Count)
            {
                TrashFolderModalItems = new List<TableWrapper.TableWrapperData>();
                TrashFolderModalItems.AddRange(
                    items.Except(
                        itemsHoldingNoImportant,
                        new TableWrapper.TableWrapperDataComparer()
                    ).ToList()
                );

                IsTrashFolderModalOpen = true;
            }

            // Opens when the batch has more distinct attachments than mail rows with attachments.
            // Example: one mail with three attachments gives 3 > 1. The rows in gmailItems are
            // kept out of the direct trash below whether or not this modal opens.
            if (gmailAttachments.Count > gmailItems.Count)
            {
                GmailTrashModalAttachments = gmailItems;
                GmailTrashModalAttachmentsItems = gmailAttachments;

                IsGmailTrashModalOpen = true;
            }

            // Every photos row in the batch goes to the photos modal and is kept out of the direct
            // trash.
            List<TableWrapper.TableWrapperData> removeGooglePhotosData = new List<TableWrapper.TableWrapperData>();
            items.ForEach(item => {
                if (item.Drive.Contains("gphotos:"))
                {
                    removeGooglePhotosData.Add(item);
                }
            });
            if (removeGooglePhotosData.Count > 0)
            {
                GooglePhotosTrashModalItems = new List<TableWrapper.TableWrapperData>();
                GooglePhotosTrashModalItems.AddRange(removeGooglePhotosData);
                GooglePhotosTrashModalIndex = 0;

                IsGooglePhotosTrashModalOpen = true;
            }

            // If either list is empty, their intersection is empty too, so this test only skips
            // needless work. Example: items {file A, important B, folder F holding an important
            // entry, photo P} give nonImportantItems {A, F, P} and itemsHoldingNoImportant {A, B,
            // P}. The intersection is {A, P}, and removing the photos row leaves only A to trash.
            if (nonImportantItems.Count > 0 && itemsHoldingNoImportant.Count > 0)
            {
                List<TableWrapper.TableWrapperData> addItemsToTrash = nonImportantItems.Intersect(
                    itemsHoldingNoImportant, new TableWrapper.TableWrapperDataComparer()
                ).Except(
                    gmailItems,
                    new TableWrapper.TableWrapperDataComparer()
                ).Except(
                    removeGooglePhotosData,
                    new TableWrapper.TableWrapperDataComparer()
                ).ToList();
                foreach (TableWrapper.TableWrapperData addItemToTrash in addItemsToTrash)
                {
                    if (addItemToTrash.Data != null)
                    {
                        addItemToTrash.Data.IsDeleted = true;
                    }
                    if (addItemToTrash.FileData != null)
                    {
                        addItemToTrash.FileData.IsDeleted = true;
                    }
                }
                TrashService.AddRange(addItemsToTrash);
            }

            OnStateHasChanged?.Invoke();
        }

        /// <summary>
        /// The remove-for-good counterpart of OnAddToTrash. Photos are not checked, so photos rows
        /// are removed directly.
        /// </summary>
        public void OnRemove(TableWrapper.TableWrapperData item)
        {
            List<GmailAttachment> gmailAttachments = new List<GmailAttachment>();
            if (item.Drive.Contains("gmail:"))
            {
                List<DriveInfoData> networkDrives = ScanningService.GetNetworkDrives(false);
                DriveInfoData gmailDriveInfoData = networkDrives.SingleOrDefault(drive => drive.Name == item.Drive);
                if (gmailDriveInfoData != null)
                {
                    GmailSystem gmailDriveSystem = gmailDriveInfoData.DriveSystem as GmailSystem;
                    gmailAttachments = gmailDriveSystem.GetAttachmentsByMessageId(
                        item.FileData.File.ExternalId.Split('|')[0]
                    );
                }
            }

            // Uses the same important and folder checks as OnAddToTrash, and each modal list is
            // replaced with just this row.
            if (ImportantService.ImportantData.SingleOrDefault(importantItem => {
                return item.Drive == importantItem.Drive && item.Path == importantItem.Path;
            }) != null)
            {
                TrashModalItems = new List<TableWrapper.TableWrapperData>();
                TrashModalItems.Add(item);

                IsTrashModalOpen = true;
            }
            if (item.Extension == "Folder" && ImportantService.ImportantData.ToList().Exists(importantItem => {
                return importantItem.Path != item.Path && IsInFolder(importantItem.Path, item.Path);
            }))
            {
                TrashFolderModalItems = new List<TableWrapper.TableWrapperData>();
                TrashFolderModalItems.Add(item);

                IsTrashFolderModalOpen = true;
            }
            if (gmailAttachments.Count > 1)
            {
                GmailTrashModalAttachments = new List<TableWrapper.TableWrapperData>{ item };
                GmailTrashModalAttachmentsItems = gmailAttachments;

                IsGmailTrashModalOpen = true;
            }

            // Leaves out the photos flag, unlike OnAddToTrash. A photos modal still open from an
            // add does not block a removal.
            if (!IsTrashModalOpen && !IsTrashFolderModalOpen && !IsGmailTrashModalOpen)
            {
                // The row is removed without an IsDeleted flag and without touching
                // ImportantService. Reaching this line means the row was not in the important
                // list.
                TrashService.Remove(item);
            }

            OnStateHasChanged?.Invoke();
        }
        /// <summary>
        /// The batch removal for good. It mirrors OnAddToTrashRange without the photos check, so
        /// photos rows can be removed directly.
        /// </summary>
        public void OnRemoveRange(List<TableWrapper.TableWrapperData> items)
        {
            List<TableWrapper.TableWrapperData> gmailItems = new List<TableWrapper.TableWrapperData>();
            List<GmailAttachment> gmailAttachments = new List<GmailAttachment>();
            foreach (TableWrapper.TableWrapperData tableCheckOptionsDataItem in items)
            {
                if (tableCheckOptionsDataItem.Drive.Contains("gmail:"))
                {
                    // Performs the same per-row drive lookup and attachment merge by Name as
                    // OnAddToTrashRange.
                    List<DriveInfoData> networkDrives = ScanningService.GetNetworkDrives(false);
                    DriveInfoData gmailDriveInfoData = networkDrives.SingleOrDefault(drive => drive.Name == tableCheckOptionsDataItem.Drive);
                    if (gmailDriveInfoData != null)
                    {
                        GmailSystem gmailDriveSystem = gmailDriveInfoData.DriveSystem as GmailSystem;
                        List<GmailAttachment> itemDataAttachments = gmailDriveSystem.GetAttachmentsByMessageId(
                            tableCheckOptionsDataItem.FileData.File.ExternalId.Split('|')[0]
                        );
                        if (itemDataAttachments.Count > 0)
                        {
                            gmailItems.Add(tableCheckOptionsDataItem);
                            foreach (GmailAttachment itemDataAttachment in itemDataAttachments)
                            {
                                if (gmailAttachments.SingleOrDefault(item => item.Name == itemDataAttachment.Name) == null)
                                {
                                    gmailAttachments.Add(itemDataAttachment);
                                }
                            }
                        }
                    }
                }
            }

            List<TableWrapper.TableWrapperData> importantData = new List<TableWrapper.TableWrapperData>();
            ImportantService.ImportantData.ToList().ForEach(item => {
                importantData.Add(new TableWrapper.TableWrapperData(item));
            });
            List<TableWrapper.TableWrapperData> nonImportantItems = items.Except(
                importantData,
                new TableWrapper.TableWrapperDataComparer()
            ).ToList();
            // As in OnAddToTrashRange, Except returns distinct rows, so this test assumes no
            // repeated row in items.
            if (nonImportantItems.Count != items.Count)
            {
                TrashModalItems = new List<TableWrapper.TableWrapperData>();
                TrashModalItems.AddRange(
                    items.Except(
                        nonImportantItems,
                        new TableWrapper.TableWrapperDataComparer()
                    ).ToList()
                );

                IsTrashModalOpen = true;
            }

            // The folders taken out here, those with another important entry below their path,
            // become the folder modal list.
            List<TableWrapper.TableWrapperData> itemsHoldingNoImportant = items.Except(
                items.FindAll(item => {
                    return item.Extension == "Folder" && ImportantService.ImportantData.ToList().Exists(importantItem => {
                        return importantItem.Path != item.Path && IsInFolder(importantItem.Path, item.Path);
                    });
                }),
                new TableWrapper.TableWrapperDataComparer()
            ).ToList();
            if (itemsHoldingNoImportant.Count != items.Count)
            {
                TrashFolderModalItems = new List<TableWrapper.TableWrapperData>();
                TrashFolderModalItems.AddRange(
                    items.Except(
                        itemsHoldingNoImportant,
                        new TableWrapper.TableWrapperDataComparer()
                    ).ToList()
                );

                IsTrashFolderModalOpen = true;
            }

            // Uses the same threshold as OnAddToTrashRange: more distinct attachments than mail
            // rows with attachments.
            if (gmailAttachments.Count > gmailItems.Count)
            {
                GmailTrashModalAttachments = gmailItems;
                GmailTrashModalAttachmentsItems = gmailAttachments;

                IsGmailTrashModalOpen = true;
            }
            
            // Direct removal uses the same intersection rule as OnAddToTrashRange. Mail rows with
            // attachments are left to the mail modal.
            if (nonImportantItems.Count > 0 && itemsHoldingNoImportant.Count > 0)
            {
                List<TableWrapper.TableWrapperData> removeItems = nonImportantItems.Intersect(
                        itemsHoldingNoImportant, new TableWrapper.TableWrapperDataComparer()
                    ).Except(
                        gmailItems,
                        new TableWrapper.TableWrapperDataComparer()
                ).ToList();
                // No IsDeleted flag is set and ImportantService is not called, because these rows
                // already passed the important filter above.
                TrashService.RemoveRange(removeItems);
            }
            
            OnStateHasChanged?.Invoke();
        }

        /// <summary>
        /// Handles confirmation from the mail modal. When adding, only the mail rows are trashed,
        /// and IsDeleted is not set. When removing for good, the attachments are also removed, as
        /// rows whose Path is the attachment name.
        /// </summary>
        public void OnGmailTrashAccept(List<TableWrapper.TableWrapperData> attachments, List<GmailAttachment> attachmentsItems)
        {
            // Attachment rows carry the attachment name as both Path and Name, and no FileData.
            // They are passed on only in the Remove branch.
            List<TableWrapper.TableWrapperData> attachmentData = new List<TableWrapper.TableWrapperData>();
            foreach (GmailAttachment attachmentItem in attachmentsItems)
            {
                attachmentData.Add(new TableWrapper.TableWrapperData
                {
                    Drive = attachmentItem.Drive,
                    Path = attachmentItem.Name,
                    Name = attachmentItem.Name,
                });
            }

            if (Type == TrashHelperType.Add)
            {
                // In the Add direction the attachment rows are not passed on, so only the mail
                // rows go to TrashService.
                TrashService.AddRange(attachments);
            }
            else if (Type == TrashHelperType.Remove)
            {
                // The mail rows and their attachment rows are removed in two separate calls.
                TrashService.RemoveRange(attachments);
                TrashService.RemoveRange(attachmentData);
            }

            // Both lists are set to null along with the flag. The skip-important buttons only read
            // them while the flag is set.
            GmailTrashModalAttachments = null;
            GmailTrashModalAttachmentsItems = null;
            IsGmailTrashModalOpen = false;
            OnStateHasChanged?.Invoke();
        }
    }
}
