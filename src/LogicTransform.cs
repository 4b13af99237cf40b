/*
 * Holds a position, rotation and scale together with cached TRS and inverse matrices, for
 * transform maths without a Unity Transform. Every update overload ends in the three-argument one,
 * which sets both matrices and the stored values together, so they stay in step. Before the first
 * update both matrices are identity.
 */
using UnityEngine;

public class LogicTransform
{
    public Vector3 position { get; private set; }


    public Quaternion rotation { get; private set; }


    public Vector3 scale { get; private set; }


    public Vector3 eulerAngles
    {
        get { return rotation.eulerAngles; }
    }


    public Matrix4x4 localToWorldMatrix { get; private set; } = Matrix4x4.identity;


    public Matrix4x4 worldToLocalMatrix { get; private set; } = Matrix4x4.identity;


    public void update(Transform transform)
    {
        update(transform, Vector3.one);
    }

    public void update(Transform transform, Vector3 scale)
    {
        // Uses the Transform's world position and rotation but not its scale, which comes from the
        // argument and defaults to one.
        update(transform.position, transform.rotation, scale);
    }

    public void update(Vector3 position, Quaternion rotation)
    {
        update(position, rotation, Vector3.one);
    }

    public void update(Vector3 position, Quaternion rotation, Vector3 scale)
    {
        localToWorldMatrix = Matrix4x4.TRS(position, rotation, scale);
        // Inverting once here keeps the Inverse methods to a single matrix multiply.
        worldToLocalMatrix = localToWorldMatrix.inverse;

        this.position = position;
        this.rotation = rotation;
        this.scale = scale;
    }

    public Vector3 InverseTransformPoint(Vector3 position)
    {
        return worldToLocalMatrix.MultiplyPoint3x4(position);
    }

    public Vector3 TransformPoint(Vector3 position)
    {
        return localToWorldMatrix.MultiplyPoint3x4(position);
    }

    /// <summary>
    /// MultiplyVector applies rotation and scale but not translation, so with non-unit scale a
    /// direction is scaled as well.
    /// </summary>
    public Vector3 InverseTransformDirection(Vector3 position)
    {
        return worldToLocalMatrix.MultiplyVector(position);
    }

    public Vector3 TransformDirection(Vector3 position)
    {
        return localToWorldMatrix.MultiplyVector(position);
    }
}
