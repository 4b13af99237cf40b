/*
 * A thought a person has: its text, the emotion it carries, the emotion it shows, an optional
 * object it is about, a location, and the park time when it was created.
 */
using UnityEngine;

public class Thought
{
	public enum Emotion
	{
		HAPPY,
		SAD,
		ANGRY,
		NEUTRAL,
		SICK,
		INFO
	}

	public string text
	{
		get;
		private set;
	}

	public Emotion emotion
	{
		get;
		private set;
	}

	/// <summary>
	/// The shown emotion can differ from the real one; the shorter constructor sets both to the
	/// same value.
	/// </summary>
	public Emotion visibleEmotion
	{
		get;
		private set;
	}

	public Person person;

	private string __groupText;

	public Vector3 location
	{
		get;
		private set;
	}

	public SerializedMonoBehaviour thinkingAbout
	{
		get;
		private set;
	}

	public int timeStamp
	{
		get;
		private set;
	}

	public string groupText
	{
		// If no group text has been set, or it is empty, the thought's own text is used.
		get
		{
			string result;
			if (!string.IsNullOrEmpty(__groupText))
			{
				result = __groupText;
			}
			else
			{
				result = this.text;
			}
			return result;
		}
		set
		{
			__groupText = value;
		}
	}

	public Thought(string text, Emotion emotion, Emotion visibleEmotion, SerializedMonoBehaviour thinkingAbout = null)
	{
		this.text = text;
		this.emotion = emotion;
		this.visibleEmotion = visibleEmotion;
		this.thinkingAbout = thinkingAbout;
		// The time stamp is fixed when the thought is made and cannot be changed.
		timeStamp = ParkInfo.ParkTime;
	}

	public Thought(string text, Emotion emotion = Emotion.NEUTRAL, SerializedMonoBehaviour thinkingAbout = null)
		: this(text, emotion, emotion, thinkingAbout)
	{
	}

	public void setLocation(Vector3 location)
	{
		this.location = location;
	}
}
