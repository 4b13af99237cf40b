/*
 * A placeable buoy that links itself with rope connections to nearby buoys and hangs a string from
 * its floater down to an anchor on the terrain. Initialize registers the buoy with the park and
 * with the terraforming registry at the floater's tile, and onKill undoes both and destroys its
 * connections and anchor. onBuoyAdded and onBuoyRemoved create or drop connections as other buoys
 * come and go, and preview positioning rebuilds them by range. Terraforming moves the anchor, and
 * opening the info window plays a splash and dips the floater.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Buoy : Deco
{
    /// <summary>
    /// Connections this buoy created, always with itself as buoy1; they are destroyed when it dies
    /// or when their partner is removed.
    /// </summary>
    private List<BuoyConnection> buoyConnections = new List<BuoyConnection>();

    public Transform hook;
    public Transform floater;
    public LineRenderer stringRenderer;

    /// <summary>
    /// Only non-preview buoys get an anchor, so code using it checks for null.
    /// </summary>
    private BuoyAnchor anchor;

    /// <summary>
    /// Downward offset already applied to the floater; kept as a field so a restarted poke
    /// continues from the current dip.
    /// </summary>
    private float pokeOffset;

    public BuoyAnchor anchorGO;
    public BuoyConnection buoyConnectionGO;

    public override void Initialize()
    {
        base.Initialize();

        if (!isPreview)
        {
            anchor = Instantiate(anchorGO);
            positionAnchor();
        }

        // Keyed by the floored floater x and z, e.g. (3.7, y, -0.2) gives tile (3, -1); onKill
        // removes with the same computation.
        gameController.park.tileTerraformingChangeRegistry
            .addObject(
                this, 
                Mathf.FloorToInt(floater.transform.position.x), 
                Mathf.FloorToInt(floater.transform.position.z)
            );

        gameController.park.addBuoy(this);
    }

    protected override void onKill()
    {
        base.onKill();

        removeConnections();

        gameController.park.tileTerraformingChangeRegistry
            .removeObject(
                this, 
                Mathf.FloorToInt(floater.transform.position.x), 
                Mathf.FloorToInt(floater.transform.position.z)
            );

        gameController.park.removeBuoy(this);

        if (anchor != null)
        {
            DestroyPart(anchor.gameObject);
        }
    }

    public override void onPositionedForPreview()
    {
        base.onPositionedForPreview();

        if (hook == null)
            return;

        // Backwards so RemoveAt does not skip the next entry.
        for (int i = buoyConnections.Count - 1; i >= 0; i--)
        {
            BuoyConnection connection = buoyConnections[i];
            if (!isInConnectionRange(connection.buoy2))
            {
                DestroyPart(connection.gameObject);
                buoyConnections.RemoveAt(i);
            }
        }

        // Only buoy2 is compared because this buoy is buoy1 of every connection it owns; itself is
        // excluded by the minimum range.
        foreach(Buoy otherBuoy in gameController.park.buoys)
        {
            if (!isInConnectionRange(otherBuoy))
                continue;

            bool alreadyConnected = false;
            foreach (BuoyConnection connection in buoyConnections)
            {
                if (connection.buoy2 == otherBuoy)
                {
                    alreadyConnected = true;
                    break;
                }
            }

            if (!alreadyConnected)
            {
                connectTo(otherBuoy);
            }
        }
    }

    /// <summary>
    /// A preview always builds its own connections; between two placed buoys only the one with the
    /// lower instance ID connects, so each pair gets a single rope, e.g. IDs -100 and -50 leave it
    /// to -100.
    /// </summary>
    public void onBuoyAdded(Buoy buoy)
    {
        if (hook == null || buoy.hook == null)
            return;

        if (buoy == this)
        {
            foreach (Buoy otherBuoy in gameController.park.buoys)
            {
                if(isPreview || (!otherBuoy.isPreview && GetInstanceID() < otherBuoy.GetInstanceID()))
                {
                    connectTo(otherBuoy);
                }
            }
            return;
        }

        if(isPreview || (!buoy.isPreview && GetInstanceID() < buoy.GetInstanceID()))
        {
            connectTo(buoy);
        }
    }

    private void connectTo(Buoy buoy)
    {
        if (hook == null || buoy.hook == null)
            return;

        if (isInConnectionRange(buoy))
        {
            // Parented to the other buoy's transform.
            BuoyConnection connection = Instantiate(buoyConnectionGO, buoy.transform);
            connection.setBuoys(this, buoy, isPreview);
            buoyConnections.Add(connection);
        }
    }

    /// <summary>
    /// In range means horizontal distance strictly between 0.2 and 1.05 and heights within 0.2,
    /// e.g. (0,0,0) and (1,0.1,0) qualify while identical positions do not.
    /// </summary>
    private bool isInConnectionRange(Buoy buoy)
    {
        if (buoy == null)
            return false;

        Vector3 pos1 = transform.position;
        pos1.y = 0f;
        Vector3 pos2 = buoy.transform.position;
        pos2.y = 0f;
        float distance = Vector3.Distance(pos1, pos2);

        return distance > 0.2f 
            && distance < 1.05f
            && Mathf.Abs(transform.position.y - buoy.transform.position.y) < 0.2f;
    }

    private void removeConnections()
    {
        foreach (BuoyConnection connection in buoyConnections)
        {
            DestroyPart(connection.gameObject);
        }
        buoyConnections.Clear();
    }

    public void onBuoyRemoved(Buoy buoy)
    {
        // Backwards so RemoveAt keeps the indices still to be visited valid.
        for(int i = buoyConnections.Count - 1; i >= 0; i--)
        {
            BuoyConnection connection = buoyConnections[i];
            if(connection.buoy1 == buoy || connection.buoy2 == buoy)
            {
                buoyConnections.RemoveAt(i);
                DestroyPart(connection.gameObject);
            }
        }
    }

    public override void onTileTerraformed()
    {
        base.onTileTerraformed();
        positionAnchor();
    }

    private void positionAnchor()
    {
        if (anchor == null)
            return;

        // Drops the anchor to the terrain point under the floater, then redraws the string to it.
        anchor.transform.position = gameController.park.getTerrainPointAt(floater.transform.position);
        updateAnchorString();
    }

    private void updateAnchorString()
    {
        if (stringRenderer == null)
            return;

        stringRenderer.SetPosition(0, floater.transform.position);
        stringRenderer.SetPosition(1, anchor.hookPosition.position);
    }

    public override bool onOpenInfoWindow()
    {
        base.onOpenInfoWindow();

        // Stop before start so a second poke restarts the animation instead of running two at
        // once.
        StopCoroutine("animatePoke");
        StartCoroutine("animatePoke");

        return true;
    }

    private IEnumerator animatePoke()
    {
        ScriptableSingleton<SoundAssetManager>.Instance.personWaterSplashEnter.playFlat(this.transform, true);

        Component geyser = Instantiate(gameController.park.getTerrain(floater.transform.position).WaterBody.getDrowningSplashdownGO());
        geyser.transform.position = floater.transform.position;

        Destroy(geyser.gameObject, 2f);

        float timer = 0f;
        while (timer < 1f)
        {
            // Unscaled time at 0.75 per second, so the dip lasts about 1.33 s and still runs while
            // the game is paused.
            timer = Mathf.Clamp01(timer + Time.unscaledDeltaTime * 0.75f);
            float offset = Mathfx.Berp(0.25f, 0f, timer);
            // Moves only by the change since last frame; once the offset eases from 0.25 back to 0
            // the floater ends where it began.
            floater.transform.position += Vector3.down * (offset - pokeOffset);
            pokeOffset = offset;
            updateAnchorString();
            yield return null;
        }
    }
}
