/*
 * Selects a movie on a Cinema4D attraction by object ID and movie index. run looks the attraction
 * up again and drops the change with a warning if it no longer exists.
 */
using System;
using UnityEngine;

[Serializable]
public class AttractionChangeCinema4DMovie : OrderedBufferedCommand
{
    [SerializeField] private uint attractionID;
    [SerializeField] private int selectedMovieIndex;

    public override uint getContextId()
    {
        return attractionID;
    }

    /// <summary>
    /// Half a second, which is longer than the 0.1 seconds used by the boat ride length command.
    /// </summary>
    public override float getTimeout()
    {
        return 0.5f;
    }

    public AttractionChangeCinema4DMovie()
    {
    }

    public AttractionChangeCinema4DMovie(Cinema4D attraction, int selectedMovieIndex)
    {
        attractionID = attraction.objectID;
        this.selectedMovieIndex = selectedMovieIndex;
    }

    public override void run()
    {
        var attraction = GameController.Instance.getSerializedObject<Cinema4D>(attractionID);
        if (attraction == null)
        {
            Debug.LogWarning("Dropped change cinema 4d simulator movie. Could not find attraction by id: " + attractionID);
            return;
        }

        attraction.setSelectedMovie(selectedMovieIndex);
    }
}
