/*
 * Fills an elevator segment with prefab pieces. Under a new Lift object it stacks rail tiles in
 * one column per unit step of segment length. Under a child Cars object, which the segment keeps
 * as elevatorCarsTransform, it places one car per column at the segment start raised by the car
 * offset. Segments that are not ElevatorStraight are ignored.
 */
using UnityEngine;

public class ElevatorMeshGenerator
{
    public void addToSegment(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        ElevatorStraight elevatorSegment = trackSegment as ElevatorStraight;
        if (elevatorSegment == null)
        {
            return;
        }

        elevatorSegment.initBaseValues();

        GameObject liftGO = new GameObject("Lift");
        liftGO.transform.parent = putMeshOnGO.transform;
        liftGO.transform.localPosition = Vector3.zero;
        liftGO.transform.localRotation = Quaternion.identity;

        GameObject carsGO = new GameObject("Cars");
        carsGO.transform.parent = liftGO.transform;
        elevatorSegment.elevatorCarsTransform = carsGO.transform;


        float segmentLength = trackSegment.getLength();
        Vector3 beginPositon = elevatorSegment.getStartpoint();
        // sideDirection sets whether the shaft runs up or down from the start; Min and Max give
        // the column's bottom and top either way, and the top is then raised by the track offset.
        Vector3 endPosition = beginPositon + Vector3.up * elevatorSegment.elevatorHeight * elevatorSegment.sideDirection;
        Vector3 minPosition = Vector3.Min(beginPositon, endPosition);
        Vector3 maxPosition = Vector3.Max(beginPositon, endPosition);
        maxPosition += Vector3.up * elevatorSegment.track.TrackedRide.meshGenerator.trackOffsetY();

        // Moves the cars root and also raises beginPositon, which the car placement below relies
        // on.
        carsGO.transform.position = beginPositon = beginPositon + Vector3.up * trackSegment.track.TrackedRide.meshGenerator.trackElevatorCarOffsetY();

        Quaternion trackRotation = Quaternion.LookRotation(elevatorSegment.baseStartDirection);
        // One column per whole unit step, centred half a unit in; a length of 2.5 gives columns at
        // 0.5, 1.5 and 2.5.
        for (int i = 0; i < segmentLength; i++)
        {
            Vector3 position = minPosition;
            Vector3 positionOnSegment = elevatorSegment.baseStartDirection * (i + 0.5f);
            position = position + positionOnSegment;

            bool finishedRailOnce = false;
            // Full tiles go in while at least 0.9 remains, a half while at least 0.4, then a top;
            // e.g. bottom 0 and top 2.3 give tiles at 0 and 1 and a top at 2. If the column
            // reaches the top exactly, e.g. top 2.0, the loop exits without a top, and one is
            // added below at 2.
            while (position.y < maxPosition.y)
            {
                float diff = maxPosition.y - position.y;
                if (diff >= 0.9f)
                {
                    addElevatorTile(liftGO.transform, position, trackRotation);
                    position.y++;
                }
                else if(diff >= 0.4f)
                {
                    addElevatorHalf(liftGO.transform, position, trackRotation);
                    position.y += 0.5f;
                }
                else
                {
                    addElevatorTop(liftGO.transform, position, trackRotation);
                    finishedRailOnce = true;
                    break;
                }
            }

            if (!finishedRailOnce)
            {
                addElevatorTop(liftGO.transform, position, trackRotation);
            }

            GameObject trackCarGO = UnityEngine.Object.Instantiate(AssetManager.Instance.trackElevatorCarGO, carsGO.transform);
            trackCarGO.transform.SetPositionAndRotation(beginPositon + positionOnSegment, trackRotation);
        }
    }

    private void addElevatorTile(Transform parent, Vector3 position,Quaternion rotation)
    {
        addElevatorTile(parent, position, rotation, AssetManager.Instance.trackElevatorTileGO);
    }

    private void addElevatorHalf(Transform parent, Vector3 position, Quaternion rotation)
    {
        addElevatorTile(parent, position, rotation, AssetManager.Instance.trackElevatorHalfGO);
    }

    private void addElevatorTop(Transform parent, Vector3 position, Quaternion rotation)
    {
        addElevatorTile(parent, position, rotation, AssetManager.Instance.trackElevatorTopGO);
    }

    private void addElevatorTile(Transform parent, Vector3 position, Quaternion rotation, GameObject tileGO)
    {
        GameObject railGO = UnityEngine.Object.Instantiate(tileGO, parent);
        railGO.transform.SetPositionAndRotation(position, rotation);
    }
}
