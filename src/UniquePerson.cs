/*
 * A serializable description of a named person whose looks and traits can be set by hand. Each
 * appearance setting pairs a type with a stored value: RANDOM types draw from the generator passed
 * in, and the other types return the stored value or a fixed palette entry.
 */
using System;
using UnityEngine;

[Serializable]
public class UniquePerson
{
	public enum Tag
	{
		NONE,
		GORDON
	}

	[Serializable]
	public class SkinColor
	{
		public enum Type
		{
			RANDOM,
			CUSTOM,
			SPECIFIC
		}

		public Type type;

		public Color customColor;

		public int specificColorIndex;

		public Color getColor(System.Random randomGenerator)
		{
			switch (type)
			{
			case Type.RANDOM:
				return ScriptableSingleton<AssetManager>.Instance.skinColorPalette.getRandomColor(randomGenerator);
			case Type.SPECIFIC:
				// specificColorIndex must be a valid index into the skin palette.
				return ScriptableSingleton<AssetManager>.Instance.skinColorPalette.colors[specificColorIndex];
			default:
				// CUSTOM, and any value not matched above, returns the stored colour.
				return customColor;
			}
		}
	}

	[Serializable]
	public class PersonColor
	{
		public enum Type
		{
			RANDOM,
			CUSTOM
		}

		public Type type;

		public Color customColor;

		public Color getColor(System.Random randomGenerator)
		{
			if (type == Type.RANDOM)
			{
				return Utility.RandomSaturatedColor(randomGenerator);
			}
			return customColor;
		}
	}

	[Serializable]
	public class Eyes
	{
		public enum Type
		{
			RANDOM,
			SPECIFIC
		}

		public Type type;

		public int eyesIndex;

		public int getEyesIndex(System.Random randomGenerator)
		{
			if (type == Type.RANDOM)
			{
				// The upper bound is exclusive, so the result is always a valid eye offset index.
				return randomGenerator.Next(0, ScriptableSingleton<PeopleFaceMaterialManager>.Instance.eyeUVOffsets.Length);
			}
			return eyesIndex;
		}
	}

	[Serializable]
	public class Brows
	{
		public enum Type
		{
			RANDOM,
			SPECIFIC
		}

		public Type type;

		public int browsIndex;

		public int getBrowsIndex(System.Random randomGenerator)
		{
			if (type == Type.RANDOM)
			{
				return randomGenerator.Next(0, ScriptableSingleton<PeopleFaceMaterialManager>.Instance.browUVOffsets.Length);
			}
			return browsIndex;
		}
	}

	[Serializable]
	public class SpecialThoughtEntry
	{
		public Thought.Emotion emotion;

		public string text;
	}

	public string forename;

	public string surname;

	public string nickname;

	/// <summary>
	/// UniquePersonManager reads this during reset to build its staff list.
	/// </summary>
	public bool isParkitectStaff;

	public Tag tag;

	public BodyPartsContainer bodyPartsContainer;

	public VOContainer voiceContainer;

	public SkinColor skinColor;

	public PersonColor hairColor;

	public PersonColor customColorSlot2;

	public PersonColor customColorSlot3;

	public Eyes eyes;

	public Brows brows;

	public bool useGender;

	public Person.Gender gender;

	public bool useNauseaTolerance;

	[Range(0f, 1f)]
	public float nauseaTolerance;

	public bool useMoney;

	public float money;

	public bool useIntensity;

	[Range(0f, 1f)]
	public float minIntensity;

	[Range(0f, 1f)]
	public float maxIntensity;

	public bool usePatience;

	[Range(0f, 1f)]
	public float patience;

	public bool useGrumpiness;

	[Range(0f, 1f)]
	public float grumpiness;

	public bool useTidiness;

	[Range(0f, 1f)]
	public float tidiness;

	public bool useGenerosity;

	[Range(0f, 1f)]
	public float generosity;

	public SpecialThoughtEntry[] specialThoughts;

	/// <summary>
	/// UniquePersonManager assigns this on each reset; it is this person's position in the
	/// manager's list.
	/// </summary>
	[HideInInspector]
	public int id;

	/// <summary>
	/// Returns true if any one of the three names is non-empty. All three must be non-null, or
	/// Length throws.
	/// </summary>
	public bool hasName()
	{
		bool result;
		if (!(forename.Length > 0) && !(surname.Length > 0))
		{
			result = (nickname.Length > 0);
		}
		else
		{
			result = true;
		}
		return result;
	}
}
