/*
 * Checks one fixed pair of triangles with four triangle–triangle intersection routines when the
 * component starts, logging each routine's verdict so their answers can be compared. Update then
 * redraws both triangles' edges as debug lines every frame, because those lines last only one
 * frame.
 */
using UnityEngine;

public class TestCollision : MonoBehaviour
{
    /// <summary>
    /// Both triangles lie almost in the plane z ≈ 31.338, except tri2's first vertex at z ≈ 31.662.
    /// tri1's second vertex lies about 0.02 from tri2's third, which puts the pair near the
    /// boundary between touching and not touching.
    /// </summary>
    private Vector3[] tri1 = new Vector3[3]
    {
        new Vector3(15.173918f, 4.429444f, 31.33821f), new Vector3(16.154514f, 4.184294f, 31.33821f),
        new Vector3(15.004143f, 3.7503438f, 31.338015f)
    };
    private Vector3[] tri2 = new Vector3[3]
    {
        new Vector3(17.154491f, 3.9342074f, 31.662169f), new Vector3(17.154514f, 3.9342942f, 31.33821f),
        new Vector3(16.173916f, 4.179444f, 31.33821f)
    };
    
    void Start()
    {
        if (TriangleTriangleIntersectionTestMoller.intersects(tri1[0], tri1[1], tri1[2], tri2[0], tri2[1], tri2[2]))
        {
            Debug.Log("Collides!");
        } else {
            Debug.Log("Doesn't collide!");
        }
        
        if (TriTriOverlap.TriTriIntersect(tri1[0], tri1[1], tri1[2], tri2[0], tri2[1], tri2[2]))
        {
            Debug.Log("Collides using method 2!");
        } else {
            Debug.Log("Doesn't collide using method 2!");
        }
        
        if (TriangleTriangleIntersectionTest.TriangleIntersect(tri1[0], tri1[1], tri1[2], tri2[0], tri2[1], tri2[2]))
        {
            Debug.Log("Collides using method 3!");
        } else {
            Debug.Log("Doesn't collide using method 3!");
        }
        
        if (TriangleTriangleIntersectionTest2.TriangleIntersect(tri1[0], tri1[1], tri1[2], tri2[0], tri2[1], tri2[2]))
        {
            Debug.Log("Collides using method 4!");
        } else {
            Debug.Log("Doesn't collide using method 4!");
        }
    }


    void Update()
    {
        drawTri(tri1);
        drawTri(tri2);
    }

    void drawTri(Vector3[] tri)
    {
        Debug.DrawLine(tri[0], tri[1]);
        Debug.DrawLine(tri[1], tri[2]);
        Debug.DrawLine(tri[2], tri[0]);
    }
}
