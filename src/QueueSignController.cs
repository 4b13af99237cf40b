/*
 * Keeps a queue sign's text and color matched to one attraction. setAttraction moves the name,
 * state and condition event subscriptions from the previous attraction to the new one, and each of
 * these events triggers updateSignText. OnDestroy unsubscribes the same three handlers. Queue
 * calls setIsDefaultSign once, when it adds this component.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class QueueSignController : MonoBehaviour
{
    private PathTextSign pathTextSign;

    private Attraction attraction;

    void Awake()
    {
        // Takes the text sign from this object or its children and locks the text so the player
        // cannot edit it.
        pathTextSign = GetComponentInChildren<PathTextSign>();
        pathTextSign.canChangeText = false;
    }

    void Start()
    {
        this.updateSignText();
    }

    void OnDestroy()
    {
        attraction.OnCustomizedNameChanged -= updateSignText;
        attraction.OnStateChanged.mainThreadEvent -= onAttractionStateChanged;
        attraction.OnConditionChanged.mainThreadEvent -= updateSignText;
    }

    /// <summary>
    /// Default signs stop drawing their own colors, which lets Queue copy the path's colors onto
    /// them.
    /// </summary>
    public void setIsDefaultSign(bool isDefaultSign)
    {
        if (isDefaultSign)
        {
            CustomColors pathColors = pathTextSign.GetComponent<CustomColors>();
            if (pathColors != null)
            {
                pathColors.canDrawColor = false;
            }
        }
    }

    public void setAttraction(Attraction attraction)
    {
        if (this.attraction != null)
        {
            this.attraction.OnCustomizedNameChanged -= updateSignText;
            this.attraction.OnStateChanged.mainThreadEvent -= onAttractionStateChanged;
            this.attraction.OnConditionChanged.mainThreadEvent -= updateSignText;
        }

        this.attraction = attraction;

        attraction.OnCustomizedNameChanged += updateSignText;
        attraction.OnStateChanged.mainThreadEvent += onAttractionStateChanged;
        attraction.OnConditionChanged.mainThreadEvent += updateSignText;
    }

    private void onAttractionStateChanged(Attraction.State previousState)
    {
        this.updateSignText();
    }

    /// <summary>
    /// Checked in order: broken shows red-status "Broken", testing and closed follow, and otherwise
    /// the attraction's custom name is shown in white.
    /// </summary>
    private void updateSignText()
    {
        if (attraction == null)
        {
            return;
        }
        if (attraction.isBroken())
        {
            pathTextSign.setTextColor(UIAssetManager.Instance.colorStatusBad);
            pathTextSign.setText(I18N.GetString("Broken"));
        }
        else if (attraction.state == Attraction.State.TESTING)
        {
            pathTextSign.setTextColor(UIAssetManager.Instance.colorStatusAttention);
            pathTextSign.setText(I18N.GetString("Testing"));
        }
        else if (attraction.state == Attraction.State.CLOSED)
        {
            pathTextSign.setTextColor(UIAssetManager.Instance.colorStatusBad);
            pathTextSign.setText(I18N.GetString("Closed"));
        }
        else
        {
            pathTextSign.setText(attraction.getCustomizedName());
            pathTextSign.setTextColor(Color.white);
        }
    }
}
