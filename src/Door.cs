using UnityEngine;

/// <summary>
/// A wall that people walk through: it links the block on its tile with the block across its edge,
/// opens when someone passes between the two and closes again after a moment. A forced open door
/// stays open; under manual control (a linked effect) only manualOpen and manualClose move it.
/// </summary>
public class Door : Wall
{
	private const float openDuration = 1f;

	public Block block1 { get; private set; }
	public Block block2 { get; private set; }

	public bool manualControl;

	private Animator animator;
	private bool isOpen;
	private bool forceOpen;
	private float closeTimer;

	public override void Initialize()
	{
		base.Initialize();
		animator = GetComponentInChildren<Animator>();
		if (!isPreview)
		{
			findBlocks();
		}
	}

	protected override void onKill()
	{
		base.onKill();
		unregisterFromBlocks();
	}

	/// <summary>
	/// Looks up the blocks on both sides again, after a block next to the door was built or removed.
	/// </summary>
	public void findBlocks()
	{
		unregisterFromBlocks();
		Vector3 tileCenter = new Vector3(getTileX() + 0.5f, transform.position.y, getTileZ() + 0.5f);
		block1 = gameController.park.blockData.getBlock(tileCenter);
		block2 = gameController.park.blockData.getBlock(tileCenter + edgeDirections[getBuiltOnSide()]);
		if (block1 != null)
		{
			block1.registerDoor(this);
		}
		if (block2 != null)
		{
			block2.registerDoor(this);
		}
	}

	private void unregisterFromBlocks()
	{
		if (block1 != null)
		{
			block1.unregisterDoor(this);
		}
		if (block2 != null)
		{
			block2.unregisterDoor(this);
		}
		block1 = null;
		block2 = null;
	}

	/// <summary>
	/// A person moved from fromBlock onto toBlock; opens if that took them through this door.
	/// </summary>
	public void triggerOpen(Block fromBlock, Block toBlock, Person person)
	{
		if ((fromBlock == block1 && toBlock == block2) || (fromBlock == block2 && toBlock == block1))
		{
			updateDoorCloseTimer(openDuration);
		}
	}

	/// <summary>
	/// Opens the door and keeps it open for at least the given seconds.
	/// </summary>
	public void updateDoorCloseTimer(float seconds)
	{
		closeTimer = Mathf.Max(closeTimer, seconds);
		if (!manualControl)
		{
			setOpen(true);
		}
	}

	public void setForceOpen(bool forceOpen)
	{
		this.forceOpen = forceOpen;
		if (forceOpen && !manualControl)
		{
			setOpen(true);
		}
	}

	public void manualOpen()
	{
		setOpen(true);
	}

	public void manualClose()
	{
		setOpen(false);
	}

	private void Update()
	{
		if (manualControl || !isOpen || forceOpen)
		{
			return;
		}
		closeTimer -= Time.deltaTime;
		if (closeTimer <= 0)
		{
			setOpen(false);
		}
	}

	private void setOpen(bool open)
	{
		if (open == isOpen)
		{
			return;
		}
		isOpen = open;
		if (animator != null)
		{
			animator.Play(open ? "Open" : "Close");
		}
	}
}
