/*
 * Shows the height of a point being dragged, usually a build position, that follows attachedTo
 * when it is set. Each frame it finds the terrain point under that position, and once the point is
 * far enough from the ground it shows a projected dot, a vertical line to the terrain, a
 * world-space height label and an optional tile marker. It plays a tick sound whenever the height,
 * rounded to heightChangeDelta, moves up or down.
 */
using Parkitect.UI;
using TMPro;
using UnityEngine;

public class BuilderHeightMarker : MonoBehaviour {
    public GameObject markerSquare;

    public CaldavoEvent tickAddSound;
    public CaldavoEvent tickSubtractSound;
    /// <summary>
    /// Height step used both for rounding the shown height and, at half its value, as the distance
    /// from the terrain at which the markers appear.
    /// </summary>
    public float heightChangeDelta;

    public bool showHeightPlane;
    public bool alwaysShowHeight;

    public bool showHeightLine = true;
    public bool showWorldSpaceText = true;

    public Transform attachedTo {
        private get; set;
    }

    private Projector dotProjector;

    private UIWorldSpaceText worldSpaceText;

    private HeightLineDrawer heightLineDrawer;

    private float previousHeight;

    private void Awake() {
        dotProjector = GetComponentInChildren<Projector>();
        dotProjector.farClipPlane = 17f;
        // Setting the near plane to minus the far plane makes the projector reach 17 units above
        // and below the marker, so the dot lands on terrain both below and above.
        dotProjector.nearClipPlane = -dotProjector.farClipPlane;
        dotProjector.enabled = false;

        // The label is not parented to this object, so OnDestroy has to destroy it explicitly; the
        // line drawer below is parented and goes with this object.
        worldSpaceText = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.uiWorldSpaceTextGO);
        worldSpaceText.text.color = Color.white;
        worldSpaceText.gameObject.SetActive(false);

        heightLineDrawer = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.heightLineDrawerGO);
        heightLineDrawer.transform.parent = transform;
        heightLineDrawer.gameObject.SetActive(false);

        markerSquare.gameObject.SetActive(false);
    }
    
    private void OnDisable() {
        if (GameController.Instance.isQuittingGame) return;

        worldSpaceText.gameObject.SetActive(false);
    }

    private void Update() {
        if (attachedTo != null) {
            transform.position = attachedTo.position;
        }

        LandPatch terrain = GameController.Instance.park.getTerrain(transform.position);

        var terrainPos = transform.position;
        if (terrain != null) {
            // With no terrain patch at this position, terrainPos stays the marker's own position,
            // the distance is 0, and the markers show only when alwaysShowHeight is set.
            terrainPos = terrain.getPoint(transform.position);
        }

        float diffToTerrain = (transform.position-terrainPos).magnitude; 
        // Example: with heightChangeDelta 0.25 the markers appear once the point is at least 0.125
        // units from the terrain point.
        var showStuff = alwaysShowHeight || diffToTerrain >= heightChangeDelta / 2;

        dotProjector.enabled = showHeightLine && showStuff;
        worldSpaceText.gameObject.SetActive(showStuff && showWorldSpaceText);
        heightLineDrawer.gameObject.SetActive(showHeightLine && showStuff);
        markerSquare.gameObject.SetActive(showHeightPlane && showStuff);

        float currentHeight = MathUtility.roundToNearest(transform.position.y, heightChangeDelta);

        // previousHeight starts at 0, so the first frame ticks unless the rounded height is 0.
        if (currentHeight != this.previousHeight) {
            if (currentHeight > this.previousHeight) {
                tickAddSound.play2D();
            } else {
                tickSubtractSound.play2D();
            }
        }

        if (showStuff) {
            if (showWorldSpaceText) {
                // Format "0.###" prints up to three decimals without trailing zeros, for example
                // 1.25 gives "1.25" and 2 gives "2".
                worldSpaceText.text.text = currentHeight.ToString("0.###");
                worldSpaceText.rectTransform.position = terrainPos;
                worldSpaceText.rectTransform.ForceUpdateRectTransforms();
            }

            if (showHeightLine) {
                // The sign flips the direction so the line runs down to the terrain when the point
                // is above it and up to the terrain when the point is below it, for example when
                // underground.
                heightLineDrawer.setPoints(transform.position, transform.position + Vector3.down * diffToTerrain * Mathf.Sign(transform.position.y - terrainPos.y));
            }

            if (showHeightPlane) {
                markerSquare.transform.position = transform.position.RoundToTileAtGivenHeight() + new Vector3(0.5f, 0, 0.5f);
            }
        }
        
        this.previousHeight = currentHeight;
    }

    private void OnDestroy() {
        if (GameController.Instance.isQuittingGame) return;

        Destroy(worldSpaceText.gameObject);
    }
}
