/*
 * A collapsible world tooltip for one experience of a person. It shows the experience description
 * at the place it happened, and in its own text, the time from when the person entered the park
 * until that experience.
 */
using UnityEngine;

namespace Parkitect.UI {
	public class PersonExperienceTooltip : WorldTooltip {
		public Person person { get; private set; }
		public Experience experience { get; private set; }
		public TMPro.TextMeshProUGUI timestampText;


		protected override void Awake() {
			base.Awake();
			setCollapsible(true);
		}

		public void setExperience(Person person, Experience experience) {
			this.person = person;
			this.experience = experience;
			timestampText.text = TextUtility.formatTime(experience.timeStamp - person.parkEnterTime);
			setData(experience.position, experience.getDescription());
		}
	}
}
