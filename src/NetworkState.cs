/*
 * Holds one player's multiplayer state: identity, display name and color, tick counters, desync
 * and join flags, cursor data, cursor ping markers and round-trip time. setPlayerName cleans the
 * name, seeds a random generator with the name's hash code to pick a color, and updates the cursor
 * if onStartPlaying has already created it. Cursor pings are kept oldest first and trimmed to a
 * fixed cap. setRTT stores the value and raises OnRTTChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Parkitect.UI;
using Color = UnityEngine.Color;
using Random = System.Random;

[Serializable]
public class NetworkState
{
    public delegate void OnRTTChangedHandler();
    
    public AbstractNetworkClient.INetworkPlayer player;

	public byte playerID;
	public string playerName { get; private set; }
	public Color color { get; private set; }
	public string formattedPlayerName { get; private set; }
    public int networkTickCount;

    public RuntimePlatform runtimePlatform;

    public string playerIdentifierHash;

    public bool desynced;
    public int desyncedAtNetworkTickCount;

    public CursorData cursorData { get; private set; }
    public int visibilityGridTickCount = -1;
    public bool isConnected = true;
    private int rtt;
    private const int maxActiveCursorPings = 5;

    /// <summary>
    /// Ordered oldest first, so First is always the next ping to evict once the count passes
    /// maxActiveCursorPings.
    /// </summary>
    private LinkedList<MultiplayerCursorPing> cursorPings = new LinkedList<MultiplayerCursorPing>();

    public event OnRTTChangedHandler OnRTTChanged;

    public bool isReady;

    //these 3 are seperate to support the player excluding himself once it's fully joined.
    public bool isJoined;
    public bool isFullyJoined;
    public bool isHost;

	public void Initialize() {}

    public void onStartPlaying() {
        this.cursorData = new CursorData(this);
        cursorData.Initialize();
    }

    public void setPlayerName(string newPlayerName)
    {
        playerName = newPlayerName.Trim();
        int closingTagIndex;
        while ((closingTagIndex = playerName.IndexOf("</noparse>", StringComparison.OrdinalIgnoreCase)) >= 0) {
            playerName = playerName.Remove(closingTagIndex, "</noparse>".Length);
        }
        // A name that is blank or becomes empty after trimming and tag removal, such as "  " or
        // "</NOPARSE>", falls back to "Anonymous".
        if (string.IsNullOrEmpty(playerName)) {
            playerName = "Anonymous";
        }

        Random random = new Random(playerName.GetHashCode());
        // Hue spans the full range, saturation 0.5 to 1 and value 0.9 to 1, which keeps cursor
        // colors fairly saturated and bright.
        color = Color.HSVToRGB(random.NextFloat(0f, 1f), random.NextFloat(0.5f, 1f), random.NextFloat(0.9f, 1f));
        formattedPlayerName = "<color=#" + ColorUtility.ToHtmlStringRGB(color) + "><noparse>" + playerName + "</noparse>" + "</color>";

        // cursorData is null until onStartPlaying runs, so a name set before that only updates the
        // stored fields.
        this.cursorData?.cursor.setColor(this.color);
        this.cursorData?.cursor.setName(playerName);
    }

    public void updateCursorPosition(Vector3 worldPosition) {
        // Needs onStartPlaying first; unlike the name and update paths, there is no null check
        // here.
        this.cursorData.add(worldPosition);
    }

    public void addCursorPing(Vector3 worldPosition) {
        MultiplayerCursorPing cursorPing = UnityEngine.Object.Instantiate<MultiplayerCursorPing>(ScriptableSingleton<UIAssetManager>.Instance.MultiplayerCursorPingGO);
        cursorPing.setNetworkState(this);
        cursorPing.setWorldPosition(worldPosition);
        
        cursorPings.AddLast(cursorPing);
        // Adding a sixth ping removes the first one and fades it out, leaving five.
        while(cursorPings.Count > NetworkState.maxActiveCursorPings) {
            MultiplayerCursorPing oldestCursorPing = cursorPings.First.Value;
            this.removeCursorPing(oldestCursorPing);
        }
    }

    public void removeCursorPing(MultiplayerCursorPing multiplayerCursorPing) {
        // Fades out only if the ping was still listed, so a ping that was already evicted is not
        // faded a second time.
        if(cursorPings.Remove(multiplayerCursorPing)) {
            multiplayerCursorPing.animateFadeOut();
        }
    }

    public void updateCursor() {
        this.cursorData?.update();
    }

	public void setRTT(int rtt) {
		this.rtt = rtt;
		this.OnRTTChanged?.Invoke();
	}

    public int getRTT()
    {
        return rtt;
    }
}
