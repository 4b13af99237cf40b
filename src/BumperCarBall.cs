/*
 * Keeps a bumper car arena ball inside the arena: it registers with ObjectEventManager for fixed
 * updates, nudges its velocity toward the arena center each step, and clamps its local position to
 * the arena box after each frame.
 */
using UnityEngine;

public class BumperCarBall : MonoBehaviour, IFixedUpdateEvent, IEventedObject
{
    [System.NonSerialized]
    public BumperCars bumperCars;

    private SphereCollider sphereCollider;

    private Rigidbody rigidBody;

    public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode
    {
        get; set;
    }

    private void Awake()
    {
        sphereCollider = GetComponent<SphereCollider>();
        rigidBody = GetComponent<Rigidbody>();
        ObjectEventManager.add(this);
    }

    private void OnDestroy ()
    {
        ObjectEventManager.remove(this);
    }

    /// <summary>
    /// Adds 0.001 per fixed step toward the arena center in the horizontal plane only; at the exact
    /// center Normalize gives a zero vector, so there is no push.
    /// </summary>
    public void eventFixedUpdate()
    {
        Vector3 towardCenter = bumperCars.transform.position - base.transform.position;
        towardCenter.y = 0f;
        towardCenter.Normalize();
        rigidBody.velocity += (towardCenter * 0.001f);
    }

    protected void LateUpdate ()
    {
        // Clamps in parent space against the arena half-sizes inset by the ball radius, with
        // height kept between the radius and 1. For example, an xSize of 8 and a radius of 0.5
        // keep x between -3.5 and 3.5.
        base.transform.localPosition = new Vector3(Mathf.Clamp(base.transform.localPosition.x, -bumperCars.xSize / 2.0f + sphereCollider.radius, bumperCars.xSize / 2.0f - sphereCollider.radius), Mathf.Clamp(base.transform.localPosition.y, sphereCollider.radius, 1f), Mathf.Clamp(base.transform.localPosition.z, -bumperCars.zSize / 2.0f + sphereCollider.radius, bumperCars.zSize / 2.0f - sphereCollider.radius));
    }

    public float getRadius()
    {
        return sphereCollider.radius;
    }
}
