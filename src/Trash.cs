/*
 * A litter item that people carry and drop. While it is carried, tick adds to the carried time,
 * and hasBeenCarriedForTooLong compares that time with a limit that grows with the carrier's
 * happiness and tidiness. Dropping it registers it with the Path under it; killing a dropped piece
 * removes it from that path again. wiggle plays a short rocking animation, but only while the item
 * is visible.
 */
using System.Collections;
using UnityEngine;

[SerializedPosition, SerializedRotation]
public class Trash : Item, ITickedWhileIdleItem
{
    [Range(0, 1)] public float disgustFactor = 0.5f;
    [Range(0, 1)] public float volume = 0.1f;
    [Serialized, System.NonSerialized] public float hasBeenCarriedFor = 0.0f;
    [Serialized, System.NonSerialized, DontSerializeIfValue(false), OnlySerializeIn(SerializationContext.Context.Multiplayer)] public bool reservedForCleaning = false;

    private Vector3 velocity;
    private Renderer meshRenderer;
    private Coroutine wiggleCoroutine;
    public bool canWiggle = true;

    protected override void Awake()
    {
        base.Awake();

        meshRenderer = GetComponent<Renderer>();
    }

    public void wiggle()
    {
        if (canWiggle && meshRenderer.isVisible)
        {
            // A running wiggle is stopped so that two animations never write the rotation at once.
            if (wiggleCoroutine != null)
            {
                StopCoroutine(wiggleCoroutine);
                wiggleCoroutine = null;
            }
            wiggleCoroutine = StartCoroutine(animateWiggle());
        }
    }

    private IEnumerator animateWiggle()
    {
        Vector3 euler = transform.eulerAngles;
        float startAngle = euler.z;
        float t = 0;
        const float speed = 3f, offset = 20;

        while (t < 1)
        {
            // At speed 3, t reaches 1 after about a third of a second of scaled time, which is one
            // full sine swing of up to 20 degrees around the start angle.
            t += Time.deltaTime * speed;
            euler.z = startAngle + Mathf.Sin(t * 2 * Mathf.PI) * offset;
            transform.eulerAngles = euler;

            yield return null;
        }
    }

    public void tick(Person person, float deltaTime)
    {
        hasBeenCarriedFor += deltaTime;
    }

    public bool hasBeenCarriedForTooLong(Person person)
    {
        // Example: with Happiness 0.5 and Tidiness 0 the limit is (1 + 1) * 60 * 1 = 120; with
        // both at 1 it is 3 * 60 * 1.5 = 270.
        return hasBeenCarriedFor > (1.0f + 2.0f * person.Happiness) * 60.0f * Mathf.Lerp(1.0f, 1.5f, person.Tidiness);
    }

    public override string getName()
    {
        return I18N.GetString("Trash");
    }

    protected override void onDrop()
    {
        base.onDrop();

        Block block = gameController.park.blockData.getBlock(transform.position);
        // Trash is only tracked by Path blocks; dropped on any other block, it stays untracked.
        if (block is Path)
            (block as Path).addTrash(this);
    }

    protected override void onKill()
    {
        base.onKill();

        // Only dropped trash was added to a path, so removal from a path is only attempted then.
        if (hasBeenDropped)
        {
            Path path = gameController.park.blockData.getBlock(transform.position) as Path;
            if (path != null)
                path.removeTrash(this);
        }
    }

    public override void deserialize(SerializationContext context, System.Collections.Generic.Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        // Trash from saves older than version 37 is treated as already dropped.
        if (context.header.savegameVersion < 37)
            hasBeenDropped = true;
    }
}
