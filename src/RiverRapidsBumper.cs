/*
 * A rotating bumper attached to a river rapids track. canBuild adds two checks to the base checks:
 * the bumper must sit within the rail width, and it must keep its distance from other bumpers. The
 * rotator's speed comes from which side of the track center the bumper is on; it is set in
 * Initialize and again whenever updateRotation is called.
 */
using UnityEngine;

public class RiverRapidsBumper : TrackAttachment {
    public float radius;
    public float buildRadius;
    public float angularVelocity;
    
    private DecoRotator decoRotator;
    private const float railWidthSpacing = 0.2f;

    protected override void Awake() {
        base.Awake();
        
        decoRotator = GetComponentInChildren<DecoRotator>();
    }

    public override void Initialize() {
        base.Initialize();
        
        updateRotation();
    }

    public override Builder instantiateBuilder() {
        RiverRapidsBumperBuilder tmpBuilder = Instantiate(ScriptableSingleton<AssetManager>.Instance.riverRapidsBumperBuilderGO);
        tmpBuilder.setBuiltObject(this);

        return tmpBuilder;
    }
    
    public override BuildableObject.CanBuild canBuild() {
        var canBuild = base.canBuild();
        // A failed base result or a blueprint is returned without the extra checks.
        if (!canBuild.result || isBlueprint) {
           return canBuild;
        }
        
        // check width
        float width = this.trackSegment.track.TrackedRide.meshGenerator.getRailWidth(this.trackSegment, t);
        
        // The offset may be at most half the rail width minus 0.2. For a width of 2 the limit is
        // 0.8, so an offset of 0.9 fails.
        if (this.offsetDistance > (width / 2 - railWidthSpacing)) {
            canBuild.result = false;
            canBuild.message = I18N.GetString(GlobalStrings.OBJECT_MUST_PLACE_ON_WATER);
            return canBuild;
        }

        // Squared so it can be compared with sqrMagnitude without a square root. It uses twice
        // buildRadius: with a buildRadius of 0.5, bumper centers must be at least 1 apart.
        float buildRadiusSquared = Mathf.Pow(this.buildRadius + this.buildRadius, 2);
        if (this.trackedRide.trackAttachments != null) {
            // The list may include this bumper itself, which is skipped.
            foreach (var trackAttachment in this.trackedRide.trackAttachments) {
                RiverRapidsBumper otherBumper = trackAttachment as RiverRapidsBumper;

                if (otherBumper == null || otherBumper == this) {
                    continue;
                }

                if ((otherBumper.transform.position - this.transform.position).sqrMagnitude < buildRadiusSquared) {
                    canBuild.result = false;
                    canBuild.message = I18N.GetString(GlobalStrings.LOCATION_OCCUPIED);
                    return canBuild;
                }
            }
        }

        return canBuild;
    }

    public float getAngularVelocityDirection() {
        // Mathf.Sign returns 1 for 0, so a bumper on the center line gets direction -1, the same
        // as positive offsets.
        return -Mathf.Sign(this.offsetDistance);
    }

    public float getAngularVelocity() {
        return getAngularVelocityDirection() * angularVelocity;
    }

    public void updateRotation() {
        // decoRotator is set in Awake, so this must not run before Awake.
        decoRotator.speed = getAngularVelocity();
    }
}
