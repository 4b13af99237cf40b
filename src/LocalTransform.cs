/*
 * Wraps a single TRS matrix and exposes Transform-like accessors over it. When built from a
 * Transform, it copies localToWorldMatrix. Position is column 3, scale is the lengths of columns 0
 * to 2, and rotation is rebuilt with LookRotation from columns 2 and 1.
 */
using UnityEngine;

public class LocalTransform
{
    public Matrix4x4 matrix;


    public LocalTransform(Vector3 translate, Quaternion rotation, Vector3 scale)
    {
        this.matrix = Matrix4x4.TRS(translate, rotation, scale);
    }

    public LocalTransform(Matrix4x4 matrix)
    {
        this.matrix = matrix;
    }

    public LocalTransform(Transform transform)
        : this(transform.localToWorldMatrix) {}


    public Vector3 position
    {
        get { return matrix.GetColumn(3); }
        set
        {
            matrix.SetColumn(3, new Vector4(value.x, value.y, value.z, 1f));
        }
    }

    public Vector3 scale
    {
        get
        {
            // Vector lengths are never negative, so a mirrored matrix loses its sign here.
            return new Vector3(matrix.GetColumn(0).magnitude, matrix.GetColumn(1).magnitude, matrix.GetColumn(2).magnitude);
        }
        set
        {
            // Setting scale or rotation rebuilds the whole matrix from the derived position,
            // rotation and scale, so any shear is dropped.
            matrix = Matrix4x4.TRS(position, rotation, value);
        }
    }

    public Quaternion rotation
    {
        // Built from the forward (Z) and up (Y) columns of the matrix.
        get { return Quaternion.LookRotation(matrix.GetColumn(2), matrix.GetColumn(1)); }
        set
        {
            matrix = Matrix4x4.TRS(position, value, scale);
        }
    }


    public Vector3 TransformPoint(Vector3 point)
    {
        return matrix.MultiplyPoint3x4(point);
    }

    public Vector3 TransformVector(Vector3 vector)
    {
        return matrix.MultiplyVector(vector);
    }

    public Vector3 TransformDirection(Vector3 direction)
    {
        // Rotation only, so scale is ignored, unlike TransformVector.
        return this.rotation * direction;
    }


    public Vector3 InverseTransformPoint(Vector3 point)
    {
        // The inverse is computed again on every call.
        return matrix.inverse.MultiplyPoint3x4(point);
    }

    public Vector3 InverseTransformVector(Vector3 vector)
    {
        return matrix.inverse.MultiplyVector(vector);
    }

    public Vector3 InverseTransformDirection(Vector3 direction)
    {
        return Quaternion.Inverse(Quaternion.LookRotation(matrix.GetColumn(2), matrix.GetColumn(1))) * direction;
    }
}
