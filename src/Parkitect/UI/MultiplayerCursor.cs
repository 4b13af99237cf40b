using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using TMPro;

namespace Parkitect.UI {

/// <summary>
/// Mouse cursor of another client.
/// </summary>
public class MultiplayerCursor : MonoBehaviour
{
    
    private MultiplayerCursorAttachment attachedObject;

    private bool hasAttachedCurrentObject;
    private bool currentlyAttachedObjectWasVisibleYet;

    [SerializeField]
    private CanvasGroup canvasGroup;

    [SerializeField]
    private RawImage cursor;
    [SerializeField]
    private TMP_Text nameText;

    private Coroutine showHideCoroutine;
    private bool isBeingHidden;
    private bool isBeingShown;
    private bool isHidden;
    private bool triggeredHide;
    private bool triggeredHideInstant;

    /// <summary>
    /// World object of this cursor. Contains cursor position without the UI overlay. Is rotated
    /// similar to the cursor, though.
    /// </summary>
    public GameObject worldObject { get; private set; }

    /// <summary>
    /// Color of this cursor (cursor texture, nameplate text).
    /// </summary>
    public Color color { get; private set; }

    /// <summary>
    /// Un-projected world position of this cursor.
    /// </summary>
    public Vector3 worldPosition { get; private set; }

    /// <summary>
    /// The world rotation of this cursor in order to align the object to the terrain heightmap
    /// without UI scaling or offset.
    /// </summary>
    public Quaternion worldRotation { get; private set; }

    /// <summary>
    /// The rect transform of the UI element for this cursor.
    /// </summary>
    protected new RectTransform rectTransform { get; private set; }

    /// <summary>
    /// Is called wen the MultiplayerCursor instance is created.
    /// Moves the cursor UI to the overlay and creates the world object.
    /// </summary>
    protected virtual void Awake()
    {
        this.rectTransform = GetComponent<RectTransform>();

        // move this to the root multiplayer cursor overlay
        this.rectTransform.SetParent(UIWorldOverlayController.Instance.rectTransform, false);

        // Create cursor world position for this instance
        this.worldObject = new GameObject("MultiplayerCursorWorldObject");
    }

    /// <summary>
    /// Is called when the MultiplayerCursor instance is destroyed.
    /// Destroys its UI overlay element and its world object.
    /// </summary>
    private void OnDestroy()
    {
        if (attachedObject != null)
        {
            // Lets the attachment run onDetach before the world object it follows is destroyed.
            detachObject();
        }

        Object.Destroy(rectTransform.gameObject);
        Object.Destroy(this.worldObject);
    }


    /// <summary>
    /// Is called each frame.
    /// Responsible for updating position/rotation of this cursor.
    /// </summary>
    protected virtual void LateUpdate()
    {
        this.updatePosition();

        // A pending hide waits until the show animation finishes, avoiding alpha jumping between
        // the two.
        if (triggeredHide && !isBeingShown)
        {
            // Avoid rapid alpha transition by directly setting instances
            triggeredHide = false;
            if (showHideCoroutine != null) StopCoroutine(showHideCoroutine);
            isBeingShown = false;

            if (triggeredHideInstant)
            {
                triggeredHideInstant = false;
                isHidden = true;
                isBeingHidden = false;
                // An instant hide deactivates right away with no fade.
                gameObject.SetActive(false);
            }
            else
            {
                isBeingHidden = true;
                showHideCoroutine = StartCoroutine(animateHide());
            }
            
        }
    }

    /// <summary>
    /// Updates the cursor position in case the client moved the cursor or changed/scaled the view.
    /// </summary>
    private void updatePosition()
    {
        Camera cam = Camera.main;
        // With no main camera the cursor keeps its last screen position and attachments are not
        // updated.
        if (cam == null)
        {
            return;
        }

        // Update position/rotation to network position
        Vector3 newPos = cam.WorldToScreenPoint(this.worldPosition);

        // Scale down the depth value.
        newPos.z /= 100f;
        this.rectTransform.position = newPos;

        // Update the attached object, if there is one.
        if (attachedObject != null)
        {
            // Notify the object once it is on screen for the first time.
            if (!currentlyAttachedObjectWasVisibleYet  && newPos.x >= 0 && newPos.x <= Screen.width && newPos.y >= 0 && newPos.y <= Screen.height)
            {
                currentlyAttachedObjectWasVisibleYet = true;
                attachedObject.onFirstBecameVisible(this);
            }

            // Update attachment position / rotation
            attachedObject.update(this);

            // If the object is already visible, then use animated rotation to rotate the object to it's rotation.
            if (currentlyAttachedObjectWasVisibleYet)
            {
                // Once visible, rotation eases toward the network rotation at a rate of 15 per
                // second, scaled by frame time.
                worldObject.transform.rotation = Quaternion.Slerp(worldObject.transform.rotation, this.worldRotation, Time.unscaledDeltaTime * 15f);
            }
        }

    }

    /// <summary>
    /// Sets the position of the world object
    /// </summary>
    /// <param name="worldPosition">the position</param>
    public void setPosition(Vector3 worldPosition)
    {
        this.worldPosition = worldPosition;
        this.worldObject.transform.position = worldPosition;
    }

    /// <summary>
    /// Sets the rotation of the world object
    /// </summary>
    /// <param name="worldRotation">the rotation</param>
    public void setRotation(Quaternion worldRotation)
    {
        this.worldRotation = worldRotation;
        // Before first visibility the rotation is applied at once so the object does not turn in
        // from a stale angle.
        if(!currentlyAttachedObjectWasVisibleYet)
            worldObject.transform.rotation = worldRotation;
    }


    /// <summary>
    /// Sets the color of this cursor.
    /// </summary>
    public void setColor(Color color)
    {
        this.color = color;
        this.cursor.color = color;
        this.nameText.color = color;
    }


    /// <summary>
    /// Sets the name of this cursor.
    /// </summary>
    public void setName(string name)
    {
        this.nameText.text = name;
    }

    /// <summary>
    /// Sets the texture of this cursor. Uses the multiplayer game mode's cursor type configurations.
    /// </summary>
    public void setCursor(CursorType cursorType)
    {
        CursorTypeConfiguration configuration = ScriptableSingleton<CursorManager>.Instance.getCursorTypeConfiguration(cursorType);
        if (configuration != null)
        {
            this.cursor.texture = configuration.texture;
        }
    }

    /// <summary>
    /// Attaches an object to this cursor which will then position and rotate it to the depth coordinates of the cursor.
    /// </summary>
    /// <param name="attachment">the attachment</param>
    public void attachObject(MultiplayerCursorAttachment attachment)
    {
        if (attachedObject != null)
        {
            detachObject();
        }
        attachedObject = attachment;
        // The new attachment gets onAttach only on the next show, not here.
        hasAttachedCurrentObject = false;
        currentlyAttachedObjectWasVisibleYet = false;
    }

    /// <summary>
    /// Detaches an object previously attacheds
    /// </summary>
    public void detachObject()
    {
        if (attachedObject != null)
        {
            attachedObject.onDetach(this);
            attachedObject = null;
            hasAttachedCurrentObject = false;
            currentlyAttachedObjectWasVisibleYet = false;
        }
    }
    
    public MultiplayerCursorAttachment getAttachedObject()
    {
        return attachedObject;
    }

    /// <summary>
    /// Shows this cursor if it wasn't visible. Otherwise just configures it.
    /// This should be invoked when the state from the other client changes or a
    /// cursor type/name/color change does occur.
    /// </summary>
    public void show()
    {
        // Returns when the cursor is shown or showing and not being or about to be hidden; a show
        // during a hide cancels that hide.
        if (!isBeingHidden && !triggeredHide && (isBeingShown || !isHidden))
        {
            return;
        }

        gameObject.SetActive(true);
        worldObject.SetActive(true);
        // onAttach runs at most once per attachment, on the first show after attaching.
        if (!hasAttachedCurrentObject && attachedObject != null)
        {
            hasAttachedCurrentObject = true;
            attachedObject.onAttach(this);
        }
        updatePosition();

        isHidden = false;
        isBeingShown = true;
        isBeingHidden = false;
        // Drops any pending hide so LateUpdate does not hide the cursor just shown.
        triggeredHide = false;
        if (showHideCoroutine != null) StopCoroutine(showHideCoroutine);
        showHideCoroutine = StartCoroutine(animateShow());
    }

    /// <summary>
    /// Hides the UI representation of this cursor if it isn't hidden.
    /// </summary>
    public void hide(bool instant = false)
    {
        // A hide already triggered but not yet started is not blocked here, so calling again only
        // updates the instant flag.
        if (isHidden || isBeingHidden)
        {
            return;
        }

        // Also hide world object so that attachments are waiting again.
        worldObject.SetActive(false);

        triggeredHide = true;
        triggeredHideInstant = instant;
    }

    private System.Collections.IEnumerator animateShow()
    {
        float t = 0f;
        while (t < 1f)
        {
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 4f);
            // Lerping from the current alpha with a growing t ramps quickly, and ends at exactly 1
            // when t is 1, in about a quarter second.
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 1, t);
            yield return null;
        }

        isBeingShown = false;
    }

    private System.Collections.IEnumerator animateHide()
    {
        // A quarter-second delay before fading, then about one second of fade.
        yield return new WaitForSecondsRealtime(0.25f);
        
        float t = 0f;
        while (t < 1f)
        {
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime);
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 0, t);
            yield return null;
        }
        
        isHidden = true;
        isBeingHidden = false;
        gameObject.SetActive(false);
    }

    public bool isShown()
    {
        return !isHidden;
    }
}}
