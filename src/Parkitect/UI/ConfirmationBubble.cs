/*
 * A small confirm/cancel popup, created from a prefab by launch, that moves itself to the top of
 * the windows canvas and registers its close method with EscapeHierarchy. It scales open and shut
 * vertically with unscaled-time coroutines and destroys itself when the close animation ends.
 * Confirming plays a sound, raises OnConfirmed and closes; cancelling, escape or, by default, a
 * mouse click outside its rectangle closes it and raises OnClosed with whether focus was lost.
 * positionTo places it beside a target and mirrors it and its arrow to the left when it would run
 * past the right screen edge.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class ConfirmationBubble : MonoBehaviour
	{
		public bool closeWhenFocusIsLost = true;

		public RectTransform rectTransform { get; private set; }
		public RectTransform arrow;

		public event OnConfirmedHandler OnConfirmed;
		public event OnClosedHandler OnClosed;

		void Awake()
		{
			this.rectTransform = this.GetComponent<RectTransform>();

			this.rectTransform.SetParent(UIWindowsController.Instance.transform, false);
			this.rectTransform.SetAsLastSibling();

			EscapeHierarchy.Instance.push(this.close);
		}

		void Start()
		{
			this.StartCoroutine(this.animateOpen());
		}

		void Update()
		{
			if (this.closeWhenFocusIsLost)
			{
				if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
				{
					if (RectTransformUtility.RectangleContainsScreenPoint(this.rectTransform, Input.mousePosition) == false)
					{
						this.close(true);
					}
				}
			}
		}

		public void close()
		{
			this.close(false);
		}

		void close(bool lostFocus)
		{
			// The same method pushed in Awake is removed, so the entry is gone whichever way the
			// bubble closes.
			EscapeHierarchy.Instance.remove(this.close);

			// Stops an open animation still running so two coroutines don't write the scale at
			// once.
			this.StopAllCoroutines();
			this.StartCoroutine(this.animateClose());

			if (this.OnClosed != null) this.OnClosed(lostFocus);
		}

		public void cancel()
		{
			ScriptableSingleton<SoundAssetManager>.Instance.cancelSound.play2D();
			this.close();
		}

		public void confirm()
		{
			ScriptableSingleton<SoundAssetManager>.Instance.confirmSound.play2D();
			if (this.OnConfirmed != null) this.OnConfirmed();
			this.close();
		}

		System.Collections.IEnumerator animateOpen()
		{
			var scale = this.rectTransform.localScale;
			float t = 0f;
			while (t < 1f)
			{
				// At a rate of 6 the open takes about a sixth of a second of real time, whatever
				// the time scale.
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime  * 6f);
				scale.y = Mathfx.Berp(0f, 1f, t);
				this.rectTransform.localScale = scale;
				yield return null;
			}
			this.rectTransform.localScale = Vector3.one;
		}

		System.Collections.IEnumerator animateClose()
		{
			var scale = this.rectTransform.localScale;
			float t = 0f;
			while (t < 1f)
			{
				// At a rate of 20 the close takes about a twentieth of a second.
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime  * 20f);
				scale.y = 1 - t;
				this.rectTransform.localScale = scale;
				yield return null;
			}
			GameObject.Destroy(this.gameObject);
		}

		// position bubble next to a rectTransform
		public void positionTo(RectTransform positionedToTransform)
		{
			Vector3[] corners = new Vector3[4];
			positionedToTransform.GetWorldCorners(corners);

			// Centre of the target from its bottom-left and top-right world corners; an offset of
			// half its width reaches its right edge.
			var position = corners[0] + (corners[2] - corners[0]) / 2f;
			var width = corners[2].x - corners[0].x;

			this.positionTo(position, Vector3.right * width/2);
		}

		public void positionTo(Vector3 position)
		{
			this.positionTo(position, Vector3.right * 20);
		}

		public void positionTo(Vector3 position, Vector3 offset)
		{
			// Half the bubble width plus the arrow width; e.g. a 200-wide bubble with a 10-wide
			// arrow is shifted 110 right of the offset point.
			var rightOffset = rectTransform.rect.width / 2f + arrow.rect.width;
			position += offset;
			position.x += rightOffset;
			rectTransform.position = position;

			Vector3[] corners = new Vector3[4];
			rectTransform.GetWorldCorners(corners);
			// Past the right edge, both shifts are mirrored to the left, and the arrow is flipped
			// by a negative y scale and anchored to the bubble's right side.
			if (corners[2].x > Screen.width)
			{
				position -= offset * 2f;
				position.x -= rightOffset * 2f;
				rectTransform.position = position;

				var scale = arrow.localScale;
				scale.y = -1;
				arrow.localScale = scale;

				var anchor = arrow.anchorMin;
				anchor.x = 1;
				arrow.anchorMin = anchor;
				arrow.anchorMax = anchor;

				var anchoredPosition = arrow.anchoredPosition;
				anchoredPosition.x = 5;
				arrow.anchoredPosition = anchoredPosition;
			}

			rectTransform.ClampToScreenBounds();
		}

		public static ConfirmationBubble launch(OnConfirmedHandler onConfirmedHandler)
		{
			// Instantiating runs Awake, so the bubble is already parented and registered for
			// escape before the handler is attached.
			var bubble = GameObject.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.confirmationBubbleGO);
			bubble.OnConfirmed += onConfirmedHandler;
			return bubble;
		}

		public static ConfirmationBubble launch(RectTransform attachedTo, OnConfirmedHandler onConfirmedHandler)
		{
			var bubble = launch(onConfirmedHandler);
			bubble.positionTo(attachedTo);
			return bubble;
		}

		public delegate void OnClosedHandler(bool lostFocus);
		public delegate void OnConfirmedHandler();
	}
}
