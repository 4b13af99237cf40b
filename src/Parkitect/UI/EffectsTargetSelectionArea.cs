/*
 * A circular target area for effects, of radius 4, with a top marker at an adjustable height and a
 * horizontal marker that can be dragged inside the circle; both values are reported through
 * events. Start applies the initial values and creates a separate height handle that reads its
 * base position and height from this area and writes height back through setHeight. Update runs
 * the horizontal drag by raycasting onto the top marker's horizontal plane, with optional grid
 * snapping. LateUpdate eases the height handle's base position around the rim toward the camera
 * side.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using Quaternion = UnityEngine.Quaternion;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;


namespace Parkitect.UI
{
    public class EffectsTargetSelectionArea : MonoBehaviour
    {
        public delegate void OnHeightChanged(float height);
        public delegate void OnHorizontalOffsetChanged(Vector2 offset);

        /// <summary>
        /// Raised on every setHeight call; onHorizontalOffsetChanged fires only when the offset
        /// actually differs.
        /// </summary>
        public event OnHeightChanged onHeightChanged;
        public event OnHorizontalOffsetChanged onHorizontalOffsetChanged;

        /// <summary>
        /// Largest distance, in top-marker local units, that the horizontal offset may have from
        /// the center.
        /// </summary>
        public const float radius = 4f;
        
        [SerializeField] private Transform topMarkerTransform;
        [SerializeField] private Transform horizontalMarkerTransform;
        /// <summary>
        /// Used directly as the bound on squared distance in the grab test, so 0.5 allows grabbing
        /// within about 0.71 units.
        /// </summary>
        [SerializeField][Range(0, 2)] private float horizontalMarkerRadius;
        [Range(0, 2f)][SerializeField] private float heightHandleDistance = 0.5f;

        /// <summary>
        /// Offset in the top marker's local x/z plane; y here stands for local z.
        /// </summary>
        private Vector2 horizontalOffset;
        private float height;

        public float minHeight = 5f;
        public float maxHeight = 20f;

        private EffectsTargetSelectionHeightHandle heightHandle;
        private Vector3 handleDirection;
        private Vector3 heightHandleBasePosition;
        private bool draggingHorizontal;

        private void Awake()
        {
            height = minHeight;
            horizontalOffset = Vector2.zero;
        }

        private void Start()
        {
            setHeight(height);
            setHorizontalOffset(horizontalOffset);
            
            // The created handle belongs to this area and is destroyed in OnDestroy.
            heightHandle = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.effectsTargetSelectionHeightHandle);
            heightHandle.setSelectionArea(this);
        }

        private void Update()
        {
            // A drag can only start while the mouse is off UI elements, but a drag already under
            // way keeps going over them.
            if (draggingHorizontal || !UIUtility.isMouseOverUIElement())
            {
                updateDragHorizontal();    
            }
        }

        private void updateDragHorizontal()
        {
            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            var plane = new Plane(Vector3.up, topMarkerTransform.position);
            
            if (plane.Raycast(ray, out var distance))
            {
                var worldHitPos = ray.GetPoint(distance);
                var localHitPos = topMarkerTransform.InverseTransformPoint(worldHitPos);
                var pos = new Vector2(localHitPos.x, localHitPos.z);

                // Grabbing happens only on the frame the left button goes down, near the current
                // offset.
                if (Input.GetMouseButtonDown(0) && Vector2.SqrMagnitude(pos - horizontalOffset) <= horizontalMarkerRadius)
                {
                    draggingHorizontal = true;
                }

                if (draggingHorizontal)
                {
                    // Points outside the circle are pulled onto its edge.
                    if (pos.sqrMagnitude > radius * radius)
                    {
                        pos = pos.normalized * radius;
                    }
                    
                    //snap to grid
                    if (InputManager.getKey("BuildingSnapToGrid"))
                    {
                        var snapWorldPos = topMarkerTransform.TransformPoint(new Vector3(pos.x, 0, pos.y));
                        
                        // World x and z snap to the nearest quarter unit; 1.37 gives round(5.48) /
                        // 4 = 1.25.
                        var finalPos = new Vector3(Mathf.Round(snapWorldPos.x * 4) / 4f, snapWorldPos.y, Mathf.Round(snapWorldPos.z * 4) / 4f);
                        var finalLocalPos = topMarkerTransform.InverseTransformPoint(finalPos);
                        pos = new Vector2(finalLocalPos.x, finalLocalPos.z);
                        
                        //outside of circle
                        if (pos.sqrMagnitude > radius * radius)
                        {
                            var centerPos = topMarkerTransform.TransformPoint(Vector3.zero);

                            // Each axis is rounded toward the center instead of to nearest: floor
                            // on the side above the center, ceil on the side below.
                            var boundsFlooredPos = new Vector3
                            (
                                snapWorldPos.x > centerPos.x ? Mathf.Floor(snapWorldPos.x * 4) / 4f : Mathf.Ceil(snapWorldPos.x * 4) / 4f,
                                snapWorldPos.y,
                                snapWorldPos.z > centerPos.z ? Mathf.Floor(snapWorldPos.z * 4) / 4f : Mathf.Ceil(snapWorldPos.z * 4) / 4f
                            );
                            var boundsFlooredLocalPos = topMarkerTransform.InverseTransformPoint(boundsFlooredPos);
                            var boundsFlooredPos2 = new Vector2(boundsFlooredLocalPos.x, boundsFlooredLocalPos.z);

                            var delta = pos - boundsFlooredPos2;
                            
                            var posX = new Vector2(boundsFlooredPos2.x, pos.y);
                            var posZ = new Vector2(pos.x, boundsFlooredPos2.y);

                            var magX = Mathf.Abs(delta.x);
                            var magZ = Mathf.Abs(delta.y);
                            
                            // Moving only the axis that shifts less is tried first, then the other
                            // axis; if neither single-axis point is inside, both axes take the
                            // inward values.
                            if (posX.sqrMagnitude <= radius * radius && magX <= magZ)
                            {
                                pos = posX;
                            } else if (posZ.sqrMagnitude <= radius * radius && magZ <= magX)
                            {
                                pos = posZ;
                            }
                            else // not inside of circle, just use min/max bounds
                            {
                                pos = boundsFlooredPos2;
                            }
                        }
                        else
                        {
                            // Points inside the circle are rounded to multiples of 0.05 local
                            // units, so 1.2497 becomes 1.25.
                            pos.x = Mathf.Round(pos.x * 20) / 20.0f;
                            pos.y = Mathf.Round(pos.y * 20) / 20.0f;
                        }
                    }
                    
                    setHorizontalOffset(pos);
                }
            }

            // Release ends the drag even on frames where the ray misses the plane.
            if (draggingHorizontal && Input.GetMouseButtonUp(0))
            {
                draggingHorizontal = false;
            }
        }
        private void OnDestroy()
        {
            if (heightHandle != null)
            {
                Destroy(heightHandle.gameObject);
            }
        }

        private void LateUpdate()
        {
            // Camera backward and right directions are flattened onto the ground; looking straight
            // down flattens backward to zero, and right is used instead.
            var cameraProjectedFacing = Vector3.ProjectOnPlane(-Camera.main.transform.forward, Vector3.up);
            var cameraProjectedRight = Vector3.ProjectOnPlane(Camera.main.transform.right, Vector3.up);
            if (cameraProjectedFacing.sqrMagnitude == 0f)
            {
                cameraProjectedFacing = cameraProjectedRight;
            }
            // Target direction lies halfway between camera right and toward the camera; it moves
            // at most 3 per real second, so the handle swings smoothly around the rim when the
            // camera turns.
            handleDirection = Vector3.MoveTowards(handleDirection, Vector3.Slerp(cameraProjectedRight, cameraProjectedFacing, 0.5f).normalized, Time.unscaledDeltaTime * 3);
            // Base sits radius plus heightHandleDistance out from this object's position, outside
            // the circle.
            heightHandleBasePosition = transform.position + handleDirection.normalized * (radius + heightHandleDistance);
        }

        public Vector3 getHeightHandleBasePosition()
        {
            return heightHandleBasePosition;
        }

        public void setHeight(float height)
        {
            // Stored height is clamped to [minHeight, maxHeight].
            this.height = Mathf.Clamp(height, minHeight, maxHeight);
            topMarkerTransform.localPosition = Vector3.up * height;
            onHeightChanged?.Invoke(height);
        }

        public void setHorizontalOffset(Vector2 offset)
        {
            var oldOffset = horizontalOffset;
            horizontalOffset = offset;
            // Marker moves on every call, even when the offset is unchanged.
            horizontalMarkerTransform.localPosition = new Vector3(offset.x, 0, offset.y);
            if (oldOffset != offset)
            {
                onHorizontalOffsetChanged?.Invoke(offset);
            }
        }

        public float getHeight()
        {
            return height;
        }
    }
}
