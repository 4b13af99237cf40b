// Stand-in for the Steam client library: Steam is not running here, so initialisation fails,
// every query answers empty or false, and no call result or callback ever reports success.
using System.Collections.Generic;

/// <summary>Steam start-up state: the client is never found, so this stays false.</summary>
public static class SteamManager
{
    public static bool Initialized => false;
}

namespace Steamworks
{
    /// <summary>Zero is no member, so an empty result never reads as OK.</summary>
    public enum EResult
    {
        k_EResultOK = 1,
        /// <summary>
        /// After OK the members are numbered 2 to 6 in turn, which are not the values Steamworks
        /// gives these names. So only comparisons by name, not by number or cast, match the real
        /// library.
        /// </summary>
        k_EResultFileNotFound,
        k_EResultAccessDenied,
        k_EResultTimeout,
        k_EResultNotLoggedOn,
        k_EResultInsufficientPrivilege,
    }

    public enum EWorkshopFileType { k_EWorkshopFileTypeFirst }
    public enum ERemoteStoragePublishedFileVisibility { k_ERemoteStoragePublishedFileVisibilityPublic }
    public enum EActivateGameOverlayToWebPageMode { k_EActivateGameOverlayToWebPageMode_Default }
    public enum EUserUGCList { k_EUserUGCList_Published }
    public enum EUGCMatchingUGCType { k_EUGCMatchingUGCType_Items_ReadyToUse, k_EUGCMatchingUGCType_UsableInGame }
    public enum EUserUGCListSortOrder { k_EUserUGCListSortOrder_LastUpdatedDesc }
    public enum EUGCQuery { k_EUGCQuery_RankedByVote }

    public struct AppId_t
    {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public static bool operator ==(AppId_t a, AppId_t b) => a.m_AppId == b.m_AppId;
        public static bool operator !=(AppId_t a, AppId_t b) => a.m_AppId != b.m_AppId;
        public override bool Equals(object o) => o is AppId_t a && a == this;
        public override int GetHashCode() => m_AppId.GetHashCode();
        public override string ToString() => m_AppId.ToString();
    }

    public struct PublishedFileId_t
    {
        public ulong m_PublishedFileId;
        public PublishedFileId_t(ulong value) { m_PublishedFileId = value; }
        public static explicit operator ulong(PublishedFileId_t id) => id.m_PublishedFileId;
        public static bool operator ==(PublishedFileId_t a, PublishedFileId_t b) => a.m_PublishedFileId == b.m_PublishedFileId;
        public static bool operator !=(PublishedFileId_t a, PublishedFileId_t b) => a.m_PublishedFileId != b.m_PublishedFileId;
        public override bool Equals(object o) => o is PublishedFileId_t a && a == this;
        public override int GetHashCode() => m_PublishedFileId.GetHashCode();
        public override string ToString() => m_PublishedFileId.ToString();
    }

    public struct AccountID_t { }

    public struct CSteamID
    {
        public ulong m_SteamID;
        /// <summary>
        /// This always gives an empty account ID. In Steamworks.NET it holds the low 32 bits of
        /// m_SteamID.
        /// </summary>
        public AccountID_t GetAccountID() => default;
        public static explicit operator ulong(CSteamID id) => id.m_SteamID;
    }

    public struct SteamAPICall_t { }
    public struct UGCUpdateHandle_t { }
    public struct UGCQueryHandle_t { }

    public struct CreateItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public struct SubmitItemUpdateResult_t
    {
        public EResult m_eResult;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public struct AddUGCDependencyResult_t { }
    public struct AddAppDependencyResult_t { }
    public struct RemoteStorageUnsubscribePublishedFileResult_t { public EResult m_eResult; }
    public struct SetUserItemVoteResult_t { }

    public struct GetUserItemVoteResult_t
    {
        public bool m_bVotedUp;
        public bool m_bVotedDown;
    }

    public struct ItemInstalled_t
    {
        public AppId_t m_unAppID;
        public PublishedFileId_t m_nPublishedFileId;
    }

    public struct RemoteStoragePublishedFileSubscribed_t
    {
        public AppId_t m_nAppID;
        public PublishedFileId_t m_nPublishedFileId;
    }

    public struct RemoteStoragePublishedFileUnsubscribed_t
    {
        public AppId_t m_nAppID;
        public PublishedFileId_t m_nPublishedFileId;
    }

    public struct SteamUGCQueryCompleted_t
    {
        public UGCQueryHandle_t m_handle;
        public EResult m_eResult;
        public uint m_unNumResultsReturned;
        public uint m_unTotalMatchingResults;
    }

    public struct SteamUGCDetails_t
    {
        public PublishedFileId_t m_nPublishedFileId;
        public EWorkshopFileType m_eFileType;
        public ulong m_ulSteamIDOwner;
        public string m_rgchTitle;
        public string m_rgchTags;
    }

    public struct GameRichPresenceJoinRequested_t
    {
        public CSteamID m_steamIDFriend;
        public string m_rgchConnect;
    }

    /// <summary>
    /// The handler for one asynchronous call. With no Steam client the call cannot succeed, so
    /// setting a call reports it at once as failed (an I/O failure with an empty result).
    /// </summary>
    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private APIDispatchDelegate handler;

        public static CallResult<T> Create(APIDispatchDelegate func) => new CallResult<T> { handler = func };

        public void Set(SteamAPICall_t call)
        {
            // The handler runs inside Set, before Set returns, with a default result. In
            // Steamworks.NET it runs later, from SteamAPI.RunCallbacks. So code placed after a
            // call to Set runs here only after the failure has already been handled.
            handler?.Invoke(default, true);
        }
    }

    /// <summary>A listener for broadcast notifications; none arrive without a Steam client.</summary>
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        /// <summary>
        /// The delegate is not kept, so it can never run. Steamworks.NET registers it at once and
        /// calls it from SteamAPI.RunCallbacks for each matching notification.
        /// </summary>
        public static Callback<T> Create(DispatchDelegate func) => new Callback<T>();
    }

    public static class SteamUtils
    {
        /// <summary>
        /// This gives app ID 0, where Steam gives the ID of the running game.
        /// </summary>
        public static AppId_t GetAppID() => default;
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => default;
    }

    public static class SteamApps
    {
        public static int GetLaunchCommandLine(out string pszCommandLine, int cubCommandLine)
        {
            pszCommandLine = "";
            return 0;
        }
    }

    public static class SteamFriends
    {
        public static bool SetRichPresence(string pchKey, string pchValue) => false;
        public static void ClearRichPresence() { }
        public static void ActivateGameOverlayToWebPage(string pchURL, EActivateGameOverlayToWebPageMode eMode = EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default) { }
        public static string GetPersonaName() => "";
        public static string GetFriendPersonaName(CSteamID steamIDFriend) => "";
    }

    public static class SteamRemoteStorage
    {
        public static bool IsCloudEnabledForAccount() => false;
        public static bool IsCloudEnabledForApp() => false;
        public static bool FileExists(string pchFile) => false;
        public static bool FileDelete(string pchFile) => false;
        public static bool FileWrite(string pchFile, byte[] pvData, int cubData) => false;
        public static SteamAPICall_t FileWriteAsync(string pchFile, byte[] pvData, uint cubData) => default;
        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead) => 0;
        public static int GetFileSize(string pchFile) => 0;
        public static long GetFileTimestamp(string pchFile) => 0;
        public static int GetFileCount() => 0;

        public static string GetFileNameAndSize(int iFile, out int pnFileSizeInBytes)
        {
            pnFileSizeInBytes = 0;
            return "";
        }
    }

    public static class SteamUserStats
    {
        public static bool RequestCurrentStats() => false;
        public static SteamAPICall_t RequestGlobalStats(int nHistoryDays) => default;
        public static bool GetAchievement(string pchName, out bool pbAchieved) { pbAchieved = false; return false; }
        public static bool SetAchievement(string pchName) => false;
        public static bool GetStat(string pchName, out int pData) { pData = 0; return false; }
        public static bool GetStat(string pchName, out float pData) { pData = 0; return false; }
        public static bool SetStat(string pchName, int nData) => false;
        public static bool SetStat(string pchName, float fData) => false;
        public static bool GetGlobalStat(string pchStatName, out long pData) { pData = 0; return false; }
        public static bool GetGlobalStat(string pchStatName, out double pData) { pData = 0; return false; }
        public static bool UpdateAvgRateStat(string pchName, float flCountThisSession, double dSessionLength) => false;
        public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress) => false;
        public static bool StoreStats() => false;
        public static bool ResetAllStats(bool bAchievementsToo) => false;
    }

    public static class SteamUGC
    {
        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType) => default;
        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID) => default;
        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle) => false;
        public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription) => false;
        public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile) => false;
        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder) => false;
        public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility eVisibility) => false;
        public static bool SetItemTags(UGCUpdateHandle_t updateHandle, IList<string> pTags) => false;
        public static bool RemoveItemKeyValueTags(UGCUpdateHandle_t handle, string pchKey) => false;
        public static bool AddItemKeyValueTag(UGCUpdateHandle_t handle, string pchKey, string pchValue) => false;
        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote) => default;

        /// <summary>
        /// This returns nothing. In Steamworks.NET the call also returns an EItemUpdateStatus
        /// naming the stage the upload has reached.
        /// </summary>
        public static void GetItemUpdateProgress(UGCUpdateHandle_t handle, out ulong punBytesProcessed, out ulong punBytesTotal)
        {
            punBytesProcessed = 0;
            punBytesTotal = 0;
        }

        public static SteamAPICall_t AddDependency(PublishedFileId_t nParentPublishedFileID, PublishedFileId_t nChildPublishedFileID) => default;
        public static SteamAPICall_t AddAppDependency(PublishedFileId_t nPublishedFileID, AppId_t nAppID) => default;
        public static SteamAPICall_t UnsubscribeItem(PublishedFileId_t nPublishedFileID) => default;
        public static SteamAPICall_t SetUserItemVote(PublishedFileId_t nPublishedFileID, bool bVoteUp) => default;
        public static SteamAPICall_t GetUserItemVote(PublishedFileId_t nPublishedFileID) => default;
        public static uint GetNumSubscribedItems() => 0;
        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries) => 0;

        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            punSizeOnDisk = 0;
            pchFolder = null;
            punTimeStamp = 0;
            return false;
        }

        public static UGCQueryHandle_t CreateQueryUserUGCRequest(AccountID_t unAccountID, EUserUGCList eListType, EUGCMatchingUGCType eMatchingUGCType,
            EUserUGCListSortOrder eSortOrder, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage) => default;

        public static UGCQueryHandle_t CreateQueryAllUGCRequest(EUGCQuery eQueryType, EUGCMatchingUGCType eMatchingeMatchingUGCTypeFileType,
            AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage) => default;

        public static UGCQueryHandle_t CreateQueryUGCDetailsRequest(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs) => default;
        public static bool AddRequiredTag(UGCQueryHandle_t handle, string pTagName) => false;
        public static bool SetReturnKeyValueTags(UGCQueryHandle_t handle, bool bReturnKeyValueTags) => false;
        public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle) => default;

        public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
        {
            pDetails = default;
            return false;
        }

        public static bool GetQueryUGCPreviewURL(UGCQueryHandle_t handle, uint index, out string pchURL, uint cchURLSize)
        {
            pchURL = null;
            return false;
        }

        public static uint GetQueryUGCNumKeyValueTags(UGCQueryHandle_t handle, uint index) => 0;

        public static bool GetQueryUGCKeyValueTag(UGCQueryHandle_t handle, uint index, uint keyValueTagIndex, out string pchKey, uint cchKeySize, out string pchValue, uint cchValueSize)
        {
            pchKey = null;
            pchValue = null;
            return false;
        }

        public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t handle) => false;
    }
}
