using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Xunit;

// Two of the game's network clients in one process, through the relay stand-in.
public class MultiplayerTests
{
    private static readonly FieldInfo message = typeof(ChatCommand).GetField("message", BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>Calls update() on each client as MultiplayerController does every frame, until the condition holds.</summary>
    internal static bool pump(Func<bool> until, params AbstractNetworkClient[] clients)
    {
        for (int i = 0; i < 400 && !until(); i++)
        {
            foreach (AbstractNetworkClient client in clients)
            {
                client.update();
            }
            Thread.Sleep(5);
        }
        return until();
    }

    [Fact]
    public void ChatReachesTheOtherPlayerInOrderWithItsSender()
    {
        // As CommandController.prepareDefaultMultiplayer makes them, with the game's own serializer.
        PhotonNetworkClient host = new PhotonNetworkClient(new CommandSerializerProtoBuf());
        PhotonNetworkClient guest = new PhotonNetworkClient(new CommandSerializerProtoBuf());
        FieldInfo serviceThread = typeof(PhotonNetworkClient).GetField("serviceThread", BindingFlags.Instance | BindingFlags.NonPublic);
        // Room names go through the bad-word filter of the locale's language file, which the game's asset lists.
        TranslationFileManager languages = ScriptableSingleton<TranslationFileManager>.Instance;
        languages.registerTranslationFile("English", Settings.Instance.localeIsoCode, null, null, null, "");
        try
        {
            List<ChatCommand> atGuest = new List<ChatCommand>();
            List<ChatCommand> atHost = new List<ChatCommand>();
            guest.onImmediateCommandReceived += command => atGuest.Add((ChatCommand)command);
            host.onImmediateCommandReceived += command => atHost.Add((ChatCommand)command);

            // What setNetworkClient, the lobby window and the create/join tabs call.
            Assert.True(host.initializeConnection() && guest.initializeConnection());
            Assert.True(pump(() => host.bestRegion != null && guest.bestRegion != null, host, guest));
            Assert.True(host.connectToRegion(host.bestRegion) && guest.connectToRegion(guest.bestRegion));
            Assert.True(pump(() => host.getCurrentRegion() != null && guest.getCurrentRegion() != null, host, guest));

            string roomName = "Park " + Guid.NewGuid();
            Assert.True(host.createRoom(roomName, "a park", 4, out AbstractNetworkClient.AbstractNetworkRoom created));
            Assert.True(pump(() => host.getCurrentRoom() != null && guest.getRooms().Count > 0, host, guest));
            Assert.True(host.getOwnPlayer().isMaster());
            AbstractNetworkClient.AbstractNetworkRoom listed = Assert.Single(guest.getRooms(), room => room.getName() == roomName);
            Assert.Equal("a park", listed.getDescription());

            guest.joinRoom(listed);
            Assert.True(pump(() => guest.getCurrentRoom() != null && host.getPlayers().Count == 2, host, guest));
            Assert.False(guest.getOwnPlayer().isMaster());
            Assert.Equal(host.getOwnPlayer().getID(), guest.getMasterPlayer().getID());
            Assert.True(guest.getCurrentRoom().isCreator(guest.getMasterPlayer()));

            foreach (string text in new[] { "one", "two", "three" })
            {
                host.sendCommand(new ChatCommand(text));
            }
            guest.sendCommand(new ChatCommand("hi host"), guest.getMasterPlayer());
            Assert.True(pump(() => atGuest.Count == 3 && atHost.Count == 1, host, guest));

            Assert.Equal(new object[] { "one", "two", "three" }, atGuest.ConvertAll(command => message.GetValue(command)));
            // MultiplayerController compares the sender with getMasterPlayer() by reference.
            Assert.All(atGuest, command => Assert.Same(guest.getMasterPlayer(), command.sender));
            Assert.Equal("hi host", message.GetValue(atHost[0]));
            Assert.Equal(guest.getOwnPlayer().getID(), atHost[0].sender.getID());
            Assert.Same(host.getPlayer(guest.getOwnPlayer().getID()), atHost[0].sender);

            // The creator leaves: the guest is told and becomes master.
            host.leaveRoom();
            Assert.True(pump(() => guest.getPlayers().Count == 1, host, guest));
            Assert.True(guest.getOwnPlayer().isMaster());
            Assert.Same(guest.getOwnPlayer(), guest.getMasterPlayer());
        }
        finally
        {
            // The relay's rooms and the clients' service threads outlive the test unless the clients disconnect.
            host.disconnect();
            guest.disconnect();
            pump(() => serviceThread.GetValue(host) == null && serviceThread.GetValue(guest) == null, host, guest);
            UnityEngine.Object.DestroyImmediate(languages);
        }
    }
}
