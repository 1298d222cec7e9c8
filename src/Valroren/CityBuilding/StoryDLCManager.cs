/*
 * Tracks which story chapters have content loaded, from local packages or downloaded asset
 * bundles, and works out which bundles still need downloading. A lazily built singleton keeps one
 * package per chapter in a sorted dictionary and mirrors its values into LoadedDLCs in ascending
 * chapter order after every addition. The chapter-to-bundle mapping comes from a config loaded
 * once from Resources, and its entries are filtered and sorted by chapter on each query. A chapter
 * that already has a package is never replaced: later local entries or bundles for it are skipped.
 */
using System;
using System.Collections.Generic;
using Match3;
using FendaDex;
using FendaDex.Persistence;
using UnityEngine;

namespace Valroren.CityBuilding
{
    public class StoryDLCManager
    {
        private const string STORY_DLC_CONFIG_PATH = "StoryDLCConfig";
        private const string LAST_DOWNLOADED_CHAPTER_KEY = "LAST_DOWNLOADED_CHAPTER";

        private static StoryDLCManager _instance;

        private StoryDLCConfig storyDlcConfig;
        /// <summary>
        /// Chapter number to package, sorted so that LoadedDLCs comes out in chapter order with at
        /// most one package per chapter.
        /// </summary>
        private SortedDictionary<int, IStoryPackage> packagesByChapter;
        private List<IStoryPackage> loadedDLCs;

        public static StoryDLCManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new StoryDLCManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Exposes the live list that AddPackage rebuilds in place, so a caller holding it sees
        /// later loads.
        /// </summary>
        public List<IStoryPackage> LoadedDLCs
        {
            get { return loadedDLCs; }
        }

        private StoryDLCManager()
        {
            packagesByChapter = new SortedDictionary<int, IStoryPackage>();
            loadedDLCs = new List<IStoryPackage>();
        }

        #region Loading
        public void LoadLocalPackages()
        {
            StoryDLCConfig config = GetConfig();
            if (config == null || config.LocalPackages == null)
            {
                return;
            }

            foreach (ChapterDLCEntry entry in config.LocalPackages)
            {
                // Entries without a name are logged and skipped.
                if (entry == null || string.IsNullOrEmpty(entry.DLCName))
                {
                    FenleLix.LogError("StoryDLCManager: local package entry without a name");
                    continue;
                }

                // First package wins: a chapter already filled by an earlier entry or a bundle is
                // left as it is.
                if (packagesByChapter.ContainsKey(entry.Chapter))
                {
                    continue;
                }

                AddPackage(entry.Chapter, new LocalStoryPackage(entry.DLCName));
            }
        }

        public void LoadStoryDLC(AssetBundle assetBundle)
        {
            if (assetBundle == null)
            {
                FenleLix.LogError("StoryDLCManager: asset bundle is null!");
                return;
            }

            // The bundle name maps back to a chapter entry, ignoring case and any variant suffix
            // after a dot.
            ChapterDLCEntry entry = FindChapterDLCEntry(assetBundle.name);
            if (entry == null)
            {
                FenleLix.LogError(string.Format("StoryDLCManager: no chapter uses the bundle {0}", assetBundle.name));
                return;
            }

            // Checked here because SortedDictionary.Add throws on a duplicate key.
            if (packagesByChapter.ContainsKey(entry.Chapter))
            {
                FenleLix.LogWarning(string.Format("StoryDLCManager: chapter {0} is already loaded, ignoring {1}", entry.Chapter, assetBundle.name));
                return;
            }

            AddPackage(entry.Chapter, new StoryDLC(assetBundle, entry.DLCName));
        }

        private void AddPackage(int chapter, IStoryPackage package)
        {
            packagesByChapter.Add(chapter, package);

            // Rebuilt from scratch to match the dictionary order, so loading chapter 3 and then
            // chapter 1 gives [1, 3].
            loadedDLCs.Clear();
            loadedDLCs.AddRange(packagesByChapter.Values);
        }
        #endregion

        #region Required DLCs
        public List<string> GetRequiredDLCs()
        {
            List<string> requiredDLCs = new List<string>();
            // Chapters up to the higher of the current chapter and the stored last-downloaded
            // chapter count as required; with current 2 and stored 4, entries for chapters up to 4
            // qualify.
            int lastRequiredChapter = Mathf.Max(PlayerStatus.GetCurrentChapter(), TPPlayerPrefs.Get(LAST_DOWNLOADED_CHAPTER_KEY, 0));

            foreach (ChapterDLCEntry entry in GetChapterDLCEntries())
            {
                // Loaded chapters are skipped and names de-duplicated, since several chapters may
                // share one bundle.
                if (entry.Chapter <= lastRequiredChapter && !packagesByChapter.ContainsKey(entry.Chapter) && !requiredDLCs.Contains(entry.DLCName))
                {
                    requiredDLCs.Add(entry.DLCName);
                }
            }

            return requiredDLCs;
        }

        public string GetNextRequiredDLC()
        {
            // Only the chapter right after the current one; null if it is already loaded or has no
            // entry.
            int nextChapter = PlayerStatus.GetCurrentChapter() + 1;
            if (packagesByChapter.ContainsKey(nextChapter))
            {
                return null;
            }

            ChapterDLCEntry entry = FindChapterDLCEntry(nextChapter);
            return entry != null ? entry.DLCName : null;
        }

        public bool IsNextChapterOnDLCList()
        {
            return FindChapterDLCEntry(PlayerStatus.GetCurrentChapter() + 1) != null;
        }

        public void SetLastDownloadedToLastAvailableDLC()
        {
            List<ChapterDLCEntry> entries = GetChapterDLCEntries();
            if (entries.Count == 0)
            {
                FenleLix.LogWarning("StoryDLCManager: there are no chapter DLCs");
                return;
            }

            // Entries are sorted ascending, so the last one holds the highest chapter; storing it
            // makes GetRequiredDLCs ask for every listed chapter not yet loaded.
            TPPlayerPrefs.Set(LAST_DOWNLOADED_CHAPTER_KEY, entries[entries.Count - 1].Chapter);
        }
        #endregion

        #region Config
        private StoryDLCConfig GetConfig()
        {
            // Cached after the first successful load; a failed load logs, returns null and is
            // retried on the next call because the field stays null.
            if (storyDlcConfig == null)
            {
                storyDlcConfig = Resources.Load<StoryDLCConfig>(STORY_DLC_CONFIG_PATH);
                if (storyDlcConfig == null)
                {
                    FenleLix.LogError("StoryDLCManager: could not load " + STORY_DLC_CONFIG_PATH);
                }
            }

            return storyDlcConfig;
        }

        private List<ChapterDLCEntry> GetChapterDLCEntries()
        {
            List<ChapterDLCEntry> entries = new List<ChapterDLCEntry>();
            StoryDLCConfig config = GetConfig();
            if (config == null || config.ChapterDLCs == null)
            {
                return entries;
            }

            foreach (ChapterDLCEntry entry in config.ChapterDLCs)
            {
                if (entry != null && !string.IsNullOrEmpty(entry.DLCName))
                {
                    entries.Add(entry);
                }
            }

            // Sorted ascending by chapter on every call, which the last-entry lookup and Find's
            // first-match results rely on.
            entries.Sort((a, b) => a.Chapter.CompareTo(b.Chapter));
            return entries;
        }

        private ChapterDLCEntry FindChapterDLCEntry(int chapter)
        {
            return GetChapterDLCEntries().Find(entry => entry.Chapter == chapter);
        }

        private ChapterDLCEntry FindChapterDLCEntry(string bundleName)
        {
            if (string.IsNullOrEmpty(bundleName))
            {
                return null;
            }

            // Text before the first dot is the base name, so "ch2.hd" matches an entry named
            // "ch2"; a leading dot at index 0 keeps the full name.
            int variantIndex = bundleName.IndexOf('.');
            string bundleBaseName = variantIndex > 0 ? bundleName.Substring(0, variantIndex) : bundleName;

            // Matches either the full name or the base name, ignoring case, and returns the first
            // match in chapter order.
            return GetChapterDLCEntries().Find(entry =>
                string.Equals(entry.DLCName, bundleName, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(entry.DLCName, bundleBaseName, StringComparison.OrdinalIgnoreCase));
        }
        #endregion
    }
}
