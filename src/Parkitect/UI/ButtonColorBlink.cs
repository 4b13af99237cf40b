/*
 * Makes a UI Image blink by cross-fading it, on unscaled time, back and forth between blinkColor
 * and the color it had at Awake. Each fade and each pause lasts blinkInterval. start() runs the
 * endless loop, and stop() ends it and fades back.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Parkitect.UI    {

public class ButtonColorBlink : MonoBehaviour 
{
	public Color blinkColor;
	public float blinkInterval = 1.0f;

	private Image image;

	private Color originalColor;

	private void Awake()
	{
		this.image = this.GetComponent<Image>();
		originalColor = this.image.color;
	}

	public void start()
	{
		StartCoroutine(colorFade());
	}

	IEnumerator colorFade()
	{
		while (true)
		{
			this.image.CrossFadeColor(blinkColor, blinkInterval, true, false);
			yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(blinkInterval));
			this.image.CrossFadeColor(originalColor, blinkInterval, true, false);
			yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(blinkInterval));
		}
	}

	public void stop()
	{
		// Also ends the nested unscaled wait coroutines, because colorFade started them on this
		// same component.
		StopAllCoroutines();
		
		this.image.CrossFadeColor(originalColor, blinkInterval, true, false);
	}
}

}
