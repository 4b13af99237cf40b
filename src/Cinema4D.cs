/*
 * Plays one movie per cycle for its configured length and lets guests out when it ends.
 * setSelectedMovie only updates the signs and listeners. startCycle copies the selection into the
 * current movie, which sets the ride length, the sound and the rating multipliers. While running,
 * tick advances the movie clock, pauses it when broken, and drains riders' hunger and thirst.
 */
using System;
using UnityEngine;

public class Cinema4D : FlatRide
{
    [Serializable]
    public class Movie
    {
        public string name;

        public CaldavoEvent runloopSound;

        /// <summary>
        /// Compared in seconds with movieDuration, which grows by Time.deltaTime.
        /// </summary>
        public int duration = 60;

        [Range(0f, 1f)]
        public float excitementMultiplicator = 1f;

        [Range(0f, 1f)]
        public float intensityMultiplicator = 1f;

        [Range(0f, 1f)]
        public float nauseaMultiplicator = 1f;
    }

    public delegate void OnSelectedMovieChangedHandler(int selectedMovieIndex);

    public Movie[] movies;

    private const float hungerReduced = 0.2f;

    private const float thirstReduced = 0.25f;

    /// <summary>
    /// Movie of the running cycle; selectedMovie becomes current only at the next startCycle.
    /// </summary>
    private Movie currentMovie;

    private Movie selectedMovie;

    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float movieDuration;

    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private int selectedMovieIndex;

    [Serialized]
    private int currentMovieIndex;

    private MHandle movieSound;

    public override void Initialize()
    {
        base.Initialize();
        currentMovie = getCurrentMovie();
        if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
        {
            selectedMovieIndex = currentMovieIndex;
        }
        selectedMovie = getSelectedMovie();
        approximateRideDuration = currentMovie.duration;
    }

    public override void eventStart()
    {
        base.eventStart();
        updateSignTexts();
    }

    protected override bool startCycle()
    {
        movieDuration = 0f;
        currentMovieIndex = selectedMovieIndex;
        currentMovie = getCurrentMovie();
        approximateRideDuration = currentMovie.duration;
        movieSound = currentMovie.runloopSound.playFlat(base.transform, false);
        return true;
    }

    public override void tick(StationController stationController)
    {
        // A missing station counts as active.
        if (stationController == null || stationController.getState() == StationController.State.ACTIVE)
        {
            // While broken the clock stops, so the movie takes longer in real time.
            if (isBroken())
            {
                return;
            }
            movieDuration += Time.deltaTime;
            foreach (Guest guest in guestsOnRide.Values)
            {
                // The rate is the total divided by the movie length, so a full showing removes 0.2
                // hunger and 0.25 thirst; for 60 seconds that is about 0.0033 hunger per second.
                guest.Hunger -= 1f / (float)currentMovie.duration * hungerReduced * Time.deltaTime;
                guest.Thirst -= 1f / (float)currentMovie.duration * thirstReduced * Time.deltaTime;
            }
        }
    }

    public Movie getCurrentMovie()
    {
        // Out-of-range indexes fall back to the first movie, so movies needs at least one entry.
        if (currentMovieIndex < 0 || currentMovieIndex >= movies.Length)
        {
            return movies[0];
        }
        return movies[currentMovieIndex];
    }

    public Movie getSelectedMovie()
    {
        if (selectedMovieIndex < 0 || selectedMovieIndex >= movies.Length)
        {
            return movies[0];
        }
        return movies[selectedMovieIndex];
    }

    public void setSelectedMovie(int movieIndex)
    {
        // The raw index is stored even when out of range; getSelectedMovie falls back to the first
        // movie, while listeners receive the raw index.
        selectedMovieIndex = movieIndex;
        selectedMovie = getSelectedMovie();
        updateSignTexts();
        this.OnSelectedMovieChanged?.Invoke(movieIndex);
    }

    public override System.Collections.Generic.Dictionary<Attraction.PanelGroup, System.Collections.Generic.List<RectTransform>> getSettingsUIPanels()
    {
        System.Collections.Generic.Dictionary<Attraction.PanelGroup, System.Collections.Generic.List<RectTransform>> settingsUIPanels = base.getSettingsUIPanels();
        settingsUIPanels[Attraction.PanelGroup.UNSORTED].Add(UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.cinema4DSettingsPanelGO));
        return settingsUIPanels;
    }

    private void updateSignTexts()
    {
        ScrollingSignText[] componentsInChildren = GetComponentsInChildren<ScrollingSignText>();
        foreach (ScrollingSignText scrollingSignText in componentsInChildren)
        {
            scrollingSignText.setText(selectedMovie.name);
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        bool result = movieDuration >= (float)currentMovie.duration;
        // The sound is stopped once and the handle cleared, so later calls while guests leave do
        // not stop it again.
        if (result && movieSound != null)
        {
            movieSound.Stop();
            movieSound = null;
        }
        return result;
    }

    public override float getExcitementRating()
    {
        float rating = base.getExcitementRating();
        if (currentMovie != null)
        {
            rating *= currentMovie.excitementMultiplicator;
        }
        return rating;
    }

    public override float getIntensityRating()
    {
        float rating = base.getIntensityRating();
        if (currentMovie != null)
        {
            rating *= currentMovie.intensityMultiplicator;
        }
        return rating;
    }

    public override float getNauseaRating()
    {
        float rating = base.getNauseaRating();
        if (currentMovie != null)
        {
            rating *= currentMovie.nauseaMultiplicator;
        }
        return rating;
    }

    public event OnSelectedMovieChangedHandler OnSelectedMovieChanged;
}
