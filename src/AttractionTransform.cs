/*
 * Caches an object's local position, rotation and scale, and lazily rebuilds its local-to-world
 * matrix by multiplying onto its parent's matrix. Setting position or rotation mirrors the value
 * to the Unity transform and marks the cache dirty. The OnDirty event carries that mark down to
 * children, which subscribe in Awake, so every descendant rebuilds after an ancestor moves.
 * Initialize must copy the transform values first; until then the cached scale is zero.
 */
using Unity.Mathematics;
using UnityEngine;

public class AttractionTransform : MonoBehaviour
{
    public delegate void OnDirtyHandler();

    public event OnDirtyHandler OnDirty;

    public AttractionTransform parent;

    private Matrix4x4 __localToWorldMatrix;

    private Vector3 __localPosition;
    private bool dirty = true;
    private quaternion __localRotation;
    private Vector3 __localScale;

    public Matrix4x4 localToWorldMatrix
    {
        get
        {
            // Clearing the flag before rebuilding means a later set or parent notification, which
            // fires only on the clean-to-dirty change, will be seen.
            if (dirty)
            {
                dirty = false;

                __localToWorldMatrix = Matrix4x4.TRS(__localPosition, __localRotation, __localScale);

                if (parent != null)
                {
                    // Reading the parent's matrix rebuilds the parent first if it is dirty,
                    // recursively up to the root.
                    __localToWorldMatrix = parent.localToWorldMatrix * __localToWorldMatrix;
                }
            }

            return __localToWorldMatrix;
        }
    }

    public Vector3 right => localToWorldMatrix.MultiplyVector(Vector3.right);
    public Vector3 up => localToWorldMatrix.MultiplyVector(Vector3.up);
    public Vector3 forward => localToWorldMatrix.MultiplyVector(Vector3.forward);

    public Vector3 localPosition
    {
        get => __localPosition;
        set
        {
            __localPosition = value;
            transform.localPosition = value;

            // A clean node can only have clean descendants, because rebuilding a child rebuilds
            // its ancestors first. So notifying only on the clean-to-dirty change is enough, and
            // repeated sets do not re-broadcast.
            if (!dirty)
            {
                OnDirty?.Invoke();
            }

            dirty = true;
        }
    }

    public quaternion localRotation
    {
        get => __localRotation;
        set
        {
            __localRotation = value;
            transform.localRotation = value;

            if (!dirty)
            {
                OnDirty?.Invoke();
            }

            dirty = true;
        }
    }

    void Awake()
    {
        // The parent link is taken only from the Unity parent at Awake; later reparenting does not
        // update it.
        if (transform.parent != null && transform.parent.TryGetComponent(out AttractionTransform attractionTransform))
        {
            parent = attractionTransform;
            attractionTransform.OnDirty += onParentMarkedDirty;
        }
    }

    public void Initialize()
    {
        if (parent != null)
        {
            __localPosition = transform.localPosition;
            __localRotation = transform.localRotation;
            __localScale = transform.localScale;
        }
        else
        {
            // A root has no parent matrix to compose with, so it caches world values, using
            // lossyScale as its scale.
            __localPosition = transform.position;
            __localRotation = transform.rotation;
            __localScale = transform.lossyScale;
        }
    }


    void onParentMarkedDirty()
    {
        // Passes the dirty mark on only once, stopping the cascade at nodes that are already
        // dirty.
        if (!dirty)
        {
            OnDirty?.Invoke();
            dirty = true;
        }
    }

    public Vector3 TransformPoint(Vector3 position)
    {
        return localToWorldMatrix.MultiplyPoint3x4(position);
    }

    public Vector3 TransformDirection(Vector3 position)
    {
        return localToWorldMatrix.MultiplyVector(position);
    }
}
