/*
 * Marks a decoration that sits on one edge of a tile, and works out which edge from the object's
 * facing. An edge deco counts as validly placed if either its own tile or the neighbouring tile
 * across that edge is a valid build position.
 */
using UnityEngine;

public class DecoOnTileEdge : Deco {
    public static Vector3[] edgeDirections = new Vector3[]
    {
        Vector3.back, Vector3.right, Vector3.forward, Vector3.left
    };

    /// <summary>
    /// Snaps transform.forward to the nearest axis and returns the index in edgeDirections that
    /// points opposite to it. For example, facing right gives 3 (left), and facing forward gives 0
    /// (back). It falls back to 0 when no horizontal axis has a dot product above 0.5, such as when
    /// the object is tilted near vertical.
    /// </summary>
    protected int recalculateBuiltOnSide() {
        float dotRight = Vector3.Dot(transform.forward, Vector3.right);
        if (dotRight > 0.5f) {
            return 3;
        }

        if (dotRight < -0.5f) {
            return 1;
        }

        float dotForward = Vector3.Dot(transform.forward, Vector3.forward);
        if (dotForward > 0.5f) {
            return 0;
        }

        if (dotForward < -0.5f) {
            return 2;
        }

        return 0;
    }

    public virtual int getTileX() {
        return Mathf.FloorToInt(transform.position.x);
    }

    public virtual int getTileZ() {
        return Mathf.FloorToInt(transform.position.z);
    }

    protected override bool isValidBuildPosition() {
        // Uses the floored x/z corner of the tile the object stands in, and keeps the object's own
        // height.
        Vector3 tileCornerPosition = new Vector3(this.getTileX(), transform.position.y, this.getTileZ());
        if (GameController.Instance.park.isValidBuildPosition(tileCornerPosition)) {
            return true;
        }

        // The own tile failed, so the neighbouring tile on the built-on side is tried instead.
        int builtOnSide = this.recalculateBuiltOnSide();
        return GameController.Instance.park.isValidBuildPosition(tileCornerPosition + edgeDirections[builtOnSide]);
    }
}
