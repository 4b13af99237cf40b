/*
 * Spins this object about the up axis at 80° per second; after the start button, it also turns the
 * child's world yaw toward 45°.
 */
using UnityEngine;

public class Test : MonoBehaviour
{
    public Transform child;
    bool rot = false;
    void Update()
    {
        transform.Rotate(Vector3.up, 80f * Time.deltaTime);
        if (this.rot)
        {
            var endAngle = 45f;
            var eulerAngles = child.eulerAngles;
            var angle = eulerAngles.y;

            var speed = 80f;
            // A yaw of 90° gives DeltaAngle -45, so the speed doubles to 160° per second.
            if (Mathf.DeltaAngle(angle, endAngle) < 0f)
            {
                speed += 80f;
            }

            angle = Mathf.MoveTowardsAngle(angle, endAngle, speed * Time.deltaTime);
            eulerAngles.y = angle;
            child.eulerAngles = eulerAngles;
        }
    }

    private void OnGUI()
    {
        if (GUILayout.Button("start"))
        {
            rot = true;
        }
    }
}
