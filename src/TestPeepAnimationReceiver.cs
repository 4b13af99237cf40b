/*
 * Receives animation event callbacks for a peep and attaches spawned items to the R_handAttachment
 * transform, which is found once in Start. Both put-in-hand events go through spawnHandItem. It
 * puts away any held item first, spawns the new one, parents it to the hand and aligns it there.
 */
using UnityEngine;

public class TestPeepAnimationReceiver : MonoBehaviour
{
    private Transform hand;
    private Item itemInHand;
    private Animator animator;

    void Awake()
    {
        animator = GetComponent<Animator>();
    }
    
    void Start()
    {
        hand = ExtensionMethods.FindRecursive(this.transform, "R_handAttachment");
    }

    void OnFootDown(int foot)
    {
    }

    protected void PutItemFromInventoryInHand(GameObject item)
    {
        spawnHandItem(item);
    }

    protected void PutItemInHand(GameObject item)
    {
        spawnHandItem(item);
    }

    protected void PutAwayItemInHand()
    {
        itemInHand.animatedKill(0);
    }
    
    private void spawnHandItem(GameObject itemGO)
    {
        if (this.itemInHand != null)
        {
            this.PutAwayItemInHand();
        }

        this.itemInHand = itemGO.Spawn().GetComponent<Item>();
        this.itemInHand.show(false);
        this.itemInHand.transform.parent = this.hand;
        this.itemInHand.positionToHandle(this.hand);
    }
}
