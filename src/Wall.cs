/*
 * Base for decorations that stand on one edge of a tile. It records which side of the tile it is
 * built on, and registers in the park's wall list when placed and leaves it when killed. Both
 * steps then make nearby blocks at overlapping heights recalculate their connections. It also
 * gives the helpers fences use to find shared corners, check blocked sides and test height
 * overlap.
 */
using System;
using UnityEngine;

public class Wall : DecoOnTileEdge {
	public float height = 1f;
	public bool removeAdjacentHandrails = true;

	/// <summary>
	/// Blocked directions in the wall's own frame; isSideBlocked rotates them by the built-on side.
	/// </summary>
	[Flags]
	public enum BlockedSide : int {
		Back = 1,
		Right = 2,
		Forward = 4,
		Left = 8
	}

	[EnumFlags]
	public BlockedSide blockedSides;

	private int builtOnSide;

	/// <summary>
	/// Editor defaults: the wall blocks its back side and cannot be seen through.
	/// </summary>
	protected override void Reset() {
		base.Reset();

		this.blockedSides = BlockedSide.Back;
		this.canSeeThrough = false;
	}


	public override void Initialize() {
		base.Initialize();

		this.updateBuiltOnSide();

		if (!this.isPreview) {
			this.gameController.park.walls.add(this);
			this.notifyBlock();
		}
	}

	protected override void onKill() {
		base.onKill();

		this.gameController.park.walls.remove(this);
		this.notifyBlock();
	}

	private void notifyBlock() {
		if (this.isPreview) {
			return;
		}

		int x = this.getTileX();
		int z = this.getTileZ();

		// Checks block heights in 0.5 steps, from below the wall's base up to the tile-rounded
		// top, inclusive at both ends.
		float minY = MathUtility.floorToTileY(this.transform.position.y - 0.75f);
		int stepsToMaxY = Mathf.RoundToInt((MathUtility.ceilToTileY(this.transform.position.y + this.height) - minY) / 0.5f);

		for (int i = 0; i <= stepsToMaxY; i++) {
			float blockY = minY + (i * 0.5f);
			var block = this.gameController.park.blockData.getBlock(x, blockY, z);

			if (block != null) {
				// A block is told to recalculate when the wall overlaps its base height or, for a
				// sloped connected block, the top of its slope.
				if (this.mightBlockAtHeight(block.tilePosition.y)) {
					block.recalculateConnections();
				}

				if (block is ConnectedBlock TBlock) {
					if (TBlock.slopeHeight > 0 && this.mightBlockAtHeight(block.tilePosition.y + TBlock.slopeHeight)) {
						block.recalculateConnections();
					}
				}
			} else if (this.removeAdjacentHandrails) {
				for (int side = 0; side <= 3; side++) {
					if (this.isSideBlocked(side)) {
						TileVector3 offset = -Walls.wallSideForwards[side];

						block = this.gameController.park.blockData.getBlock(
							this.getTileX() +
							offset.x, blockY,
							this.getTileZ() + offset.z
						);
						if (block == null) {
							continue;
						}

						var sideCenterPosition = block.getSideCenterPosition(side);

						if (this.mightBlockAtHeight(sideCenterPosition.y)) {
							block.recalculateConnections();
						}
					}
				}
			}
		}
	}

	public virtual void onNearbyWallChanged() {
	
	}

	/// <summary>
	/// Returns this wall's corner index at the point it shares with the other wall, or -1 if no
	/// corner matches or both do, as with two walls on the same edge. Positions are compared with
	/// Vector3 equality.
	/// </summary>
	public int getSharedCornerWith(Wall other) {
		int index1, index2, otherIndex1, otherIndex2;
		Vector3 pos1 = this.getCornerPosition(index1 = this.getBuiltOnSide());
		Vector3 pos2 = this.getCornerPosition(index2 = (this.getBuiltOnSide() + 1) % 4);

		Vector3 otherPos1 = other.getCornerPosition(otherIndex1 = other.getBuiltOnSide());
		Vector3 otherPos2 = other.getCornerPosition(otherIndex2 = (other.getBuiltOnSide() + 1) % 4);

		bool first = pos1 == otherPos1 || pos1 == otherPos2;
		bool second = pos2 == otherPos1 || pos2 == otherPos2;

		if (first && second) {
			return -1;
		}
		if (first) {
			return index1;
		}
		if (second) {
			return index2;
		}
		return -1;
	}

	public override LandPatch getRegisteredAtLandPatch() {
		return this.gameController.park.getTerrain(this.getTileX(), this.getTileZ());
	}

	public int getBuiltOnSide() {
		return this.builtOnSide;
	}

	/// <summary>
	/// Rotates the 4-bit mask left by builtOnSide with wraparound; e.g. Left (8) on side 1 gives 16
	/// | 1, which blocks side 0.
	/// </summary>
	public bool isSideBlocked(int side) {
		return (((int)this.blockedSides << this.builtOnSide | (int)this.blockedSides >> (4 - this.builtOnSide)) & (1 << side)) != 0;
	}

	/// <summary>
	/// True when the wall's span [y, y + height] overlaps an object standing from objectHeight to
	/// 0.75 above it. A wall from 0 to 1 blocks an object at 0.5 but not one at 1.0, because only
	/// touching the top does not count.
	/// </summary>
	public bool mightBlockAtHeight(float objectHeight) {
		float wallMinY = this.transform.position.y;
		float wallMaxY = wallMinY + this.height;
		float objectMaxY = objectHeight + 0.75f;

		return
			(wallMinY <= objectHeight && wallMaxY > objectHeight) ||
			(wallMinY < objectMaxY && wallMaxY >= objectMaxY) ||
			(wallMinY >= objectHeight && wallMinY < objectMaxY) ||
			(wallMaxY > objectHeight && wallMaxY <= objectMaxY);
	}


	protected void updateBuiltOnSide() {
		this.builtOnSide = this.recalculateBuiltOnSide();
	}

	protected virtual Vector3 getCornerPosition(int cornerIndex) {
		// Needs terrain at the front tile; Fence overrides this to handle blocks and the tile
		// behind.
		return this.gameController.park.getTerrain(this.getTileX(), this.getTileZ()).CornerPoints[cornerIndex];
	}

	/// <summary>
	/// Corner offsets from a tile's origin, in corner order: origin, +x, +x+z, +z.
	/// </summary>
	protected static Vector3[] cornerPositions = new Vector3[4] {
		Vector3.zero, Vector3.right, Vector3.right + Vector3.forward, Vector3.forward
	};
}
