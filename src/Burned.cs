/*
 * Gives a person a temporary burned look that lasts 180 seconds. Awake caches the Person and its
 * current custom colors and registers with ObjectEventManager. eventFixedStart clears tiredness,
 * sets the sugar boost to 1 and attaches a smoke particle system to the head. Update fades every
 * color from dark brown back to its default, removes the smoke after 90 seconds and destroys the
 * component after 180. OnDestroy reapplies the default colors and unregisters.
 */
using System;
using UnityEngine;

public class Burned : MonoBehaviour, IFixedStartEvent, IEventedObject
{
	private void Awake()
	{
		this.person = base.GetComponent<Person>();
		CustomColorsAbstract component = base.GetComponent<CustomColorsAbstract>();
		if (component != null)
		{
			this.defaultColors = component.getColors();
			this.zappedColors = new Color[this.defaultColors.Length];
		}
		ObjectEventManager.Instance.addObject(this);
	}

	public virtual void eventFixedStart()
	{
		this.person.Tiredness = 0f;
		this.person.SugarBoost = 1f;
		this.zappedParticles = UnityEngine.Object.Instantiate<ParticleSystem>(ScriptableSingleton<AssetManager>.Instance.zappedSmokeGO);
		this.zappedParticles.transform.parent = this.person.head.transform;
		this.zappedParticles.transform.localPosition = Vector3.zero;
	}

	private void Update()
	{
		if (this.zappedColors != null)
		{
			this.time += Time.deltaTime;
			for (int i = 0; i < this.zappedColors.Length; i++)
			{
				// The blend weight is time/180, so at 45 seconds each color is 0.25 of the way
				// back to its default.
				this.zappedColors[i] = Color.Lerp(this.zappedColor, this.defaultColors[i], Mathf.InverseLerp(0f, 180f, this.time));
			}
			CustomColorsUtility.recursiveApply(this.zappedColors, base.transform, false, false, 0);
			if (this.time > 90f && this.zappedParticles != null)
			{
				UnityEngine.Object.Destroy(this.zappedParticles.gameObject);
				this.zappedParticles = null;
			}
			if (this.time > 180f)
			{
				UnityEngine.Object.Destroy(this);
			}
		}
	}

	private void OnDestroy()
	{
		if (this.zappedParticles != null)
		{
			UnityEngine.Object.Destroy(this.zappedParticles.gameObject);
		}
		CustomColorsUtility.recursiveApply(this.defaultColors, base.transform, false, false, 0);
		ObjectEventManager.Instance.removeObject(this);
	}

	private const float duration = 180f;

	protected Person person;

	private Color[] defaultColors;

	private Color[] zappedColors;

	private Color zappedColor = new Color(0.1f, 0.08f, 0.04f);

	private float time;

	private ParticleSystem zappedParticles;
}
