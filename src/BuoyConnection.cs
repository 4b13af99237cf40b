/*
 * Draws a sagging rope between two buoys' hooks with a LineRenderer. setBuoys sizes the point
 * array from the horizontal hook distance and draws once; LateUpdate then redraws every frame
 * while enabled, resizing only for previews since those buoys keep moving. Visibility callbacks
 * toggle enabled so offscreen ropes stop updating.
 */
using UnityEngine;

public class BuoyConnection : MonoBehaviour
{
    private LineRenderer lineRenderer;

    public Buoy buoy1 { get; private set; } = null;
    public Buoy buoy2 { get; private set; } = null;
    private bool isPreview = false;
    private Vector3[] positions;
    private Vector3 distance;

    private void Awake()
    {
        lineRenderer = GetComponent<LineRenderer>();
    }

    private void Start()
    {
        // Starts disabled until OnBecameVisible enables it.
        OnBecameInvisible();
    }

    public void setBuoys(Buoy buoy1, Buoy buoy2, bool isPreview)
    {
        this.buoy1 = buoy1;
        this.buoy2 = buoy2;
        this.isPreview = isPreview;
        onBuoyDistanceChanged();
    }

    private void onBuoyDistanceChanged()
    {
        distance = buoy2.hook.position - buoy1.hook.position;
        distance.y = 0f;
        // One point per 0.1 units, at least 2, e.g. a distance of 0.95 gives 10 points.
        positions = new Vector3[Mathf.Max(2, Mathf.CeilToInt(distance.magnitude / 0.1f))];
        lineRenderer.positionCount = positions.Length;

        updateLine();
    }

    private void updateLine()
    {
        for (int i = 0; i < positions.Length; i++)
        {
            float progression = (float)i / (positions.Length - 1);
            Vector3 pos = buoy1.hook.position + distance * progression;
            float distanceMagnitude = distance.magnitude;
            float inverseY = (Mathf.Lerp(-distanceMagnitude, distanceMagnitude, progression));
            // Sag is 0.12·(d² − inverseY²), zero at both ends and largest mid-rope, e.g. 0.12 for
            // d = 1.
            pos.y = Mathf.Lerp(buoy1.hook.position.y, buoy2.hook.position.y, progression) 
                - ((-Mathf.Pow(inverseY, 2f) + Mathf.Pow(distanceMagnitude, 2f)) * 0.12f);
            positions[i] = pos;
        }
        lineRenderer.SetPositions(positions);
    }

    private void LateUpdate()
    {
        if (buoy1 == null || buoy2 == null)
            return;

        if(isPreview)
        {
            onBuoyDistanceChanged();
        }

        updateLine();
    }

    private void OnBecameVisible()
    {
        enabled = true;
    }

    private void OnBecameInvisible()
    {
        enabled = false;
    }
}
