/*
 * Lets the player carry one person with the mouse and put them back into the park through a queued
 * command. Awake takes over the mouse for this tool, pickUpPerson switches the chosen person to a
 * picked-up behaviour and listens for their death, and Update moves the person to the point under
 * the cursor every frame and drops them on a left click. Clicking, disabling the tool and
 * destroying it all reach dropAt, which queues a PersonDropCommand and clears pickedUpPerson.
 * Because it is cleared, a later cleanUp finds nothing left to drop.
 */
using UnityEngine;

public class PersonPickUpTool : MonoBehaviour, IMouseTool
{
	/// <summary>
	/// Lifts the carried person 0.2 units above the ground point while hovering; dropAt subtracts
	/// it again to find the block underneath.
	/// </summary>
	private readonly Vector3 mouseHoverOffset = Vector3.up * 0.2f;

	private Vector3 previousMousePosition;

	public Person pickedUpPerson { get; private set; }

	/// <summary>
	/// Each read instantiates a fresh copy of the prefab rather than returning a shared object, so
	/// read it once and keep the result.
	/// </summary>
	public static PersonPickUpTool Instance => Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.personPickUpToolGO);

	public void onMouseToolEnable()
	{
		ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.PICKUP);
		// The escape handler is pushed only when escaping is allowed, but onMouseToolDisable
		// removes it either way.
		if (canEscapeMouseTool())
		{
			EscapeHierarchy.Instance.push((EscapeHierarchy.OnEscapeHandler)removeMouseTool);
		}
	}

	public void onMouseToolDisable()
	{
		ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);
		EscapeHierarchy.Instance.remove((EscapeHierarchy.OnEscapeHandler)removeMouseTool);
		// Kill destroys this object and drops any person still carried at that person's current
		// position.
		Kill();
	}

	public void onMouseToolRemove()
	{
	}

	public virtual bool canEscapeMouseTool()
	{
		return true;
	}

	public GameController.GameFeature getDisallowedFeatures()
	{
		return GameController.GameFeature.Picking;
	}

	private void onPersonKilled(SerializedMonoBehaviour person)
	{
		removeMouseTool();
	}

	private void removeMouseTool()
	{
		GameController.Instance.removeMouseTool(this);
	}

	private void Awake()
	{
		// Releases any camera lock before registering this tool as the active mouse tool.
		GameController.Instance.cameraController.lockOnto(null);
		GameController.Instance.enableMouseTool(this);
	}

	private void Update()
	{
		// Nothing happens until pickUpPerson has assigned someone.
		if (!((Object)(object)pickedUpPerson == (Object)null))
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hitInfo = default(RaycastHit);
			// The ray hits paths; above ground it also hits terrain and water.
			int layerMask = LayerMasks.PATHS;
			if (!GameController.Instance.park.isInUndergroundMode())
			{
				layerMask |= LayerMasks.TERRAIN;
				layerMask |= LayerMasks.WATER;
			}
			// If the ray hits nothing, the person hovers over where they already are instead of
			// jumping.
			Vector3 groundPoint = pickedUpPerson.currentPosition;
			if (Physics.Raycast(ray, out hitInfo, float.PositiveInfinity, layerMask))
			{
				groundPoint = hitInfo.point;
			}
			Vector3 hoverPosition = groundPoint + mouseHoverOffset;
			((Component)(object)pickedUpPerson).transform.position = hoverPosition;
			// With the cursor over a UI element, both the multiplayer cursor update and the click
			// drop are skipped, so clicking a panel never drops the person.
			if (!UIUtility.isMouseOverUIElement())
			{
				if (CommandController.Instance.isInMultiplayerMode())
				{
					CommandController.Instance.multiplayerController.sendCursorPosition(hoverPosition);
				}
				if (Input.GetMouseButtonDown(0))
				{
					dropAt(groundPoint + mouseHoverOffset);
					// Destroying the object runs OnDestroy and cleanUp, but dropAt has already
					// cleared pickedUpPerson, so no second drop is queued.
					Object.Destroy((Object)(object)((Component)this).gameObject);
				}
			}
		}
	}

	private void OnDestroy()
	{
		GameController.Instance.removeMouseTool(this);
		cleanUp();
	}

	private void Kill()
	{
		Object.Destroy((Object)(object)((Component)this).gameObject);
		cleanUp();
	}

	private void cleanUp()
	{
		if ((Object)(object)pickedUpPerson != (Object)null)
		{
			dropAt(pickedUpPerson.currentPosition);
		}
	}

	public void pickUpPerson(Person person)
	{
		// Picking up a second person first drops the one already carried where they stand.
		if ((Object)(object)pickedUpPerson != (Object)null)
		{
			dropAt(pickedUpPerson.currentPosition);
		}
		pickedUpPerson = person;
		pickedUpPerson.writeTransform = false;
		((Component)(object)pickedUpPerson).transform.up = Vector3.up;
		pickedUpPerson.instantlyChangeBehaviour<PickedUpBehaviour>();
		// Paired with the unsubscribe in dropAt; if the person is killed while carried, the tool
		// removes itself.
		pickedUpPerson.OnKilled += onPersonKilled;
		previousMousePosition = Input.mousePosition;
	}

	private void dropAt(Vector3 position)
	{
		// The block is looked up at the ground point. For example, a hover height of y 5.2 is
		// checked at y 5.0, and over a trash chute platform the drop goes to y 5.0 instead of 5.2.
		Block block = GameController.Instance.park.blockData.getBlock(position - mouseHoverOffset);
		if (block is UtilityBuildingPlatform && (block as UtilityBuildingPlatform).utilityBuilding is TrashChute)
		{
			position -= mouseHoverOffset;
		}
		CommandController.Instance.addCommand(new PersonDropCommand(pickedUpPerson, position), null, true);
		pickedUpPerson.OnKilled -= onPersonKilled;
		pickedUpPerson = null;
	}
}
