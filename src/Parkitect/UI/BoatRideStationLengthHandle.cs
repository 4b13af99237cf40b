/*
 * A flat world-space handle at the back end of a boat ride's station that lengthens or shortens it
 * by dragging. setBoatRide attaches it, parents it to the world-space canvas and registers it with
 * UIWorldSpaceController; OnDestroy unregisters it. While the left button is held, each Update
 * projects the mouse onto the ride's horizontal plane and measures how far past the station end it
 * lies. That distance is limited by terrain and length rules, then sent as a length-change command
 * in whole units, with a build or destroy sound matching the result.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MathF = UnityEngine.Mathf;
using Plane = UnityEngine.Plane;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;

namespace Parkitect.UI
{
    public class BoatRideStationLengthHandle : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private Image icon;
        [SerializeField] private float animationAdditionalHeight = 5f;

        private const int dragHeight = 1;

        private RectTransform rectTransform;
        
        private BoatRide boatRide;
        /// <summary>
        /// World units past the current station end, measured along the ride's backward direction;
        /// positive means lengthening.
        /// </summary>
        private float dragAmount; //screenHeight
        private bool isDragging;

        private float defaultHeight;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            defaultHeight = 45;
        }

        private void Update()
        {
            // Nothing to track or place until setBoatRide has run.
            if (boatRide == null)
            {
                return;
            }
            
            Vector2 size = icon.rectTransform.sizeDelta;
            size.y = defaultHeight + animationAdditionalHeight * MathF.Abs(MathF.Sin(Time.realtimeSinceStartup * 4));
            icon.rectTransform.sizeDelta = size;
            

            if (isDragging)
            {
                OnDrag();
            }

            updatePosition();
        }

        private void OnDestroy()
        {
            if (GameController.Instance.isQuittingGame)
            {
                return;
            }
            
            UIWorldSpaceController.Instance.onRemoveWorldSpaceUI();
        }

        private void updatePosition()
        {
            // Handle sits visual station length plus pending drag behind the ride origin, along
            // -forward.
            rectTransform.position = boatRide.transform.position - boatRide.transform.forward * (boatRide.getVisualStationLength() + dragAmount);
        }

        public void setBoatRide(BoatRide boatRide)
        {
            this.boatRide = boatRide;
            
            rectTransform.SetParent(UIWorldSpaceController.Instance.rectTransform, false);
            UIWorldSpaceController.Instance.onAddWorldSpaceUI();

            // Lies flat facing down, with its up axis along the ride's forward direction.
            rectTransform.rotation = Quaternion.LookRotation(Vector3.down, boatRide.transform.forward);
            updatePosition();
        }
        
        public void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            
            isDragging = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            dragAmount = 0f;

            isDragging = false;
        }

        public void OnDrag()
        {
            var plane = new Plane(Vector3.up, boatRide.transform.position);
            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            plane.Raycast(ray, out var distance);
            var mousePosition = ray.GetPoint(distance);

            // Back end of the station, where lengthening starts.
            Vector3 intakeEntrance = boatRide.transform.position - boatRide.transform.forward * boatRide.getVisualStationLength();
            // Negated because the station extends along -forward, so moving away from the ride
            // gives a positive drag.
            dragAmount = -Vector3.Dot((mousePosition - intakeEntrance), boatRide.transform.forward);

            //cant go below 1
            if (dragAmount < 0 && boatRide.getVisualStationLength() <= 1)
            {
                dragAmount = 0;
                return;
            }
            
            // Lengthening is capped by terrain, one whole unit at a time starting two units past
            // the end. The first tile that has land without water, or land higher than 0.1 above
            // the ride, stops it. For example, a drag of 3.4 checks 4 tiles; if the second one
            // blocks, the drag is cut to 1.
            if (dragAmount > 0)
            {
                int maxDragAmount = 0;
                for (int i = 0; i < MathF.CeilToInt(dragAmount); i++)
                {
                    LandPatch landPatch = GameController.Instance.park.getTerrain(intakeEntrance - boatRide.transform.forward * (i + 2));
                    //is there land and if so is it above water level
                    if (landPatch != null && (!landPatch.hasWater() || landPatch.getHighestHeight() > boatRide.transform.position.y + 0.1f))
                    {
                        break;
                    }
                
                    maxDragAmount++;
                }
                
                dragAmount = MathF.Min(dragAmount, maxDragAmount);
            }
            
            // Rounded to whole units, so nothing changes until the mouse is half a unit past the
            // end.
            int deltaLength = MathF.RoundToInt(dragAmount);
            
            //cant go below 1
            if (boatRide.getVisualStationLength() + deltaLength < 1)
            {
                // Shrinking stops at length 1.
                deltaLength = -boatRide.getVisualStationLength() + 1;
            }

            if (!boatRide.canChangeStationLengthTo(boatRide.getVisualStationLength() + deltaLength))
            {
                // A length the ride rejects is replaced by the difference to its maximum station
                // length.
                deltaLength = MathF.RoundToInt(boatRide.getMaximumStationLength() - boatRide.getVisualStationLength());
            }
            
            // Zero change clears the pending drag and waits for a larger one.
            if (deltaLength == 0)
            {
                dragAmount = 0f;
                return;
            }
            
            int startLength = boatRide.getVisualStationLength();
            // The sound follows the visual length actually reached after the command, not the
            // requested change.
            CommandController.Instance.addCommand<AttractionChangeBoatRideLengthCommand>(new AttractionChangeBoatRideLengthCommand(boatRide, boatRide.getVisualStationLength() + deltaLength));
            dragAmount = 0f;
            int diff = boatRide.getVisualStationLength() - startLength;
            if (diff > 0)
            {
                boatRide.buildSection.play2D();
            } else if (diff < 0)
            {
                boatRide.destroySection.play2D();
            }
        }
    }
}
