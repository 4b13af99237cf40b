/*
 * Controls splash-battle boats whose cannons fire only away from the station, and only when the
 * seat with the same index is occupied or the train is a preview. Cannon use is turned on when
 * leaving a station, off when entering one, and flipped on aiming-toggle segments. While on
 * screen, the boat refreshes a list of nearby people every two seconds and exposes it through
 * getNearbyPeopleLists.
 */
using System.Collections.Generic;
using UnityEngine;

public class SplashBattleTrain : Train {
    private SplashBattleCannon[] cannons;

    private float updateNearbyPeopleTimer = 0;
    [Serialized]
    [DontSerializeIfValue(false)]
    private bool cannonsUsable = false;

    public override void Initialize() {
        base.Initialize();
        setCannonsUsable(cannonsUsable);
    }

    private void setCannonsUsable(bool cannonsUsable) {
        if (cannons == null) {
            cannons = GetComponentsInChildren<SplashBattleCannon>();
        }

        this.cannonsUsable = cannonsUsable;
        for (int i = 0; i < cannons.Length; i++) {
            // Cannon i is paired with seat i of the first car.
            cannons[i].setUsable(cannonsUsable && (cars[0].seats[i].isOccupied || isPreview));
        }
    }

    protected override void onReachedNewTrackSegment(TrackSegment4 oldSegment, TrackSegment4 newSegment) {
        base.onReachedNewTrackSegment(oldSegment, newSegment);
        
        if (newSegment is Station && !(oldSegment is Station)) {
            setCannonsUsable(false);
        } else if (!(newSegment is Station) && oldSegment is Station) {
            setCannonsUsable(true);
        }
        else if (newSegment.isToggleAiming) {
            setCannonsUsable(!cannonsUsable);
        }
    }

    public override void tick(float deltaTime) {
        base.tick(deltaTime);

        if (!transform.position.IsSeenByCamera()) { //do as little as possible when the ride isn't visible
            return;
        }
        
        updateNearbyPeopleTimer -= deltaTime;
        if (updateNearbyPeopleTimer < 0) {
            // Fills nearbyPeopleLists with people within 4 units; the timer then waits 2 seconds.
            GameController.Instance.park.getNearbyPersons(transform.position, 4f, nearbyPeopleLists);
            updateNearbyPeopleTimer = 2.0f;
        }
    }

    public List<SortedList<uint, Person>> getNearbyPeopleLists() {
        return nearbyPeopleLists;
    }

    private List<SortedList<uint, Person>> nearbyPeopleLists = new List<SortedList<uint, Person>>();
}
