/*
 * Runs a screen transition of cloud images scrolling vertically across the canvas. Start creates
 * the pool; startAnimation places every image just past the edge opposite the travel direction and
 * marks it active. Update moves active images and wraps each one that leaves the far edge. After
 * stopAnimation, images that leave are dropped instead, so isRunning stays true until the last one
 * has left.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CloudTransitionAnim : MonoBehaviour {
	public Sprite[] sprites;
	public Image imageGO;
	public RectTransform canvasRect;

	private RectTransform rectTransform;

	private List<Image> activeImages = new List<Image>();
	private List<Image> images = new List<Image>();

	private bool running;
	public bool isRunning { get { return activeImages.Count > 0; } }
	/// <summary>
	/// Starts at -1 so Start stacks the pool above the top edge, out of view.
	/// </summary>
	private int direction = -1;

	private void Start() {
		rectTransform = GetComponent<RectTransform>();

		// One image per 10000 square units: an 800 by 600 rect gives 48 images.
		int imagesCount = Mathf.RoundToInt(rectTransform.rect.width * rectTransform.rect.height) / 10000;
		for (int i = 0; i < imagesCount; i++) {
			Image img = Instantiate(imageGO);
			img.sprite = sprites[Random.Range(0, sprites.Length)];
			img.transform.SetParent(transform, false);
			repositionImage(img);

			// Later images grow from 0.5 toward 1 and shift from a bluish grey toward white.
			float f = Mathf.Lerp(0.5f, 1f, (float)i / imagesCount);
			Vector3 scale = img.rectTransform.localScale;
			scale = Vector3.one * f;
			img.rectTransform.localScale = scale;
			Vector3 pos = img.rectTransform.localPosition;
			// z is not used for depth; Update multiplies speed by it, giving 0.5 to 1.5 times the
			// base speed.
			pos.z = f + Random.value / 2;
			pos.y += -direction * Random.value * rectTransform.rect.height;
			img.rectTransform.localPosition = pos;
			img.color = Color.Lerp(new Color(0.75f, 0.75f, 0.88f), Color.white, f);

			images.Add(img);
		}
	}

	public void startAnimation(int direction = 1) {
		this.direction = direction;
		running = true;
		foreach (Image img in images) {
			repositionImage(img);
			Vector3 pos = img.rectTransform.localPosition; ;
			pos.y += -direction * Random.value * rectTransform.rect.height;
			img.rectTransform.localPosition = pos;
			activeImages.Add(img);
		}
	}

	public void stopAnimation() {
		running = false;
	}

	private void repositionImage(Image image) {
		Vector3 pos = image.rectTransform.localPosition;
		pos.x = -rectTransform.rect.width / 2 + Random.value * rectTransform.rect.width;
		// For direction 1 this lands below the bottom edge, for -1 above the top, with up to 100
		// units of jitter.
		pos.y = -direction * ((canvasRect.rect.height + image.rectTransform.rect.height) / 2 + Random.value * 100);
		image.rectTransform.localPosition = pos;
	}

	private void Update() {
		// Iterating backwards keeps RemoveAt from skipping the next image.
		for (int i = activeImages.Count-1; i >= 0; i--) {
			Image img = activeImages[i];
			Vector3 pos = img.rectTransform.localPosition;
			// 800 units per second times z, divided by the canvas scale so on-screen speed does
			// not depend on canvas scaling.
			pos.y += Time.deltaTime * 800 * pos.z / canvasRect.localScale.y * direction;
			img.rectTransform.localPosition = pos;
			if (direction > 0 && pos.y > (canvasRect.rect.height + img.rectTransform.rect.height) / 2
				|| direction < 0 && pos.y < -(canvasRect.rect.height + img.rectTransform.rect.height) / 2) {

				if (running) {
					repositionImage(img);
				} else {
					activeImages.RemoveAt(i);
				}
			}

		}
	}
}
