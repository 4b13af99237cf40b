/*
 * Selects a movie on a motion simulator by object ID and movie index. run resolves the ID as a
 * MotionSimulator and, if that fails, logs a warning and changes nothing.
 */
using System;
using UnityEngine;

[Serializable]
public class AttractionChangeMotionSimulatorMovie : OrderedBufferedCommand
{
    [SerializeField] private uint attractionID;
    [SerializeField] private int selectedMovieIndex;

    public override uint getContextId()
    {
        return attractionID;
    }

    public override float getTimeout()
    {
        return 0.5f;
    }

    public AttractionChangeMotionSimulatorMovie()
    {
    }

    public AttractionChangeMotionSimulatorMovie(MotionSimulator attraction, int selectedMovieIndex)
    {
        attractionID = attraction.objectID;
        this.selectedMovieIndex = selectedMovieIndex;
    }

    public override void run()
    {
        var attraction = GameController.Instance.getSerializedObject<MotionSimulator>(attractionID);
        if (attraction == null)
        {
            Debug.LogWarning("Dropped change motion simulator movie. Could not find attraction by id: " + attractionID);
            return;
        }

        // The index is passed as sent; this command does not check it against the number of
        // movies.
        attraction.setMovie(selectedMovieIndex);
    }
}
