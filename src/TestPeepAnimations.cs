/*
 * Builds one randomly assembled peep and exposes its Animator parameters, triggers and states
 * through an IMGUI side panel. Awake stitches random body parts onto peepInstance, adds a random
 * hairstyle and colors, and caches the Animator. OnGUI then writes every slider and toggle into
 * the Animator each time it runs. Its buttons fire triggers, play states directly or advance the
 * Animator by hand.
 */
using UnityEngine;

public class TestPeepAnimations : MonoBehaviour
{
    public BodyPartsContainer bodyPartsContainer;
    public Palette skinColorPalette;
    public GameObject peepInstance;
    public int tickDeltaTime = 1;
    public float walkingSpeed = 0.25f;
    
    private Vector2 scrollPosition;
    private Animator animator;

    private float nausea;
    private float toiletUrgency;
    private bool ownsMap;
    private bool isUnwell;
    private bool isCarryingItem;
    private bool isCarryingDelivery;
    private bool isSearchingPath;
    private bool isCheering;
    
    void Awake()
    {
        // Random.Range with int bounds excludes the upper bound, so each index falls in 0 to count
        // − 1.
        PersonStitcher.stitch(peepInstance, bodyPartsContainer, Random.Range(0, bodyPartsContainer.getHeadsCount(true)), Random.Range(0, bodyPartsContainer.getTorsosCount(true)), Random.Range(0, bodyPartsContainer.getLegsCount(true)));

        Transform headTransform = ExtensionMethods.FindRecursive(peepInstance.transform, "HeadJ");
        GameObject hairGO = (GameObject) Instantiate(bodyPartsContainer.getHairstyle(Random.Range(0, bodyPartsContainer.getHairstylesCount(true)), true));
        hairGO.transform.parent = headTransform;
        hairGO.transform.localPosition = Vector3.zero;
        // The hair is parented to the HeadJ joint at its origin with a fixed rotation, so it
        // follows the head as the skeleton animates.
        hairGO.transform.localRotation = Quaternion.Euler(90f, 270f, 0f);
        
        var customColors = peepInstance.AddComponent<CustomColors>();
        // The colors go in this order: black, a random skin color, then a random saturated color.
        customColors.setColors( new Color[]
        {
            Color.black,
            skinColorPalette.getRandomColor(),
            Utility.RandomSaturatedColor()
        }, false);
        
        animator = peepInstance.GetComponent<Animator>();
    }

    void OnGUI()
    {
        // The box is 20 pixels taller than the screen and the area is inset by 10, giving a
        // 160-wide column inside a 180-wide backdrop. The scroll view lets the controls run past
        // the screen height.
        GUI.Box (new Rect (0,0,180,Screen.height+20), "");
        GUILayout.BeginArea (new Rect (10, 10, 160, Screen.height));
        scrollPosition = GUILayout.BeginScrollView (scrollPosition);

        GUILayout.Label ("Walking Speed");
        walkingSpeed = GUILayout.HorizontalSlider(walkingSpeed, 0, 1);
        // Parameters are written on every OnGUI call, not only when a value changes, so the
        // panel's values override other writes to them.
        animator.SetFloat(Person.animationParamWalkingSpeed, walkingSpeed);
        
        GUILayout.Label ("Nausea");
        nausea = GUILayout.HorizontalSlider(nausea, 0, 1);
        animator.SetFloat(Person.animationParamNausea, nausea);
        
        GUILayout.Label ("Toilet Urgency");
        toiletUrgency = GUILayout.HorizontalSlider(toiletUrgency, 0, 1);
        animator.SetFloat(Person.animationParamToiletUrgency, toiletUrgency);
        
        isUnwell = GUILayout.Toggle(isUnwell, "Is Tired");
        animator.SetBool(Person.animationParamIsUnwell, isUnwell);

        isCheering = GUILayout.Toggle(isCheering, "Is Cheering");
        animator.SetBool(Person.animationParamIsArmsRaised, isCheering);
        
        isCarryingItem = GUILayout.Toggle(isCarryingItem, "Is Carrying Item");
        animator.SetBool(Person.animationParamIsCarryingItemInRightHand, isCarryingItem);
        
        isCarryingDelivery = GUILayout.Toggle(isCarryingDelivery, "Is Carrying Delivery");
        animator.SetBool(Person.animationParamIsCarryingDelivery, isCarryingDelivery);
        
        ownsMap = GUILayout.Toggle(ownsMap, "Owns Map");
        animator.SetBool(Guest.animationParamOwnsMap, ownsMap);
        
        // Unlike the other toggles, this one acts only when its value changes. Switching it on
        // fires the start-pathfinding trigger once, and the running bool is written only when the
        // state flips.
        bool newIsSearchingPath = GUILayout.Toggle(isSearchingPath, "Is Searching Path");
        if (newIsSearchingPath != isSearchingPath)
        {
            if (newIsSearchingPath)
            {
                animator.SetTrigger(Person.animationParamTriggerStartPathfinding);
            }
            animator.SetBool(Person.animationParamIsPathfindingRunning, newIsSearchingPath);
            isSearchingPath = newIsSearchingPath;
        }
        
        if (GUILayout.Button("Consume"))
        {
            animator.SetTrigger(Person.animationTriggerConsumeWithHands);
        }
        
        if (GUILayout.Button("Sit Down"))
        {
            // Clearing the opposite trigger first stops a pending Stand Up from firing right after
            // the sit; the Stand Up button does the reverse.
            animator.ResetTrigger(Person.animationTriggerStandUp);
            animator.SetTrigger(Person.animationTriggerSitDown);
        }

        if (GUILayout.Button("Stand Up"))
        {
            animator.ResetTrigger(Person.animationTriggerSitDown);
            animator.SetTrigger(Person.animationTriggerStandUp);
        }
        
        if (GUILayout.Button("Cheer"))
        {
            // Play jumps straight to the named state instead of waiting for a transition.
            animator.Play(Person.animationCheer);
        }

        if (GUILayout.Button("Entertain"))
        {
            animator.Play(Entertainer.animationEntertaining);
        }
        
        if (GUILayout.Button("Repair"))
        {
            animator.SetTrigger(Mechanic.animationTriggerRepairAttraction);
        }

        if (GUILayout.Button("Idle"))
        {
            animator.SetTrigger(Person.animationParamTriggerIdleAnimation);
        }


        // With fireEvents off, animation events in the playing clips are not sent to scripts. Tick
        // advances the Animator by tickDeltaTime seconds in a single step, with the int widened to
        // float.
        animator.fireEvents = GUILayout.Toggle(animator.fireEvents, "Fire events");
        if (GUILayout.Button("Tick"))
        {
            animator.Update(tickDeltaTime);
        }
        
        GUILayout.EndScrollView ();
        GUILayout.EndArea();
    }
}
