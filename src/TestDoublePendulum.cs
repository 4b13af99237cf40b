/*
 * Simulates a point hanging 0.3 units from the tip of a 6-unit arm that rotates about the origin
 * in the y–z plane. Each Update advances the point with time-corrected Verlet integration, then
 * pulls it back to 0.3 units from the arm tip. It then logs the point's angle around the tip and
 * draws the arm and link as debug lines. prevDT carries this frame's step into the next
 * integration.
 */
using UnityEngine;

public class TestDoublePendulum : MonoBehaviour
{
    public Transform gondola;
    private float armAngle;
    private float gondolaAngle;
    private float angularVelocity;
    private float rotation = 0;
    private float angularFriction = 0.3f;
    private Vector3 armPos;
    private float prevDT = 1.0f / 1000;
    private float speedRad = 0;

    class Verlet
    {
        public Vector3 pos;
        private Vector3 prevPos;

        public void integrate(float dt, float prevDt)
        {
            Vector3 p = pos;
            Vector3 a = new Vector3(0, -9.81f / 3f, 0);
            // Scaling the carried velocity by dt/prevDt keeps the motion consistent when frame
            // times vary, and 0.99 damps it; gravity is a third of 9.81. With dt = prevDt = 0.02,
            // each step adds an extra drop of 3.27 × 0.0004 ≈ 0.0013.
            pos = pos + (pos - prevPos) * (dt / prevDt) * 0.99f + a * ((dt + prevDt) / 2) * dt;
            prevPos = p;
        }
    }

    Verlet gondola1 = new Verlet();
    Verlet gondola2 = new Verlet(); 
    
    private void Update()
    {
        speedRad += Mathf.Deg2Rad * 3 * Time.deltaTime;
        speedRad = Mathf.Clamp(speedRad, 0, Mathf.PI * 0.2f);
        speedRad = 0;
        if (Input.GetMouseButton(0))
        {
            speedRad = 0;
        }
        armAngle += speedRad * Mathf.Rad2Deg * Time.deltaTime;
        
        
        gondola1.integrate(Time.deltaTime, prevDT);
        gondola2.integrate(Time.deltaTime, prevDT);
        
        armPos.z = 6 * Mathf.Cos(armAngle * Mathf.Deg2Rad);
        armPos.y = 6 * Mathf.Sin(armAngle * Mathf.Deg2Rad);

        var gondoloDir = gondola1.pos - armPos;
        // Projecting the point back onto the 0.3-unit circle after integration acts as a rigid
        // link. The removed distance also drops out of the velocity implied on the next step.
        gondola1.pos = armPos + gondoloDir.normalized * 0.3f;
        Debug.Log(Mathf.Atan2(gondoloDir.y, gondoloDir.z) * Mathf.Rad2Deg);
        
        prevDT = Time.deltaTime;
        Debug.DrawLine(Vector3.zero, armPos, Color.gray);
        Debug.DrawLine(armPos, gondola1.pos, Color.magenta);
    }
}
