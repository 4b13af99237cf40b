/*
 * Collapsible world tooltip for one thought that owns a separately spawned PersonThoughtMarker.
 * setThought gives the marker the same thought and places the tooltip at its location with its
 * text. When a person is given, it also shows how long after entering the park the thought came.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI    {
	
public class PersonThoughtTooltip : WorldTooltip 
{
	public TextMeshProUGUI timestampText;

	private PersonThoughtMarker personThoughtMarker;
	public Thought thought { get; private set; }

	protected override void Awake()
	{
		base.Awake();

		setCollapsible(true);
		
		personThoughtMarker = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.personThoughtMarkerGO);

		// Aims the edge arrow 10 px above the projected point.
		arrowScreenOffset = Vector3.up * 10f;
	}

	public void setThought(Thought thought, Person person = null)
	{
		this.thought = thought;

		if (person != null)
		{
			// The time elapsed since the person entered the park, not the absolute time stamp.
			timestampText.text = TextUtility.formatTime(thought.timeStamp - person.parkEnterTime);
			timestampText.gameObject.SetActive(true);
		}
		else
		{
			timestampText.gameObject.SetActive(false);
		}


		personThoughtMarker.setThought(thought);
		setData(thought.location, thought.text);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// While the game quits, the marker is left for Unity's own teardown.
		if (GameController.Instance.isQuittingGame)
			return;
		
		if (personThoughtMarker != null)
			Destroy(personThoughtMarker.gameObject);
	}
}

}
