/*
 * Bumper-boat platform variant. It places four support pillars at the corners, 0.43 to each side
 * and 0.25 ahead of and behind the centre, or none without a land patch. It reports a flat
 * underside at local height 0.14 wherever it is sampled.
 */
using UnityEngine;

public class BoatRidePlatformBumperBoats : BoatRidePlatform
{
    protected override void instantiateSupports(LandPatch landPatch, int connectedSides)
    {
        if (landPatch == null)
        {
            return;
        }

        spawnSupport(landPatch, transform.position + transform.right * .43f + transform.forward * .25f);
        spawnSupport(landPatch, transform.position + transform.right * .43f - transform.forward * .25f);
        spawnSupport(landPatch, transform.position - transform.right * .43f + transform.forward * .25f);
        spawnSupport(landPatch, transform.position - transform.right * .43f - transform.forward * .25f);
    }

    public override float getLocalBottomSideY(Vector3 atLocalPosition)
    {
        return 0.14f;
    }
}
