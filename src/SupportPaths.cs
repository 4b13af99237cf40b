/*
 * A pillar that stretches vertically down to its bottom and rebuilds when the terrain changes.
 */
using UnityEngine;

public class SupportPaths : SupportPillar, ITerraformListener
{
    public void onTerraformed()
    {
        rebuild();
    }

    public override void setBottom(Vector3 bottom)
    {
        float height = (transform.position.y - bottom.y);

        Vector3 scale = transform.localScale;
        scale.y = height;
        transform.localScale = scale;

        base.setBottom(bottom);
    }
}
