/*
 * Changes its GameObject's layer temporarily; Kill restores the layer recorded in Awake and
 * removes the component.
 */
using UnityEngine;

public class TemporaryLayerReplacement : MonoBehaviour
{

    private int oldLayer;
    private void Awake()
    {
        oldLayer = gameObject.layer;
    }

    public void setLayer(int layer)
    {
        gameObject.layer = layer;
    }

    public void Kill()
    {
        gameObject.layer = oldLayer;
        Destroy(this);
    }
}
