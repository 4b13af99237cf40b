/*
 * Append-only guest experience history that raises OnNewExperience for each addition.
 */
using System.Collections.Generic;

public class ExperienceLog : SerializedRawObject
{
    public void addExperience(Experience experience)
    {
        experiences.Add(experience);
        OnNewExperience.raise(experience);
    }

    public List<Experience> getExperiences()
    {
        // Returns the stored list itself, not a copy.
        return experiences;
    }

    public MainThreadEvent<Experience> OnNewExperience = new MainThreadEvent<Experience>();

    [Serialized]
    private List<Experience> experiences = new List<Experience>();
}
