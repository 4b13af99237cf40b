/*
 * Status icon for a Job. Once setJob supplies a valid job, Update shows an active icon or a
 * spinning waiting icon each frame. The tooltip shows the job's state description, refreshed on
 * the job's main-thread state event. When the job is null or no longer valid, the icon hides and
 * the component and tooltip disable themselves.
 */
using Parkitect.UI;
using UnityEngine;

public class JobStatusButton : MonoBehaviour
{
	public RectTransform jobStatusObject;

	public RectTransform activeState;

	public RectTransform waitingState;

	private Job job;

	private UITooltip tooltip;

	private void Awake()
	{
		jobStatusObject.gameObject.SetActive(value: false);
		tooltip = base.gameObject.AddComponent<UITooltip>();
		// Stays disabled until setJob supplies a job, so Update does not run without one.
		base.enabled = false;
	}

	private void OnDestroy()
	{
		if (job != null)
		{
			job.OnStateChanged.mainThreadEvent -= onJobStateChanged;
		}
	}

	public void setJob(Job job)
	{
		this.job = job;
		if (job != null)
		{
			job.OnStateChanged.mainThreadEvent += onJobStateChanged;
			base.enabled = true;
			tooltip.enabled = true;
			onJobStateChanged();
		}
	}

	private void Update()
	{
		if (job != null && job.isValid())
		{
			if (job.state == Job.State.WAITING)
			{
				// Turns the waiting icon one full clockwise turn per second in unscaled time, so
				// it keeps turning when time scale is zero.
				waitingState.Rotate(0f, 0f, (0f - Time.unscaledDeltaTime) * 360f);
			}
			jobStatusObject.gameObject.SetActive(value: true);
			activeState.gameObject.SetActive(job.state == Job.State.ACTIVE);
			waitingState.gameObject.SetActive(job.state == Job.State.WAITING);
		}
		else
		{
			jobStatusObject.gameObject.SetActive(value: false);
			base.enabled = false;
			tooltip.enabled = false;
		}
	}

	private void onJobStateChanged()
	{
		tooltip.text = job.getStateDescription();
	}
}
