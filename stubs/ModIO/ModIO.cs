// Stand-in for the mod.io client library: no service is reached here, so every web request
// reports a network error through its error callback, and nothing is subscribed or installed.
using System;
using System.Collections;
using System.Collections.Generic;
using ModIO.API;

namespace ModIO
{
    public enum AuthenticationState
    {
        NoToken,
        ValidToken,
    }

    public class WebRequestError
    {
        public int errorReference;
        public string errorMessage;
        public string displayMessage;

        internal static void Fail(Action<WebRequestError> onError)
        {
            onError?.Invoke(new WebRequestError
            {
                errorMessage = "mod.io cannot be reached (no network).",
                displayMessage = "mod.io cannot be reached.",
            });
        }
    }

    public class APIMessage { }
    public class Modfile { }
    public class EditableModfile { }
    public class ModDependency { public int modId; }
    public class ModProfile { public int id; }
    public class UserProfile { }
    public struct ModfileIdPair { public int modId; }
    public struct ImageLocatorData { public string url; }
    public struct MetadataKVP { public string key; public string value; }

    public class EditableField<T>
    {
        public T value;
        public bool isDirty;
    }

    public class EditableModProfile
    {
        public EditableField<string> name = new EditableField<string>();
        public EditableField<string> summary = new EditableField<string>();
        public EditableField<ImageLocatorData> logoLocator = new EditableField<ImageLocatorData>();
        public EditableField<string[]> tags = new EditableField<string[]>();
        public EditableField<MetadataKVP[]> metadataKVPs = new EditableField<MetadataKVP[]>();
    }

    public class RequestFilter
    {
        public static readonly RequestFilter None = new RequestFilter();
    }

    public class APIPaginationParameters { }

    public class RequestPage<T>
    {
        public T[] items = new T[0];
    }

    /// <summary>The signed-in user as stored on disk; nothing is stored, so no token.</summary>
    public struct LocalUser
    {
        public static LocalUser instance;

        public static bool isLoaded { get; private set; }
        public static string OAuthToken { get; set; }
        public static UserProfile Profile { get; set; }
        public static int[] SubscribedModIds => new int[0];

        public static AuthenticationState AuthenticationState =>
            string.IsNullOrEmpty(OAuthToken) ? AuthenticationState.NoToken : AuthenticationState.ValidToken;

        public static void Load(Action callback)
        {
            isLoaded = true;
            callback?.Invoke();
        }

        /// <summary>
        /// Calls back at once and writes nothing, so an OAuthToken or Profile set here lasts only
        /// as long as the process, unlike the mod.io plugin, which saves the local user to disk.
        /// </summary>
        public static void Save(Action callback) => callback?.Invoke();
    }

    public static class UserAccountManagement
    {
        public static void PullSubscriptionChanges(Action<List<ModProfile>> onSuccess, Action<WebRequestError> onError) => WebRequestError.Fail(onError);

        public static void UnsubscribeFromMod(int modId) { }
    }

    public static class ModManager
    {
        public static IEnumerator DownloadAndUpdateMods_Coroutine(IList<int> modIds, Action onCompleted)
        {
            // The callback runs on the first step of the enumerator rather than when the method is
            // called, and no mod is downloaded or updated.
            onCompleted?.Invoke();
            yield break;
        }

        public static void QueryInstalledMods(IList<int> modIds, Action<IList<KeyValuePair<ModfileIdPair, string>>> onComplete) =>
            onComplete?.Invoke(new List<KeyValuePair<ModfileIdPair, string>>());

        /// <summary>
        /// Reports false for every mod id, since nothing is ever installed here.
        /// </summary>
        public static void UninstallMod(int modId, Action<bool> onComplete) => onComplete?.Invoke(false);

        public static void SubmitNewMod(EditableModProfile profile, Action<ModProfile> onSuccess, Action<WebRequestError> onError) => WebRequestError.Fail(onError);

        public static void SubmitModChanges(int modId, EditableModProfile profile, Action<ModProfile> onSuccess, Action<WebRequestError> onError) => WebRequestError.Fail(onError);

        public static void UploadModBinaryDirectory(int modId, EditableModfile modfile, string directory, bool setPrimary,
            Action<Modfile> onSuccess, Action<WebRequestError> onError) => WebRequestError.Fail(onError);
    }

    public static class APIClient
    {
        public static void SendSecurityCode(string emailAddress, Action<APIMessage> onSuccess, Action<WebRequestError> onError) => WebRequestError.Fail(onError);

        public static void GetOAuthToken(string securityCode, Action<string> onSuccess, Action<WebRequestError> onError) => WebRequestError.Fail(onError);

        public static void GetAuthenticatedUser(Action<UserProfile> onSuccess, Action<WebRequestError> onError) => WebRequestError.Fail(onError);

        public static void GetAllModDependencies(int modId, RequestFilter filter, APIPaginationParameters pagination,
            Action<RequestPage<ModDependency>> onSuccess, Action<WebRequestError> onError) => WebRequestError.Fail(onError);

        public static void AddModDependencies(int modId, AddModDependenciesParameters parameters, Action<APIMessage> onSuccess, Action<WebRequestError> onError) => WebRequestError.Fail(onError);

        public static void DeleteModDependencies(int modId, DeleteModDependenciesParameters parameters, Action onSuccess, Action<WebRequestError> onError) => WebRequestError.Fail(onError);
    }
}

namespace ModIO.API
{
    public class AddModDependenciesParameters { public int[] dependencies; }
    public class DeleteModDependenciesParameters { public int[] dependencies; }
}
