using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
/// <summary>
/// Short-lived hint bubble that reparents itself under the window root, grows open, and shrinks
/// away then destroys itself on an outside click or after showDurationSeconds.
/// </summary>
public class MessageBubble :  MonoBehaviour
{
    private const float showDurationSeconds = 5f;
    public new RectTransform rectTransform { get; private set; }

    [SerializeField]
    private TMPro.TextMeshProUGUI messageText;

    [SerializeField]
    private Image background;

    [SerializeField]
    private RectTransform bubbleContentRectTransform;

    public RectTransform arrow;

    private float openedDuration = 0;
    private bool isClosing = false;

    /// <summary>
    /// Is called when this component is instantiated.
    /// </summary>
    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();

        // move this to the root window container, off-screen
        rectTransform.SetParent(UIWindowsController.Instance.transform, false);
        rectTransform.SetAsLastSibling();
        // Parks the bubble past the bottom-right of the screen so nothing shows at a wrong spot
        // before positionTo runs.
        rectTransform.position = new Vector3(Screen.width+100, Screen.height+100);

        // Scale is driven from the current localScale, so a prefab scale other than one is kept
        // until the open animation snaps it to one.
        StartCoroutine(animateOpen());
    }

    void Update()
    {
        // A click inside the content rect keeps the bubble open; left or right clicks anywhere
        // else close it.
        if ((Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) && 
            !RectTransformUtility.RectangleContainsScreenPoint(bubbleContentRectTransform, Input.mousePosition))
        {
            close();
        }

        // Unscaled time keeps the five-second lifetime running while the game is paused or sped
        // up.
        openedDuration += Time.unscaledDeltaTime;
        if (openedDuration > showDurationSeconds) 
        {
            close();
        }
    }

    public void setText(string message)
    {
        messageText.text = message;
    }

    public void setTextColor(Color color)
    {
        messageText.color = color;
    }

    public void setBackgroundColor(Color color)
    {
        background.color = color;
        arrow.GetComponent<Image>().color = color;
    }

    public void close()
    {
        // Guards against restarting the close animation each frame, since Update keeps calling
        // close after the lifetime has passed.
        if (isClosing)
        {
            return;
        }
        isClosing = true;
        // Stops a still-running open animation so it cannot overwrite the shrinking scale.
        StopAllCoroutines();
        StartCoroutine(animateClose());
    }

    private IEnumerator animateOpen()
    {
        Vector3 scale = rectTransform.localScale;
        float t = 0f;
        while (t < 1f)
        {
            // Speed 6 makes the open take about a sixth of a second; Clamp01 keeps t from
            // overshooting so the loop ends exactly at 1.
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 6f);
            scale.y = Mathfx.Berp(0f, 1f, t);
            rectTransform.localScale = scale;
            yield return null;
        }
        rectTransform.localScale = Vector3.one;
    }

    private IEnumerator animateClose()
    {
        Vector3 scale = rectTransform.localScale;
        float t = 0f;
        while (t < 1f)
        {
            // Speed 20 closes in about 0.05 seconds, collapsing only the y scale.
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 20f);
            scale.y = 1f - t;
            rectTransform.localScale = scale;
            yield return null;
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Position this bubble and correctly set the arrow location to point at the provided rect transform.
    /// </summary>
    public void positionTo(RectTransform positionedToTransform)
    {
        Vector3[] positionedToCorners = new Vector3[4];
        positionedToTransform.GetWorldCorners(positionedToCorners);
        // Corner 0 is bottom-left and corner 2 top-right, so this is the midpoint; e.g. corners
        // (100,50) and (300,90) give (200,70) with a width of 200.
        Vector3 positionedToCenter = positionedToCorners[0] + ((positionedToCorners[2] - positionedToCorners[0]) / 2f);
        float positionedToWidth = positionedToCorners[2].x - positionedToCorners[0].x;
        // Offsets by half the target's width so the bubble starts from the target's right edge
        // rather than its center.
        positionTo(positionedToCenter, ((Vector3.right * positionedToWidth) / 2f));
    }

    /// <summary>
    /// Positions the center of this bubble to the provided world position. Performs checks to
    /// ensure that the bubble is fully visible within the screen.
    /// </summary>
    public void positionTo(Vector3 position)
    {
        positionTo(position, Vector3.right * 20);
    }

    /// <summary>
    /// Similar to other positionTo methods, but offsets everything by a specific amount.
    /// This allows for safer placements, especially on Vector3 which is placed at the center.
    /// If some other part of the Vector3 is intended to be placed somewhere, use an offset to compensate.
    /// This offset is required to compensate for the arrow displacement.
    /// </summary>
    public void positionTo(Vector3 position, Vector3 offset)
    {
        // Rebuild the root layout to ensure that
        // the container has its actual size, which
        // will be used for positioning.
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);

        // Arrow width will be used to position the bubble nicely
        // relative to its target UI element.
        float arrowWidth = bubbleContentRectTransform.rect.width / 2f + this.arrow.rect.width;

        // Move the bubble to the bottom of the input element
        Vector3 bubbleOffset = rectTransform.position - bubbleContentRectTransform.transform.position;
        // bubbleOffset converts from the content's position to the root's, so the content, not the
        // root, lands on the requested point.
        Vector3 newBubblePos = position + bubbleOffset;
        newBubblePos += offset;
        newBubblePos.x += arrowWidth;

        // Update rectTransform and relevant corners
        rectTransform.position = newBubblePos;
        Vector3[] relevantCorners = new Vector3[4];
        bubbleContentRectTransform.GetWorldCorners(relevantCorners);

        // Check if the bubble is offscreen
        if (relevantCorners[2].x > Screen.width)
        {
            // Apply additional displacement for the arrow width flip
            newBubblePos -= offset * 2f;
            // Subtracting twice the offset and arrow width undoes the rightward shift and applies
            // the same amount to the left.
            newBubblePos.x -= arrowWidth * 2f;
            // Update rectTransform and relevant corners
            rectTransform.position = newBubblePos;

            // Flip arrow direction
            Vector3 newScale = arrow.localScale;
            // Mirrors the arrow image; the arrow is assumed to be drawn so that its y axis points
            // sideways.
            newScale.y = -1;
            arrow.localScale = newScale;

            // Set anchor to the right side of the arrow
            Vector2 anchor = arrow.anchorMin;
            anchor.x = 1f;
            arrow.anchorMin = anchor;
            arrow.anchorMax = anchor;

            // Update horizontal (x) anchored position to be on the left side of the arrow
            Vector2 anchorPos = arrow.anchoredPosition;
            // Once flipped, the arrow anchors to the content's right edge with a 5 unit offset.
            anchorPos.x = 5;
            arrow.anchoredPosition = anchorPos;
        }

        // Corners are read again because the flip may have moved the bubble.
        bubbleContentRectTransform.GetWorldCorners(relevantCorners);

        // Check if the bubble is left offscreen
        if (relevantCorners[1].x < 0)
        {
            newBubblePos.x += 0 - relevantCorners[1].x;
        }
        // Check if the bubble is bottom of offscreen
        if (relevantCorners[3].y < 0)
        {
            newBubblePos.y += 0 - relevantCorners[3].y;
        }
        // Check if the bubble is right of offscreen
        if (relevantCorners[3].x > Screen.width)
        {
            newBubblePos.x += Screen.width - relevantCorners[3].x;
        }
        // Check if the bubble is top of offscreen
        if (relevantCorners[1].y > Screen.height)
        {
            newBubblePos.y += Screen.height - relevantCorners[1].y;
        }

        // Update position
        rectTransform.position = newBubblePos;
    }

    /// <summary>
    /// Static method to open a message bubble, setting its text to a given message.
    /// Additional configurations can be done by using the non-static setter methods
    /// on the returned instance.
    /// </summary>
    /// <returns>the instance</returns>
    public static MessageBubble launch(string message)
    {
        // Callers get the bubble back to set colors or reposition it; Awake has already started
        // the open animation here.
        MessageBubble messageBubble = MessageBubble.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.messageBubbleGO);
        messageBubble.setText(message);
        return messageBubble;
    }

    /// <summary>
    /// Static method to open a message bubble, setting its text to a given message.
    /// The positioning is performed instantly so that there is no flickering.
    /// Additional configurations can be done by using the non-static setter methods
    /// on the returned instance.
    /// </summary>
    /// <returns>the instance</returns>
    public static MessageBubble launch(RectTransform attachedTo, string message)
    {
        MessageBubble messageBubble = MessageBubble.launch(message);
        // Positioning right after creation avoids a frame showing the bubble at its off-screen
        // spot.
        messageBubble.positionTo(attachedTo);
        return messageBubble;
    }
}}
