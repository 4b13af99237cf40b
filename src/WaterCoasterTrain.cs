/*
 * Each tick the train checks whether it is low in a splashdown segment; a change restarts the
 * runloop sounds, switching between the water sound and the base sound. Powered acceleration only
 * applies while in water.
 */
using UnityEngine;

public class WaterCoasterTrain : Train {

    public CaldavoEvent waterRunloopSound;

    public bool isInWater { get; private set; }

    public override void tick(float deltaTime) {
        var isInWater = this.isInWater;
        this.isInWater = checkIsInWater();
        if (!isPreview && this.isInWater != isInWater)
        {
            restartRunloopSounds();
        }
        base.tick(deltaTime);
    }

    protected override bool shouldAddPoweredAcceleration()
    {
        return isInWater;
    }

    private bool checkIsInWater() {
        // The integer part of the track position is the segment index; out-of-range indices count
        // as dry.
        var trackSegmentIndex = (int) currentTrackPosition;
        if (trackSegmentIndex < 0 || trackSegmentIndex >= track.trackSegments.Count) {
            return false;
        }
        var trackSegment = track.trackSegments[trackSegmentIndex];
        if (!trackSegment.isSplashdown) {
            return false;
        }
        // In water while below the lower segment end plus 0.22. Example: start y 2, end y 1 gives
        // a threshold of 1.22.
        return track.getPoint(currentTrackPosition, 0).y < Mathf.Min(trackSegment.getStartpoint().y, trackSegment.getEndpoint().y) + 0.22f;
    }

    protected override void startRunloopSounds()
    {
        if (isInWater)
        {
            runloopSound = waterRunloopSound.playFlat(transform, true);
            runloopSound?.SetVolume(volume);
        }
        else
        {
            base.startRunloopSounds();
        }
    }
}
