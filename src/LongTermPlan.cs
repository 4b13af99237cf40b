using System;
using System.Collections.Generic;

/// <summary>
/// Base for multi-step plans: a queue of expected experiences, moved on as matching experiences
/// happen.
/// </summary>
public abstract class LongTermPlan : SerializedRawObject
{
    protected Person person;

    [Serialized]
    [DontSerializeIfValue(false)]
    protected bool failed = false;

    [Serialized]
    [DontSerializeIfValue(false)]
    protected bool currentlyNotPossible = false;

    [Serialized]
    [DontSerializeIfValue(null)]
    protected List<ExpectedExperience> expectedExperiences { get; private set; }

    public virtual void Initialize(Person person)
    {
        this.person = person;

        // Loaded plans skip setup and only get their delegates back, since the delegates are not
        // saved.
        if (!isDeserialized)
        {
            setupPreconditions();
            // Preconditions may fail and call onPlanFailed; path setup and takeAction must then
            // not run.
            if (!failed)
            {
                expectedExperiences = setupExpectedExperiences();
                if (expectedExperiences != null)
                {
                    postProcessExpectedExperiences();
                }
            }

            if (!failed)
            {
                takeAction();
            }
        }
        else
        {
            postProcessExpectedExperiences();
        }
    }

    /// <summary>
    /// To be used if you have additional criteria before taking a plan. (e.g. find shop to go to)
    /// This method is invoked before setupExpectedExperiences, so if you have a subplan/shopping list dependent on this method's output, you should setup the subplan in here. *
    /// </summary>
    protected virtual void setupPreconditions()
    {
    }

    /// <summary>
    /// This should calculate the list of expected experiences
    /// </summary>
    /// <returns>list of expected experiences stating what will happen, even though this could be deviated from by the person</returns>
    protected abstract List<ExpectedExperience> setupExpectedExperiences();


    /// <summary>
    /// Attaches the runtime delegates to expected experiences; called after setup and after
    /// loading.
    /// </summary>
    protected abstract void postProcessExpectedExperiences();

    public abstract string getDescription();

    public virtual PersonStatus getStatus()
    {
        return new PersonStatus(getDescription());
    }

    public void onBehaviourChange(PersonBehaviour oldBehaviour, PersonBehaviour newBehaviour)
    {
        var currentExpectedExperience = getNextExpectedExperience();
        if (currentExpectedExperience == null)
        {
            return;
        }

        if (currentExpectedExperience.OnBehaviourChanged != null)
        {
            currentExpectedExperience.OnBehaviourChanged(oldBehaviour, newBehaviour);
        }
    }


    public void onNewExperience(Experience experience)
    {
        var currentExpectedExperience = getNextExpectedExperience();
        if (currentExpectedExperience == null)
        {
            return;
        }

        // Only the head of the list is compared, so steps must happen in order.
        if (experience.isEqualTo(currentExpectedExperience.experience))
        {
            //we have taken the expected action
            advance();
        }
    }

    protected void advance()
    {
        // The caller must make sure at least one step remains, or this throws.
        var finishedExpectedExperience = expectedExperiences[0];
        expectedExperiences.RemoveAt(0);
        // Clearing to null keeps the empty list out of saves through DontSerializeIfValue(null).
        if (expectedExperiences.Count == 0)
        {
            expectedExperiences = null;
        }

        if (finishedExpectedExperience.onFinishedTakeAction != null)
        {
            finishedExpectedExperience.onFinishedTakeAction();
        }

        takeAction();
    }

    private void takeAction()
    {
        var nextExpectedExperience = getNextExpectedExperience();

        if (nextExpectedExperience == null)
        {
            onNoExpectedExperiencesLeft();
            return;
        }

        if (nextExpectedExperience.onStartedTakeAction != null)
        {
            nextExpectedExperience.onStartedTakeAction();
        }
    }

    protected virtual void onPlanFailed()
    {
        // The flag is set before the plan is cleared, so later checks on failed see it.
        failed = true;
        person.startLongTermPlan(null);
        person.instantlyChangeBehaviour<RoamingBehaviour>();
    }

    protected virtual void onPlanFinished()
    {
        person.startLongTermPlan(null);
    }

    protected virtual void onNoExpectedExperiencesLeft()
    {
        onPlanFinished();
    }

    public ExpectedExperience getNextExpectedExperience()
    {
        if (expectedExperiences == null || expectedExperiences.Count <= 0)
        {
            return null;
        }

        return expectedExperiences[0];
    }

    public virtual bool canBeAbandoned()
    {
        return true;
    }

    public void abandonDueToTiredness()
    {
        // Guard so a plan that already failed does not reset twice or show the thought again.
        if (!failed)
        {
            onPlanFailed();
            person.think(new Thought(I18N.GetString("I'm too tired..."), Thought.Emotion.NEUTRAL, null));
        }
    }

    public virtual void onChangeAwayFromThisPlan()
    {
    }

    /// <summary>
    /// This method is triggered when a behaviour is done
    /// </summary>
    /// <param name="behaviour"></param>
    public virtual void onBehaviourFinished(PersonBehaviour behaviour)
    {
    }

    /// <summary>
    /// This method is triggered when a behaviour fails
    /// </summary>
    /// <param name="behaviour"></param>
    public virtual void onBehaviourFailed(PersonBehaviour behaviour)
    {
    }

    /// <summary>
    /// This method is triggered when something different than aspired happens to the persons behaviour (another behaviour had to take over)
    /// </summary>
    /// <param name="behaviour"></param>
    public virtual void onChangeAwayFromBehaviour(PersonBehaviour behaviour)
    {
    }
}
