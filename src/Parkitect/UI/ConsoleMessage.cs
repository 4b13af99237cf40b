using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Parkitect.UI;

namespace Parkitect.UI {

/// <summary>
/// Single server/client chat message.
/// </summary>
public class ConsoleMessage : MonoBehaviour
{
    public new RectTransform rectTransform { get; private set; }
    [SerializeField]
    private Image background;

    public TMPro.TextMeshProUGUI text;
    private CanvasGroup canvasGroup;

    /// <summary>
    /// The height that this message box should span.
    /// </summary>
    public float messageHeight { get; private set; }

    /// <summary>
    /// The remaining age before this message fades away.
    /// </summary>
    private float remainingAge = 20.0f;

    /// <summary>
    /// Flags whether this message has faded away already.
    /// </summary>
    private bool isFaded => remainingAge <= 0;

    // The coroutine created to fade away this message, stored here for coroutine repetition.
    private Coroutine fadeCoroutine;

    /// <summary>
    /// Is called when this component is instantiated.
    /// </summary>
    void Awake()
    {
        this.rectTransform = GetComponent<RectTransform>();
        this.canvasGroup = GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// Is called one time before the first update.
    /// Stores information about the height which is used in the coroutines.
    /// Also invokes the spawn animation.
    /// </summary>
    void Start()
    {
        // The height is read in Start, after the console has rebuilt the layout, and the spawn
        // animation grows preferredHeight from 0 up to it.
        this.messageHeight = rectTransform.rect.height;
        StartCoroutine(animateSpawn());
    }

    /// <summary>
    /// Is invoked when the user opens or closes the chat.
    /// </summary>
    public void onChatOpened(bool open)
    {
        if (open) // Set opaque
        {
            // Stop the fade coroutine if there is one
            if (fadeCoroutine != null)
            {
                // Opening the chat freezes the countdown; remainingAge keeps its value, so a later
                // close resumes where it stopped.
                StopCoroutine(fadeCoroutine);
                fadeCoroutine = null;
            }

            // Disable background if it was enabled
            background.enabled = false;

            // Check if this chat fade amount is already 0
            if (isFaded)
            {
                // Set alpha immediately
                this.canvasGroup.alpha = 1;
            }
        }
        else // Fade away
        {
            // Enable background if it was disabled
            if (isFaded == false)
            {
                // Make background visible
                background.enabled = true;
                // Guards against two fade coroutines counting the same age down twice as fast.
                if (fadeCoroutine == null)
                {
                    // Start the fade
                    fadeCoroutine = StartCoroutine(animateFade());
                }
            }
            else
            {
                // Hide the message entirely
                this.canvasGroup.alpha = 0;
            }
        }
    }

    /// <summary>
    /// Coroutine that creates a simple spawn animation configured from this message's height and the time fraction.
    /// </summary>
    private IEnumerator animateSpawn()
    {
        LayoutElement layoutElement = GetComponent<LayoutElement>();
        float t = 0f;
        while (t < 1f)
        {
            // Speed 2 means the spawn takes half a second; squaring t for the text makes it appear
            // later than the box.
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 2f);
            layoutElement.preferredHeight = Mathfx.Sinerp(0f, messageHeight, t);
            this.canvasGroup.alpha = Mathfx.Sinerp(0f, 1f, t);
            text.alpha = Mathfx.Coserp(0f, 1f, t * t);
            yield return null;
        }
    }


    /// <summary>
    /// Coroutine that creates a simple fade animation configured from this message's time fraction.
    /// </summary>
    private IEnumerator animateFade()
    {
        // Apply remaining age of this message
        while (remainingAge > 0)
        {
            // Unscaled time so pausing the game does not stop messages expiring.
            remainingAge -= Time.unscaledDeltaTime;
            yield return null;
        }

        // Perform the fade
        float t = 0f;
        while (t < 1f)
        {
            // remainingAge has reached zero here, so isFaded is true even while this half-second
            // fade still runs.
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 2f);
            this.canvasGroup.alpha = Mathfx.Coserp(1f, 0f, t);
            yield return null;
        }
    }

}}
