/*
 * Paddleboat platform variant that holds up its deck with twelve support pillars and reports a
 * flat underside at local height 0.06 for any sampled position. Without a land patch, no supports
 * are spawned.
 */
using UnityEngine;

public class BoatRidePlatformPaddleboats : BoatRidePlatform
{
    protected override void instantiateSupports(LandPatch landPatch, int connectedSides)
    {
        if (landPatch == null)
        {
            return;
        }

        // Each side gets two rows, at 0.31 and 0.46 from the centre, each with pillars at the
        // centre and 0.47 ahead and behind. spawnSupport still skips any pillar whose underside is
        // within 0.25 of the ground.
        spawnSupport(landPatch, transform.position + transform.right * .31f);
        spawnSupport(landPatch, transform.position + transform.right * .46f);
        spawnSupport(landPatch, transform.position + transform.right * .31f + transform.forward * .47f);
        spawnSupport(landPatch, transform.position + transform.right * .46f + transform.forward * .47f);
        spawnSupport(landPatch, transform.position + transform.right * .31f - transform.forward * .47f);
        spawnSupport(landPatch, transform.position + transform.right * .46f - transform.forward * .47f);

        spawnSupport(landPatch, transform.position - transform.right * .31f);
        spawnSupport(landPatch, transform.position - transform.right * .46f);
        spawnSupport(landPatch, transform.position - transform.right * .31f + transform.forward * .47f);
        spawnSupport(landPatch, transform.position - transform.right * .46f + transform.forward * .47f);
        spawnSupport(landPatch, transform.position - transform.right * .31f - transform.forward * .47f);
        spawnSupport(landPatch, transform.position - transform.right * .46f - transform.forward * .47f);
    }

    public override float getLocalBottomSideY(Vector3 atLocalPosition)
    {
        return 0.06f;
    }
}
