/*
 * Smooths another player's cursor from a stream of received positions. Initialize must run first,
 * because every other method uses the cursor it instantiates. add queues each position while the
 * cursor is visible, and it snaps to the position when it is the only one queued. update uses the
 * frame's unscaled delta time to advance interpolationTime along the queue, dropping samples as
 * they are consumed. It then eases the drawn position toward the resulting target. show clears the
 * queue when the cursor had been hidden.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class CursorData
{
	private MultiplayerCursor __cursor;

	public Vector3 interpolatedPosition;

	public Vector3 targetPosition;

	private float lastPositionReceiveTime;

	public float interpolationTime;

	private bool visible;

	private NetworkState state;

	public MultiplayerCursor cursor => this.__cursor;

	public List<Vector3> positions = new List<Vector3>();

	public CursorData(NetworkState state)
	{
		this.state = state;
	}

	public void Initialize()
	{
		this.__cursor = Object.Instantiate<MultiplayerCursor>(ScriptableSingleton<UIAssetManager>.Instance.multiplayerCursorGO);
		this.__cursor.setColor(this.state.color);
		this.__cursor.setName(this.state.playerName);
		Park park = GameController.Instance?.park;
		if (park != null && park.parkEntrances.Count > 0)
		{
			this.interpolationTime = 0f;
			this.interpolatedPosition = park.parkEntrances[0].transform.position;
			this.targetPosition = this.interpolatedPosition;
			this.__cursor.setPosition(this.targetPosition);
		}
		// Starts hidden, so the cursor appears only once add receives a position after show.
		this.hide(true);
	}

	public void destroy()
	{
		Object.Destroy(this.__cursor);
		this.__cursor = null;
	}

	public void show()
	{
		if (!this.cursor.isShown())
		{
			// Without this, samples left over from before the hide would be replayed.
			this.positions.Clear();
		}
		this.visible = true;
	}

	public void hide(bool instant = false)
	{
		this.cursor.hide(instant);
		this.visible = false;
	}

	public void add(Vector3 position)
	{
		if (!this.visible)
		{
			return;
		}
		this.positions.Add(position);
		// With no earlier sample to move from, the cursor jumps straight here instead of gliding
		// in from its old spot.
		if (this.positions.Count <= 1)
		{
			this.interpolationTime = 0f;
			this.interpolatedPosition = position;
			this.targetPosition = this.interpolatedPosition;
			this.cursor.setPosition(this.interpolatedPosition);
		}
		this.cursor.show();
	}

	public void update()
	{
		if (!this.cursor.isShown() && this.positions.Count < 2)
		{
			return;
		}
		// Exponential easing: each frame closes a fraction unscaledDeltaTime*12 of the gap, which
		// is about a fifth of it at 60 fps.
		this.interpolatedPosition = Vector3.Lerp(this.interpolatedPosition, this.targetPosition, Time.unscaledDeltaTime * 12f);
		this.cursor.setPosition(this.interpolatedPosition);
		if (this.positions.Count < 2)
		{
			this.interpolationTime = 0f;
			return;
		}
		// Playback speeds up with the backlog. With 2 queued and interpolationTime 0.5, backlog
		// 1.5 gives a factor of 0.25+1.0*0.75 = 1.0, so one sample per 0.1 s. A backlog of 2 or
		// more gives the 1.25 maximum.
		float backlog = (float)this.positions.Count - this.interpolationTime;
		float speedFactor = Mathf.Lerp(0.25f, 1.25f, backlog / 2f);
		this.interpolationTime += Time.unscaledDeltaTime / 0.1f * speedFactor;
		// Each whole step consumes the oldest sample, so positions[0] and positions[1] stay the
		// ends of the current segment.
		while (this.interpolationTime > 1f)
		{
			this.interpolationTime -= 1f;
			if (this.positions.Count >= 1)
			{
				this.positions.RemoveAt(0);
			}
		}
		if (this.positions.Count >= 2)
		{
			this.targetPosition = Vector3.Lerp(this.positions[0], this.positions[1], this.interpolationTime);
			return;
		}
		if (this.positions.Count >= 1)
		{
			this.targetPosition = this.positions[0];
		}
	}

	/// <summary>
	/// Catmull-Rom spline through p1 and p2, with p0 and p3 as neighbours; t=0 gives p1 and t=1
	/// gives p2.
	/// </summary>
	public static Vector3 getCatmullRomPosition(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
	{
		Vector3 constantTerm = 2f * p1;
		Vector3 linearTerm = p2 - p0;
		Vector3 quadraticTerm = 2f * p0 - 5f * p1 + 4f * p2 - p3;
		Vector3 cubicTerm = -p0 + 3f * p1 - 3f * p2 + p3;
		return 0.5f * (constantTerm + linearTerm * t + quadraticTerm * t * t + cubicTerm * t * t * t);
	}
}
