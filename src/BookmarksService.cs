/*
 * Keeps two persisted lists of drive and folder entries, recently scanned items and bookmarks, in
 * one BookmarksData object. The constructor loads it, drops folder entries that no longer exist,
 * and saves it. Each change through AddRecentlyScanned or AddBookmark saves the whole object
 * again. Entries are matched by Path only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Jalveren
{
    public class RecentlyScannedData
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public bool IsFolder { get; set; }
        public DateTime Date { get; set; }
        
        /// <summary>
        /// Excluded from Newtonsoft.Json serialization, so it is not written along with the entry.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public DriveInfoData DriveInfoData { get; set; }

        public RecentlyScannedData()
        {
            Date = DateTime.Now;
        }
    }

    public class BookmarksData
    {
        public List<RecentlyScannedData> RecentlyScanned;
        public List<RecentlyScannedData> Bookmarks;

        public BookmarksData()
        {
            RecentlyScanned = new List<RecentlyScannedData>();
            Bookmarks = new List<RecentlyScannedData>();
        }
    }

    public class BookmarksService
    {
        private StringFileRepository<BookmarksData> FileBookmarksDataRepository { get; set; }

        private BookmarksData BookmarksData { get; set; }

        /// <summary>
        /// Folder entries whose path is no longer an existing folder are dropped on load, and the
        /// cleaned data is saved back at once. Drive entries (local, network or cloud) are kept; the
        /// home page shows those whose drive is listed.
        /// </summary>
        public BookmarksService()
        {
            FileBookmarksDataRepository = new StringFileRepository<BookmarksData>("bookmarks.dat", true);
            BookmarksData = FileBookmarksDataRepository.Load() ?? new BookmarksData();

            for (var i = 0; i < BookmarksData.Bookmarks.Count; i++)
            {
                if (BookmarksData.Bookmarks[i].IsFolder && !Directory.Exists(BookmarksData.Bookmarks[i].Path))
                {
                    BookmarksData.Bookmarks.RemoveAt(i);
                    // Steps back after RemoveAt because the next entry has shifted into index i;
                    // without it, the second of two stale entries in a row would be kept.
                    i--;
                }
            }
            
            for (var i = 0; i < BookmarksData.RecentlyScanned.Count; i++)
            {
                if (BookmarksData.RecentlyScanned[i].IsFolder && !Directory.Exists(BookmarksData.RecentlyScanned[i].Path))
                {
                    BookmarksData.RecentlyScanned.RemoveAt(i);
                    i--;
                }
            }

            FileBookmarksDataRepository.Save(BookmarksData);
        }

        /// <summary>
        /// Keeps at most five entries, oldest first, with the given one moved or added to the end.
        /// Example: [A,B,C,D,E] plus F gives [B,C,D,E,F]; adding C next removes the old C and gives
        /// [B,D,E,F,C].
        /// </summary>
        public void AddRecentlyScanned(RecentlyScannedData recentlyScannedItem)
        {
            var repeatIndex =
                BookmarksData.RecentlyScanned.FindIndex(x => x.Path == recentlyScannedItem.Path);
            if (repeatIndex != -1)
            {
                BookmarksData.RecentlyScanned.RemoveAt(repeatIndex);
            }

            if (BookmarksData.RecentlyScanned.Count > 0)
            {
                // Only reached when a second entry with the same path was left after the first was
                // removed; that entry is replaced in place.
                if (BookmarksData.RecentlyScanned[^1].Path == recentlyScannedItem.Path)
                {
                    BookmarksData.RecentlyScanned[BookmarksData.RecentlyScanned.Count - 1] = recentlyScannedItem;
                    FileBookmarksDataRepository.Save(BookmarksData);
                    return;
                }
            }

            if (BookmarksData.RecentlyScanned.Count < 5)
            {
                BookmarksData.RecentlyScanned.Add(recentlyScannedItem);
            }
            else
            {
                // Keeps the newest four so the list holds five after the add.
                BookmarksData.RecentlyScanned = BookmarksData.RecentlyScanned.AsEnumerable()
                    .Reverse().Take(4).Reverse().ToList();
                BookmarksData.RecentlyScanned.Add(recentlyScannedItem);
            }

            FileBookmarksDataRepository.Save(BookmarksData);
        }

        public List<RecentlyScannedData> GetRecentlyScanned()
        {
            // Returns a new list, newest first.
            return BookmarksData.RecentlyScanned.AsEnumerable().Reverse().ToList();
        }

        /// <summary>
        /// Toggles by path. An existing bookmark is removed when inversionOfState is true, and left
        /// alone without a save when it is false. A new path is always added.
        /// </summary>
        public void AddBookmark(RecentlyScannedData bookmarkItem, bool inversionOfState = true)
        {
            var repeatIndex =
                BookmarksData.Bookmarks.FindIndex(x => x.Path == bookmarkItem.Path);
            if (repeatIndex != -1)
            {
                if (!inversionOfState) return;
                BookmarksData.Bookmarks.RemoveAt(repeatIndex);
            }
            else
            {
                BookmarksData.Bookmarks.Add(bookmarkItem);
            }

            FileBookmarksDataRepository.Save(BookmarksData);
        }

        public List<RecentlyScannedData> GetBookmarks()
        {
            // Returns the stored list itself, so changes made by the caller alter the service's
            // data but are not saved until the next save.
            return BookmarksData.Bookmarks;
        }
    }
}
