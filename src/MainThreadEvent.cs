/*
 * Lets any thread hand work to code that calls ExecuteOnMainThread.run: plain delegates, pooled
 * action objects, and result actions that stay listed until they report a result. The
 * MainThreadEvent types pair an immediate event, invoked on the raising thread, with a deferred
 * event whose handlers run later. A deferred event goes through a pooled action that carries the
 * raised values. The remaining classes are small pooled actions that each perform one animator,
 * renderer, sound or guest operation with stored arguments. Most of them clear their references
 * once done. The usual sequence is add<T>() to take and queue a pooled instance, then set(...) to
 * fill it before run triggers it.
 */
using UnityEngine;

public class ExecuteOnMainThread {
    public delegate void ExecuteOnMainThreadMethod();

    public static bool isCurrentlyRunningOnMainThread;

    /// <summary>
    /// Plain delegates; run executes these before any queued action.
    /// </summary>
    public static System.Collections.Concurrent.ConcurrentQueue<ExecuteOnMainThreadMethod> mainThreadQueue =
        new System.Collections.Concurrent.ConcurrentQueue<ExecuteOnMainThreadMethod>();

    /// <summary>
    /// Pooled actions; run returns each one to actionPool right after triggering it.
    /// </summary>
    public static System.Collections.Concurrent.ConcurrentQueue<IQueuedAction> actionQueue =
        new System.Collections.Concurrent.ConcurrentQueue<IQueuedAction>();

    /// <summary>
    /// Result actions stay here and are triggered on every run until they set hasResult.
    /// </summary>
    public static System.Collections.Generic.List<QueuedActionWithResult> actionWithResultList =
        new System.Collections.Generic.List<QueuedActionWithResult>(1000);

    static ClassInstancePool<IQueuedAction> actionPool = new ClassInstancePool<IQueuedAction>();

    public static void add(ExecuteOnMainThreadMethod method) {
        mainThreadQueue.Enqueue(method);
    }

    public static void add(IQueuedAction queuedAction) {
        // Result actions go to the list rather than the queue, with hasResult cleared so run
        // triggers them at least once.
        if (queuedAction is QueuedActionWithResult) {
            var queuedActionWithResult = queuedAction as QueuedActionWithResult;
            queuedActionWithResult.hasResult = false;
            actionWithResultList.Add(queuedActionWithResult);

            return;
        }

        actionQueue.Enqueue(queuedAction);
    }

    public static T add<T>() where T : IQueuedAction {
        // The instance is already queued when it is returned; callers fill its fields immediately
        // afterwards, as MainThreadEvent.raise does.
        var instance = actionPool.getInstance<T>();
        add(instance);

        return instance;
    }

    /// <summary>
    /// A later add&lt;T&gt; can hand the same object out again, so the caller should stop using it
    /// after returning it.
    /// </summary>
    public static void returnActionInstance(IQueuedAction queuedAction) {
        actionPool.returnInstance(queuedAction);
    }

    /// <summary>
    /// Drains in a fixed order: delegates, then queued actions, then the result list. Items
    /// enqueued while a queue drains also run in this call, because each loop continues until
    /// TryDequeue fails.
    /// </summary>
    public static void run() {
        while (true) {
            if (!mainThreadQueue.TryDequeue(out var action)) {
                break;
            }

            action();
        }

        while (true) {
            if (!actionQueue.TryDequeue(out var action)) {
                break;
            }

            action.trigger();
            // Pooled reuse starts right after trigger, which is why the action classes below clear
            // their fields at the end of trigger.
            returnActionInstance(action);
        }

        // Count is read on every pass, so actions appended during the loop are visited in the same
        // run.
        for (int i = 0; i < actionWithResultList.Count; i++) {
            var action = actionWithResultList[i];

            if (action != null) {
                action.trigger();
            }

            // Removing at i and then decrementing keeps the index on the next element. Removed
            // result actions are not returned to the pool here; ResultActionPlaySoundFlat.stop
            // does that itself.
            if (action == null || action.hasResult) {
                actionWithResultList.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Discards everything pending without triggering it and empties the pool.
    /// </summary>
    public static void cleanup() {
        while (!mainThreadQueue.IsEmpty) {
            ExecuteOnMainThreadMethod action;
            mainThreadQueue.TryDequeue(out action);
        }

        while (!actionQueue.IsEmpty) {
            IQueuedAction action;
            actionQueue.TryDequeue(out action);
        }

        actionWithResultList.Clear();
        actionPool.clear();
    }
}

public class MainThreadEvent {
    public delegate void EventHandler();

    public event  EventHandler mainThreadEvent;
    public event  EventHandler immediateEvent;

    public void raise() {
        this.immediateEvent?.Invoke();
        // An action is queued only if deferred handlers exist at raise time; trigger reads the
        // event when run processes it, so it uses the handlers subscribed by then.
        if (mainThreadEvent != null) {
            var action = ExecuteOnMainThread.add<ActionMainThreadEvent>();
            action.mainThreadEvent = this;
        }
    }

    private void trigger() {
        mainThreadEvent?.Invoke();
    }

    /// <summary>
    /// Pooled carrier that lets run call back into the owning event's private trigger.
    /// </summary>
    private class ActionMainThreadEvent : IQueuedAction {
        public MainThreadEvent mainThreadEvent;

        public void trigger() {
            mainThreadEvent.trigger();
        }
    }
}

public class MainThreadEvent<T> {
    public delegate void EventHandler(T value1);

    public event  EventHandler mainThreadEvent;
    public event  EventHandler immediateEvent;

    public void raise(T value1) {
        this.immediateEvent?.Invoke(value1);
        if (mainThreadEvent != null) {
            var action = ExecuteOnMainThread.add<ActionMainThreadEvent>();
            action.mainThreadEvent = this;
            // Each raise gets its own pooled action, so raising several times before run delivers
            // every value in order.
            action.set(value1);
        }
    }

    private void trigger(T value1) {
        mainThreadEvent?.Invoke(value1);
    }

    private class ActionMainThreadEvent : ActionGeneric<T> {
        public MainThreadEvent<T> mainThreadEvent;

        public override void trigger() {
            mainThreadEvent.trigger(value1);
            // Reset so the pooled instance does not keep the value alive after it returns to the
            // pool.
            value1 = default;
        }
    }
}

public class MainThreadEvent<T, U> {
    public delegate void EventHandler(T value1, U value2);

    public event EventHandler mainThreadEvent;
    public event EventHandler immediateEvent;

    public void raise(T value1, U value2) {
        this.immediateEvent?.Invoke(value1, value2);
        if (mainThreadEvent != null) {
            var action = ExecuteOnMainThread.add<ActionMainThreadEvent>();
            action.mainThreadEvent = this;
            action.set(value1, value2);
        }
    }

    void trigger(T value1, U value2) {
        this.mainThreadEvent?.Invoke(value1, value2);
    }

    private class ActionMainThreadEvent : ActionGeneric<T, U> {
        public MainThreadEvent<T, U> mainThreadEvent;

        public override void trigger() {
            this.mainThreadEvent.trigger(value1, value2);
            // Both values are reset for the same reason as in the single-value event.
            value1 = default;
            value2 = default;
        }
    }
}

/// <summary>
/// Base for pooled actions carrying one to three values; subclasses implement trigger, and set
/// fills the values beforehand.
/// </summary>
public abstract class ActionGeneric<T> : IQueuedAction {
    public T value1;

    public abstract void trigger();

    public void set(T value1) {
        this.value1 = value1;
    }
}

public abstract class ActionGeneric<T, U> : IQueuedAction {
    public T value1;
    public U value2;
    public abstract void trigger();

    public void set(T value1, U value2) {
        this.value1 = value1;
        this.value2 = value2;
    }
}

public abstract class ActionGeneric<T, U, V> : IQueuedAction {
    public T value1;
    public U value2;
    public V value3;

    public abstract void trigger();

    public void set(T value1, U value2, V value3) {
        this.value1 = value1;
        this.value2 = value2;
        this.value3 = value3;
    }
}

public class ActionAnimatorPlay : IQueuedAction {

    public Animator animator;
    public int id;

    public void trigger() {
        // Unity's overloaded null check also skips an animator destroyed between queuing and run.
        if (animator != null) {
            animator.Play(id);
        }

        // Cleared so the pooled instance keeps no reference to the animator.
        animator = null;
    }

    public void set(Animator animator, int id) {
        this.animator = animator;
        this.id = id;
    }
}

public class ActionSetAnimatorFloat : IQueuedAction {
    public Animator animator;
    public int id;
    public float value;

    public void trigger() {
        // Same destroyed-animator check as ActionAnimatorPlay; the reference is cleared
        // afterwards.
        if (animator != null) {
            animator.SetFloat(id, value);
        }

        animator = null;
    }

    public void set(Animator animator, int id, float value) {
        this.animator = animator;
        this.id = id;
        this.value = value;
    }
}

public class ActionSetAnimatorBool : IQueuedAction {
    public Animator animator;
    public int id;
    public bool value;

    public void trigger() {
        if (animator != null) {
            animator.SetBool(id, value);
        }

        animator = null;
    }

    public void set(Animator animator, int id, bool value) {
        this.animator = animator;
        this.id = id;
        this.value = value;
    }
}

public class ActionSetAnimatorTrigger : IQueuedAction {
    public Animator animator;
    public int id;

    public void trigger() {
        if (animator != null) {
            animator.SetTrigger(id);
        }

        animator = null;
    }

    public void set(Animator animator, int id) {
        this.animator = animator;
        this.id = id;
    }
}

public class ActionResetAnimatorTrigger : IQueuedAction {
    public Animator animator;
    public int id;

    public void trigger() {
        if (animator != null) {
            animator.ResetTrigger(id);
        }

        animator = null;
    }

    public void set(Animator animator, int id) {
        this.animator = animator;
        this.id = id;
    }
}

public class ActionSetPropertyBlock : IQueuedAction {

    public Renderer renderer;
    public MaterialPropertyBlock materialPropertyBlock;

    public void trigger() {
        if (renderer != null) {
            // The block is applied only if the renderer still exists; both references are cleared
            // afterwards.
            renderer.SetPropertyBlock(materialPropertyBlock);
        }

        renderer = null;
        materialPropertyBlock = null;
    }

    public void set(Renderer renderer, MaterialPropertyBlock materialPropertyBlock) {
        this.renderer = renderer;
        this.materialPropertyBlock = materialPropertyBlock;
    }
}

public class ActionPlaySoundFlat : IQueuedAction {

    public CaldavoEvent caldavoEvent;
    public Transform transform;
    public bool playEvenIfUnderground;

    public void trigger() {
        // The null-conditional call skips playback when no sound event was set.
        caldavoEvent?.playFlat(transform, playEvenIfUnderground);
        caldavoEvent = null;
        transform = null;
    }

    public void set(CaldavoEvent caldavoEvent, Transform transform, bool playEvenIfUnderground = true) {
        this.caldavoEvent = caldavoEvent;
        this.transform = transform;
        this.playEvenIfUnderground = playEvenIfUnderground;
    }
}

public class ActionStopSound : IQueuedAction {
    public MHandle handle;
    public float fadeTime;

    public void trigger() {
        if (handle != null) {
            handle.Stop(fadeTime);
        }

        handle = null;
    }

    /// <summary>
    /// When no fadeTime is given, -1f is passed on to Stop.
    /// </summary>
    public void set(MHandle handle, float fadeTime = -1f) {
        this.handle = handle;
        this.fadeTime = fadeTime;
    }
}

public class ResultActionPlaySoundFlat : QueuedActionWithResult {

    public CaldavoEvent caldavoEvent;
    public Transform transform;
    public bool playEvenIfUnderground;
    public MHandle handle;

    /// <summary>
    /// Stores the played handle and sets hasResult even when no sound event was set, so run
    /// triggers this action exactly once.
    /// </summary>
    public override void trigger() {
        this.handle = caldavoEvent?.playFlat(transform, playEvenIfUnderground);
        this.hasResult = true;

        caldavoEvent = null;
        transform = null;
    }

    /// <summary>
    /// Queues a stop for the handle, if a sound was played, and then returns this instance to the
    /// pool; the handle is kept until this call.
    /// </summary>
    public void stop() {
        if (handle != null) {
            ExecuteOnMainThread.add<ActionStopSound>().set(this.handle);
            this.handle = null;
        }

        ExecuteOnMainThread.returnActionInstance(this);
    }

    public void set(CaldavoEvent caldavoEvent, Transform transform, bool playEvenIfUnderground = true) {
        this.caldavoEvent = caldavoEvent;
        this.transform = transform;
        this.playEvenIfUnderground = playEvenIfUnderground;
    }
}

public class ActionRepairPathAttachment : IQueuedAction {

    public PathAttachment pathAttachment;

    public void trigger() {
        // Repairs the attachment when run processes this action.
        this.pathAttachment.repair();
    }

    public void set(PathAttachment pathAttachment) {
        this.pathAttachment = pathAttachment;
    }
}

public class ActionBuyProduct : IQueuedAction
{
    public Person person;
    public ProductShop shop;
    public Product product;

    public void trigger()
    {
        // A null person means nothing is bought; all references are still cleared.
        if (person != null)
        {
            // When the shop can't supply the product, the guest thinks a sad thought, turns around
            // and gets a 120 cooldown on this shop, and the shop's reject hook runs.
            if (!shop.canProduce(product))
            {
                person.think(new Thought(I18N.GetString("I'd love to get a {0}, but {1} is out of stock.", product.getColorizedName(), shop.getCustomizedColorizedName()), Thought.Emotion.SAD, shop));
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(shop, 120);
                shop.onGuestReject();
            }
            else
            {
                person.buyProduct(shop, product);
                // Turns the guest to look along the vector from the guest to the shop's centre.
                person.currentRotation = Quaternion.LookRotation(shop.centerPosition - person.currentPosition);
                person.instantlyChangeBehaviour<BuyProductBehaviour>();
            }
        }

        person = null;
        shop = null;
        product = null;
    }

    public void set(Person person, ProductShop shop, Product product)
    {
        this.person = person;
        this.shop = shop;
        this.product = product;
    }
}

public class ActionVomit : IQueuedAction {

    public Person person;
    public TrashBin trashBin;

    public void trigger() {
        // The sound plays only for a visible guest, while the particles are always spawned and
        // parented to the head so they follow it.
        if (person.isVisible) {
            ScriptableSingleton<SoundAssetManager>.Instance.personVomit.playFlat(person.transform);
        }

        Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.vomitParticlesGO, person.head.position,
                person.transform.rotation)
            .transform.parent = person.head.transform;
        // Without a trash bin, one vomit prefab is chosen at random and placed on the ground.
        if (trashBin == null) {
            Vomit vomit = Object
                .Instantiate(ScriptableSingleton<AssetManager>.Instance.vomit[RandomGenerator.Instance()
                    .Range(0, ScriptableSingleton<AssetManager>.Instance.vomit.Length)])
                .GetComponent<Vomit>();
            Vector3 position = person.currentPosition;
            // The height is snapped to the top of the guest's current block, and the puddle is
            // placed 0.3 ahead along ownForward.
            position.y = person.currentBlock.getTopSideY(position);
            vomit.transform.position = position + person.ownForward * 0.3f;
            // The integer overload of Random.Range gives a whole-degree spin from 0 to 359 about
            // z.
            vomit.transform.Rotate(0.0f, 0.0f, (float) Random.Range(0, 360));
            vomit.Initialize();
        }
        else {
            // With a bin, the first vomit prefab is added to it as trash instead of landing on the
            // ground.
            trashBin.addTrash(ScriptableSingleton<AssetManager>.Instance.vomit[0]);
        }

        // nauseaFactor maps Nausea 0.66 to 0 and 1 to 1. With Nausea 0.83 and Hunger 0.5: factor
        // 0.5, amount 0.9*0.7*0.4 = 0.252, so Nausea drops by 0.252, Hunger rises by 0.126 and
        // Happiness falls by 0.063.
        float nauseaFactor = (person.Nausea - 0.66f) / (1f - 0.66f);
        float amount = (person.Hunger * 0.2f + 0.8f) * (nauseaFactor * 0.6f + 0.4f) * 0.4f;
        person.Nausea -= amount;
        person.Hunger += amount / 2f;
        person.Happiness -= amount / 4f;
        person.lockMouthTo(PeopleFaceMaterialManager.MouthType.BARFING);
    }

    public void set(Person person, TrashBin trashBin) {
        this.person = person;
        this.trashBin = trashBin;
    }
}

public class ActionSmashPathAttachment : IQueuedAction {
    public Person person;
    public PathAttachment pathAttachment;
    public Security caughtByEmployee;

    public void trigger() {
        this.pathAttachment.vandalize();
        // The gain falls from 0.32 at Grumpiness 0 to 0.12 at Grumpiness 1; at Grumpiness 0.5 it
        // is 0.22.
        this.person.Happiness += Mathf.Lerp(0.32f, 0.12f, this.person.Grumpiness);

        // A catching Security employee freezes the vandal's walk animation, sets the
        // acting-innocent flag and switches to CatchVandalBehaviour aimed at the vandal's current
        // position.
        if (this.caughtByEmployee != null) {
            this.person.setAnimationSpeedFromWalkingSpeed(0.0f);
            this.person.animator.SetBool(Guest.animationParamIsActingInnocent, true);
            CatchVandalBehaviour behaviour = this.caughtByEmployee.getBehaviour<CatchVandalBehaviour>();
            behaviour.position = this.person.currentPosition;
            behaviour.vandal = this.person as Guest;
            this.caughtByEmployee.changeBehaviour(behaviour, false);
        }
    }

    public void set(Person person, PathAttachment pathAttachment, Security caughtByEmployee) {
        this.person = person;
        this.pathAttachment = pathAttachment;
        this.caughtByEmployee = caughtByEmployee;
    }
}
