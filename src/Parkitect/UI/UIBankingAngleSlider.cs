/*
 * A circular slider for a banking angle. A press on the ring around the handle starts a drag, and
 * drags and scroll steps are turned into an angle. That angle is snapped, clamped by the absolute
 * and per-segment limits, and stored through the angle property. Each change raises
 * OnDeltaAngleChanged with the offset from startAngle, then redraws the handle, rotation
 * indicator, text and delta arc. Three copies of one source material draw the arcs for the
 * absolute limit, the segment limit and the current delta. The limit setters write to those
 * copies, so they rely on Awake having run.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class UIBankingAngleSlider : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler, IScrollHandler
	{
		/// <summary>
		/// Subscribers receive angle minus startAngle, not the absolute angle.
		/// </summary>
		public delegate void OnAngleChangedHandler(int deltaAngle);
		public event OnAngleChangedHandler OnDeltaAngleChanged;

		/// <summary>
		/// Added when placing the handle and subtracted when reading the pointer, so angle 0 maps
		/// to 270°: cos 270 = 0 and sin 270 = -1, which puts the handle straight below the pivot.
		/// </summary>
		private const float angleOffset = 270f;

		[SerializeField]
		private UIBankingAngleSliderHandle handle;
		[SerializeField]
		private RectTransform rotationIndicator;
		[SerializeField]
		private TMPro.TextMeshProUGUI angleText;
		[SerializeField]
		private Material angleLimitMaterial;
		[SerializeField]
		private Image bankingAngleLimitImage;
		[SerializeField]
		private Image bankingAngleSegmentLimitImage;
		[SerializeField]
		private Image bankingAngleDeltaImage;
		[SerializeField]
		private bool highlightAngleDelta = true;

		public bool inverted;

		[NonSerialized]
		public bool limitDeltaAngle = true;

		/// <summary>
		/// Combined with angleLimit in snapLimitAndSetAngle, where the allowed swing is min(2 *
		/// angleLimit, this value).
		/// </summary>
		private int __deltaAngleLimit = 360;
		private int __angle;
		/// <summary>
		/// Stays 0 until set, and while it is 0 every snapped angle is clamped to 0. At 180 or more
		/// the absolute clamp is dropped and dragging handles wrap-around instead.
		/// </summary>
		private int __angleLimit;
		private bool __interactable = true;
		private int __startAngle;

		private Material angleLimitMaterialInstance;
		private Material angleSegmentLimitMaterialInstance;
		private Material angleDeltaMaterialInstance;

		private RectTransform rectTransform;

		/// <summary>
		/// The distance from the pivot to the handle as placed in the prefab. It serves as the
		/// radius both for placing the handle and for hit-testing presses.
		/// </summary>
		private float handleRadius;
		private float handleSize;
		/// <summary>
		/// The indicator's authored z rotation, added to every angle so that offset is kept.
		/// </summary>
		private float rotationIndicatorInitialRotation;
		/// <summary>
		/// Set only when a press lands on the ring. It gates OnDrag and blocks scrolling during a
		/// drag.
		/// </summary>
		private bool isDragging;

		#region Methods

		private void Awake()
		{
			rotationIndicatorInitialRotation = rotationIndicator.localEulerAngles.z;
			rectTransform = GetComponent<RectTransform>();
			handleRadius = handle.transform.localPosition.magnitude;

			// Each image gets its own material copy, so setting _StartAngle or _DeltaAngle for one
			// arc leaves the other two arcs alone.
			angleLimitMaterialInstance = Instantiate(angleLimitMaterial) as Material;
			bankingAngleLimitImage.material = angleLimitMaterialInstance;

			angleSegmentLimitMaterialInstance = Instantiate(angleLimitMaterial) as Material;
			bankingAngleSegmentLimitImage.material = angleSegmentLimitMaterialInstance;

			angleDeltaMaterialInstance = Instantiate(angleLimitMaterial) as Material;
			bankingAngleDeltaImage.material = angleDeltaMaterialInstance;
		}

		private void Start()
		{
			repositionHandle();

			// Read in Start and used as the ring thickness for hit tests; until then it is 0.
			this.handleSize = handle.rectTransform.rect.height;
		}

		private void OnDestroy()
		{
			// Stops the sound started in OnPointerDown in case the slider is destroyed during a
			// drag.
			ScriptableSingleton<SoundAssetManager>.Instance.buildTrackBankingAngleChange.stop();
		}

		public bool interactable
		{
			get { return __interactable; }
			set
			{
				__interactable = value;
				// The segment-limit arc is shown only while the slider accepts input.
				bankingAngleSegmentLimitImage.gameObject.SetActive(__interactable);
			}
		}

		public int angleLimit
		{
			get { return __angleLimit; }
			set
			{
				__angleLimit = value;
				// The arc starts at +limit and spans -2 * limit. For example, a limit of 30 gives
				// start 30 and delta -60, which covers -30 to 30.
				angleLimitMaterialInstance.SetFloat("_StartAngle", value);
				angleLimitMaterialInstance.SetFloat("_DeltaAngle", -2 * value);
			}
		}

		public int startAngle {
			get { return __startAngle; }
			set {
				// The comparison uses the normalized value, so the stored start is always
				// normalizeAngle180's result.
				value = MathUtility.normalizeAngle180(value);

				if(__startAngle != value) {
					__startAngle = value;
					// The angle is reset to the start, which makes the delta 0. It is written to
					// the field directly, so the angle setter's equality check cannot suppress the
					// event and redraw below.
					__angle = value;

					invokeDeltaAngleChanged();
					repositionHandle();
				}
			}
		}

		public int angle
		{
			get { return __angle; }
			set
			{
				// Assigning the current value does nothing, with no event and no redraw. This
				// setter applies no snapping or limits itself.
				if (__angle != value)
				{
					__angle = value;
					invokeDeltaAngleChanged();
					repositionHandle();
				}
			}
		}

		public int deltaAngle {
			// For example, start 10 and angle 40 give 30. The setter goes through angle, so no
			// snapping or clamping is applied.
			get { return __angle - __startAngle; }
			set { this.angle = __startAngle + value; }
		}

		public int deltaAngleLimit {
			get { return __deltaAngleLimit; }
			set {
				// Only the absolute value is stored. The current angle is then re-snapped and
				// re-clamped under the new limit, so set angleLimit before this property.
				__deltaAngleLimit = value = Math.Abs(value);

				snapLimitAndSetAngle(this.angle);

				float fromAngle;
				float toAngle;

				// The segment arc is a full circle when both limits are 180 or more, otherwise a
				// ±value window around the start. With a finite angleLimit the window is also cut
				// to ±angleLimit: for angleLimit 60, start 30 and value 45, the arc runs from
				// max(-60, -15) = -15 to min(60, 75) = 60.
				if(this.angleLimit >= 180) {
					if(this.deltaAngleLimit >= 180) {
						fromAngle = 0f;
						toAngle = 360f;
					} else {

						fromAngle = this.startAngle - value;
						toAngle = this.startAngle + value;

						MathUtility.normalizeAngleSpan(ref fromAngle, ref toAngle);
					}
				} else {
					fromAngle = Mathf.Max(-this.angleLimit, this.startAngle - value);
					toAngle = Mathf.Min(this.angleLimit, this.startAngle + value);

					MathUtility.normalizeAngleSpan(ref fromAngle, ref toAngle);
				}

				angleSegmentLimitMaterialInstance.SetFloat("_StartAngle", fromAngle);
				angleSegmentLimitMaterialInstance.SetFloat("_DeltaAngle", toAngle - fromAngle);
			}
		}

		/// <summary>
		/// The step is 45° while the BuildingChangeHeight key is held, otherwise 5°.
		/// </summary>
		private static int snapAngle { get { return InputManager.getKey("BuildingChangeHeight") ? 45 : 5; } }

		public void OnScroll(PointerEventData eventData)
		{
			if (!interactable || isDragging)
				return;

			int snap = snapAngle;

			float gain = Mathf.Sign(eventData.scrollDelta.y) * snap;

			// If the angle is off the snap grid, half a step lets rounding land on the next grid
			// line instead of skipping it. With snap 45 and angle 30, a full step gives 75, which
			// rounds to 90; half a step gives 52.5, which rounds to 45.
			if (Mathf.RoundToInt(Mathf.Abs((float) angle)) % snap > 1)
				gain /= 2f;

			this.snapLimitAndSetAngle(angle + gain);
		}

		public void OnPointerDown(PointerEventData pointerEventData)
		{
			if (!interactable)
				return;
			
			Vector2 localPt;

			RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pointerEventData.position, pointerEventData.pressEventCamera, out localPt);

			float distanceToPivot = localPt.magnitude;

			// Only presses on a ring handleSize wide, centred on handleRadius, start a drag. For
			// example, radius 100 and size 20 accept distances from 90 to 110.
			if (distanceToPivot > handleRadius + handleSize / 2 || distanceToPivot < handleRadius - handleSize / 2)
				return;

			isDragging = true;

			onSetHandlePosition(pointerEventData);

			// The sound is stopped first, so each accepted press restarts it.
			ScriptableSingleton<SoundAssetManager>.Instance.buildTrackBankingAngleChange.stop();
			ScriptableSingleton<SoundAssetManager>.Instance.buildTrackBankingAngleChange.play2D();
		}

		public void OnPointerUp(PointerEventData pointerEventData)
		{
			// Cleared on every release, even if the press was ignored.
			isDragging = false;

			ScriptableSingleton<SoundAssetManager>.Instance.buildTrackBankingAngleChange.stop();
		}

		public void OnDrag(PointerEventData pointerEventData)
		{
			if (isDragging)
				onSetHandlePosition(pointerEventData);
		}


		private void onSetHandlePosition(PointerEventData pointerEventData)
		{
			if (!interactable)
				return;

			Vector2 localPt;

			RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pointerEventData.position, pointerEventData.pressEventCamera, out localPt);

			int normalizedAngle = MathUtility.normalizeAngle180(this.__angle);
			// This is the part of the stored angle that normalizeAngle180 removed. It is added
			// back below so a drag continues on the same turn rather than snapping back.
			int wrapAroundDelta = this.__angle - normalizedAngle;

			// The pointer direction in degrees minus the 270° offset gives the slider angle. A
			// pointer straight below gives -90 - 270 = -360, one full turn from 0.
			float newAngleError = Mathf.Atan2(localPt.y, localPt.x) * Mathf.Rad2Deg - angleOffset;
			newAngleError = MathUtility.normalizeAngle180(newAngleError);

			// Without an absolute limit, the pointer angle is shifted by 360 to the equivalent
			// within 180 of the current angle. This way crossing the ±180 seam moves a small step
			// instead of a full turn.
			if(this.angleLimit >= 180) {
				float angleDist = newAngleError - normalizedAngle;

				if (newAngleError - normalizedAngle > 180f)
				{
					newAngleError -= 360f;
				}

				if (angleDist < -180f)
				{
					newAngleError += 360f;
				}
			}

			newAngleError += wrapAroundDelta;

			snapLimitAndSetAngle(newAngleError);
		}

		private void snapLimitAndSetAngle(float floatAngle)
		{
			int snap = snapAngle;

			// Rounds to the nearest multiple of the snap. For example, 37 with snap 5 gives 7.4,
			// which rounds to 7 and then to 35.
			int limitedNewAngle = Mathf.RoundToInt(floatAngle / snap) * snap;
			// For example, angleLimit 30 and deltaAngleLimit 45 allow a swing of min(60, 45) = 45
			// either side of the start.
			int maxDeltaAngle = Mathf.Min(this.angleLimit * 2, this.deltaAngleLimit);
			int deltaAngle = limitedNewAngle - this.startAngle;

			// With limitDeltaAngle off, only the absolute clamp below still applies.
			if(this.limitDeltaAngle) {
				deltaAngle = Mathf.Clamp(limitedNewAngle - this.startAngle, -maxDeltaAngle, maxDeltaAngle);
			}

			limitedNewAngle = this.startAngle + deltaAngle;

			// Below 180 the angle is kept within ±angleLimit. At 180 or more there is no absolute
			// bound, so the angle can run past a full turn.
			if (angleLimit < 180)
				limitedNewAngle = Mathf.Clamp(limitedNewAngle, -this.angleLimit, this.angleLimit);

			// Goes through the setter, so the event and redraw happen only on a real change.
			this.angle = limitedNewAngle;
		}


		private void invokeDeltaAngleChanged()
		{
			if (OnDeltaAngleChanged != null) {
				int deltaAngle = angle - this.startAngle;
				OnDeltaAngleChanged(deltaAngle);
			}
		}

		private void repositionHandle()
		{
			// For example, angle 90 gives 360°, which places the handle at (handleRadius, 0),
			// directly right of the pivot.
			float rad = (angle + UIBankingAngleSlider.angleOffset) * Mathf.Deg2Rad;
			float x = handleRadius * Mathf.Cos(rad);
			float y = handleRadius * Mathf.Sin(rad);
			handle.rectTransform.localPosition = new Vector3(x, y, 0);
			rotationIndicator.localRotation = Quaternion.Euler(0, 0, __angle + rotationIndicatorInitialRotation + (inverted ? 180 : 0));
			angleText.text = getAngleForUI() + "°";

			if(highlightAngleDelta) {
				// The delta arc starts at the normalized start angle and spans the signed delta,
				// so it grows in the direction of the change.
				angleDeltaMaterialInstance.SetFloat("_StartAngle", MathUtility.normalizeAngle(startAngle));
				angleDeltaMaterialInstance.SetFloat("_DeltaAngle", angle - startAngle);
			}
		}


		private int getAngleForUI()
		{
			// Only the magnitude is shown, so -30 and 30 both read "30°".
			return Mathf.Abs(MathUtility.normalizeAngle180(angle));
		}

		#endregion Methods
	}
}
