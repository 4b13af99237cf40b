/*
 * Holds the game's named input actions and turns them into key states. OnEnable registers the
 * default mappings and groups stored on the asset, and any later registration replaces the entry
 * with the same identifier. Each kind lives in both a list for ordered read-only listing and a
 * dictionary for lookup, and the two must stay in step. The static queries read the player's
 * binding from Settings.Instance and also test each mapping's fixed key, so an action fires if
 * either key matches. A groupless mapping registered while modContext is set is placed in a group
 * named after that mod.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

//Do not save player bindings in a scriptable object
public class InputManager : ScriptableSingleton<InputManager>,IExtractString
{
	public const string KeyBuildingIncreaseObjectSize = "BuildingIncreaseObjectSize";
	public const string KeyBuildingDecreaseObjectSize = "BuildingDecreaseObjectSize";
	public const string KeyBuildingChangeHeight = "BuildingChangeHeight";
	public const string KeyBuildingRotateObject = "BuildingRotateObject";
	public const string KeyBuildingSnapToHeight = "BuildingSnapToHeight";

	public const string KeyCameraRotateDrag = "CameraRotateDrag";
	public const string KeyCameraPanDrag = "CameraPanDrag";
	public const string KeyCameraRotateLeft = "CameraRotateLeft";
	public const string KeyCameraRotateRight = "CameraRotateRight";
	public const string KeyCameraMoveLeft = "CameraMoveLeft";
	public const string KeyCameraMoveRight = "CameraMoveRight";
	public const string KeyCameraMoveDown = "CameraMoveDown";
	public const string KeyCameraMoveUp = "CameraMoveUp";
	public const string KeyCameraZoomIn = "CameraZoomIn";
	public const string KeyCameraZoomOut = "CameraZoomOut";

	public const string KeyGeneralCancelAction = "GeneralCancelAction";
	public const string KeyOpenChat = "HotkeyChat";
	public const string KeySendPing = "MultiplayerSendPing";

	/// <summary>
	/// hate it when the editor serialized the index
	/// </summary>
	[SerializeField] private List<KeyMapping> defaultKeyMappings = new List<KeyMapping>();
	[SerializeField] private List<KeyGroup> defaultKeyGroups = new List<KeyGroup>();

	/// <summary>
	/// Lookup by identifier over the same objects as registeredKeyMappings; the register and
	/// unregister methods update both together.
	/// </summary>
	[System.NonSerialized] private Dictionary<string, KeyMapping> keyIdentifierKeyMappingAssoc = new Dictionary<string, KeyMapping>();
	[System.NonSerialized] private List<KeyMapping> registeredKeyMappings = new List<KeyMapping>();

	[System.NonSerialized] private Dictionary<string, KeyGroup> keyGroupIdentifierKeyGroupAssoc = new Dictionary<string, KeyGroup>();
	[System.NonSerialized] private List<KeyGroup> registeredKeyGroups = new List<KeyGroup>();

	/// <summary>
	/// When set, any groupless mapping registered afterwards is given this mod's group; when null,
	/// such mappings stay ungrouped.
	/// </summary>
	[System.NonSerialized]
	public ModManager.ModEntry modContext;

	//ingame
	public void OnEnable()
	{

		// Going through registerKeyMapping means a default entry that repeats an identifier
		// replaces the earlier one.
		foreach(KeyMapping m in defaultKeyMappings)
		{
			registerKeyMapping(m);
		}

		foreach(KeyGroup g in defaultKeyGroups)
		{
			registerKeyGroup(g);
		}
	}

	//ingame
	/// <summary>
	/// Register a new binding, also; unregister old one and equip parentless with default group
	/// </summary>
	public void registerKeyMapping(KeyMapping keyMapping)
	{
		// Replacing by identifier keeps one mapping per identifier in both collections.
		if (keyIdentifierKeyMappingAssoc.ContainsKey(keyMapping.keyIdentifier))
		{
			unregisterKeyMapping(keyMapping.keyIdentifier);
		}

		keyIdentifierKeyMappingAssoc[keyMapping.keyIdentifier] = keyMapping;
		registeredKeyMappings.Add(keyMapping);

		// Each such call registers a fresh group under the mod's identifier, which replaces any
		// group already registered under it. Writing the identifier back makes a later
		// re-registration of this mapping skip this step.
		if (string.IsNullOrEmpty(keyMapping.keyGroupIdentifier) && modContext != null)
		{
			//so when user parses his binding, its grouped in his context
			//didnt wanna implement any temporary key solution..
			KeyGroup group = new KeyGroup(modContext.mod.getIdentifier());
			group.keyGroupName = modContext.mod.getName();

			registerKeyGroup(group);
			keyMapping.keyGroupIdentifier = group.keyGroupIdentifier;
		}
	}

	//ingame
	private void unregisterKeyMapping(string keyIdentifier)
	{
		// The indexer throws for an absent identifier, so callers must check first, as
		// registerKeyMapping does.
		unregisterKeyMapping(keyIdentifierKeyMappingAssoc[keyIdentifier]);
	}

	//ingame
	public void unregisterKeyMapping(KeyMapping keyMapping)
	{
		// The dictionary entry is removed only when this exact instance was in the list, so a
		// different object with the same identifier changes nothing.
		if (registeredKeyMappings.Remove(keyMapping))
		{
			keyIdentifierKeyMappingAssoc.Remove(keyMapping.keyIdentifier);
		}
	}

	//ingame
	public IList<KeyMapping> getRegisteredKeyMappings()
	{
		// Read-only wrapper over the live list: callers see later registrations but cannot modify
		// it.
		return registeredKeyMappings.AsReadOnly();
	}

	//ingame
	public void registerKeyGroup(KeyGroup keyGroup)
	{
		if (keyGroupIdentifierKeyGroupAssoc.ContainsKey(keyGroup.keyGroupIdentifier))
		{
			unregisterKeyGroup(keyGroup.keyGroupIdentifier);
		}

		keyGroupIdentifierKeyGroupAssoc[keyGroup.keyGroupIdentifier] = keyGroup;
		registeredKeyGroups.Add(keyGroup);
	}


	//ingame
	private void unregisterKeyGroup(string keyGroupIdentifier)
	{
		unregisterKeyGroup(keyGroupIdentifierKeyGroupAssoc[keyGroupIdentifier]);
	}

	//ingame
	public void unregisterKeyGroup(KeyGroup keyGroup)
	{
		if (registeredKeyGroups.Remove(keyGroup))
		{
			keyGroupIdentifierKeyGroupAssoc.Remove(keyGroup.keyGroupIdentifier);
		}
	}

	public IList<KeyGroup> getKeyGroups()
	{
		return registeredKeyGroups.AsReadOnly();
	}

	//ingame
	public KeyMapping getKeyMapping(string keyIdentifier)
	{
		if(keyIdentifierKeyMappingAssoc.ContainsKey(keyIdentifier))
		{
			return keyIdentifierKeyMappingAssoc[keyIdentifier];
		}

		return null;
	}

	//ingame
	public static KeyCode getMappedKeyCode(string keyIdentifier)
	{
		// Returns the player's current binding as stored by Settings, not the mapping's default.
		return Settings.Instance.getKeyMapping(keyIdentifier);
	}

	private static KeyCode getFixedKeyCode(string keyIdentifier)
	{
		// An unknown identifier yields KeyCode.None as the second key to test.
		if(Instance.keyIdentifierKeyMappingAssoc.TryGetValue(keyIdentifier, out KeyMapping km))
		{
			return km.fixedKeyCode;
		}

		return KeyCode.None;
	}

	public static string getKeyCodeName(string keyIdentifier)
	{
		return getKeyCodeName(getMappedKeyCode(keyIdentifier));
	}

	public static string getKeyGroupName(string keyGoupIdentifier)
	{
		// Returns the translated group name, or null for an unknown identifier.
		if(Instance.keyGroupIdentifierKeyGroupAssoc.TryGetValue(keyGoupIdentifier, out KeyGroup kg))
		{
			return I18N.GetString(kg.keyGroupName);
		}
		return null;
	}

	public static string getKeyCodeName(KeyCode keyCode)
	{
		// Five keys get fixed translated names; any other key's enum name is split into words
		// without translation.
		switch (keyCode)
		{
			case KeyCode.Mouse0:
				return I18N.GetString("Left Mouse");
			case KeyCode.Mouse1:
				return I18N.GetString("Right Mouse");
			case KeyCode.Mouse2:
				return I18N.GetString("Middle Mouse");
			case KeyCode.LeftControl:
				return I18N.GetString("Left Control");
			case KeyCode.RightControl:
				return I18N.GetString("Right Control");
		}

		string readable = keyCode.ToString();

		// The first pass splits a capital run before a capitalised word, so "ABc" becomes "A Bc".
		// The second inserts a space after a lowercase letter followed by a non-lowercase
		// character, so "LeftShift" becomes "Left Shift" and "Alpha1" becomes "Alpha 1".
		return Regex.Replace(Regex.Replace(readable, @"(\P{Ll})(\P{Ll}\p{Ll})", "$1 $2"), @"(\p{Ll})(\P{Ll})", "$1 $2");
	}

	public static bool getKey(string keyIdentifier)
	{
		return Input.GetKey(getMappedKeyCode(keyIdentifier)) || Input.GetKey(getFixedKeyCode(keyIdentifier));
	}

	//added for convenience
	public static bool getKey(params string[] keyIdentifier)
	{
		// Returns true as soon as any listed action is held; an empty list gives false.
		for (int i = 0; i < keyIdentifier.Length; i++)
		{
			if(Input.GetKey(getMappedKeyCode(keyIdentifier[i])) || Input.GetKey(getFixedKeyCode(keyIdentifier[i]))) return true;
		}

		return false;
	}

	public static bool getKeyDown(string keyIdentifier)
	{
		return Input.GetKeyDown(getMappedKeyCode(keyIdentifier)) || Input.GetKeyDown(getFixedKeyCode(keyIdentifier));
	}

	public static bool getKeyDown(params string[] keyIdentifier)
	{
		for (int i = 0; i < keyIdentifier.Length; i++)
		{
			if(Input.GetKeyDown(getMappedKeyCode(keyIdentifier[i])) || Input.GetKeyDown(getFixedKeyCode(keyIdentifier[i]))) return true;
		}

		return false;
	}

	public static bool getKeyUp(string keyIdentifier)
	{
		return Input.GetKeyUp(getMappedKeyCode(keyIdentifier)) || Input.GetKeyUp(getFixedKeyCode(keyIdentifier));
	}

	public static bool getKeyUp(params string[] keyIdentifier)
	{
		for (int i = 0; i < keyIdentifier.Length; i++)
		{
			if(Input.GetKeyUp(getMappedKeyCode(keyIdentifier[i])) || Input.GetKeyUp(getFixedKeyCode(keyIdentifier[i]))) return true;
		}

		return false;
	}

	public static int getAxisRaw(string negativeAxisKeyIdentifier, string positiveAxisKeyIdentifier)
	{
		// Gives -1, 0 or 1, and holding both keys cancels out to 0.
		int axis = 0;
		if (getKey(negativeAxisKeyIdentifier))
		{
			axis--;
		}
		if (getKey(positiveAxisKeyIdentifier))
		{
			axis++;
		}
		return axis;
	}

	//editor
	public IEnumerable<object> extractString()
	{
		// Yields two strings per default mapping, then one per default group; mappings registered
		// at runtime are not included.
		foreach (KeyMapping keyMapping in defaultKeyMappings)
		{
			yield return keyMapping.keyName;
			yield return keyMapping.keyDescription;
		}

		foreach(KeyGroup keyGroup in defaultKeyGroups)
		{
			yield return keyGroup.keyGroupName;
		}
		
	}
}

/// <summary>
/// Serializable description of one action: display texts, identifier, optional group identifier,
/// default key, and a fixed key that InputManager checks alongside the player's binding.
/// </summary>
[System.Serializable]
public class KeyMapping
{
	public string keyName;
	[Multiline] public string keyDescription;
	public string keyIdentifier;
	public string keyGroupIdentifier;
	public KeyCode defaultKeyCode;
	public KeyCode fixedKeyCode;
	public bool canRebind = true;

	/// <summary>
	/// Leaves name, description and group null; a null or empty group lets registerKeyMapping
	/// assign the mod's group.
	/// </summary>
	public KeyMapping(string keyIdentifier, KeyCode defaultKeyCode, KeyCode fixedKeyCode)
	{
		this.keyIdentifier = keyIdentifier;
		this.defaultKeyCode = defaultKeyCode;
		this.fixedKeyCode = fixedKeyCode;
	}
}

/// <summary>
/// Named group for mappings; the name goes through I18N.GetString when it is looked up.
/// </summary>
[System.Serializable]
public class KeyGroup
{
	public string keyGroupName;
	public string keyGroupIdentifier;

	public KeyGroup(string keyGroupIdentifier)
	{
		this.keyGroupIdentifier = keyGroupIdentifier;
	}
}
