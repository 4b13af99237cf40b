/*
 * Adds miniature-railway behaviour to a train: it keeps the lead car found after the cars are
 * built, plays the station sound three times on arrival, and stops or restarts that car's smoke
 * when the train goes underground or comes back up.
 */
using UnityEngine;

public class MiniatureRailwayTrain : Train {
    private MiniatureRailwayLeadCar leadCar;
    protected override void instantiateCars(int trainLength) {
        base.instantiateCars(trainLength);
        for (int i = 0; i < cars.Count; i++) {
            Car car = cars[i];

            if (car is MiniatureRailwayLeadCar) {
                leadCar = car as MiniatureRailwayLeadCar;
                // Only the first lead car is kept, and the scan stops there.
                return;
            }
        }
    }

    protected override void playStationEnterSound() {
        StartCoroutine(ringBell());
    }

    private System.Collections.IEnumerator ringBell() {
        int bellTimes = 0;
        while (bellTimes < 3) {
            track.TrackedRide.stationEnterSound.playFlat(cars[0].transform, false);
            yield return new WaitForSeconds(0.5f);
            bellTimes++;
        }
    }

    protected override void onUndergroundChanged() {
        base.onUndergroundChanged();
        // leadCar stays null when no car is a lead car, and then the smoke is not touched.
        if (leadCar != null && leadCar.smokeParticles != null) {
            if (isUnderground) {
                leadCar.smokeParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            } else {
                leadCar.smokeParticles.Play(true);
            }
        }
    }
}
