/*
 * Lets cars be reset and objects be told when supports move.
 */
using RLD;
using UnityEngine;
using UnityEngine.Playables;

public interface IResetCar
{
	void reset();
}
public interface ISupportsMovedListener
{
	void onSupportsMoved();

	GameObject gameObject { get; }
}
