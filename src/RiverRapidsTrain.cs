/*
 * Simulates river-rapids boats as single-car trains that bump off each other and off spinning
 * bumpers instead of stopping on contact. After each physics step a train tests later trains and
 * all bumpers for overlapping circles in the XZ plane. Each hit is resolved as a 2D circle
 * collision whose velocities use track axes: x along the track and y sideways. The results are
 * written back as track position, sideways offset, velocities and angular velocity.
 * isBlockedByStaticObject is shared state: a boat that is pinned refuses to move, and the pin
 * spreads to boats that keep hitting it.
 */
using System;
using UnityEngine;

public class RiverRapidsTrain : Train {
    /// <summary>
    /// Saved only when true. Once set, canMoveOnLane refuses to move the boat and applyCarCollision
    /// leaves its position alone. It is cleared when a bump against another boat goes ahead.
    /// </summary>
    [Serialized]
    [DontSerializeIfValue(false)]
    public bool isBlockedByStaticObject { get; protected set; }

    /// <summary>
    /// In handleCircleCollision, relative bump speeds at or below this cancel the bounce and pass a
    /// block from one circle to the other.
    /// </summary>
    public float minimumMovementVelocity = 0.2f;
    /// <summary>
    /// Squared and compared with the squared sum of forward and sideways velocity to decide whether
    /// a boat may still bump into a train that can't move.
    /// </summary>
    public float minimumBumpVelocityInQueue = 0.12f;


    protected override void Awake() {
        base.Awake();
        // Collisions here are resolved by the circle code in afterPhysicsUpdate, so the base
        // option to place the train exactly at the collision point is switched off.
        setTrainToExactCollisionPosition = false;
    }

    /// <summary>
    /// Scales a requested track distance by how far the boat's sideways-offset position really
    /// moves. The start and end track points are shifted by offsetDistance, and the result is
    /// distance × |distance / straight-line gap between them|. For example, asking for 2 when the
    /// offset points are 2.5 apart gives 2 × 0.8 = 1.6.
    /// </summary>
    protected override float getModifiedDistanceToTravel(float distanceToTravel) {
        // A zero or NaN request moves nothing.
        if (distanceToTravel == 0 || float.IsNaN(distanceToTravel)) {
            return 0;
        }
        
        RiverRapidsCar car = cars[0] as RiverRapidsCar;
        
        //FORWARD PASS
        float t = track.getTForDistance(currentTrackPosition, distanceToTravel, lane);
        // If the move would cross into a segment that isn't linked in that direction, the distance
        // is returned unscaled.
        if ((int)t != (int)currentTrackPosition) {
            if (distanceToTravel > 0 && !track.trackSegments[(int)currentTrackPosition].isConnectedToNextSegment) {
                return distanceToTravel;
            }
            
            if (distanceToTravel < 0 && !track.trackSegments[(int)currentTrackPosition].isConnectedToPreviousSegment) {
                return distanceToTravel;
            }
        }

        Vector3 startPoint = track.getPoint(currentTrackPosition, lane);
        Vector3 tangent = track.getTangentPoint(currentTrackPosition);
        Vector3 normal = track.getNormalPoint(currentTrackPosition);
        // The cross product of normal and tangent gives the sideways axis along which
        // offsetDistance is applied.
        Vector3 sideways = Vector3.Cross(normal, tangent).normalized;
        startPoint += sideways * car.offsetDistance;
        
        Vector3 endPoint = track.getPoint(t, lane);
        Vector3 tangent2 = track.getTangentPoint(t);
        Vector3 normal2 = track.getNormalPoint(t);
        Vector3 sideways2 = Vector3.Cross(normal2, tangent2).normalized;
        endPoint += sideways2 * car.offsetDistance;

        
        float forwardRailDist = Vector3.Distance(startPoint, endPoint);
        // A near-zero gap would divide by zero, so the distance passes through unchanged.
        if (forwardRailDist < Mathf.Epsilon) {
            return distanceToTravel;
        }
        
        float forwardRatio = Mathf.Abs(distanceToTravel / forwardRailDist);
        return distanceToTravel * forwardRatio;
    }

    /// <summary>
    /// Collisions are resolved here, after physics, because handleTrainCollisionsOnMoved returns
    /// false.
    /// </summary>
    public override void afterPhysicsUpdate(float deltaTime) {
        base.afterPhysicsUpdate(deltaTime);
        
        testTrainCollisions();
        testBumperCollisions();
    }

    private void testTrainCollisions() {
        // The loop starts after trainNumber, so this train is only paired with later list entries.
        for (int i = trainNumber + 1; i < track.trains.Count; i++) {
            RiverRapidsTrain train = (RiverRapidsTrain) track.trains[i];
            if (collidesWith(train, lane)) {
                float distance = getDistanceInFront(train);

                // A forward gap under half the segment count means the other boat is ahead, so
                // this one resolves the hit. For example, with 10 segments the cutoff is 5, and a
                // gap of 3 calls handleTrainCollision on this boat.
                if (distance < Mathf.Floor(track.trackSegments.Count / 2f)) {
                    handleTrainCollision(train);
                } else {
                    //otherTrain will get in front if this one collides
                    train.handleTrainCollision(this);
                }
            }
        }
    }

    private void testBumperCollisions() {
        RiverRapids ride = track.TrackedRide as RiverRapids;
        
        //bumpers
        if (ride.trackAttachments != null) {
            // Attachments that aren't bumpers are skipped.
            foreach (TrackAttachment trackAttachment in ride.trackAttachments) {
                RiverRapidsBumper bumper = trackAttachment as RiverRapidsBumper;
                if (bumper == null) {
                    continue;
                }
                
                if (collidesWith(bumper)) {
                    handleCollisionVelocityTransfer(bumper);
                }
            }
        }
    }

    /// <summary>
    /// Gives the forward distance to another train in track-position units, wrapping around the
    /// loop. With 10 segments, going from 8 to 2 gives 10 + 1 − 6 = 5, and going from 2 to 8 gives
    /// 6. Equal positions give the segment count plus one.
    /// </summary>
    private float getDistanceInFront(Train collidingTrain) {
        float from = currentTrackPosition;
        float to = collidingTrain.currentTrackPosition;

        if (to > from) {
            return (float) (to - from);
        } else {
            return (float) track.trackSegments.Count + 1 - (from - to);
        }
    }

    /// <summary>
    /// The other train counts as close when it is within maxDistance ahead, or within maxDistance
    /// behind, measured on the same wrapped count.
    /// </summary>
    private bool isCloseTo(Train collidingTrain, float maxDistance = 2f) {
        float distance = getDistanceInFront(collidingTrain);
        if (distance <= maxDistance) {
            return true;
        }

        float oppositeDistance = track.trackSegments.Count + 1 - distance;
        return distance <= maxDistance || oppositeDistance <= maxDistance;
    }

    private bool collidesWith(RiverRapidsBumper bumper) {
        RiverRapidsCar car = (RiverRapidsCar) cars[0];
        // Bumpers and boats use their full radii here, with no clip allowance.
        return twoDimensionalCirclesCollide(bumper.transform.position, cars[0].currentFrontWorldPosition, bumper.radius, car.radius);
    }

    protected override bool collidesWith(Train otherTrain, int lane, float safetyDistance = 0) {
        if (!isCloseTo(otherTrain)) {
            return false;
        }
        
        RiverRapidsCar car = (RiverRapidsCar) cars[0];
        RiverRapidsCar carOther = (RiverRapidsCar) otherTrain.cars[0];
        // Each radius is reduced by a third of otherCarClipMeters, so boats may overlap slightly
        // before they count as touching. This matches the radius × 3 − otherCarClipMeters used on
        // the ×3 scale in handleTrainCollision.
        return twoDimensionalCirclesCollide(otherTrain.cars[0].currentFrontWorldPosition, cars[0].currentFrontWorldPosition, car.radius - car.otherCarClipMeters * 0.33333334f, carOther.radius - carOther.otherCarClipMeters * 0.33333334f);
    }

    /// <summary>
    /// Two circles collide when their heights differ by no more than the radius sum and their XZ
    /// circles overlap. Squared distances avoid a square root.
    /// </summary>
    private bool twoDimensionalCirclesCollide(Vector3 positionA, Vector3 positionB, float radiusA, float radiusB) {
        if (Mathf.Abs(positionA.y - positionB.y) > radiusA + radiusB) {
            return false;
        }
        
        Vector2 a = new Vector2(positionA.x, positionA.z);
        Vector2 b = new Vector2(positionB.x, positionB.z);
        return Vector2.SqrMagnitude(a - b) < Mathf.Pow(radiusA + radiusB, 2);
    }

    public override bool collidesWithFrontCheckOnly(Train otherTrain, int lane, float safetyDistance = 0) {
        return collidesWith(otherTrain, lane, safetyDistance);
    }

    /// <summary>
    /// Converts a track position t into distance from the start of the track. It adds the full
    /// lengths of segments before floor(t), then the distance inside the current segment for the
    /// fractional part. For example, t = 2.5 adds segments 0 and 1, then the distance
    /// getDistanceForT gives for 0.5 in segment 2.
    /// </summary>
    private float getPositionX(float t) {
        float x = 0;
        int f = Mathf.FloorToInt(t);
        for (int i = 0; i < f; i++) {
            x += track.trackSegments[i].getLength(0);
        }

        x += track.trackSegments[Mathf.FloorToInt(t)].getDistanceForT(t - Mathf.Floor(t), 0);
        return x;
    }

    /// <summary>
    /// Can always bump into a train if that train it's moving away from this train.
    /// Because it's moving, there will be friction and we don't have to test other things
    /// </summary>
    protected override bool canMoveOnLane(out Train collidingTrain, int lane = 0) {
        collidingTrain = null;

        // A pinned boat never moves.
        if (isBlockedByStaticObject) {
            return false;
        }

        bool collisionIsInFront = false;
        
        // Scans every other train. A hit ahead stops the scan, while a hit behind is recorded but
        // can be replaced by a later hit.
        for (int i = 0; i < track.trains.Count; i++) {
            if (track.trains[i].trainNumber == trainNumber) {
                continue;
            }
            
            if (collidesWith(track.trains[i], lane)) {
                collidingTrain = track.trains[i];
                
                float distance = getDistanceInFront(collidingTrain);
                collisionIsInFront = distance < Mathf.Floor(track.trackSegments.Count / 2f);
                if (collisionIsInFront) {
                    break;
                }
            }
        }

        // With enough speed the boat keeps moving into the other boat, and the bump is resolved
        // after physics. This is refused when either boat is queuing in the station.
        if (canBumpOnCantMoveTrain(collidingTrain as RiverRapidsTrain)) {
            return true;
        }
        
        return collidingTrain == null || !collisionIsInFront; //returning false if colliding with another cant move train, wait until that train is out of the way
    }

    /// <summary>
    /// Refuses a bump against a boat queuing in the station, or with no other boat when this one is
    /// queuing. Otherwise it needs v² + offsetVelocity² above minimumBumpVelocityInQueue². With
    /// 0.12, speeds of 0.1 forward and 0.1 sideways give 0.02 &gt; 0.0144, so a bump is allowed.
    /// </summary>
    protected bool canBumpOnCantMoveTrain(RiverRapidsTrain collidingTrain) {
        if (collidingTrain != null && collidingTrain.isQueuingInStation()) {
            return false;
        }
        
        if (collidingTrain == null && isQueuingInStation()) {
            return false;
        }
            
        RiverRapidsCar car = cars[0] as RiverRapidsCar;
        return Mathf.Abs(Mathf.Pow(velocity, 2) + Mathf.Pow(car.offsetVelocity, 2)) > Mathf.Pow(minimumBumpVelocityInQueue, 2);
    }

    public bool isQueuingInStation() {
        // A boat counts as queuing when it can't move, is loading, or is leaving the station,
        // unless the stop comes from a static block.
        return (cantMove || state == State.WAITING_FOR_PASSENGERS || state == State.LEAVING_STATION) && !isBlockedByStaticObject;
    }

    protected override bool handleTrainCollisionsOnMoved(float deltaTime) {
        //we handle this at the afterPhysicsUpdate
        return false;
    }

    protected override void onCollisionWithCantMoveTrain(Train collidingTrain) {
        base.onCollisionWithCantMoveTrain(collidingTrain);
        (cars[0] as RiverRapidsCar).offsetVelocity = 0;
    }

    /// <summary>
    /// Working copy of one body for the 2D collision. pos is the world XZ position scaled by 3,
    /// while vel is in track axes (x along the track, y sideways). applyForce and its direction are
    /// set only for bumpers.
    /// </summary>
    private struct Circle {
        public float t;
        public Vector2 pos;
        public Vector2 vel;
        public float radius;
        public float mass;
        public bool blocked;
        public float bumpFactor;
        public float angularVelocity;
        public Vector2 applyForceWorldDirection;
        public float applyForce;
    }

    /// <summary>
    /// Resolves a hit with a boat that is ahead of this one. Early exits cover stopped or
    /// unbumpable cases. Otherwise both cars become circles, bounce, are written back, and register
    /// the bump. Pins spread: hitting a pinned boat too slowly, or bumping it 18 or more times,
    /// pins this boat too.
    /// </summary>
    public void handleTrainCollision(Train collidingBaseTrain) {
        RiverRapidsTrain collidingTrain = (RiverRapidsTrain) collidingBaseTrain;

        RiverRapidsCar car = (RiverRapidsCar) cars[0];
        RiverRapidsCar carC = (RiverRapidsCar) collidingTrain.cars[0];

        // A still boat that isn't driving, or can't move, stops a boat backing into it instead of
        // being bumped.
        if (velocity == 0 && car.offsetVelocity == 0 && collidingTrain.velocity < 0) { //don't bump if stop
            if (state != State.DRIVING || cantMove) {
                collidingTrain.velocity = 0;
                carC.offsetVelocity = 0;
                onCollisionWithCantMoveTrain(collidingTrain);
                return;
            }
        }

        // The hit is too slow to bump. This boat takes over a pin if the other boat has one, then
        // the normal can't-move handling runs.
        if (!canBumpOnCantMoveTrain(collidingTrain)) {
            if (collidingTrain.isBlockedByStaticObject) {
                isBlockedByStaticObject = true;
            }
            
            onCollisionWithCantMoveTrain(collidingTrain);
            return;
        }
        
        if (state != State.DRIVING && !canBumpOnCantMoveTrain(collidingTrain)) {
            onCollisionWithCantMoveTrain(collidingTrain);
            return;
        }
        
        // The bump goes ahead, so this boat is no longer pinned.
        isBlockedByStaticObject = false;
        
        //Project onto XZ because Y is ignored, because conversion to 2D circle coordinates
        Vector2 pos = new Vector2(car.currentFrontWorldPosition.x * 3, car.currentFrontWorldPosition.z * 3);
        Circle a = new Circle {
            t = currentTrackPosition,
            
            pos = pos,
            vel = new Vector2(velocity, car.offsetVelocity),
            radius = car.radius * 3 - car.otherCarClipMeters,
            mass = car.mass,
            blocked = cantMove || isBlockedByStaticObject,
            angularVelocity = car.angularVelocity,
            bumpFactor = car.getBumpFactor()
        };
        
        //Project onto XZ because Y is ignored, because conversion to 2D circle coordinates
        Vector2 pos2 = new Vector2(carC.currentFrontWorldPosition.x * 3, carC.currentFrontWorldPosition.z * 3);
        Circle b = new Circle {
            t = collidingTrain.currentTrackPosition,
            
            pos = pos2,
            vel = new Vector2(collidingTrain.velocity, carC.offsetVelocity),
            radius = carC.radius * 3 - carC.otherCarClipMeters,
            mass = carC.mass,
            blocked = collidingTrain.cantMove || collidingTrain.isBlockedByStaticObject,
            angularVelocity = carC.angularVelocity,
            bumpFactor = carC.getBumpFactor()
        };

        float relativeVelocityMagnitude;
        handleCircleCollision(ref a, ref b, out relativeVelocityMagnitude);
        
        // Each car is given its own position before the collision, so applyCarCollision can
        // measure how far the circle moved it.
        applyCarCollision(pos, car, a);
        applyCarCollision(pos2, carC, b);

        if (!isBlockedByStaticObject) {
            // The pin carries over only if this circle ended up blocked and the other boat is
            // pinned.
            isBlockedByStaticObject = a.blocked && collidingTrain.isBlockedByStaticObject;
        }
        
        // Both cars register the bump with the same capped relative speed; only this car's call
        // passes true.
        car.bump(carC, relativeVelocityMagnitude, true);
        carC.bump(car, relativeVelocityMagnitude, false);

        // After 18 or more bumps against a pinned boat, this one stops bouncing and is pinned too.
        if (!isBlockedByStaticObject && collidingTrain.isBlockedByStaticObject && car.bumps >= 18) {
            onCollisionWithCantMoveTrain(collidingTrain);
            isBlockedByStaticObject = true;
        }
    }

    /// <summary>
    /// Bounces this boat off a bumper. The bumper is a blocked circle with ten times the car's mass
    /// and the bumper's spin as its angular velocity. It pushes with strength 0.35 along the
    /// track's sideways axis, signed by the spin direction. Only the car is written back, so the
    /// bumper never moves.
    /// </summary>
    private void handleCollisionVelocityTransfer(RiverRapidsBumper bumper) {
        RiverRapidsCar car = (RiverRapidsCar) cars[0];
        
        Vector2 pos = new Vector2(car.currentFrontWorldPosition.x * 3, car.currentFrontWorldPosition.z * 3);
        Circle a = new Circle {
            t = currentTrackPosition,
            
            pos = pos,
            vel = new Vector2(velocity, car.offsetVelocity),
            radius = car.radius * 3,
            mass = car.mass,
            blocked = isBlockedByStaticObject,
            angularVelocity = car.angularVelocity,
            bumpFactor = car.getBumpFactor()
        };

        // The bumper's track position is its segment index plus its t within that segment.
        float t = track.trackSegments.IndexOf(bumper.trackSegment) + bumper.t;
        Vector3 tangentPoint = track.getTangentPoint(t);
        Vector3 normal = track.getNormalPoint(t);
        // The sideways axis is flipped by the spin direction and sets which way the bumper's push
        // acts.
        Vector3 applyForceWorldDirection = Vector3.Cross(normal, tangentPoint) * -bumper.getAngularVelocityDirection();
        
        Circle b = new Circle {
            t = bumper.t + bumper.trackSegment.track.trackSegments.IndexOf(bumper.trackSegment),
            
            pos = new Vector2(bumper.transform.position.x * 3, bumper.transform.position.z * 3),
            vel = new Vector2(0, 0),
            radius = bumper.radius * 3,
            mass = car.mass * 10, //military grade mass lol
            blocked = true,
            angularVelocity = bumper.getAngularVelocity(),
            applyForceWorldDirection = new Vector2(applyForceWorldDirection.x, applyForceWorldDirection.z),
            applyForce = 0.35f * bumper.getAngularVelocityDirection(),
            bumpFactor = 1
        };

        float relativeVelocityMagnitude;
        handleCircleCollision(ref a, ref b, out relativeVelocityMagnitude);
        
        applyCarCollision(pos, car, a);
        
        if (!isBlockedByStaticObject) {
            // a.blocked only turns true when the bounce was too slow, because the bumper circle is
            // always blocked. Together with 18 or more bumps, this pins the boat.
            isBlockedByStaticObject = a.blocked && car.bumps >= 18;
        }
        
        if (isBlockedByStaticObject) {
            // A pinned boat is fully stopped and flagged as unable to move.
            velocity = 0;
            (cars[0] as RiverRapidsCar).offsetVelocity = 0;
            cantMove = true;
        }
        
        car.bump(bumper.transform.position, bumper.radius, relativeVelocityMagnitude, true);
    }

    /// <summary>
    /// Writes a circle's result back onto a car. Angular velocity is always copied. Position and
    /// velocity are written only when the train can move and isn't pinned. The XZ shift is split
    /// into an along-track move, which changes the distance from getPositionX and is converted back
    /// to t, and a sideways move, which changes offsetDistance. Sizes come from the x and z parts
    /// of the shift scaled by a third, and signs from dot products with the tangent and sideways
    /// axes.
    /// </summary>
    private void applyCarCollision(Vector2 originalPosition, RiverRapidsCar car, Circle carCircle) {
        car.angularVelocity = carCircle.angularVelocity;
            
        if (car.train.cantMove || ((RiverRapidsTrain) car.train).isBlockedByStaticObject) {
            return;
        }

        Vector2 delta = carCircle.pos - originalPosition;
        RiverRapidsTrain carTrain = (RiverRapidsTrain) car.train;

        Vector3 sideways0 = track.getTangentPoint(carTrain.currentTrackPosition);
        Vector3 sideways1 = Vector3.Cross(track.getNormalPoint(carTrain.currentTrackPosition), sideways0);
        
        float currentPosX = getPositionX(carTrain.currentTrackPosition);
        
        float push = Vector2.Dot(new Vector2(sideways0.x, sideways0.z), delta) > 0 ? 1 : -1;
        currentPosX += (sideways0 * delta.x).magnitude * 0.33333334f * push;
        
        //get t from new projection
        carTrain.currentTrackPosition = track.getTForDistance(0, currentPosX, 0);
        
        float pushSideways = Vector2.Dot(new Vector2(sideways1.x, sideways1.z), delta) > 0 ? 1 : -1;
        car.offsetDistance += (sideways1 * delta.y).magnitude * 0.33333334f * pushSideways;
        
        car.train.velocity = carCircle.vel.x;
        car.offsetVelocity = carCircle.vel.y;

        // Rebuilds the world position from the new track position and offset.
        car.updateWorldPositionFromTrackPosition();
    }

    /// <summary>
    /// Resolves a 2D collision between circles on the ×3 scale. It separates a from b, zeroes the
    /// velocity of blocked bodies, and, when a moves into b, reflects the relative velocity about
    /// the contact normal and shares it by mass with a random bump factor. Velocities are turned
    /// into XZ only to find directions. relativeVelocityMagnitude reports the capped speed, or 0
    /// when there is no bounce.
    /// </summary>
    private void handleCircleCollision(ref Circle a, ref Circle b, out float relativeVelocityMagnitude) {
        relativeVelocityMagnitude = 0;

        // When both bodies are blocked, nothing changes and relativeVelocityMagnitude stays 0.
        if (a.blocked && b.blocked) {
            return; //Something went wrong
        }
        
        // Full track length on the same ×3 scale.
        float maxLen = track.calculateLength() * 3;
        
        //Seam fix
        if (a.pos.x - b.pos.x >= maxLen / 2f) {
            // If the x positions are at least half a track length apart, one is shifted by a full
            // length so that bodies on either side of the seam count as neighbours. For example,
            // with maxLen 300, a.x = 290 and b.x = 10 make b.x 310.
            b.pos.x += maxLen;
        } else if (b.pos.x - a.pos.x >= maxLen / 2f) {
            a.pos.x += maxLen;
        }

        Vector2 centerDir = b.pos - a.pos;
        float dc = centerDir.magnitude;
        float radiusSum = a.radius + b.radius;
        Vector2 relativeVelocity = a.vel - b.vel;

        if (dc < radiusSum && relativeVelocity.sqrMagnitude > Mathf.Pow(0.01f, 2)) {
            // When the circles overlap and still move relative to each other, a is pushed back
            // along the centre line to a gap of radiusSum + 0.01. For example, a radius sum of 4
            // with centres 3 apart moves a by 1.01.
            Vector2 move = centerDir.normalized * (radiusSum + 0.01f) - centerDir;
            if (!a.blocked) {
                a.pos -= move;
            }
        }

        // Blocked bodies keep zero velocity whatever happens below.
        if (a.blocked) {
            a.vel.x = 0;
            a.vel.y = 0;
        }
        
        if (b.blocked) {
            b.vel.x = 0;
            b.vel.y = 0;
        }

        
        // The track axes at this train's position turn the track-space relative velocity into an
        // XZ direction.
        Vector3 positiveTangent = track.getTangentPoint(currentTrackPosition);
        Vector3 positiveSideways = Vector3.Cross(track.getNormalPoint(currentFramePosition), positiveTangent);
        Vector3 v = (positiveTangent * relativeVelocity.x + positiveSideways * relativeVelocity.y);
        Vector2 velocity3D = new Vector2(v.x, v.z);

        float bumpPositionDirection = Vector2.Dot(centerDir.normalized, velocity3D.normalized);
        // A negative dot means a is moving away from b, so there is no bounce and
        // relativeVelocityMagnitude stays 0.
        if (bumpPositionDirection < 0) {
            return;
        }

        // The velocity is reflected about the contact normal, then projected back onto the tangent
        // and sideways axes so the bounce is in track axes.
        Vector2 bounceDirection = Vector2.Reflect(velocity3D.normalized, -centerDir.normalized);
        Vector3 bounceDirectionXZ = new Vector3(bounceDirection.x, 0, bounceDirection.y);
        Vector2 bounceDirection2D = new Vector2(
            Vector3.Project(bounceDirectionXZ, positiveTangent).magnitude * Mathf.Sign(Vector3.Dot(positiveTangent, new Vector3(bounceDirection.x, 0, bounceDirection.y))),
            Vector3.Project(bounceDirectionXZ, positiveSideways).magnitude * Mathf.Sign(Vector3.Dot(positiveSideways, new Vector3(bounceDirection.x, 0, bounceDirection.y)))
        ).normalized;
        
        // Capped by the ride's maximumBumpVelocity.
        relativeVelocityMagnitude = Mathf.Min((track.TrackedRide as RiverRapids).maximumBumpVelocity, velocity3D.magnitude);
        // A zero mass is replaced by the other body's mass, which splits the bounce evenly.
        float massA = a.mass > 0 ? a.mass : b.mass;
        float massB = b.mass > 0 ? b.mass : a.mass;
        // Rises from 0.7 toward a random value between 0.7 and 1 as the speed approaches 8.33333,
        // and stays there at higher speeds.
        float bumpFactor = Mathfx.Hermite(0.7f, randomGenerator.Range(0.7f, 1f), Mathf.Clamp01(relativeVelocityMagnitude / 8.33333f));

        // The bodies' own bump factors multiply in, but the product counts as at least 0.5.
        bumpFactor *= Mathf.Max(0.5f, a.bumpFactor * b.bumpFactor);

        // A glancing hit (dot near 0) uses 0.9, and a head-on hit (dot 1) uses the computed
        // factor.
        bumpFactor = Mathf.Lerp(0.9f, bumpFactor, bumpPositionDirection);
        
        // The hit is too slow to bounce, so the bounce is cancelled and a block spreads from one
        // body to the other.
        if (relativeVelocityMagnitude <= minimumMovementVelocity) {
            bumpFactor = 0;
            if (a.blocked) {
                b.blocked = true;
            } else if (b.blocked) {
                a.blocked = true;
            }

            relativeVelocityMagnitude = 0;
        }

        if (!a.blocked) {
            // a loses the relative velocity and gains its mass share of the bounce; with equal
            // masses that share is half.
            a.vel = a.vel - relativeVelocity + (massB / (massA + massB)) * bounceDirection2D * relativeVelocityMagnitude * bumpFactor;
            // The bumper pushes a sideways by how little the contact lines up with the push
            // direction, and backwards by how much the contact points against it.
            if (b.applyForce != 0) {
                float dot = Vector2.Dot(b.applyForceWorldDirection, centerDir.normalized);
                float factor = Mathf.Clamp(0.5f, 1, a.bumpFactor);
                a.vel.y += b.applyForce * (1 - Mathf.Clamp01(dot)) * factor;
                a.vel.x -= b.applyForce * Mathf.Clamp01(-dot) * factor;
            }

            Vector3 v2 = (positiveTangent * a.vel.x + positiveSideways * a.vel.y);
            
            float t;
            TrackSegment4 positionSegment = track.getCurrentTrackSegment(a.t, out t);
            float cross = Vector3.Dot(Vector3.Cross(positionSegment.getNormal(t), v2).normalized, centerDir.normalized);
            // The new angular velocity keeps 20% of the old one. It adds a spin set by which side
            // of the centre line the new velocity passes, scaled by speed. It also subtracts a
            // quarter of the other body's spin.
            a.angularVelocity = a.angularVelocity * 0.2f + cross * relativeVelocityMagnitude * -Mathf.Rad2Deg * 0.55f + -b.angularVelocity * 0.25f;
        }

        if (!b.blocked) {
            // Mirror of a's update: b gains the relative velocity and the opposite bounce.
            b.vel = b.vel + relativeVelocity + (massA / (massA + massB)) * -bounceDirection2D * relativeVelocityMagnitude * bumpFactor;
            if (a.applyForce != 0) {
                float dot = Vector2.Dot(a.applyForceWorldDirection, centerDir.normalized);
                float factor = Mathf.Clamp(0.5f, 1, b.bumpFactor);
                b.vel.y += a.applyForce * (1 - Mathf.Clamp01(dot)) * factor;
                b.vel.x -= a.applyForce * Mathf.Clamp01(-dot) * factor;
            }

            Vector3 v2 = (positiveTangent * b.vel.x + positiveSideways * b.vel.y);
            
            float t;
            TrackSegment4 positionSegment = track.getCurrentTrackSegment(b.t, out t);
            float cross = Vector3.Dot(Vector3.Cross(positionSegment.getNormal(t), v2).normalized, centerDir.normalized);
            b.angularVelocity = b.angularVelocity * 0.2f + cross * relativeVelocityMagnitude * -Mathf.Rad2Deg * 0.55f + -a.angularVelocity * 0.25f;
        }
    }
}
