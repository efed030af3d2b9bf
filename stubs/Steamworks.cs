// Stand-in for Steamworks, the Steam client and its servers, which don't run here: only the members
// that the Steam channel calls, working in memory on SteamWorld, the Steam that a test or the example
// sets up.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Steamworks
{
    /// <summary>
    /// The state of Steam, the account and the workshop. Replacing Current resets all of it.
    /// </summary>
    public sealed class SteamWorld
    {
        public static SteamWorld Current { get; set; } = new();

        public bool Running;
        public ulong SteamId;
        public readonly Dictionary<string, Stat> Stats = new();
        public readonly Dictionary<string, Achievement> Achievements = new();
        public readonly List<Image> Images = new();
        public readonly List<Dlc> Dlcs = new();
        public bool BigPicture;
        public bool SteamDeck;
        /// <summary>
        /// What the player types into the gamepad keyboard; null cancels it.
        /// </summary>
        public string TypedText;
        public bool KeyboardShown;
        public readonly Dictionary<ulong, WorkshopItem> Items = new();
        public string OverlayUrl;

        internal readonly Queue<System.Action> pending = new();
        internal readonly Dictionary<ulong, object> results = new();
        internal readonly List<object> callbacks = new();
        internal readonly List<ItemUpdate> updates = new();
        internal string enteredText;
        internal ulong lastId;

        /// <summary>
        /// Adds an RGBA image, four bytes a pixel, and gives its handle.
        /// </summary>
        public int AddImage(int width, int height, byte[] rgba)
        {
            Images.Add(new Image { Width = width, Height = height, Rgba = rgba });
            return Images.Count;
        }

        internal SteamAPICall_t Call(object result)
        {
            results[++lastId] = result;
            return new SteamAPICall_t(lastId);
        }

        public sealed class Stat
        {
            public readonly bool IsFloat;
            public readonly double Default;
            public double Value;
            public double Stored;

            public Stat(bool isFloat, double value)
            {
                IsFloat = isFloat;
                Default = Value = Stored = value;
            }
        }

        public sealed class Achievement
        {
            public bool Achieved;
            public bool StoredAchieved;
            public int Icon;
            /// <summary>
            /// The stat whose value counts towards the achievement, or null.
            /// </summary>
            public string ProgressStat;
            public double MinProgress;
            public double MaxProgress;
        }

        public sealed class Image
        {
            public int Width;
            public int Height;
            public byte[] Rgba;
        }

        public sealed class Dlc
        {
            public uint AppId;
            public string Name;
            /// <summary>
            /// Owned and installed; only a test's own call sets it.
            /// </summary>
            public bool Installed;
        }

        public sealed class WorkshopItem
        {
            public readonly Dictionary<string, string> Titles = new();
            public readonly Dictionary<string, string> Descriptions = new();
            public readonly List<string> ChangeNotes = new();
            public string[] Tags;
            public ERemoteStoragePublishedFileVisibility Visibility;
            public string Preview;
            public string Content;
            public bool Subscribed;
            /// <summary>
            /// The folder a subscribed item is installed in; null while it downloads.
            /// </summary>
            public string Folder;
        }

        internal sealed class ItemUpdate
        {
            public ulong ItemId;
            public string Language = "english";
            public readonly List<System.Action<WorkshopItem, string>> Changes = new();
        }
    }

    #region Ids.

    public struct AppId_t
    {
        public uint m_AppId;
        public AppId_t(uint value) => m_AppId = value;
        public static explicit operator AppId_t(uint value) => new(value);
        public override string ToString() => m_AppId.ToString();
    }

    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong value) => m_SteamID = value;
        public override string ToString() => m_SteamID.ToString();
    }

    public struct PublishedFileId_t
    {
        public ulong m_PublishedFileId;
        public PublishedFileId_t(ulong value) => m_PublishedFileId = value;
        public override string ToString() => m_PublishedFileId.ToString();
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong value) => m_SteamAPICall = value;
    }

    public struct UGCUpdateHandle_t
    {
        public ulong m_UGCUpdateHandle;
        public UGCUpdateHandle_t(ulong value) => m_UGCUpdateHandle = value;
    }

    #endregion

    #region Enums and results.

    public enum EResult
    {
        k_EResultOK,
        k_EResultInvalidParam,
        k_EResultFileNotFound,
        k_EResultLimitExceeded,
    }

    public enum EWorkshopFileType
    {
        k_EWorkshopFileTypeFirst,
    }

    public enum ERemoteStoragePublishedFileVisibility
    {
        k_ERemoteStoragePublishedFileVisibilityPublic,
        k_ERemoteStoragePublishedFileVisibilityFriendsOnly,
        k_ERemoteStoragePublishedFileVisibilityPrivate,
    }

    [System.Flags]
    public enum EItemState
    {
        k_EItemStateNone = 0,
        k_EItemStateSubscribed = 1,
        /// <summary>
        /// Installed is 2 and Downloading is 4 here; in Steamworks they are 4 and 16, and 2 is
        /// LegacyItem.
        /// </summary>
        k_EItemStateInstalled = 2,
        k_EItemStateDownloading = 4,
    }

    public enum EGamepadTextInputMode
    {
        k_EGamepadTextInputModeNormal,
        k_EGamepadTextInputModePassword,
    }

    public enum EGamepadTextInputLineMode
    {
        k_EGamepadTextInputLineModeSingleLine,
        k_EGamepadTextInputLineModeMultipleLines,
    }

    public struct CreateItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
    }

    public struct SubmitItemUpdateResult_t
    {
        public EResult m_eResult;
    }

    public struct GamepadTextInputDismissed_t
    {
        public bool m_bSubmitted;
        public uint m_unSubmittedText;
    }

    #endregion

    #region Callbacks.

    public static class SteamAPI
    {
        public static bool Init() => SteamWorld.Current.Running;

        /// <summary>
        /// Delivers the queued callbacks and call results, and those they queue in turn.
        /// </summary>
        public static void RunCallbacks()
        {
            Queue<System.Action> pending = SteamWorld.Current.pending;
            while (pending.Count > 0)
                pending.Dequeue()();
        }
    }

    public sealed class Callback<T>
    {
        private readonly System.Action<T> func;

        private Callback(System.Action<T> func) => this.func = func;

        public static Callback<T> Create(System.Action<T> func)
        {
            Callback<T> callback = new(func);
            SteamWorld.Current.callbacks.Add(callback);
            return callback;
        }

        public void Unregister() => SteamWorld.Current.callbacks.Remove(this);

        internal static void Post(T value) => SteamWorld.Current.pending.Enqueue(() =>
        {
            foreach (Callback<T> callback in SteamWorld.Current.callbacks.OfType<Callback<T>>().ToArray())
                callback.func(value);
        });
    }

    public sealed class CallResult<T>
    {
        private readonly System.Action<T, bool> func;

        private CallResult(System.Action<T, bool> func) => this.func = func;

        public static CallResult<T> Create(System.Action<T, bool> func) => new(func);

        /// <summary>
        /// Always passes false for the I/O failure flag, while Steam can report an I/O failure to
        /// the handler.
        /// </summary>
        public void Set(SteamAPICall_t call)
        {
            SteamWorld world = SteamWorld.Current;
            world.pending.Enqueue(() =>
            {
                if (world.results.Remove(call.m_SteamAPICall, out object result))
                    func((T)result, false);
            });
        }
    }

    #endregion

    #region Interfaces.

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => new(SteamWorld.Current.SteamId);
    }

    public static class SteamFriends
    {
        /// <summary>
        /// Only records the URL in OverlayUrl; the real call opens the page in the Steam overlay's
        /// browser.
        /// </summary>
        public static void ActivateGameOverlayToWebPage(string pchURL) => SteamWorld.Current.OverlayUrl = pchURL;
    }

    public static class SteamApps
    {
        public static int GetDLCCount() => SteamWorld.Current.Dlcs.Count;

        /// <summary>
        /// Ignores cchNameBufferSize and reports every listed DLC as available, while Steam limits
        /// the name to the buffer and sets pbAvailable only where the DLC has a visible store page.
        /// </summary>
        public static bool BGetDLCDataByIndex(int iDLC, out AppId_t pAppID, out bool pbAvailable, out string pchName, int cchNameBufferSize)
        {
            SteamWorld.Dlc dlc = SteamWorld.Current.Dlcs.ElementAtOrDefault(iDLC);
            pAppID = new AppId_t(dlc?.AppId ?? 0);
            pbAvailable = dlc != null;
            pchName = dlc?.Name;
            return dlc != null;
        }

        public static bool BIsDlcInstalled(AppId_t appID) => SteamWorld.Current.Dlcs.Any(t => t.AppId == appID.m_AppId && t.Installed);
    }

    public static class SteamUserStats
    {
        public static bool RequestCurrentStats() => SteamWorld.Current.Running;

        public static bool GetStat(string pchName, out int pData)
        {
            bool found = TryGetStat(pchName, false, out SteamWorld.Stat stat);
            pData = found ? (int)stat.Value : 0;
            return found;
        }
        public static bool GetStat(string pchName, out float pData)
        {
            bool found = TryGetStat(pchName, true, out SteamWorld.Stat stat);
            pData = found ? (float)stat.Value : 0;
            return found;
        }
        public static bool SetStat(string pchName, int nData) => SetStat(pchName, false, nData);
        public static bool SetStat(string pchName, float fData) => SetStat(pchName, true, fData);

        private static bool SetStat(string name, bool isFloat, double value)
        {
            if (!TryGetStat(name, isFloat, out SteamWorld.Stat stat))
                return false;
            stat.Value = value;
            return true;
        }
        private static bool TryGetStat(string name, bool isFloat, out SteamWorld.Stat stat)
        {
            return SteamWorld.Current.Stats.TryGetValue(name, out stat) && stat.IsFloat == isFloat;
        }

        /// <summary>
        /// Copies the values to the stored ones at once and posts no UserStatsStored_t, while Steam
        /// stores in the background and reports through that callback.
        /// </summary>
        public static bool StoreStats()
        {
            foreach (SteamWorld.Stat stat in SteamWorld.Current.Stats.Values)
                stat.Stored = stat.Value;
            foreach (SteamWorld.Achievement achievement in SteamWorld.Current.Achievements.Values)
                achievement.StoredAchieved = achievement.Achieved;
            return true;
        }

        /// <summary>
        /// Resets what is set and what is stored alike.
        /// </summary>
        public static bool ResetAllStats(bool bAchievementsToo)
        {
            foreach (SteamWorld.Stat stat in SteamWorld.Current.Stats.Values)
                stat.Value = stat.Stored = stat.Default;
            if (bAchievementsToo)
                foreach (SteamWorld.Achievement achievement in SteamWorld.Current.Achievements.Values)
                    achievement.Achieved = achievement.StoredAchieved = false;
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            bool found = SteamWorld.Current.Achievements.TryGetValue(pchName, out SteamWorld.Achievement achievement);
            pbAchieved = found && achievement.Achieved;
            return found;
        }
        public static bool SetAchievement(string pchName) => SetAchieved(pchName, true);
        public static bool ClearAchievement(string pchName) => SetAchieved(pchName, false);

        private static bool SetAchieved(string name, bool achieved)
        {
            if (!SteamWorld.Current.Achievements.TryGetValue(name, out SteamWorld.Achievement achievement))
                return false;
            achievement.Achieved = achieved;
            return true;
        }

        /// <summary>
        /// The image handle of the achievement's icon; 0 where it has none.
        /// </summary>
        public static int GetAchievementIcon(string pchName)
        {
            // Gives the handle at once; Steam may give 0 while it still fetches the icon, and
            // later posts UserAchievementIconFetched_t.
            return SteamWorld.Current.Achievements.TryGetValue(pchName, out SteamWorld.Achievement achievement) ? achievement.Icon : 0;
        }

        public static bool GetAchievementProgressLimits(string pchName, out int pnMinProgress, out int pnMaxProgress)
        {
            bool found = TryGetProgress(pchName, false, out SteamWorld.Achievement achievement);
            pnMinProgress = found ? (int)achievement.MinProgress : 0;
            pnMaxProgress = found ? (int)achievement.MaxProgress : 0;
            return found;
        }
        public static bool GetAchievementProgressLimits(string pchName, out float pfMinProgress, out float pfMaxProgress)
        {
            bool found = TryGetProgress(pchName, true, out SteamWorld.Achievement achievement);
            pfMinProgress = found ? (float)achievement.MinProgress : 0;
            pfMaxProgress = found ? (float)achievement.MaxProgress : 0;
            return found;
        }

        private static bool TryGetProgress(string name, bool isFloat, out SteamWorld.Achievement achievement)
        {
            return SteamWorld.Current.Achievements.TryGetValue(name, out achievement) &&
                   achievement.ProgressStat != null &&
                   TryGetStat(achievement.ProgressStat, isFloat, out _);
        }
    }

    public static class SteamUtils
    {
        private static SteamWorld.Image GetImage(int handle) => SteamWorld.Current.Images.ElementAtOrDefault(handle - 1);

        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            SteamWorld.Image image = GetImage(iImage);
            pnWidth = (uint)(image?.Width ?? 0);
            pnHeight = (uint)(image?.Height ?? 0);
            return image != null;
        }

        /// <summary>
        /// False where there is no such image or the buffer can't hold it.
        /// </summary>
        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            SteamWorld.Image image = GetImage(iImage);
            if (image == null || nDestBufferSize < image.Rgba.Length)
                return false;
            image.Rgba.CopyTo(pubDest, 0);
            return true;
        }

        public static bool IsSteamInBigPictureMode() => SteamWorld.Current.BigPicture;
        public static bool IsSteamRunningOnSteamDeck() => SteamWorld.Current.SteamDeck;

        /// <summary>
        /// Shows the keyboard; the player answers at once with TypedText, and the dismissal waits
        /// for the next RunCallbacks.
        /// </summary>
        public static bool ShowGamepadTextInput(EGamepadTextInputMode eInputMode, EGamepadTextInputLineMode eLineInputMode, string pchDescription, uint unCharMax, string pchExistingText)
        {
            // Ignores every argument and always returns true; Steam returns false when the Big
            // Picture overlay is not running and limits the text to unCharMax.
            SteamWorld world = SteamWorld.Current;
            world.KeyboardShown = true;
            world.enteredText = world.TypedText;
            Callback<GamepadTextInputDismissed_t>.Post(new GamepadTextInputDismissed_t
            {
                m_bSubmitted = world.TypedText != null,
                m_unSubmittedText = (uint)Encoding.UTF8.GetByteCount(world.TypedText ?? ""),
            });
            return true;
        }

        /// <summary>
        /// False where nothing was entered or the buffer, in bytes, can't hold it.
        /// </summary>
        public static bool GetEnteredGamepadTextInput(out string pchText, uint cchText)
        {
            string entered = SteamWorld.Current.enteredText;
            bool fits = entered != null && Encoding.UTF8.GetByteCount(entered) <= cchText;
            pchText = fits ? entered : null;
            return fits;
        }
    }

    public static class SteamUGC
    {
        /// <summary>
        /// Ignores both arguments and always succeeds; Steam can return a failing m_eResult, and
        /// its result also carries a legal agreement flag that this result type lacks.
        /// </summary>
        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType)
        {
            SteamWorld world = SteamWorld.Current;
            world.Items[++world.lastId] = new SteamWorld.WorkshopItem();
            return world.Call(new CreateItemResult_t { m_eResult = EResult.k_EResultOK, m_nPublishedFileId = new PublishedFileId_t(world.lastId) });
        }

        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID)
        {
            List<SteamWorld.ItemUpdate> updates = SteamWorld.Current.updates;
            updates.Add(new SteamWorld.ItemUpdate { ItemId = nPublishedFileID.m_PublishedFileId });
            return new UGCUpdateHandle_t((ulong)updates.Count);
        }

        private static SteamWorld.ItemUpdate GetUpdate(UGCUpdateHandle_t handle) => SteamWorld.Current.updates[(int)handle.m_UGCUpdateHandle - 1];

        private static bool Change(UGCUpdateHandle_t handle, System.Action<SteamWorld.WorkshopItem, string> change)
        {
            GetUpdate(handle).Changes.Add(change);
            return true;
        }

        public static bool SetItemUpdateLanguage(UGCUpdateHandle_t handle, string pchLanguage)
        {
            GetUpdate(handle).Language = pchLanguage;
            return true;
        }
        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle) => Change(handle, (item, language) => item.Titles[language] = pchTitle);
        public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription) => Change(handle, (item, language) => item.Descriptions[language] = pchDescription);
        public static bool SetItemTags(UGCUpdateHandle_t handle, IList<string> pTags) => Change(handle, (item, _) => item.Tags = pTags.ToArray());
        public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility eVisibility) => Change(handle, (item, _) => item.Visibility = eVisibility);
        public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile) => File.Exists(pszPreviewFile) && Change(handle, (item, _) => item.Preview = pszPreviewFile);
        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder) => Directory.Exists(pszContentFolder) && Change(handle, (item, _) => item.Content = pszContentFolder);

        /// <summary>
        /// Applies the update's changes; FileNotFound where the item doesn't exist.
        /// </summary>
        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote)
        {
            // Changes the item during this call, and only the result waits for RunCallbacks; with
            // Steam the item changes only after the upload finishes.
            SteamWorld.ItemUpdate update = GetUpdate(handle);
            bool found = SteamWorld.Current.Items.TryGetValue(update.ItemId, out SteamWorld.WorkshopItem item);
            if (found)
            {
                update.Changes.ForEach(change => change(item, update.Language));
                item.ChangeNotes.Add(pchChangeNote);
            }
            return SteamWorld.Current.Call(new SubmitItemUpdateResult_t { m_eResult = found ? EResult.k_EResultOK : EResult.k_EResultFileNotFound });
        }

        private static IEnumerable<KeyValuePair<ulong, SteamWorld.WorkshopItem>> Subscribed => SteamWorld.Current.Items.Where(t => t.Value.Subscribed);

        private static SteamWorld.WorkshopItem GetSubscribedItem(PublishedFileId_t id)
        {
            return SteamWorld.Current.Items.TryGetValue(id.m_PublishedFileId, out SteamWorld.WorkshopItem item) && item.Subscribed ? item : null;
        }

        public static uint GetNumSubscribedItems() => (uint)Subscribed.Count();

        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries)
        {
            uint count = 0;
            foreach (ulong id in Subscribed.Select(t => t.Key).Take((int)System.Math.Min(cMaxEntries, pvecPublishedFileID.Length)))
                pvecPublishedFileID[count++] = new PublishedFileId_t(id);
            return count;
        }

        public static uint GetItemState(PublishedFileId_t nPublishedFileID)
        {
            SteamWorld.WorkshopItem item = GetSubscribedItem(nPublishedFileID);
            if (item == null)
                return (uint)EItemState.k_EItemStateNone;
            // Gives only Subscribed together with Installed or Downloading; Steam can also set
            // flags such as NeedsUpdate and DownloadPending.
            return (uint)(EItemState.k_EItemStateSubscribed | (item.Folder != null ? EItemState.k_EItemStateInstalled : EItemState.k_EItemStateDownloading));
        }

        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            // Ignores cchFolderSize and always gives 0 for the size and the timestamp, where Steam
            // reports the size on disk and the time of the last update.
            pchFolder = GetSubscribedItem(nPublishedFileID)?.Folder;
            punSizeOnDisk = 0;
            punTimeStamp = 0;
            return pchFolder != null;
        }
    }

    #endregion
}
