// Stand-in for the Discord game library: no Discord client runs here, so creating the connection
// throws ResultException (NotRunning) and rich presence does nothing.
using System;

namespace Discord
{
    public enum Result
    {
        Ok,
        NotRunning,
    }

    public enum CreateFlags : ulong
    {
        NoRequireDiscord = 1,
    }

    public class ResultException : Exception
    {
        public readonly Result Result;

        public ResultException(Result result) : base(result.ToString())
        {
            Result = result;
        }
    }

    public class Discord : IDisposable
    {
        public Discord(long clientId, ulong flags)
        {
            throw new ResultException(Result.NotRunning);
        }

        public ActivityManager GetActivityManager() => new ActivityManager();

        public void RunCallbacks() { }

        public void Dispose() { }
    }

    public class ActivityManager
    {
        public delegate void UpdateActivityHandler(Result result);
        public delegate void ClearActivityHandler(Result result);
        public delegate void ActivityJoinHandler(string secret);

        /// <summary>
        /// Never raised here; the real SDK raises it when a player joins through Discord.
        /// </summary>
        public event ActivityJoinHandler OnActivityJoin;

        public void RegisterSteam(uint steamId) { }

        /// <summary>
        /// Calls back at once with NotRunning; the real SDK calls back later, from RunCallbacks.
        /// </summary>
        public void UpdateActivity(Activity activity, UpdateActivityHandler callback) => callback(Result.NotRunning);

        public void ClearActivity(ClearActivityHandler callback) => callback(Result.NotRunning);
    }

    public struct Activity
    {
        public string State;
        public string Details;
        public ActivityTimestamps Timestamps;
        public ActivityAssets Assets;
        public ActivityParty Party;
        public ActivitySecrets Secrets;
        public bool Instance;
    }

    public struct ActivityTimestamps { public long Start; }
    public struct ActivityAssets { public string LargeImage; public string LargeText; }
    public struct ActivityParty { public string Id; public PartySize Size; }
    public struct PartySize { public int CurrentSize; public int MaxSize; }
    public struct ActivitySecrets { public string Join; }
}
