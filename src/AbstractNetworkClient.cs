/*
 * Defines the shared base for a multiplayer network client: concrete backends supply connection,
 * room and messaging primitives through abstract members, while this class keeps the region and
 * room lists and raises events for each state change. Callers connect to a region, create or join
 * rooms, and receive commands that arrive as bytes. Incoming commands are first raised as raw
 * bytes, then deserialized and routed by kind to one of three events. Backends report progress by
 * calling the protected trigger methods, which also reset the cached region and room lists. The
 * nested room type holds room metadata, keeps bad-word-filtered copies of its name and
 * description, and raises change events only when a value differs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Text;
using Crosstales.BWF.Manager;
using UnityEngine;

public abstract class AbstractNetworkClient{
	public enum RoomCreateFailure
	{
		Unknown,
		NameAlreadyInUse,
	}
	
	public delegate void OnConnectedHandler();
	public event OnConnectedHandler onConnected;
	
	public delegate void OnFailedConnectingHandler();
	public event OnFailedConnectingHandler onFailedConnecting;
	
	public delegate void OnConnectedToRegionHandler();
	public event OnConnectedToRegionHandler onConnectedToRegion;
	
	public delegate void OnDisconnectedHandler();
	public event OnDisconnectedHandler onDisconnected;
	
	public delegate void OnDisconnectedFromRegionHandler();
	public event OnDisconnectedFromRegionHandler onDisconnectedFromRegion;
	
	public delegate void OnJoinedRoomHandler(AbstractNetworkRoom networkRoom);
	public event OnJoinedRoomHandler onJoinedRoom;
	
	public delegate void OnLeftRoomHandler();
	public event OnLeftRoomHandler onLeftRoom;

	public delegate void OnRawCommandReceivedHandler(INetworkPlayer sender, byte[] data);
	public event OnRawCommandReceivedHandler onRawCommandReceived;

	public delegate void OnOrderedCommandReceivedHandler(OrderedCommand orderedCommand);
	public event OnOrderedCommandReceivedHandler onOrderedCommandReceived;

	public delegate void OnConnectionCommandReceivedHandler(ConnectionCommand connectionCommand);
	public event OnConnectionCommandReceivedHandler onConnectionCommandReceived;

	public delegate void OnImmediateCommandReceivedHandler(ImmediateCommand immediateCommand);
	public event OnImmediateCommandReceivedHandler onImmediateCommandReceived;

	public delegate void OnPlayerJoinedHandler(INetworkPlayer networkPlayer);
	public event OnPlayerJoinedHandler onPlayerJoined;
	
	public delegate void OnPlayerLeftHandler(INetworkPlayer networkPlayer);
	public event OnPlayerLeftHandler onPlayerLeft;
	
	public delegate void OnRoomAddedHandler(AbstractNetworkRoom room);
	public event OnRoomAddedHandler onRoomAdded;
	
	public delegate void OnRoomRemovedHandler(AbstractNetworkRoom room);
	public event OnRoomRemovedHandler onRoomRemoved;

	public delegate void OnAfterRoomListUpdatedHandler();
	public event OnAfterRoomListUpdatedHandler onAfterRoomListUpdated;

	public delegate void OnRoomCreateFailedHandler(RoomCreateFailure failure);
	public event OnRoomCreateFailedHandler OnRoomCreateFailed;
	
	/// <summary>
	/// When this is false, createRoom follows a successful backend create with an explicit joinRoom
	/// call, so callers end up in the room either way.
	/// </summary>
	public virtual bool creatingRoomAutoJoins => true;

	/// <summary>
	/// Set once in the constructor; processReceivedCommand uses it to turn incoming bytes into
	/// commands.
	/// </summary>
	public ICommandSerializer serializer { get; private set; }
	
	private List<AbstractNetworkRegion> networkRegions = new List<AbstractNetworkRegion>();
	private List<AbstractNetworkRoom> networkRooms = new List<AbstractNetworkRoom>();

	public AbstractNetworkRegion bestRegion { get; protected set; }
	private AbstractNetworkRegion currentRegion;

	/// <summary>
	/// These wrappers are built once over the backing lists and stay valid because the lists are
	/// only cleared, never replaced, so getRooms and getRegions always show current contents.
	/// </summary>
	private ReadOnlyCollection<AbstractNetworkRegion> networkRegionsReadOnly;
	private ReadOnlyCollection<AbstractNetworkRoom> networkRoomsReadOnly;

	protected AbstractNetworkClient (ICommandSerializer serializer)
	{
		this.serializer = serializer;
		networkRoomsReadOnly = networkRooms.AsReadOnly();
		networkRegionsReadOnly = networkRegions.AsReadOnly();
	}

	public abstract bool initializeConnection ();
	protected abstract bool connectImplementation (AbstractNetworkRegion region);
	/// <summary>
	/// Asking for the region already stored as current returns true with no side effects. Otherwise
	/// the room list is cleared and onDisconnectedFromRegion fires before the backend connects,
	/// even when no region was set before. currentRegion stays null here; only
	/// triggerOnConnectedToRegionEvent sets it, so a backend that connects must call that for a
	/// later same-region call to short-circuit.
	/// </summary>
	public bool connectToRegion(AbstractNetworkRegion region)
	{
		if (currentRegion == region)
		{
			return true;
		}
		currentRegion = null;
		networkRooms.Clear();
		
		triggerOnDisconnectedFromRegionEvent();
		bool success = connectImplementation(region);
		if (!success)
		{
			triggerOnFailedConnectingEvent();
		}
		return success;
	}
	
	public abstract void disconnectImplementation();
	/// <summary>
	/// The backend disconnects first; the event handler then wipes the current region, rooms and
	/// regions before listeners run.
	/// </summary>
	public void disconnect()
	{
		disconnectImplementation();
		triggerOnDisconnectedEvent();
	}

	public abstract void update();

	public abstract void setGameRunning();

	protected abstract bool createRoomImplementation (string roomName, string description, byte maxPlayers, string[] requiredDLC, string[] requiredModIds,
		string[] requiredModNames, string[] requiredModVersionIds, string[] requiredModVersionNames,
		out AbstractNetworkRoom networkRoom, byte[] passwordHash = null);
	/// <summary>
	/// Convenience overload that passes empty arrays for every DLC and mod requirement, so rooms
	/// created here carry empty lists rather than null ones.
	/// </summary>
	public bool createRoom (string roomName, string description, byte maxPlayers, out AbstractNetworkRoom networkRoom, string password = null)
	{
		return createRoom(roomName, description, maxPlayers, new string[0], new string[0], new string[0], new string[0], new string[0], out networkRoom, password);
	}
	public bool createRoom (string roomName, string description, byte maxPlayers, string[] requiredDLC, string[] requiredModIds,
		string[] requiredModNames, string[] requiredModVersionIds, string[] requiredModVersionNames,
		out AbstractNetworkRoom networkRoom, string password = null)
	{
		// A null or empty password leaves the hash null, which the room later reports as having no
		// password.
		byte[] passwordHash = null;
		if (!string.IsNullOrEmpty(password))
		{
			passwordHash = getPasswordHash(password);
		}
		if (createRoomImplementation(roomName, description, maxPlayers, requiredDLC, requiredModIds, requiredModNames, requiredModVersionIds, requiredModVersionNames,
			out networkRoom, passwordHash))
		{
			if (!creatingRoomAutoJoins)
			{
				joinRoom(networkRoom);
			}
			return true;
		}
		return false;
	}
	
	protected abstract void joinRoomImplementation (AbstractNetworkRoom networkRoom);
	public void joinRoom (AbstractNetworkRoom networkRoom)
	{
		joinRoomImplementation(networkRoom);
	}
	
	public abstract void leaveRoom();

	protected void triggerOnConnectedEvent()
	{
		if (onConnected != null)
		{
			onConnected();
		}
	}
	
	protected void triggerOnFailedConnectingEvent()
	{
		if (onFailedConnecting != null)
		{
			onFailedConnecting();
		}
	}
	
	/// <summary>
	/// Stores the region before notifying, so handlers calling getCurrentRegion see the new one.
	/// </summary>
	protected void triggerOnConnectedToRegionEvent(AbstractNetworkRegion region)
	{
		currentRegion = region;
		if (onConnectedToRegion != null)
		{
			onConnectedToRegion();
		}
	}

	/// <summary>
	/// Full disconnect clears both rooms and regions, unlike the region-only variant below, which
	/// keeps the region list for reconnecting elsewhere.
	/// </summary>
	protected void triggerOnDisconnectedEvent()
	{
		currentRegion = null;
		networkRooms.Clear();
		networkRegions.Clear();
		
		if (onDisconnected != null)
		{
			onDisconnected();
		}
	}
	
	protected void triggerOnDisconnectedFromRegionEvent()
	{
		currentRegion = null;
		networkRooms.Clear();
		
		if (onDisconnectedFromRegion != null)
		{
			onDisconnectedFromRegion();
		}
	}
	
	protected void triggerOnJoinedRoom(AbstractNetworkRoom networkRoom)
	{
		if (onJoinedRoom != null)
		{
			onJoinedRoom(networkRoom);
		}
	}

	protected void triggerOnRoomCreateFailed(RoomCreateFailure failure)
	{
		if (OnRoomCreateFailed != null)
		{
			OnRoomCreateFailed(failure);
		}
	}

	protected void triggerOnAfterRoomListUpdated()
	{
		if (onAfterRoomListUpdated != null)
		{
			onAfterRoomListUpdated();
		}
	}

	protected void triggerOnLeftRoom()
	{
		if (onLeftRoom != null)
		{
			onLeftRoom();
		}
	}

	/// <summary>
	/// An unknown player ID logs a warning and drops the data before any event fires. For a known
	/// sender, onRawCommandReceived sees the bytes before deserialization, so raw listeners run
	/// even if deserializing then throws.
	/// </summary>
	public void processReceivedCommand (byte[] commandData, int playerID)
	{
		INetworkPlayer serverPlayer = getPlayer(playerID);
		if (serverPlayer == null)
		{
			String message = "Unknown sender with ID " + playerID;
			Debug.LogWarning(message);
			return;
		}
		triggerOnRawCommandReceived(serverPlayer, commandData);
		AbstractCommand command = serializer.deserialize(commandData);
		
		internalProcessReceivedCommand(command, playerID);
	}

	/// <summary>
	/// Public so already-deserialized commands can enter the same path; it repeats the sender
	/// lookup and stamps the resolved player onto the command before dispatch.
	/// </summary>
	public void internalProcessReceivedCommand (AbstractCommand command, int playerID)
	{
		INetworkPlayer serverPlayer = getPlayer(playerID);
		if (serverPlayer == null)
		{
			String message = "Unknown sender with ID " + playerID;
			Debug.LogWarning(message);
			return;
		}
		
		command.sender = serverPlayer;

		// Cases are tested top to bottom, so a command matching more than one pattern goes only to
		// the first; a command of none of the three kinds throws instead of being dropped.
		switch (command)
		{
			case ConnectionCommand connectionCommand:
				triggerOnConnectionCommandReceived(connectionCommand);
				return;
			case OrderedCommand orderedCommand:
				triggerOnOrderedCommandReceived(orderedCommand);
				return;
			case ImmediateCommand immediateCommand:
				triggerOnImmediateCommandReceived(immediateCommand);
				return;
			default:
				throw new Exception($"Unhandled command type: {command.GetType()}");
		}
	}

	protected void triggerOnRawCommandReceived (INetworkPlayer sender, byte[] data)
	{
		if (onRawCommandReceived != null)
		{
			onRawCommandReceived(sender, data);
		}
	}
	
	protected void triggerOnOrderedCommandReceived (OrderedCommand orderedCommand)
	{
		if (onOrderedCommandReceived != null)
		{
			onOrderedCommandReceived(orderedCommand);
		}
	}
	
	protected void triggerOnImmediateCommandReceived (ImmediateCommand immediateCommand)
	{
		if (onImmediateCommandReceived != null)
		{
			onImmediateCommandReceived(immediateCommand);
		}
	}
	
	protected void triggerOnConnectionCommandReceived (ConnectionCommand connectionCommand)
	{
		if (onConnectionCommandReceived != null)
		{
			onConnectionCommandReceived(connectionCommand);
		}
	}
	
	protected void triggerOnPlayerJoined (INetworkPlayer networkPlayer)
	{
		if (onPlayerJoined != null)
		{
			onPlayerJoined(networkPlayer);
		}
	}
	
	protected void triggerOnPlayerLeft (INetworkPlayer networkPlayer)
	{
		if (onPlayerLeft != null)
		{
			onPlayerLeft(networkPlayer);
		}
	}

	public ReadOnlyCollection<AbstractNetworkRoom> getRooms ()
	{
		return networkRoomsReadOnly;
	}
	
	/// <summary>
	/// No duplicate check is made, so the same room can be listed twice.
	/// </summary>
	public void addRoom (AbstractNetworkRoom room)
	{
		networkRooms.Add(room);
		if (onRoomAdded != null)
		{
			onRoomAdded(room);
		}
	}
	
	/// <summary>
	/// List.Remove uses the room's Equals, which compares names, so this removes the first listed
	/// room with the same name; onRoomRemoved fires whether or not a match was found.
	/// </summary>
	public void removeRoom (AbstractNetworkRoom room)
	{
		networkRooms.Remove(room);
		if (onRoomRemoved != null)
		{
			onRoomRemoved(room);
		}
	}

	public AbstractNetworkRegion getCurrentRegion ()
	{
		return currentRegion;
	}

	public void addRegion (AbstractNetworkRegion region)
	{
		networkRegions.Add(region);
	}

	public ReadOnlyCollection<AbstractNetworkRegion> getRegions ()
	{
		return networkRegionsReadOnly;
	}
	
	/// <summary>
	/// Appends a fixed suffix to the password, encodes it as UTF-8 and returns the 32-byte SHA-256
	/// digest. Rooms compare stored digests against digests made here, so any change to the suffix
	/// or encoding stops earlier hashes from matching.
	/// </summary>
	public byte[] getPasswordHash(string password)
	{
		using (SHA256 sha256 = SHA256.Create())
		{
			return sha256.ComputeHash(Encoding.UTF8.GetBytes(password + "PASSWORD_SALT_PLACEHOLDER"));
		}
	}

	public abstract class AbstractNetworkRegion{
		
		public string name { get; private set; }
		
		public AbstractNetworkRegion(string name){
			this.name = name;
		}

		public abstract string getConnectionString();
	}
	
	/// <summary>
	/// Room metadata as shown in room lists. Setters for name, counts and flags return early when
	/// the value is unchanged, so their events fire only on a real change.
	/// </summary>
	public abstract class AbstractNetworkRoom
	{
		public delegate void OnNameChangedHandler();
		public event OnNameChangedHandler OnNameChanged;
		
		public delegate void OnPlayerCountChangedHandler();
		public event OnPlayerCountChangedHandler OnPlayerCountChanged;
		
		public delegate void OnRoomPropertiesChangedHandler();
		public event OnRoomPropertiesChangedHandler OnRoomPropertiesChanged;
		
		public delegate void OnIsOpenChangedHandler();
		public event OnIsOpenChangedHandler OnIsOpenChanged;
		
		public delegate void OnIsRunningChangedHandler();
		public event OnIsRunningChangedHandler OnIsRunningChanged;
		
		private string roomName;
		private string censoredRoomName;
		private string description;
		private string censoredDescription;
		private byte[] passwordHash;
		private string[] requiredDLC;
		private string[] requiredModIds;
		private string[] requiredModNames;
		private string[] requiredModVersionIds;
		private string[] requiredModVersionNames;
		private int playerCount;
		private int maxPlayerCount;
		private bool isOpen;
		private bool isRunning;
		
		/// <summary>
		/// Leaves every field at its default: null name, description and hash, zero counts, and
		/// closed and not running, until a subclass calls the setters.
		/// </summary>
		protected AbstractNetworkRoom ()
		{
		}
		
		public AbstractNetworkRoom(string name, string description, byte[] passwordHash)
		{
			setName(name);
			setDescription(description);
			setPasswordHash(passwordHash);
		}

		/// <summary>
		/// Besides the raw name, stores a filtered copy for display: the bad-word filter runs with
		/// the English list plus the list named by the translation file for the current locale, or
		/// an empty list name when no translation file is found.
		/// </summary>
		internal void setName (string roomName)
		{
			if (this.roomName == roomName)
			{
				return;
			}
			this.roomName = roomName;
			
			string modListName = ScriptableSingleton<TranslationFileManager>.Instance.getTranslationFile(Settings.Instance.localeIsoCode)?.badWordFilterListName ?? "";
			this.censoredRoomName = BadWordManager.Instance.ReplaceAll(roomName, false, "", "", "english", modListName);
			
			if (this.OnNameChanged != null)
			{
				OnNameChanged();
			}
		}

		public string getName ()
		{
			return roomName;
		}

		public string getCensoredName ()
		{
			return censoredRoomName;
		}

		/// <summary>
		/// Filtered the same way as the name, but changing the description raises no event.
		/// </summary>
		internal void setDescription (string description)
		{
			if (this.description == description)
			{
				return;
			}
			this.description = description;
			
			string modListName = ScriptableSingleton<TranslationFileManager>.Instance.getTranslationFile(Settings.Instance.localeIsoCode)?.badWordFilterListName ?? "";
			this.censoredDescription = BadWordManager.Instance.ReplaceAll(description, false, "", "", "english", modListName);
		}

		public string getDescription ()
		{
			return description;
		}

		public string getCensoredDescription ()
		{
			return censoredDescription;
		}

		protected void setRequiredDLC(string[] requiredDLC)
		{
			this.requiredDLC = requiredDLC;
		}

		public string[] getRequiredDLC()
		{
			return requiredDLC;
		}

		protected void setRequiredModIds(string[] requiredModIds)
		{
			this.requiredModIds = requiredModIds;
		}

		public string[] getRequiredModIds()
		{
			return requiredModIds;
		}

		protected void setRequiredModNames(string[] requiredModNames)
		{
			this.requiredModNames = requiredModNames;
		}

		public string[] getRequiredModNames()
		{
			return requiredModNames;
		}

		protected void setRequiredModVersionIds(string[] requiredModVersionIds)
		{
			this.requiredModVersionIds = requiredModVersionIds;
		}

		public string[] getRequiredModVersionIds()
		{
			return requiredModVersionIds;
		}

		protected void setRequiredModVersionNames(string[] requiredModVersionNames)
		{
			this.requiredModVersionNames = requiredModVersionNames;
		}

		public string[] getRequiredModVersionNames()
		{
			return requiredModVersionNames;
		}

		internal void setPlayerCount (int playerCount)
		{
			if (this.playerCount == playerCount)
			{
				return;
			}
			this.playerCount = playerCount;
			
			if (this.OnPlayerCountChanged != null)
			{
				OnPlayerCountChanged();
			}
		}

		public int getPlayerCount ()
		{
			return playerCount;
		}

		/// <summary>
		/// Raises OnPlayerCountChanged as well, so a single listener can refresh a "count / max"
		/// display.
		/// </summary>
		internal void setMaxPlayerCount (int maxPlayerCount)
		{
			if (this.maxPlayerCount == maxPlayerCount)
			{
				return;
			}
			this.maxPlayerCount = maxPlayerCount;
			
			if (this.OnPlayerCountChanged != null)
			{
				OnPlayerCountChanged();
			}
		}

		public int getMaxPlayerCount ()
		{
			return maxPlayerCount;
		}

		internal void setIsOpen (bool isOpen)
		{
			if (this.isOpen == isOpen)
			{
				return;
			}
			this.isOpen = isOpen;
			
			if (this.OnIsOpenChanged != null)
			{
				OnIsOpenChanged();
			}
		}

		public bool getIsOpen ()
		{
			return isOpen;
		}

		internal void setIsRunning (bool isRunning)
		{
			if (this.isRunning == isRunning)
			{
				return;
			}
			this.isRunning = isRunning;
			
			if (this.OnIsRunningChanged != null)
			{
				OnIsRunningChanged();
			}
		}

		public bool getIsRunning ()
		{
			return isRunning;
		}

		internal void setPasswordHash (byte[] passwordHash)
		{
			this.passwordHash = passwordHash;
		}

		/// <summary>
		/// An empty array counts as no password, the same as null.
		/// </summary>
		public bool hasPassword ()
		{
			return passwordHash != null && passwordHash.Length > 0;
		}

		/// <summary>
		/// Both null match; exactly one null fails. Otherwise lengths must agree and bytes are
		/// compared in order, returning at the first difference. An empty stored hash against a
		/// null one returns false even though hasPassword reports no password for both.
		/// </summary>
		public bool matchesPasswordHash (byte[] otherPasswordHash)
		{
			if ((passwordHash == null) != (otherPasswordHash == null))
			{
				return false;
			}
			
			if (passwordHash == null)
			{
				return true;
			}
			
			if (passwordHash.Length != otherPasswordHash.Length)
			{
				return false;
			}
			
			for (int i = 0; i < passwordHash.Length; i++)
			{
				if (passwordHash[i] != otherPasswordHash[i])
				{
					return false;
				}
			}
			return true;
		}

		public override string ToString ()
		{
			return getName();
		}

		/// <summary>
		/// Identity is the raw room name only; two rooms with the same name and different settings
		/// are equal, which removeRoom and the list lookups rely on.
		/// </summary>
		public bool Equals(AbstractNetworkRoom other)
		{
			return roomName == other.roomName;
		}

		public override bool Equals (object obj)
		{
			return obj is AbstractNetworkRoom other && Equals(other);
		}

		/// <summary>
		/// Hashes the same name that Equals compares, with 0 for a null name, so equal rooms share
		/// a hash code.
		/// </summary>
		public override int GetHashCode ()
		{
			return roomName?.GetHashCode() ?? 0;
		}

		public void triggerOnRoomPropertiesChanged()
		{
			if (OnRoomPropertiesChanged != null)
			{
				OnRoomPropertiesChanged();
			}
		}

		public abstract bool isCreator(INetworkPlayer player);

		/// <summary>
		/// Uses the raw name, not the censored one, so the backend addresses rooms by their
		/// unfiltered name.
		/// </summary>
		public string getConnectionString()
		{
			return roomName;
		}
	}
	
	public interface INetworkPlayer
	{
		int getID ();
		bool isMaster ();
	}
	
	public abstract int getRoundTripTime ();

	public abstract INetworkPlayer getOwnPlayer ();

	public abstract INetworkPlayer getPlayer (int playerID);

	public abstract List<INetworkPlayer> getPlayers ();

	public abstract INetworkPlayer getMasterPlayer ();

	public abstract void sendCommand (AbstractCommand command, INetworkPlayer toPlayer = null);

	public abstract void sendCommandUnreliable (AbstractCommand command, INetworkPlayer toPlayer = null);

	public abstract void markCurrentRoomClosed ();

	public abstract AbstractNetworkRoom getCurrentRoom ();
}
