/*
 * A path tile that holds delivered resources on palette spots until employees pick them up. Awake
 * builds one DeliveryStack per child transform whose name starts with "pallete", and any change to
 * a stack calls renderStacks, which lays the deliveries out as crates on pooled DeliveryPalette
 * objects. receiveDelivery puts each incoming delivery on the least-filled stack and raises
 * OnDeliveryReceived. When the pad is killed, its deliveries move to another registered pad or are
 * handed on directly. Stacks are saved and loaded by index, so their order must match the palette
 * positions found in Awake.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class DeliveriesPad : Path, IEmployeeOnlyBlock, IVisibilityGridEntry
{
    /// <summary>
    /// When true, canBuild skips the rule that the pad must stand on terrain whose ownership state
    /// is NONE.
    /// </summary>
    public bool canBuildInPark;
    /// <summary>
    /// Only pads with this set are added to the park's list of deliveries pads in Initialize;
    /// onKill removes the pad from that list either way.
    /// </summary>
    public bool canAcceptDeliveries;

    [System.NonSerialized]
    public bool belongsToDeliveriesBuilding;

    /// <summary>
    /// Index i pairs with palettePositions[i] for the pickup position, and the same index is used
    /// when saving and loading.
    /// </summary>
    private readonly List<DeliveryStack> stacks = new List<DeliveryStack>(); //each pickup spot gets one retrieval stack

    /// <summary>
    /// Pool of palette objects in use, reused in order by renderStacks and trimmed from the end
    /// when fewer stacks hold deliveries.
    /// </summary>
    private readonly List<DeliveryPalette> palettes = new List<DeliveryPalette>();
    private readonly List<Transform> palettePositions = new List<Transform>();

    /// <summary>
    /// Vertical step between layers of four crates; see renderStacks.
    /// </summary>
    private const float deliveryCrateHeight = 0.1976f;

    public delegate void OnDeliveryReceivedHandler(ResourceDelivery delivery);

    public event OnDeliveryReceivedHandler OnDeliveryReceived;

    protected override bool calculateDecoScore => false;

    protected override void Awake()
    {
        base.Awake();

        // Collects the palette spots; each spot found here gets exactly one stack below.
        Utility.recursiveFindTransformsStartingWith("pallete", transform, palettePositions);

        //create one deliver stack for every position
        for(int i = 0; i < palettePositions.Count; i++)
        {
            DeliveryStack deliveryStack = new DeliveryStack();
            // Any add or remove on this stack re-lays out every crate on the pad.
            deliveryStack.onStackChanged += renderStacks;
            stacks.Add(deliveryStack);
        }
    }

    protected override void onKill()
    {
        base.onKill();

        // Taken off the park's list first, so the lookup below can't return this pad.
        gameController.park.removeDeliveriesPad(this);

        // Null when this was the only pad; then each delivery is finished off here instead of
        // moved.
        DeliveriesPad otherPad = gameController.park.deliveriesPads.FirstOrDefault();

        foreach (DeliveryStack stack in stacks)
        {
            if(otherPad == null)
            {
                // Takes the first entry on each pass until the stack's list is empty.
                while (stack.deliveries.Count > 0)
                {
                    ResourceDelivery delivery = stack.deliveries[0];
                    delivery.stopDeliveryJob();
                    // A delivery with no destination is killed; otherwise its destination receives
                    // it at once.
                    if(delivery.deliverTo == null)
                    {
                        delivery.Kill();
                    }
                    else
                    {
                        delivery.deliverTo.onReceiveResourceDelivery(delivery); 
                    }
                }
            }
            else
            {
                //if this was the last pad, employees will cancel their deliveries / resource delivery flows will redirect to destroy
                //so let's add the contents of the pad to the other pad
                foreach (ResourceDelivery delivery in stack.deliveries)
                {
                    // Each delivery goes onto the other pad's emptiest stack and raises that pad's
                    // OnDeliveryReceived.
                    otherPad.receiveDelivery(delivery);
                }
            }
        }

        if (!isPreview)
        {
            // Previews are never added to the visibility grid in Initialize, so only real pads are
            // removed.
            gameController.park.visibilityGrid.remove(this);
        }
    }

    public override void Initialize()
    {
        base.Initialize();

        if (canAcceptDeliveries && !isPreview)
        {
            gameController.park.addDeliveriesPad(this);
        }

        if (!isPreview)
        {
            gameController.park.visibilityGrid.add(this);

            //this code is for the old saves
            for (int i = 0; i < palettePositions.Count; i++)
            {
                // A zero pickup position marks a stack that never got one; it takes the world
                // position of its matching palette spot, and stacks that already have a position
                // keep it.
                if (stacks[i].pickupPosition == Vector3.zero)
                {
                    stacks[i].setPickupPosition(palettePositions[i].position);
                }
            }
        }
    }

    protected override bool requiresDecoScore()
    {
        return false;
    }

    private void renderStacks()
    {
        // Counts non-empty stacks. This count picks both the pooled palette and the palette spot,
        // so palettes fill spots in order of non-empty stacks, not at each stack's own spot.
        // Example: if only stacks 1 and 2 hold deliveries, their palettes sit at spots 0 and 1.
        int palletCount = 0;
        foreach (DeliveryStack stack in stacks)
        {
            if (stack.deliveries.Count > 0)
            {
                DeliveryPalette palette;
                // More non-empty stacks than pooled palettes, so a new palette is created under
                // the next spot.
                if (palletCount >= palettes.Count)
                {
                    palette = Instantiate(ScriptableSingleton<AssetManager>.Instance.deliveryPaletteGO);
                    palette.transform.parent = palettePositions[palletCount];
                    palette.transform.localPosition = Vector3.zero;
                    palettes.Add(palette);
                }
                else
                {
                    palette = palettes[palletCount];
                }

                // Crates fill four attachment points per layer, so a DeliveryPalette needs at
                // least four "stack" points. Example: index 5 goes to point 1 on layer 1, raised
                // by 0.1976; index 9 goes to point 1 on layer 2, raised by 0.3952.
                int index = 0;
                foreach (ResourceDelivery delivery in stack.deliveries)
                {
                    delivery.transform.position = palette.attachmentPositions[index % 4].position; //position in center of 2x2 deliveryPalette: 4 deliveries per paletteLayer
                    float heightOffset = Mathf.FloorToInt(index / 4f) * deliveryCrateHeight; //when more than 4 deliveries are present, put a second deliveryPalette on top of the one below

                    if (delivery.transform.position.y + heightOffset < transform.position.y + 0.5f) //render above path when the deliveryPalette would otherwise be below
                    {
                        delivery.gameObject.SetActive(true);
                        delivery.transform.Translate(0, heightOffset, 0); //because we already stored the original pos
                    }
                    else
                    {
                        // Crates that would end half a unit or more above the pad are hidden
                        // instead of drawn, but they stay in the stack.
                        delivery.gameObject.SetActive(false);
                    }

                    index++;
                }

                palletCount++;
            }
        }

        //destroy unrequired deliveryPalettes
        for (int i = palettes.Count-1; i >= palletCount; i--)
        {
            // Walks back from the end so RemoveAt leaves the lower indices valid; palettes beyond
            // the count of non-empty stacks are destroyed.
            DestroyPart(palettes[i].gameObject);
            palettes.RemoveAt(i);
        }
    }

    /// <summary>
    /// Calls remove on every stack; a stack without the delivery does nothing, so this is harmless
    /// when the delivery isn't on the pad.
    /// </summary>
    public void removeDelivery(ResourceDelivery delivery)
    {
        foreach (DeliveryStack stack in stacks)
        {
            stack.removeDelivery(delivery);
        }
    }

    public void receiveDelivery(ResourceDelivery delivery)
    {
        removeDelivery(delivery); //just to make sure one delivery is not in two spots at the same time
        
        //find emptiest stack:
        DeliveryStack stackToUse = stacks[0];
        // Strict less-than keeps the earliest stack on ties. Example: counts 2, 1, 1 pick the
        // second stack. At least one stack must exist, since stacks[0] is read first.
        foreach (DeliveryStack stack in stacks)
        {
            if (stack.deliveries.Count < stackToUse.deliveries.Count)
            {
                stackToUse = stack;
            }
        }
        stackToUse.addDelivery(delivery);
        // Raised after the stack change, so handlers see the delivery already placed and rendered.
        if (OnDeliveryReceived != null)
        {
            OnDeliveryReceived(delivery);
        }
    }

    /// <summary>
    /// Lazy: goes through the stacks in order, and within each stack from the most recently added
    /// delivery back to the first.
    /// </summary>
    public IEnumerable<ResourceDelivery> getDeliveries()
    {
        foreach (DeliveryStack stack in stacks)
        {
            for(int i = stack.deliveries.Count - 1; i >= 0; i--)
                yield return stack.deliveries[i];
        }
    }

    public override BuildableObject.CanBuild canBuild()
    {
        BuildableObject.CanBuild result = base.canBuild();

        // A failed base check, or a pad allowed inside the park, returns the base result
        // untouched.
        if (!result.result || canBuildInPark) return result;

        if (gameController.park.getTerrain(transform.position).Ownership != OwnershipState.NONE)
        {
            result.result = false;
            result.message = I18N.GetString("This must be placed on unobtainable terrain.");
        }

        return result;
    }

    public override bool canBeDestroyed()
    {
        // On top of the base checks, the pad can be destroyed only in the scenario editor.
        return base.canBeDestroyed() && gameController.isInScenarioEditor;
    }

    /// <summary>
    /// Gives every stack the same pickup point, replacing the per-palette positions.
    /// </summary>
    public void setPickupPosition(Vector3 position)
    {
        foreach (DeliveryStack stack in stacks)
        {
            stack.setPickupPosition(position);
        }
    }

    public override bool canBeSteppedOn(Block fromBlock, IPathfindingAgent byPerson)
    {
        // Non-employees are turned away unless they step in from another employee-only block;
        // employees, and that case, go on to the base check.
        if (!byPerson.isEmployee() && !(fromBlock is IEmployeeOnlyBlock))
        {
            return false;
        }
        
        return base.canBeSteppedOn(fromBlock, byPerson);
    }

    public override string getDebugInfo()
    {
        string info = base.getDebugInfo();
        info += "\nPickup positions:";
        foreach (DeliveryStack stack in stacks)
        {
            info += "\n"+stack.pickupPosition.ToString();
        }
        return info;
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);

        // Stacks are stored only in savegames, one dictionary per stack in list order.
        if (context.isContext(SerializationContext.Context.Savegame))
        {
            Dictionary<string, object>[] stackValues = new Dictionary<string, object>[stacks.Count];
            for (int i = 0; i < stacks.Count; i++)
            {
                stackValues[i] = Serializer.serialize(context, stacks[i]);
            }
            values.Add("stacks", stackValues);
        }
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        if (context.isContext(SerializationContext.Context.Savegame))
        {
            // Stored entries are matched to stacks by index; extra stored entries are ignored, and
            // when fewer are stored the remaining stacks keep their defaults.
            List<object> storedStacks = (List<object>) values["stacks"];
            for (int i = 0; i < stacks.Count; i++)
            {
                DeliveryStack stack = stacks[i];
                if (i >= storedStacks.Count)
                {
                    //fail silently. New stacks positions should only be added in later versions, so this should not be able to happen
                    break;
                }
                Serializer.deserialize(context, stack, (Dictionary<string, object>)storedStacks[i]);
            }
        }
    }

    public override VoxelizeInstruction getVoxelizeInstruction()
    {
        // Four cells in a 2x2 pattern at quarter and three-quarter offsets, all at quarter height,
        // mark the tile as solid and opaque for the visibility grid.
        return new VoxelizeInstruction
        {          
            flags = VisibilityGridObjectTypeFlag.SOLID_OPAQUE,
            localToWorldMatrix = logicTransform.localToWorldMatrix,
            precalculated = new VisibilityGridCell[]
            {
                new VisibilityGridCell(tilePosition + new Vector3(0.25f, 0.25f, 0.25f)),
                new VisibilityGridCell(tilePosition + new Vector3(0.25f, 0.25f, 0.75f)),
                new VisibilityGridCell(tilePosition + new Vector3(0.75f, 0.25f, 0.25f)),
                new VisibilityGridCell(tilePosition + new Vector3(0.75f, 0.25f, 0.75f))
            }
        };
    }

    public override VisualScoreInfo getVisualScore()
    {
        // Every pad has the same fixed visual score of -0.25.
        return new VisualScoreInfo(-0.25f);
    }
}
