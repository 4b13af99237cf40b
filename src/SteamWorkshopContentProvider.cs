/*
 * Connects the game's shareable content to Steam Workshop through the Steamworks API: it uploads
 * items, unsubscribes from them, and tracks subscribed and self-published items. Each operation is
 * a private action object that `startAction` keeps in `activeActions` and runs; one-shot
 * transactions remove themselves through `onFinished` when their Steam call result arrives. The
 * listener actions never finish, so they stay registered for the provider's whole lifetime.
 * Published Workshop ids are stored on each content object under
 * `contentProviderDataPublishedFileID`, which links uploads, unsubscribes and later queries to the
 * same item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using System.IO;
using NiceIO;

public class SteamWorkshopContentProvider : IContentProvider
{
    /// <summary>
    /// Base for every queued operation; subclasses start their Steam calls in `execute` and must
    /// call `onFinished` once done, or they stay in the provider's action list.
    /// </summary>
    private abstract class SteamWorkshopContentProviderAction
    {
        protected SteamWorkshopContentProvider steamContentProvider;

        public abstract void execute();

        public SteamWorkshopContentProviderAction(SteamWorkshopContentProvider steamContentProvider)
        {
            this.steamContentProvider = steamContentProvider;
        }

        /// <summary>
        /// Only removes the action from the provider's list; the subclass overloads with parameters
        /// call this first, then report to their handler.
        /// </summary>
        protected void onFinished()
        {
            steamContentProvider.removeAction(this);
        }
    }

    /// <summary>
    /// Uploads one content item: `execute` either reuses a stored Workshop id or creates a new item
    /// and waits in `OnCreateItemResult`. `upload` then stages files in a temp folder and submits
    /// the update, and `OnSubmitItemResult` reports the result and adds mod and DLC dependencies.
    /// </summary>
    private class UploadItemTransaction : SteamWorkshopContentProviderAction
    {
        protected CallResult<CreateItemResult_t> CreateItemResult;
        protected CallResult<SubmitItemUpdateResult_t> SubmitItemUpdateResult;
        protected List<CallResult<AddUGCDependencyResult_t>> AddUGCDependencyResults;
        protected List<CallResult<AddAppDependencyResult_t>> AddAppDedendencyResults;

        private ContentProviderItem contentProviderItem;
        private ContentProviderTransactionFinishedHandler onUploadResult;
        private PublishedFileId_t fileID;
        private UGCUpdateHandle_t ugcUpdateHandle;
        /// <summary>
        /// Root of the staging folder; kept as a field so `OnSubmitItemResult` can delete it after
        /// Steam has read the files.
        /// </summary>
        private NPath tempFolderPath;

        public UploadItemTransaction(SteamWorkshopContentProvider steamContentProvider,
            ContentProviderItem contentProviderItem, ContentProviderTransactionFinishedHandler onUploadResult) : base(steamContentProvider)
        {
            this.contentProviderItem = contentProviderItem;
            this.onUploadResult = onUploadResult;

            if (!SteamManager.Initialized)
            {
                onFinished(false, I18N.GetString("Failed accessing Steam API."));
                return;
            }

            // Both call results are created up front so `execute` and `upload` only need to `Set`
            // them with a pending call.
            CreateItemResult = CallResult<CreateItemResult_t>.Create(OnCreateItemResult);
            SubmitItemUpdateResult = CallResult<SubmitItemUpdateResult_t>.Create(OnSubmitItemResult);
        }

        /// <summary>
        /// Removes the transaction, then passes the content, outcome and optional flag to the
        /// caller's handler.
        /// </summary>
        private void onFinished(bool success, string resultMessage, ContentProviderFinishFlag finishFlag = ContentProviderFinishFlag.NONE)
        {
            onFinished();
            onUploadResult.Invoke(steamContentProvider, contentProviderItem.gameContent, success, resultMessage,
                finishFlag);
        }

        public override void execute()
        {
            if (!SteamManager.Initialized)
            {
                onFinished(false,
                    I18N.GetString("Failed accessing Steam API."));
                return;
            }

            // Content that already has a Steam id is treated as an update of that existing item,
            // so no new item is created.
            if (contentProviderItem.gameContent.hasId(steamContentProvider))
            {
                ulong fileId = contentProviderItem.gameContent.getId(steamContentProvider);
                fileID = new PublishedFileId_t(fileId);
                upload(true);
            }
            else
            {
                // The new item's id only becomes known in `OnCreateItemResult`, which continues
                // the upload from there.
                SteamAPICall_t apiCall = SteamUGC.CreateItem(steamContentProvider.appID, EWorkshopFileType.k_EWorkshopFileTypeFirst);
                CreateItemResult.Set(apiCall);
            }
        }

        private void OnCreateItemResult(CreateItemResult_t callback, bool bIOFailure)
        {
            // A failed create ends the transaction here with a message chosen from the result
            // code; any code not matched below falls through to a generic message that shows the
            // raw code.
            if (callback.m_eResult != EResult.k_EResultOK)
            {
                Debug.LogError("Error when trying to upload an item to Steam Workshop: " + callback.m_eResult.ToString());

                if(callback.m_eResult == EResult.k_EResultInsufficientPrivilege) {
                    onFinished(false, 
                        I18N.GetString(
                            "You have insufficient privileges for uploading files to Steam Workshop."));
                } else if(callback.m_eResult == EResult.k_EResultAccessDenied) {
                    onFinished(false, 
                        I18N.GetString(
                            "You are currently not allowed to access Steam Workshop."));
                } else if(callback.m_eResult == EResult.k_EResultTimeout) {
                    onFinished(false, 
                        I18N.GetString(
                            "Upload operation timed out.\nPlease try again later."));
                } else if(callback.m_eResult == EResult.k_EResultNotLoggedOn) {
                    onFinished(false, 
                        I18N.GetString(
                            "You need to log into Steam first."));
                }
                else
                {
                    onFinished(false,
                        I18N.GetString(
                            "Failed to upload item - Steam returned error {0}.", callback.m_eResult));
                }
                return;
            }

            // The new id is saved in the content's provider data before uploading, so an upload
            // that fails later is retried next time as an update of this item.
            fileID = callback.m_nPublishedFileId;
            contentProviderItem.gameContent.getContentProviderData(steamContentProvider).set(contentProviderDataPublishedFileID, new PublishedFileId_t(fileID.m_PublishedFileId));
            contentProviderItem.gameContent.onShare(steamContentProvider, fileID.m_PublishedFileId);

            // Passes false so the title, description and visibility are set, which only happens
            // for a newly created item.
            upload(false);
        }

        /// <summary>
        /// Stages a `content` subfolder holding just the game file, plus a PNG preview beside it,
        /// and then fills and submits a Steam item update. For example, a file `MyPark.park` is
        /// copied to `&lt;temp&gt;/content/MyPark.park` and its preview goes to
        /// `&lt;temp&gt;/MyPark.png`.
        /// </summary>
        private void upload(bool isUpdate)
        {
            NPath gameContentPath = new NPath(contentProviderItem.gameContent.path);

            tempFolderPath = NPath.CreateTempDirectory("Parkitect_Workshop_upload_" + fileID.ToString());
            NPath tempFolderContentPath = tempFolderPath.Combine("content");
            NPath tempFolderPreviewImagePath =
                tempFolderPath.Combine(gameContentPath.FileNameWithoutExtension + ".png");
            NPath tempFolderContentFilePath = tempFolderContentPath.Combine(gameContentPath.FileName);

            try
            {
                tempFolderPath.CreateDirectory();
                tempFolderContentPath.CreateDirectory();

                // write preview image as file
                byte[] buffer = contentProviderItem.gameContent.getPreviewImage()?.EncodeToPNG();
                // Content without a preview image yields null here, so no preview file is written
                // and `SetItemPreview` is skipped below.
                if (buffer != null)
                {
                    System.IO.File.WriteAllBytes(tempFolderPreviewImagePath, buffer);
                }

                // copy game content file to temporary dir
                gameContentPath.Copy(tempFolderContentFilePath);
            }
            catch (Exception ex)
            {
                // A disk failure ends the transaction before any Steam update is started.
                Debug.LogError(ex.ToString());
                
                onFinished(false,
                    I18N.GetString(
                        "Failed accessing data on disk."));
                return;
            }

            // The handle is kept in a field because `getProgress` polls upload progress through
            // it.
            ugcUpdateHandle = SteamUGC.StartItemUpdate(steamContentProvider.appID, fileID);
            // Title, description and visibility are only written for new items, so an update
            // leaves whatever is already stored for them on the Workshop unchanged.
            if (!isUpdate)
            {
                SteamUGC.SetItemTitle(ugcUpdateHandle, contentProviderItem.gameContent.getName());
            }

            if (contentProviderItem.gameContent.getPreviewImage() != null)
            {
                SteamUGC.SetItemPreview(ugcUpdateHandle, tempFolderPreviewImagePath);
            }

            // sets folder to upload (should only contain game content to be uploaded)
            SteamUGC.SetItemContent(ugcUpdateHandle, tempFolderContentPath);

            if (!String.IsNullOrEmpty(contentProviderItem.description) && !isUpdate)
            {
                SteamUGC.SetItemDescription(ugcUpdateHandle, contentProviderItem.description);
            }

            //Set the item's visibility
            if (!isUpdate)
            {
                SteamUGC.SetItemVisibility(ugcUpdateHandle, ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic);
            }

            // app metadata
            SteamUGC.SetItemTags(ugcUpdateHandle, Parkitect.UI.ContentProvider.ContentProviderHelper.getTags(contentProviderItem));
            // Each key-value pair comes from the shared helper; on an update, the existing values
            // for that key are removed first so the new value replaces them rather than adding
            // another value under the same key.
            foreach ((string, string) keyValueTag in Parkitect.UI.ContentProvider.ContentProviderHelper.getKeyValueTags(
                contentProviderItem))
            {
                string key = keyValueTag.Item1;
                string value = keyValueTag.Item2;
                if (isUpdate)
                {
                    SteamUGC.RemoveItemKeyValueTags(ugcUpdateHandle, key);
                }

                SteamUGC.AddItemKeyValueTag(ugcUpdateHandle, key, value);
            }

            string changeLog = "Uploaded from Parkitect";
            if (isUpdate)
            {
                changeLog = "Updated from Parkitect";
            }

            // Submitting starts the actual transfer; the result arrives in `OnSubmitItemResult`.
            SteamAPICall_t writeApiCall = SteamUGC.SubmitItemUpdate(ugcUpdateHandle, changeLog);
            SubmitItemUpdateResult.Set(writeApiCall);
        }

        private void OnSubmitItemResult(SubmitItemUpdateResult_t callback, bool bIOFailure)
        {
            // delete temp folder
            if (tempFolderPath != null )
            {
                tempFolderPath.DeleteIfExists();
            }

            // The temp folder is already gone at this point whether the submit succeeded or
            // failed.
            if (callback.m_eResult != EResult.k_EResultOK)
            {
                Debug.LogError("Error when trying to upload an item to Steam Workshop: " + callback.m_eResult.ToString());

                ContentProviderFinishFlag finishFlag = ContentProviderFinishFlag.NONE;
                // A file-not-found result passes `NEED_RECREATE` to the handler together with the
                // failure, unlike every other error code.
                if (callback.m_eResult == EResult.k_EResultFileNotFound)
                {
                    finishFlag = ContentProviderFinishFlag.NEED_RECREATE;
                }

                onFinished(false,
                    I18N.GetString(
                        "Failed to upload item - Steam returned error {0}.", callback.m_eResult), finishFlag);
            }
            else
            {
                string result = I18N.GetString("Upload successful.");
                // An upload can succeed while still waiting on the user's agreement, so that
                // notice is added to the success message.
                if (callback.m_bUserNeedsToAcceptWorkshopLegalAgreement)
                {
                    result += "\n\n" +
                              I18N.GetString(
                                  "You need to agree to the Steam Workshop Legal Agreement before it becomes visible to other players.");
                }

                onFinished(true, result);

                // After reporting success, the Steam overlay opens on the uploaded item's
                // community page.
                SteamFriends.ActivateGameOverlayToWebPage("steam://url/CommunityFilePage/" + fileID, EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);

                //check for enabled mods and DLC
                if (contentProviderItem.gameContent is SavegameFile || contentProviderItem.gameContent is BlueprintFile)
                {
                    // Only savegames and blueprints carry a header listing the mods and DLC they
                    // used; those become Workshop dependencies of the uploaded item.
                    FileHeader fileHeader = null;
                    if (contentProviderItem.gameContent is SavegameFile)
                    {
                        fileHeader = (contentProviderItem.gameContent as SavegameFile).savegameHeader;
                    }
                    else if (contentProviderItem.gameContent is BlueprintFile)
                    {
                        fileHeader = (contentProviderItem.gameContent as BlueprintFile).blueprintHeader;
                    }

                    if (fileHeader.containsMods())
                    {
                        AddUGCDependencyResults = new List<CallResult<AddUGCDependencyResult_t>>();

                        foreach (FileHeader.ActiveModEntry entry in fileHeader.getContainedMods())
                        {
                            // Only mods that have an id under this provider's identifier can be
                            // linked; mods without a Workshop id are skipped.
                            if (entry.contentProviderIds.ContainsKey(steamContentProvider.getProviderIdentifier()))
                            {
                                ulong modFileID = entry.contentProviderIds[steamContentProvider.getProviderIdentifier()];
                                CallResult<AddUGCDependencyResult_t> dependencyResult =
                                    CallResult<AddUGCDependencyResult_t>.Create(OnAddUGCDependencyResult);
                                SteamAPICall_t writeApiCall =
                                    SteamUGC.AddDependency(fileID, new PublishedFileId_t(modFileID));
                                dependencyResult.Set(writeApiCall);
                                AddUGCDependencyResults.Add(dependencyResult);
                            }
                        }
                    }

                    if (fileHeader.containsDLC())
                    {
                        AddAppDedendencyResults = new List<CallResult<AddAppDependencyResult_t>>();

                        foreach (FileHeader.ActiveDLCEntry entry in fileHeader.getContainedDLC())
                        {
                            DLC dlc = ScriptableSingleton<AssetManager>.Instance.getDLC(entry.dlcID);
                            // DLC ids that the asset manager cannot resolve are skipped; each
                            // resolved DLC adds its Steam app id as an app dependency.
                            if (dlc != null)
                            {
                                uint appID = dlc.steamAppID;
                                CallResult<AddAppDependencyResult_t> appDependencyResult =
                                    CallResult<AddAppDependencyResult_t>.Create(OnAddAppDependencyResult);
                                SteamAPICall_t writeApiCall =
                                    SteamUGC.AddAppDependency(fileID, new AppId_t(appID));
                                appDependencyResult.Set(writeApiCall);
                                // The lists keep every pending dependency call result referenced;
                                // the handlers below ignore the outcome.
                                AddAppDedendencyResults.Add(appDependencyResult);
                            }
                        }
                    }
                }
            }
        }

        private void OnAddUGCDependencyResult(AddUGCDependencyResult_t callback, bool bIOFailure)
        {
        }

        private void OnAddAppDependencyResult(AddAppDependencyResult_t callback, bool bIOFailure)
        {
        }

        /// <summary>
        /// Returns the fraction of bytes sent for the current update, from 0 to 1. For example, 300
        /// of 1200 bytes gives 0.25.
        /// </summary>
        public float getProgress()
        {
            SteamUGC.GetItemUpdateProgress(ugcUpdateHandle, out ulong bytesProcessed, out ulong bytesTotal);
            // Before Steam reports a total, the total is zero, so returning 0 here avoids dividing
            // by zero.
            if (bytesTotal <= 0)
            {
                return 0;
            }

            return (float) bytesProcessed / bytesTotal;
        }
    }

    /// <summary>
    /// Registers the files of any Workshop item of this app when Steam reports it installed, with
    /// install notifications turned on.
    /// </summary>
    private class ListenForItemUpdates : SteamWorkshopContentProviderAction
    {
        public ListenForItemUpdates(SteamWorkshopContentProvider steamContentProvider) : base(steamContentProvider)
        {
        }

        public Callback<ItemInstalled_t> ItemInstalled;

        public override void execute()
        {
            if (!SteamManager.Initialized)
            {
                return;
            }

            ItemInstalled = Callback<ItemInstalled_t>.Create(OnItemInstalled);
        }

        private void OnItemInstalled(ItemInstalled_t callback)
        {
            // Steam callbacks can concern other apps, so events for any app id other than this one
            // are ignored.
            if (callback.m_unAppID != steamContentProvider.appID)
            {
                return;
            }

            steamContentProvider.registerPublishedFileId(callback.m_nPublishedFileId, true);
        }
    }

    /// <summary>
    /// Registers an item's files as soon as Steam reports a subscription for this app; files that
    /// are not installed yet are not found by `registerPublishedFileId` at that point.
    /// </summary>
    private class ListenForItemSubscriptions : SteamWorkshopContentProviderAction
    {
        public ListenForItemSubscriptions(SteamWorkshopContentProvider steamContentProvider) : base(
            steamContentProvider)
        {
        }

        public Callback<RemoteStoragePublishedFileSubscribed_t> ItemSubscribed;

        public override void execute()
        {
            if (!SteamManager.Initialized)
            {
                return;
            }

            ItemSubscribed =
                Callback<RemoteStoragePublishedFileSubscribed_t>.Create(OnItemSubscribed);
        }

        private void OnItemSubscribed(RemoteStoragePublishedFileSubscribed_t callback)
        {
            if (callback.m_nAppID != steamContentProvider.appID)
            {
                return;
            }

            steamContentProvider.registerPublishedFileId(callback.m_nPublishedFileId, true);
        }
    }

    /// <summary>
    /// Removes an item's content from the manager when Steam reports an unsubscribe for this app.
    /// </summary>
    private class ListenForItemUnsubscriptions : SteamWorkshopContentProviderAction
    {
        public ListenForItemUnsubscriptions(SteamWorkshopContentProvider steamContentProvider) : base(
            steamContentProvider)
        {
        }

        public Callback<RemoteStoragePublishedFileUnsubscribed_t> ItemUnsubscribed;

        public override void execute()
        {
            if (!SteamManager.Initialized)
            {
                return;
            }

            ItemUnsubscribed =
                Callback<RemoteStoragePublishedFileUnsubscribed_t>.Create(OnItemUnsubscribed);
        }

        private void OnItemUnsubscribed(RemoteStoragePublishedFileUnsubscribed_t callback)
        {
            if (callback.m_nAppID != steamContentProvider.appID)
            {
                return;
            }

            steamContentProvider.unregisterPublishedFileId(callback.m_nPublishedFileId);
        }
    }

    /// <summary>
    /// Asks Steam to unsubscribe from the item whose id is stored on the content and reports the
    /// outcome to the caller's handler.
    /// </summary>
    private class UnsubscribeItemTransaction : SteamWorkshopContentProviderAction
    {
        protected CallResult<RemoteStorageUnsubscribePublishedFileResult_t> RemoteStorageUnsubscribePublishedFileResult;

        private AbstractGameContent gameContent;
        private PublishedFileId_t fileID;

        private ContentProviderTransactionFinishedHandler onUnsubscribeResult;

        public UnsubscribeItemTransaction(SteamWorkshopContentProvider steamContentProvider, AbstractGameContent gameContent,
            ContentProviderTransactionFinishedHandler onUnsubscribeResult) : base(steamContentProvider)
        {
            this.gameContent = gameContent;
            this.onUnsubscribeResult = onUnsubscribeResult;
            
            RemoteStorageUnsubscribePublishedFileResult = CallResult<RemoteStorageUnsubscribePublishedFileResult_t>.Create(OnRemoteStorageUnsubscribePublishedFileResult);
        }

        public override void execute()
        {
            if (!SteamManager.Initialized)
            {
                onFinished(false,
                    I18N.GetString("Failed accessing Steam API."));
                return;
            }

            fileID = gameContent.getContentProviderData(steamContentProvider).get<PublishedFileId_t>(contentProviderDataPublishedFileID);
            // A default id means no Workshop id was stored for this content, so the transaction
            // fails without calling Steam.
            if (fileID == default)
            {
                onFinished(false, 
                    I18N.GetString("Failed unsubscribing."));
                return;
            }

            SteamAPICall_t apiCall = SteamUGC.UnsubscribeItem(fileID);
            RemoteStorageUnsubscribePublishedFileResult.Set(apiCall);
        }

        private void onFinished(bool success, string resultMessage)
        {
            onFinished();
            onUnsubscribeResult.Invoke(steamContentProvider, gameContent, success, resultMessage, ContentProviderFinishFlag.NONE);
        }

        private void OnRemoteStorageUnsubscribePublishedFileResult(RemoteStorageUnsubscribePublishedFileResult_t callback, bool bIOFailure)
        {
            if (callback.m_eResult != EResult.k_EResultOK)
            {
                Debug.LogError("Error when trying to unsubscribe from an item on Steam Workshop: " + callback.m_eResult.ToString());

                onFinished(false, I18N.GetString("Failed unsubscribing."));
            }
            else
            {
                onFinished(true, I18N.GetString("Successfully unsubscribed."));
            }
        }
    }

    /// <summary>
    /// Finds items the current user published and links their installed files to content ids. It
    /// runs either one page of the user's published list, chaining further pages, or one item by
    /// id.
    /// </summary>
    private class QueryOwnContentTransaction : SteamWorkshopContentProviderAction
    {
        protected UGCQueryHandle_t ugcQueryHandle;
        protected CallResult<SteamUGCQueryCompleted_t> QueryCompletedResult;
        
        private uint page;

        private PublishedFileId_t fileID;
        /// <summary>
        /// True selects the paged user-list query; the single-id constructor sets it to false.
        /// </summary>
        private bool queryAll = true;

        public QueryOwnContentTransaction(SteamWorkshopContentProvider steamContentProvider, uint page = 1) : base(steamContentProvider)
        {
            this.page = page;
            queryAll = true;

            QueryCompletedResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnQueryCompletedResult);
        }
        
        public QueryOwnContentTransaction(SteamWorkshopContentProvider steamContentProvider, PublishedFileId_t fileID) : base(steamContentProvider)
        {
            this.fileID = fileID;
            queryAll = false;

            QueryCompletedResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnQueryCompletedResult);
        }

        public override void execute()
        {
            if (!SteamManager.Initialized)
            {
                onFinished(false);
                return;
            }

            // The user-list query returns a given page, newest update first; the single-id branch
            // asks for details of exactly one item.
            if (queryAll)
            {
                ugcQueryHandle = SteamUGC.CreateQueryUserUGCRequest(SteamUser.GetSteamID().GetAccountID(),
                    EUserUGCList.k_EUserUGCList_Published,
                    EUGCMatchingUGCType.k_EUGCMatchingUGCType_UsableInGame,
                    EUserUGCListSortOrder.k_EUserUGCListSortOrder_LastUpdatedDesc,
                    steamContentProvider.appID,
                    steamContentProvider.appID,
                    page);
            }
            else
            {
                PublishedFileId_t[] fileIDs = {fileID};
                ugcQueryHandle = SteamUGC.CreateQueryUGCDetailsRequest(fileIDs, 1);
            }

            SteamAPICall_t writeApiCall = SteamUGC.SendQueryUGCRequest(ugcQueryHandle);
            QueryCompletedResult.Set(writeApiCall);
        }

        private void onFinished(bool success)
        {
            onFinished();
        }

        private void OnQueryCompletedResult(SteamUGCQueryCompleted_t callback, bool bIOFailure)
        {
            if (callback.m_eResult != EResult.k_EResultOK)
            {
                Debug.LogError("Error when trying to query user content on Steam Workshop: " + callback.m_eResult.ToString());

                onFinished(false);
            }
            else
            {
                // Results that cannot be read are skipped, as are results that are not ordinary
                // community items owned by the current user.
                for (uint i = 0; i < callback.m_unNumResultsReturned; i++)
                {
                    SteamUGCDetails_t ItemDetails = new SteamUGCDetails_t();
                    if (SteamUGC.GetQueryUGCResult(callback.m_handle, i, out ItemDetails))
                    {
                        if (ItemDetails.m_eFileType == EWorkshopFileType.k_EWorkshopFileTypeFirst
                            && ItemDetails.m_ulSteamIDOwner == (ulong) SteamUser.GetSteamID())
                        {
                            ContentProviderLinker contentProviderLinker = null;

                            // detect file type
                            if (SteamUGC.GetItemInstallInfo(ItemDetails.m_nPublishedFileId, out var _, out string path, 1024, out uint _))
                            {
                                // Only installed items have a folder; the file extension there
                                // decides which manager's linker records the Workshop id under the
                                // file's name.
                                NPath directory = new NPath(path);
                                foreach (NPath file in directory.Files())
                                {
                                    // Tags arrive as one string, so this is a substring test; a
                                    // PNG in an item tagged "Build Challenge" is not treated as a
                                    // blueprint.
                                    if (file.HasExtension(".png")
                                        && !ItemDetails.m_rgchTags.Contains("Build Challenge"))
                                    {
                                        contentProviderLinker = BlueprintManager.Instance
                                            .contentProviderLinker;
                                    }
                                    else if (file.HasExtension(".txt") || file.HasExtension(".park"))
                                    {
                                        contentProviderLinker = SavegameManager.Savegames.contentProviderLinker;
                                    }
                                    else if(file.HasExtension(".scenario")) 
                                    {
                                        contentProviderLinker = SavegameManager.Scenarios.contentProviderLinker;
                                    }

                                    if (contentProviderLinker != null)
                                    {
                                        contentProviderLinker.registerContentProviderId(
                                            steamContentProvider,
                                            file.FileName, ItemDetails.m_nPublishedFileId.m_PublishedFileId);
                                    }
                                }
                            }
                        }
                    }
                }

                //scan for 50 or more results
                if (page * 50 < callback.m_unTotalMatchingResults)
                {
                    // Chains the next page while earlier pages cover fewer than the total matches.
                    // For example, with 120 matches, page 1 gives 50 < 120 and queues page 2, page
                    // 2 gives 100 < 120 and queues page 3, and page 3 gives 150, which is not
                    // below 120, so the chain stops.
                    steamContentProvider.startAction(new QueryOwnContentTransaction(steamContentProvider, page + 1));
                }

                onFinished(true);
            }
        }
    }

    /// <summary>
    /// Key under which each content object's provider data stores its Workshop id: it is written on
    /// create and on registration and read on unsubscribe.
    /// </summary>
    public const string contentProviderDataPublishedFileID = "SteamWorkshopContentProvider_publishedFileID";

    private AppId_t appID;
    /// <summary>
    /// Holds every started action so it and the Steam call results it owns stay referenced until it
    /// calls `onFinished`; the three listeners are never removed.
    /// </summary>
    private List<SteamWorkshopContentProviderAction> activeActions = new List<SteamWorkshopContentProviderAction>();

    /// <summary>
    /// Without an initialized Steam API the constructor returns early, leaving `appID` at its
    /// default and starting no listeners or queries.
    /// </summary>
    public SteamWorkshopContentProvider()
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        appID = SteamUtils.GetAppID();

        // Listeners are started before the subscribed items are scanned, and the first page of the
        // user's own items is queried here too.
        startAction(new ListenForItemUpdates(this));
        startAction(new ListenForItemSubscriptions(this));
        startAction(new ListenForItemUnsubscriptions(this));
        startAction(new QueryOwnContentTransaction(this));

        uint numItems = SteamUGC.GetNumSubscribedItems();
        PublishedFileId_t[] fileIDs = new PublishedFileId_t[numItems];
        // Steam may return fewer ids than requested, so the loop uses the returned count rather
        // than `numItems`.
        uint itemsReturned = SteamUGC.GetSubscribedItems(fileIDs, numItems);

        for (uint i = 0; i < itemsReturned; i++)
        {
            // Items found at startup are registered without install notifications, so no per-item
            // detail query is started for them.
            registerPublishedFileId(fileIDs[i]);
        }
    }

    /// <summary>
    /// Starts the upload at once and returns a receiver that polls the transaction's `getProgress`;
    /// the handler receives the final outcome.
    /// </summary>
    public ContentProviderProgressReceiver store(ContentProviderItem contentProviderItem, ContentProviderTransactionFinishedHandler storeFinishedHandler)
    {
        UploadItemTransaction uploadItemTransaction =
            new UploadItemTransaction(this, contentProviderItem, storeFinishedHandler);
        startAction(uploadItemTransaction);
        return new ContentProviderProgressReceiver(uploadItemTransaction.getProgress);
    }

    public void unsubscribe(AbstractGameContent gameContent, ContentProviderTransactionFinishedHandler unsubscribeFinishedHandler)
    {
        startAction(new UnsubscribeItemTransaction(this, gameContent, unsubscribeFinishedHandler));
    }

    /// <summary>
    /// Only content carrying an id from this provider has a Workshop page to show.
    /// </summary>
    public bool canShow(AbstractGameContent gameContent)
    {
        return gameContent.hasId(this);
    }

    public void showOnline(AbstractGameContent gameContent)
    {
        Utility.openURL(
            "http://steamcommunity.com/sharedfiles/filedetails/?id=" + gameContent.getId(this));
    }

    public RectTransform getProviderSpecificInfoPanel()
    {
        return Object
            .Instantiate(ScriptableSingleton<UIAssetManager>.Instance
                .steamWorkshopProviderSpecificContentGO)
            .GetComponent<RectTransform>();
    }

    public string getProviderName()
    {
        return "Steam Workshop";
    }

    public Texture2D getProviderIcon()
    {
        return ScriptableSingleton<UIAssetManager>.Instance.steamWorkshopProviderIcon;
    }

    /// <summary>
    /// The same identifier is used as the key for Workshop ids in the mod entries that
    /// `OnSubmitItemResult` reads.
    /// </summary>
    public string getProviderIdentifier()
    {
        return "steam_workshop";
    }

    private void startAction(SteamWorkshopContentProviderAction action)
    {
        // Adding before executing matters: an action that finishes inside `execute` then removes
        // itself from the list, and is not added afterwards and left in it.
        activeActions.Add(action);
        action.execute();
    }

    private void removeAction(SteamWorkshopContentProviderAction action)
    {
        activeActions.Remove(action);
    }

    /// <summary>
    /// Adds every file found, searching subfolders too, in an installed item's folder as game
    /// content and stores the Workshop id on each file the manager accepts. Items that are not
    /// installed add nothing.
    /// </summary>
    private void registerPublishedFileId(PublishedFileId_t fileID, bool installNotifications = false)
    {
        if (SteamUGC.GetItemInstallInfo(fileID, out var sizeOnDisk, out string path, 1024, out var timestamp))
        {
            NPath directory = new NPath(path);
            foreach (NPath file in directory.Files(true))
            {
                AbstractGameContent gameContent = ContentProviderManager.Instance.addGameContent(this, file.ToString(), installNotifications);
                // A null result means the manager did not add the file, so no id is stored for it.
                if (gameContent != null)
                {
                    gameContent.getContentProviderData(this).set(contentProviderDataPublishedFileID, fileID);

                    // With notifications on, one detail query per added file links the item to its
                    // content if the current user owns it.
                    if (installNotifications)
                    {
                        startAction(new QueryOwnContentTransaction(this, fileID));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes content by the raw Workshop id, the same value that was stored when the item was
    /// registered.
    /// </summary>
    private void unregisterPublishedFileId(PublishedFileId_t fileID)
    {
        ContentProviderManager.Instance.removeGameContent(this, fileID.m_PublishedFileId);
    }
}
