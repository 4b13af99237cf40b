/*
 * A carried item holding an amount of one resource, which can be ordered for a product shop.
 * setDeliverTo keeps the shop's ordered-delivery list and a DeliveryJob in the park's job agency
 * in step with the current target. With no target, a fixed-update check removes the item after a
 * grace period. It also tracks which DeliveryStack it sits on, plays a pop-in animation when
 * stacked and picks up from the stack's position. Serialization stores the resource by reference
 * name and looks it up again on load.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SerializedPosition]
public class ResourceDelivery : Item, CarriedItem, IFixedUpdateEvent
{
    private const int disappearAfterTime = 1800;
    public GameObject sticker;

    [System.NonSerialized] public Resource resource;

    [System.NonSerialized, Serialized] public int amount;

    [Serialized] public ProductShop deliverTo { get; private set; }

    public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }

    public DeliveryJob deliveryJob;
    
    private DeliveryStack stack;
    
    /// <summary>
    /// Park time when the target was last cleared; eventFixedUpdate counts the removal grace period
    /// from here.
    /// </summary>
    [Serialized] private int deliverToClearTime;

    private Coroutine animatePutOnStackCoroutine;

    public override void Initialize()
    {
        base.Initialize();

        // Restarts the removal countdown on every Initialize, including after loading.
        deliverToClearTime = ParkInfo.ParkTime;

        // deliverTo comes back from the save, but the shop's order list and the job are rebuilt
        // here.
        if (isDeserialized && deliverTo != null)
        {
            deliverTo.addOrderedResourceDelivery(this);
            startDeliveryJob();
        }

        var euler = sticker.transform.eulerAngles;
        // A random yaw for the sticker so deliveries lying side by side don't look identical.
        euler.y = Random.Range(0, 360);
        sticker.transform.eulerAngles = euler;

        if (resource.resourceTexture != null)
        {
            var renderer = sticker.GetComponent<Renderer>();
            // A property block puts the resource texture on this renderer only, leaving the shared
            // material unchanged.
            var propertyBlock = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(propertyBlock);

            propertyBlock.SetTexture("_MainTex", resource.resourceTexture);

            renderer.SetPropertyBlock(propertyBlock);
        }

        gameController.park.addResourceDelivery(this);
    }

    public void setDeliverTo(ProductShop deliverTo)
    {
        // Returning on the same target avoids deregistering, cancelling and requeuing a job that
        // is already right.
        if (this.deliverTo == deliverTo)
            return;

        if (this.deliverTo != null)
        {
            this.deliverTo.removeOrderedResourceDelivery(this);
        }

        // The old job is cancelled before the new target is assigned; startDeliveryJob reads
        // deliverTo, so it has to run after the assignment.
        stopDeliveryJob();
        
        this.deliverTo = deliverTo;

        if (deliverTo == null)
        {
            deliverToClearTime = ParkInfo.ParkTime;

            return;
        }

        deliverTo.addOrderedResourceDelivery(this);
        startDeliveryJob();
    }

    public void startDeliveryJob()
    {
        // A new job is queued only when none is held or the held one is no longer valid.
        if (deliveryJob == null || !deliveryJob.isValid())
        {
            if (deliverTo != null)
            {
                gameController.park.jobAgency.addJob(new DeliveryJob(this));
            }
        }
    }

    public void stopDeliveryJob()
    {
        if (deliveryJob != null)
        {
            gameController.park.jobAgency.cancelJob(deliveryJob);
            // Clearing the reference lets a later startDeliveryJob queue a fresh job.
            deliveryJob = null;
        }
    }

    public void eventFixedUpdate()
    {
        // Example: if the target was cleared at park time 1000, the item is killed on the first
        // fixed update where ParkTime exceeds 2800 and still has no target.
        if (ParkInfo.ParkTime > deliverToClearTime + disappearAfterTime && deliverTo == null)
            Kill();
    }

    protected override void onKill()
    {
        base.onKill();

        if (deliverTo != null)
        {
            deliverTo.removeOrderedResourceDelivery(this);
        }
        gameController.park.removeResourceDelivery(this);
        removeFromStack();
    }

    protected override void onPickup()
    {
        base.onPickup();

        removeFromStack();
    }

    public void onHasBeenPutOnStack(DeliveryStack stack)
    {
        this.stack = stack;
        
        // Unity can't start a coroutine on an inactive GameObject, and an animation that is
        // already running isn't restarted.
        if (animatePutOnStackCoroutine == null && gameObject.activeInHierarchy)
            animatePutOnStackCoroutine = StartCoroutine(animatePutOnStack());
    }
    
    public void onHasBeenRemovedFromStack(DeliveryStack stack)
    {
        // Notices from a stack other than the current one are ignored.
        if (this.stack == stack)
        {
            this.stack = null;

            if (animatePutOnStackCoroutine != null)
            {
                StopCoroutine(animatePutOnStackCoroutine);
                animatePutOnStackCoroutine = null;
                
                // The animation may have left the item shrunk, so the scale is reset when it is
                // cut short.
                transform.localScale = Vector3.one;
            }
        }
    }

    public void removeFromStack()
    {
        // Reactivates the object whether or not it is on a stack.
        gameObject.SetActive(true);
        if (stack != null)
        {
            stack.removeDelivery(this);
        }
    }

    public bool isOnStack()
    {
        return stack != null;
    }

    public override Vector3 getPickupPosition()
    {
        if (isOnStack())
            return stack.pickupPosition;

        return base.getPickupPosition();
    }
    
    public Vector3 getCurrentWorldPositionForVisualization()
    {
        // When the item is parented but not stacked, it is being carried, so the carrying Person's
        // position is used.
        if (!isOnStack() && transform.parent != null)
        {
            var mon = GetComponentInParent<Person>();

            if (mon != null)
                return mon.getCurrentWorldPositionForVisualization();
        }

        return transform.position;
    }

    private IEnumerator animatePutOnStack()
    {
        // Starts hidden, then waits a random real-time delay so items stacked together don't
        // appear in unison.
        transform.localScale = Vector3.zero;

        yield return new WaitForSecondsRealtime(Random.Range(0.1f, 0.3f));

        var targetPosition = transform.position;
        var fromPosition = targetPosition;
        // Scales up while held 0.2 above its resting spot, then eases down onto it. Unscaled time
        // keeps this running at any game speed; at 60 fps the scale phase takes about 10 frames.
        fromPosition.y += 0.2f;

        float t = 0;

        while (t < 1)
        {
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 6);

            transform.localScale = Vector3.one * Mathfx.Berp(0, 1, t);
            transform.position = fromPosition;
            yield return null;
        }

        t = 0;
        while (t < 1)
        {
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 4);

            transform.position = Vector3.Lerp(fromPosition, targetPosition, Mathfx.Coserp(0, 1, t));
            yield return null;
        }

        // Clearing the handle lets onHasBeenPutOnStack start the animation again.
        animatePutOnStackCoroutine = null;
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);

        // resource isn't serialized as a field, so it is saved here by reference name.
        values.Add("resource", resource.getReferenceName());
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        string referenceName = ((string) values["resource"]);
        resource = ScriptableSingleton<AssetManager>.Instance.getReferenceableScriptableObject<Resource>(referenceName);
        // A name that no longer resolves to an asset removes the delivery instead of keeping a
        // null resource.
        if (resource == null)
        {
            Debug.LogWarning("A resource named \"" + referenceName + "\" doesn't exist. Deleting this delivery.");
            Kill();
        }
    }
}
