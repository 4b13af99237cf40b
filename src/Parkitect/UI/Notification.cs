/*
 * Plain data for one notification: a header and optional extra text, a Type that selects its
 * style, an optional world location, click and peek events, and an optional completion callback
 * that ongoing bar entries poll for their progress slider.
 */
using UnityEngine;

namespace Parkitect.UI
{

	public class Notification
	{
		public delegate void OnClickHandler();

		public delegate void OnPeekHandler();

		/// <summary>
		/// The result is written to a slider's normalizedValue, which spans 0 to 1.
		/// </summary>
		public delegate float GetCompletionPercent();

		public string headerText; //non-changing since the entry does not update after being added
		public string additionalText; //non-changing

		public Vector3? location; //when set, clicking this notification will focus the camera on this location; non-changing

		public Type type;

		public event OnClickHandler OnClick;
		public event OnPeekHandler OnPeek;

		public GetCompletionPercent getCompletionPercent;

		public Notification(string headerText, Type type = Type.DEFAULT, Vector3? location = null)
		{
			this.headerText = headerText;
			this.additionalText = null;
			this.type = type;
			this.location = location;
		}

		public Notification(string headerText, string additionalText, Type type = Type.DEFAULT, Vector3? location = null)
		{
			this.headerText = headerText;
			this.additionalText = additionalText;
			this.type = type;
			this.location = location;
		}

		/// <summary>
		/// Pans the camera first if a location is set, then raises OnClick; either step is skipped
		/// when its part is absent.
		/// </summary>
		public void handleClick()
		{
			if (location.HasValue)
			{
				GameController.Instance.cameraController.panTo(location.Value, false);
			}

			this.OnClick?.Invoke();
		}

		public void onPeek()
		{
			this.OnPeek?.Invoke();
		}

		public enum Type
		{
			DEFAULT,
			BROKEN_RIDE,
			AD_CAMPAIGN,
			PERSON_EXPERIENCE,
			PERSON_DEATH, 
			RESEARCH, 
			SAVE, 
			CONTENT_MANAGER,
			GOAL,
			SCENARIO_COMPLETE
		}
	}
}
