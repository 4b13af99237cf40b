/*
 * Wraps Steam Workshop queries and votes as small transaction objects. Each public call builds a
 * transaction, and startAction keeps it in activeActions while it waits; execute either fails at
 * once when Steam isn't initialized or sends an async Steamworks request bound to a CallResult,
 * whose callback reports back and removes the transaction through onFinished. Results reach
 * callers only through the handler delegates on a later callback, never as return values.
 */
using System.Collections.Generic;
using Steamworks;

public class SteamWorkshopUserGeneratedContentBrowser
{
    public delegate void QueryResultHandler(List<ContentProviderQueryResult> queryResults);

    public delegate void VoteResultHandler(bool votedUp, bool votedDown);

    /// <summary>
    /// Base for one pending request; onFinished unregisters it from its browser, so a subclass must
    /// reach it on every exit path or the object stays in activeActions.
    /// </summary>
    private abstract class SteamWorkshopUserGeneratedContentBrowserAction
    {
        protected SteamWorkshopUserGeneratedContentBrowser steamUserGeneratedContentBrowser;

        public abstract void execute();

        public SteamWorkshopUserGeneratedContentBrowserAction(SteamWorkshopUserGeneratedContentBrowser steamUserGeneratedContentBrowser)
        {
            this.steamUserGeneratedContentBrowser = steamUserGeneratedContentBrowser;
        }

        protected void onFinished()
        {
            steamUserGeneratedContentBrowser.removeAction(this);
        }
    }

    private class QueryItemsTransaction : SteamWorkshopUserGeneratedContentBrowserAction
    {
        private CallResult<SteamUGCQueryCompleted_t> RemoteStorageQueryResult;

        private string tag;

        private EUGCQuery sortOrder;

        private uint page;

        private QueryResultHandler queryResultHandler;

        private List<ContentProviderQueryResult> queryResults = new List<ContentProviderQueryResult>();

        public QueryItemsTransaction(SteamWorkshopUserGeneratedContentBrowser steamUserGeneratedContentBrowser, string tag, EUGCQuery sortOrder, uint page,
            QueryResultHandler queryResultHandler) : base(steamUserGeneratedContentBrowser)
        {
            this.tag = tag;
            this.sortOrder = sortOrder;
            this.page = page;
            this.queryResultHandler = queryResultHandler;

            // The callback is bound once here; execute later attaches the actual API call handle
            // with Set.
            RemoteStorageQueryResult = CallResult < SteamUGCQueryCompleted_t >.Create(OnRemoteStorageQueryResult);
        }

        public override void execute()
        {
            if (!SteamManager.Initialized) {
                // Failure still goes through onFinished so the action is removed, but the query
                // handler is not called, so the caller gets no result for this request.
                onFinished(false, I18N.GetString("Failed accessing Steam API."));
                return;
            }

            // Queries ready-to-use items for this app (appID is passed as both creator and
            // consumer app) on the given page, filtered to items carrying the tag, with key-value
            // tags returned so the callback can read them.
            UGCQueryHandle_t queryHandle = SteamUGC.CreateQueryAllUGCRequest(sortOrder, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items_ReadyToUse,
                steamUserGeneratedContentBrowser.appID, steamUserGeneratedContentBrowser.appID, page);
            SteamUGC.AddRequiredTag(queryHandle, tag);
            SteamUGC.SetReturnKeyValueTags(queryHandle, true);
            
            // Returns immediately; the results arrive later in OnRemoteStorageQueryResult when
            // Steamworks callbacks run.
            SteamAPICall_t queryResultCall = SteamUGC.SendQueryUGCRequest(queryHandle);
            RemoteStorageQueryResult.Set(queryResultCall);
        }

        private void onFinished(bool success, string resultMessage)
        {
            onFinished();

            if (success) {
                queryResultHandler(queryResults);
            }
        }

        /// <summary>
        /// Reads each returned item by index, skipping indices whose details can't be fetched; the
        /// handle is released after all reads, and the handler then gets the whole list at once.
        /// </summary>
        private void OnRemoteStorageQueryResult(SteamUGCQueryCompleted_t callback, bool bIOFailure)
        {
            for (uint i = 0; i < callback.m_unNumResultsReturned; i++) {
                SteamUGCDetails_t workshopDetails;
                if (SteamUGC.GetQueryUGCResult(callback.m_handle, i, out workshopDetails)) {
                    var queryResult = new ContentProviderQueryResult {
                                                                         fileID = workshopDetails.m_nPublishedFileId,
                                                                         title = workshopDetails.m_rgchTitle
                                                                     };

                    // 1024 and 260 are the buffer sizes passed for the preview URL and for each
                    // key and value string.
                    SteamUGC.GetQueryUGCPreviewURL(callback.m_handle, i, out queryResult.previewURL, 1024);

                    uint numKeyValueTags = SteamUGC.GetQueryUGCNumKeyValueTags(callback.m_handle, i);
                    for (uint iKeyValueTag = 0; iKeyValueTag < numKeyValueTags; iKeyValueTag++) {
                        string key = null;
                        string value = null;
                        // Only tags that read successfully are stored; a repeated key keeps its
                        // first value.
                        if (SteamUGC.GetQueryUGCKeyValueTag(callback.m_handle, i, iKeyValueTag, out key, 260, out value, 260)) {
                            queryResult.addKeyValueTag(key, value);
                        }
                    }

                    queryResults.Add(queryResult);
                }
            }
            SteamUGC.ReleaseQueryUGCRequest(callback.m_handle);
            onFinished(true, "");
        }
    }

    /// <summary>
    /// Sends an up or down vote; the outcome isn't reported to any caller, the callback only
    /// removes the transaction.
    /// </summary>
    private class VoteItemTransaction : SteamWorkshopUserGeneratedContentBrowserAction
    {
        private CallResult<SetUserItemVoteResult_t> UserItemVoteResult;

        private PublishedFileId_t fileID;

        private bool voteUp;

        public VoteItemTransaction(SteamWorkshopUserGeneratedContentBrowser steamUserGeneratedContentBrowser, PublishedFileId_t fileID, bool voteUp) : base(steamUserGeneratedContentBrowser)
        {
            this.fileID = fileID;
            this.voteUp = voteUp;

            UserItemVoteResult = CallResult <SetUserItemVoteResult_t>.Create(OnUserItemVoteResult);
        }

        public override void execute()
        {
            if (!SteamManager.Initialized) {
                onFinished(false, I18N.GetString("Failed accessing Steam API."));
                return;
            }

            SteamAPICall_t userItemVoteResultCall = SteamUGC.SetUserItemVote(fileID, voteUp);
            UserItemVoteResult.Set(userItemVoteResultCall);
        }

        private void onFinished(bool success, string resultMessage)
        {
            onFinished();
        }

        private void OnUserItemVoteResult(SetUserItemVoteResult_t callback, bool bIOFailure)
        {
            onFinished(true, "");
        }
    }

    private class GetItemVoteTransaction : SteamWorkshopUserGeneratedContentBrowserAction
    {
        private CallResult<GetUserItemVoteResult_t> UserItemVoteResult;

        private PublishedFileId_t fileID;

        private VoteResultHandler voteResultHandler;

        public GetItemVoteTransaction(SteamWorkshopUserGeneratedContentBrowser steamUserGeneratedContentBrowser, PublishedFileId_t fileID,
            VoteResultHandler voteResultHandler) : base(steamUserGeneratedContentBrowser)
        {
            this.fileID = fileID;
            this.voteResultHandler = voteResultHandler;

            UserItemVoteResult = CallResult<GetUserItemVoteResult_t>.Create(OnUserItemVoteResult);
        }

        public override void execute()
        {
            if (!SteamManager.Initialized) {
                onFinished(false, I18N.GetString("Failed accessing Steam API."));
                return;
            }

            SteamAPICall_t userItemVoteResultCall = SteamUGC.GetUserItemVote(fileID);
            UserItemVoteResult.Set(userItemVoteResultCall);
        }

        private void onFinished(bool success, string resultMessage)
        {
            onFinished();
        }

        private void OnUserItemVoteResult(GetUserItemVoteResult_t callback, bool bIOFailure)
        {
            // On IO failure the vote handler is skipped, but the transaction is still removed.
            if (!bIOFailure) {
                voteResultHandler.Invoke(callback.m_bVotedUp, callback.m_bVotedDown);
            }
            onFinished(true, "");
        }
    }

    /// <summary>
    /// Read only in the constructor, at the first access of Instance; if Steam isn't initialized
    /// then, it keeps its default value for the life of this instance.
    /// </summary>
    private AppId_t appID;

    /// <summary>
    /// Holds each transaction from startAction until its onFinished runs.
    /// </summary>
    private List<SteamWorkshopUserGeneratedContentBrowserAction> activeActions = new List<SteamWorkshopUserGeneratedContentBrowserAction>();


    private static SteamWorkshopUserGeneratedContentBrowser __instance;

    public static SteamWorkshopUserGeneratedContentBrowser Instance
    {
        get
        {
            if (__instance == null) {
                __instance = new SteamWorkshopUserGeneratedContentBrowser();
            }

            return __instance;
        }
    }

    private SteamWorkshopUserGeneratedContentBrowser()
    {
        if (!SteamManager.Initialized) return;

        appID = SteamUtils.GetAppID();
    }

    /// <summary>
    /// Adding before execute matters: execute can call onFinished synchronously when Steam isn't
    /// initialized, and that removal must find the action already in the list.
    /// </summary>
    private void startAction(SteamWorkshopUserGeneratedContentBrowserAction action)
    {
        activeActions.Add(action);
        action.execute();
    }

    private void removeAction(SteamWorkshopUserGeneratedContentBrowserAction action)
    {
        activeActions.Remove(action);
    }

    public void query(QueryResultHandler queryResultHandler, string tag, EUGCQuery sortOrder = EUGCQuery.k_EUGCQuery_RankedByVote, uint page = 1)
    {
        startAction(new QueryItemsTransaction(this, tag, sortOrder, page, queryResultHandler));
    }

    public void vote(PublishedFileId_t fileID, bool voteUp)
    {
        startAction(new VoteItemTransaction(this, fileID, voteUp));
    }

    public void getVote(PublishedFileId_t fileID, VoteResultHandler voteResultHandler)
    {
        startAction(new GetItemVoteTransaction(this, fileID, voteResultHandler));
    }

    /// <summary>
    /// Opens the item's Workshop details page in the Steam overlay, building the address from the
    /// numeric file ID.
    /// </summary>
    public void openWorkshopPage(PublishedFileId_t fileID)
    {
        SteamFriends.ActivateGameOverlayToWebPage("http://steamcommunity.com/sharedfiles/filedetails/?id="+fileID.m_PublishedFileId, EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
    }
}

/// <summary>
/// One Workshop item from a query; the key-value dictionary is created lazily, so items without
/// tags carry none.
/// </summary>
public class ContentProviderQueryResult
{
    public PublishedFileId_t fileID;

    public string title;

    public string previewURL;

    private Dictionary<string, string> keyValueTags;

    /// <summary>
    /// Keeps the first value for a key; later values for the same key are ignored instead of
    /// throwing.
    /// </summary>
    public void addKeyValueTag(string key, string value)
    {
        if (keyValueTags == null) {
            keyValueTags = new Dictionary<string, string>();
        }

        if (!keyValueTags.ContainsKey(key)) {
            keyValueTags.Add(key, value);
        }
    }

    /// <summary>
    /// Returns null both when the item has no tags and when the key is missing.
    /// </summary>
    public string getKeyValueTag(string key)
    {
        if (keyValueTags == null) return null;

        string value = null;
        keyValueTags.TryGetValue(key, out value);
        return value;
    }
}
