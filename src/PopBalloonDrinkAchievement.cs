/*
 * Completes when a knocked-away balloon event involves a person who is currently consuming
 * something.
 */
using UnityEngine;

internal class PopBalloonDrinkAchievement : AbstractAchievement
{
    public PopBalloonDrinkAchievement(string name) : base(name)
    {
    }
    
    public override void initialize()
    {
        EventManager.Instance.OnBalloonKnockedAway += check;
    }

    private void check(Balloon balloon, Person person)
    {
        // The null check comes first, since the event may pass no person.
        if (person != null && person.IsConsuming) setCompleted();
    }

    public override void deInitialize()
    {
        if (EventManager.Exists)
        {
            EventManager.Instance.OnBalloonKnockedAway -= check;
        }
    }
}
