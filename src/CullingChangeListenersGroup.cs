using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A group of culling change listeners, this class wraps a CullingGroup. There are currently 2 of 
/// these groups: 1) for people, 2) for other objects (e.g. trees, bolts). The reason for this is that 
/// the bounding volumes of these objects have different sizes and sorting distances, and so can't be 
/// in the same culling group.
/// </summary>
public class CullingChangeListenersGroup : IDisposable
{
    CullingGroup cullingGroup;

    /// <summary>
    /// Array of bounding spheres. This array might be bigger than actually needed. Instead
    /// of repeatedly resizing at runtime, we expand it by x2 if needed.
    /// </summary>
    public BoundingSphere[] spheres = new BoundingSphere[64];

    /// <summary>
    /// List of listeners in this object.
    /// </summary>
    List<CullingChangeListener> cullingChangeListeners = new List<CullingChangeListener>();

    public CullingChangeListenersGroup()
    {
        // The group keeps a reference to the spheres array, not a copy. So the array must be
        // handed to it again whenever it is replaced, as the resize loop does.
        this.cullingGroup = new CullingGroup();
        this.cullingGroup.onStateChanged = onStateChanged;
        this.cullingGroup.SetBoundingSpheres(spheres);
        this.cullingGroup.SetBoundingSphereCount(0);

        setTargetCamera(Camera.main);
    }

    public void setTargetCamera(Camera camera)
    {
        cullingGroup.targetCamera = camera;
        if (camera != null)
        {
            cullingGroup.SetDistanceReferencePoint(camera.transform);
        }
    }

    /// <summary>
    /// Sets up the different bounding distances, which is basically a list of distances
    /// where the occlusion test is performed in addition to frustum culling. One use of this
    /// is culling small objects if they are small ON SCREEN. This is useful for objects that are
    /// very close to the camera, in which case they'd be visible but still tiny, e.g. persons.
    /// </summary>
    /// <param name="distances">Distances of distance bands. Closest to camera first. There is always the
    /// first additional distance band between 0.0f and the first distance you set up.</param>
    public void setBoundingDistances(float[] distances)
    {
        cullingGroup.SetBoundingDistances(distances);
    }

    /// <summary>
    /// Adds a slot to the culling change listeners. This is the centerpiece of this class. The idea
    /// is that anybody can request a culling slot, e.g. Person, and set its
    /// <see cref="CullingChangeListener.boundingSphere" />. The <see cref="CullingChangeListener.visible" />
    /// and <see cref="CullingChangeListener.distanceBandIndex" /> are updated and the handlers invoked
    /// every time the culling state changes, e.g. when the camera moves.
    /// </summary>
    /// <returns>The next free culling slot.</returns>
    public CullingChangeListener addCullingChangeListener(
        CullingChangeListener.OnVisibilityChangedHandler onVisibilityChangedHandler,
        CullingChangeListener.OnDistanceBandIndexChangedHandler onDistanceBandIndexChangedHandler = null)
    {
        CullingChangeListener newChangeListener = null;

        // Doubles the array until the new listener fits, for example 64 to 128 when the 65th is
        // added. Only the used slots are copied across.
        while (cullingChangeListeners.Count + 1 > spheres.Length) {
            //resize array
            var newArray = new BoundingSphere[spheres.Length*2];
            for (int i = 0; i < cullingChangeListeners.Count; i++) {
                newArray[i] = spheres[i];
            }

            spheres = newArray;
            this.cullingGroup.SetBoundingSpheres(spheres);
        }

        newChangeListener = new CullingChangeListener(this, onVisibilityChangedHandler, onDistanceBandIndexChangedHandler);

        newChangeListener.index = cullingChangeListeners.Count;
        cullingChangeListeners.Add(newChangeListener);

        // New listeners are told their initial state right away: not visible, band 0. This happens
        // before the culling group has tested the listener's sphere.
        newChangeListener.triggerVisibilityChanged();
        newChangeListener.triggerDistanceBandIndexChanged();

        cullingGroup.SetBoundingSphereCount(cullingChangeListeners.Count);

        return newChangeListener;
    }

    public void removeCullingChangeListener(CullingChangeListener cullingChangeListener)
    {
        if (cullingChangeListener == null) return;
        // Removing a listener that is not in the list, or removing one twice, does nothing.
        if (!cullingChangeListeners.Remove(cullingChangeListener)) return;

        int index = cullingChangeListener.index;

        // Unity moves the last sphere into the freed slot. The listener list is changed below to
        // match, so evt.index still lines up with the list.
        cullingGroup.EraseSwapBack(index);

        // After Remove, the old last listener sits at the end of the list. It is moved into the
        // vacated index, mirroring what EraseSwapBack did to the spheres.
        if (index < cullingChangeListeners.Count) {
            var lastIndex = cullingChangeListeners.Count - 1;
            var lastListener = cullingChangeListeners[lastIndex];

            cullingChangeListeners.RemoveAt(lastIndex);
            cullingChangeListeners.Insert(index, lastListener);
            lastListener.index = index;
        }

        cullingGroup.SetBoundingSphereCount(cullingChangeListeners.Count);
    }

    bool isVisible(CullingChangeListener cullingChangeListener)
    {
        return cullingGroup.IsVisible(cullingChangeListener.index);
    }

    void onStateChanged(CullingGroupEvent evt)
    {
        cullingChangeListeners[evt.index].onStateChanged(evt);
    }

    public virtual void Dispose()
    {
        if (cullingGroup != null)
            cullingGroup.Dispose();
        cullingChangeListeners.Clear();
    }
}
