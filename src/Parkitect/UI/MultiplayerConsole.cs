using System;
using System.Collections.Generic;
using System.Security.Policy;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace Parkitect.UI {

/// <summary>
/// Whole chat console for clients and servers.
/// </summary>
public class MultiplayerConsole : MonoBehaviour
{
    /// <summary>
    /// Instance of the chat console.
    /// </summary>
    public static MultiplayerConsole Instance { get; private set; }

    [SerializeField]
    private Image background;

    [SerializeField]
    private ScrollRect scrollView;

    [SerializeField]
    private CanvasGroup scrollBarCanvasGroup;

    [SerializeField]
    private CanvasGroup inputCanvasGroup;

    [SerializeField]
    private TMP_InputField inputField;

    [SerializeField]
    private Button reconnectButton;

    [SerializeField]
    private RectTransform content;

    [SerializeField]
    private ConsoleMessage messageGO;

    /// <summary>
    /// List of all chat messages, only used to fade them away when chat is toggled again.
    /// </summary>
    private List<ConsoleMessage> messages = new List<ConsoleMessage>();

    /// <summary>
    /// The chat's rect transform.
    /// </summary>
    private RectTransform root;

    /// <summary>
    /// Maximized boolean, is true in chat mode and false otherwise.
    /// </summary>
    private bool maximized = false;

    /// <summary>
    /// Minimize frame from the last minimized frame (to avoid jumping to chat maximized state when escaping).
    /// </summary>
    private int minimizeFrame = 0;

    /// <summary>
    /// Is called when the component is instantiated.
    /// Is the Singleton instance for access from other parties, too (e.g. the multiplayer controller component).
    /// </summary>
    private void Awake()
    {
        // Later instances replace the static Instance, and OnDestroy clears it even if another
        // instance has taken over.
        MultiplayerConsole.Instance = this;

        root = GetComponent<RectTransform>();

        inputField.onSubmit.AddListener(sendChatMessage);

        reconnectButton.gameObject.SetActive(false);
        // Starts minimized with no messages, so this only hides the input and scroll bar.
        setMinimized();

        CommandController.Instance.onBeforeChangingGameMode += onBeforeChangingGameMode;
        CommandController.Instance.onGameModeChanged += onGameModeChanged;
    }

    /// <summary>
    /// Is called when the component is destroyed.
    /// Removes the singleton access instance.
    /// </summary>
    private void OnDestroy()
    {
        unregisterMultiplayerEvents();

        CommandController.Instance.onBeforeChangingGameMode -= onBeforeChangingGameMode;
        CommandController.Instance.onGameModeChanged -= onGameModeChanged;

        MultiplayerConsole.Instance = null;
    }

    /// <summary>
    /// Handlers are attached only in multiplayer mode, where multiplayerController is expected to
    /// exist.
    /// </summary>
    private void registerMultiplayerEvents()
    {
        if (CommandController.Instance.isInMultiplayerMode())
        {
            CommandController.Instance.multiplayerController.OnChatMessageReceived += this.addChatMessage;
            CommandController.Instance.multiplayerController.OnSystemMessageReceived += this.addSystemMessage;
            CommandController.Instance.multiplayerController.OnDesynced += this.onDesynced;
        }
    }

    private void unregisterMultiplayerEvents()
    {
        if (CommandController.Instance.isInMultiplayerMode())
        {
            CommandController.Instance.multiplayerController.OnChatMessageReceived -= this.addChatMessage;
            CommandController.Instance.multiplayerController.OnSystemMessageReceived -= this.addSystemMessage;
            CommandController.Instance.multiplayerController.OnDesynced -= this.onDesynced;
        }
    }

    private void Start()
    {
        // Unregistering first keeps a handler from being added twice if the mode was already set
        // up.
        this.unregisterMultiplayerEvents();
        this.registerMultiplayerEvents();
    }

    private void onBeforeChangingGameMode(CommandController.GameMode gameMode)
    {
        // Handlers are removed before the mode changes, while isInMultiplayerMode still reports
        // the old mode, so the old controller is detached.
        this.unregisterMultiplayerEvents();
    }

    private void onGameModeChanged(CommandController.GameMode gameMode)
    {
        this.unregisterMultiplayerEvents();
        this.registerMultiplayerEvents();
    }

    private void setMinimized()
    {
        // Disable background
        background.enabled = false;

        // Disable all scroll bar interactions and make scroll bar hidden
        scrollView.vertical = false;
        scrollBarCanvasGroup.alpha = 0;
        scrollBarCanvasGroup.blocksRaycasts = false;

        // Fade input away and disable interactions
        inputCanvasGroup.alpha = 0;
        inputCanvasGroup.blocksRaycasts = false;

        // Fade away messages
        foreach (ConsoleMessage message in messages)
        {
            message.onChatOpened(false);
        }
        // Cancel minimize on escape, so that this command chain doesn't continue further.
        EscapeHierarchy.Instance.remove(setMinimized);

        // Remember frame that minimized this chat (to avoid jumping to maximized state when escaping).
        this.minimizeFrame = Time.frameCount;

        // Set flag as closed
        this.maximized = false;
    }

    private void setMaximized()
    {
        // Enable background
        background.enabled = true;

        // Enable all scroll bar interactions and make scroll bar visible
        scrollView.vertical = true;
        scrollBarCanvasGroup.alpha = 1;
        scrollBarCanvasGroup.blocksRaycasts = true;

        // Open input fade and enable interactions
        inputCanvasGroup.alpha = 1;
        inputCanvasGroup.blocksRaycasts = true;

        // Show messages
        foreach (ConsoleMessage message in messages)
        {
            message.onChatOpened(true);
        }

        // Clear input or hold it if it was left non-empty
        string input = inputField.text.Trim();
        // Blank input is cleared of whitespace; non-empty input is kept untrimmed for continued
        // typing.
        if (input.Length == 0)
        {
            inputField.text = input;
        }
        inputField.ActivateInputField();

        // Set command for escape (hide)
        EscapeHierarchy.Instance.push(setMinimized);

        // Set flag as opened
        this.maximized = true;
    }

    /// <summary>
    /// Is called one time per frame.
    /// Takes care of chat visibility on hotkey toggle if in MP.
    /// </summary>
    private void Update()
    {
        if (CommandController.Instance.isInMultiplayerMode() && InputManager.getKeyDown("HotkeyChat"))
        {
            // Only call maximize if we weren't already writing before
            if (!UIUtility.isInputFieldFocused() && !this.maximized && minimizeFrame != Time.frameCount)
            {
                setMaximized();
            }
        }
    }

    /// <summary>
    /// Invoked by event when a client receives a message.
    /// </summary>
    /// <param name="playerName">Player name of client/server for this message.</param>
    /// <param name="message">Message.</param>
    private void addChatMessage(string playerName, string message, Color color)
    {
        // noparse keeps player names and messages from injecting rich text tags; margin and pos
        // indent wrapped lines under the name.
        instantiateMessage("<margin-left=5%><pos=-5%><b><color=#" + ColorUtility.ToHtmlStringRGB(color) + ">" +
            "<noparse>" + playerName + "</noparse>:" +
            "</color></b> <noparse>" + message + "</noparse>");
    }

    /// <summary>
    /// Invoked by event when the client receives a system message (e.g. for costs).
    /// </summary>
    /// <param name="message">The message.</param>
    private void addSystemMessage(string message, Color color)
    {
        // System message text is not wrapped in noparse, so its own tags are rendered.
        instantiateMessage("<b><color=#" + ColorUtility.ToHtmlStringRGB(color) + ">" + message + "</color></b>");
    }

    /// <summary>
    /// Is called when the client gets desynced.
    /// </summary>
    private void onDesynced()
    {
        reconnectButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Invoked by the (de)synced reconnect button - starts new connection process.
    /// </summary>
    public void reconnect()
    {
        // The join request is set up from the current region and room before quitting, so the join
        // follows the exit to the map.
        JoinGameRequestWindow.triggerJoinGame(CommandController.Instance.multiplayerController.networkClient.getCurrentRegion().getConnectionString(), CommandController.Instance.multiplayerController.networkClient.getCurrentRoom().getConnectionString());
        GameController.Instance.quitToCampaignMap();
    }

    /// <summary>
    /// Directly instantiates message in chat box.
    /// </summary>
    private void instantiateMessage(string messageContent)
    {
        ConsoleMessage message = Instantiate(messageGO);
        message.rectTransform.SetParent(content, false);

        // Set message text
        message.text.text = messageContent;

        // Play sound for incoming messsages.
        ScriptableSingleton<SoundAssetManager>.Instance.uiMultiplayerMessage.play2D();

        // Rebuild layout before getting the message's height
        LayoutRebuilder.ForceRebuildLayoutImmediate(this.root);

        // Apply chat state to message
        message.onChatOpened(this.maximized);

        // Store message to list so that they can be fated away properly
        messages.Add(message);
    }

    /// <summary>
    /// Invoked when a client submits or cancels the chat input.
    /// </summary>
    /// <param name="message">Message.</param>
    private void sendChatMessage(string message)
    {
        // Avoid sending when canceling
        if (inputField.wasCanceled)
        {
            return;
        }

        // Avoid accidental sending when holding right shift or left shift (which means start new line)
        if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
        {
            // Shift+Enter keeps the field focused instead of sending or closing the chat.
            inputField.ActivateInputField();
            return;
        }

        // Sanitize chat message
        message = TextUtility.sanitizeChatInput(message);
        // Input that is empty after sanitizing is not sent and the text stays in the field.
        if (message.Length > 0)
        {
            // Send message to server via ChatCommand and then clear the input field
            CommandController.Instance.addCommand(new ChatCommand(message));
            inputField.text = string.Empty;
        }

        // The chat minimizes after every submit that is not held by shift.
        setMinimized();
    }

}}
