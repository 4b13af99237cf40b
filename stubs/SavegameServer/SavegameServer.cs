// Stand-in for the game's savegame server, in the same process as the game (as the relay is): the engine stand-in's
// web requests hand it those for its host. The address request answers with an upload and a download address in its
// own store, a PUT there stores the bytes and a GET gives them back. Nothing goes over the network.
using System;
using System.Collections.Generic;
using System.Text;

namespace StandIn
{
    internal static class SavegameServer
    {
        // The host the game asks for its addresses (MultiplayerController.uploadSavegameAsync).
        const string Host = "savegame-presign.example";
        static readonly Dictionary<string, byte[]> store = new Dictionary<string, byte[]>();
        static int count;

        internal static bool Serves(Uri uri) => uri.Host == Host;

        /// <summary>Answers a request with its response code; body is what is sent back, if anything.</summary>
        internal static long Answer(string method, Uri uri, byte[] upload, out byte[] body)
        {
            body = null;
            if (method == "GET" && uri.AbsolutePath == "/savegame-url-presign")
            {
                string address = "https://" + Host + "/savegames/" + ++count;
                body = Encoding.UTF8.GetBytes("{\"upload\":\"" + address + "\",\"download\":\"" + address + "\"}");
                return 200;
            }
            if (method == "PUT" && uri.AbsolutePath.StartsWith("/savegames/"))
            {
                store[uri.AbsolutePath] = upload;
                return 200;
            }
            return method == "GET" && store.TryGetValue(uri.AbsolutePath, out body) ? 200 : 404;
        }
    }
}
