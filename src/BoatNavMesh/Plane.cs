/*
 * Describes a plane by a point on it and a normal direction, testing which side a point is on and
 * projecting points onto the plane by removing their normal component.
 */
using UnityEngine;

namespace BoatNavMesh
{
	public struct Plane
    {
        public Vector3 Point;
        public Vector3 Direction;
        public Plane(Vector3 point, Vector3 direction)
        {
            this.Point = point;
            this.Direction = direction;
        }
        public bool IsAbove(Vector3 q)
        {
            // Points exactly on the plane count as not above.
            return Vector3.Dot(Direction, q - Point) > 0;
        }

        public Vector3 Project(Vector3 pointToProject)
        {
            Vector3 consideredvec = Vector3.Project(pointToProject - Point, Direction);
            return pointToProject - consideredvec;
        }
    }

}
