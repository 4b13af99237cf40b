/*
 * Base class for tutorial steps. Completion requires every attached condition to be finished.
 * Preconditions are set up in onStart and removed in onFinish. Subclasses override these hooks,
 * call the base versions, and combine base.isFinished with their own checks. Configuration is
 * applied through chained setters that return the step. The step is not finished on its own until
 * its conditions and the subclass checks agree.
 */
namespace Parkitect.Tutorial;

public abstract class TutorialStep
{
	/// <summary>
	/// This defaults to true. Subclasses can disable it through setContinueAutomatically, for
	/// example from onStart, which overrides any value chained earlier.
	/// </summary>
	protected bool continueAutomatically = true;

	private TutorialCondition[] conditions;

	private TutorialPrecondition[] preconditions;

	public virtual string description { get; private set; }

	public virtual bool isFinished()
	{
		// A null or empty conditions array makes the base result true. The loop stops at the first
		// unfinished condition.
		if (conditions != null)
		{
			foreach (TutorialCondition tutorialCondition in conditions)
			{
				if (!tutorialCondition.isFinished())
				{
					return false;
				}
			}
		}
		return true;
	}

	public virtual void onStart()
	{
		if (preconditions != null)
		{
			foreach (TutorialPrecondition tutorialPrecondition in preconditions)
			{
				// Preconditions are set up in array order. onFinish removes the same array, so
				// replacing it while the step is active changes what gets removed.
				tutorialPrecondition.setup();
			}
		}
	}

	public virtual void onFinish()
	{
		if (preconditions != null)
		{
			foreach (TutorialPrecondition tutorialPrecondition in preconditions)
			{
				tutorialPrecondition.remove();
			}
		}
	}

	public virtual bool canContinueAutomatically()
	{
		return continueAutomatically;
	}

	public TutorialStep setContinueAutomatically(bool continueAutomatically)
	{
		this.continueAutomatically = continueAutomatically;
		return this;
	}

	public TutorialStep setDescription(string description)
	{
		this.description = description;
		return this;
	}

	/// <summary>
	/// Each call replaces the previous array instead of appending to it. The same holds for
	/// setConditions.
	/// </summary>
	public TutorialStep setPreconditions(params TutorialPrecondition[] preconditions)
	{
		this.preconditions = preconditions;
		return this;
	}

	public TutorialStep setConditions(params TutorialCondition[] conditions)
	{
		this.conditions = conditions;
		return this;
	}
}
