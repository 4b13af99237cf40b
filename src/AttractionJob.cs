/*
 * Models a job at an attraction whose work site is the exit of one of the attraction's stations.
 * getAttractionExitForRepair picks that exit using a stored station index. Assignment, zone
 * membership and workability all depend on the exit it returns.
 * onCanCurrentlyNotBeWorkedOnByAnyone moves the index on, so a later lookup starts at the next
 * station.
 */
using System;
using UnityEngine;

public abstract class AttractionJob : Job, ISubjectJob
{
	[SerializedReference]
	public Attraction attraction { get; private set; }

	public BuildableObject subject
	{
		get
		{
			return this.attraction;
		}
	}

	public AttractionJob(Attraction attraction)
	{
		this.attraction = attraction;
	}

	/// <summary>
	/// Scans stations from stationIndex upward and moves the index past each station that has no
	/// exit; an index past the last station is reset to 0 first. For example, with three stations
	/// where only station 2 has an exit, starting at 0 leaves stationIndex at 2 and returns that
	/// exit.
	/// </summary>
	public Exit getAttractionExitForRepair()
	{
		if (this.attraction == null) {
			return null;
		}
		global::System.Collections.Generic.IList<StationController> stationControllers = this.attraction.getStationControllers();
		if (this.stationIndex >= stationControllers.Count) {
			this.stationIndex = 0;
		}
		for (int i = this.stationIndex; i < stationControllers.Count; i++) {
			Exit exit = stationControllers[i].getExit();
			if (exit != null) {
				return exit;
			}
			this.stationIndex = i + 1;
		}
		return null;
	}

	public override void onCanCurrentlyNotBeWorkedOnByAnyone()
	{
		base.onCanCurrentlyNotBeWorkedOnByAnyone();
		// The next exit lookup starts one station later; if that runs past the end,
		// getAttractionExitForRepair resets it to 0.
		this.stationIndex++;
	}

	public override bool canBeAssignedTo(Employee employee)
	{
		Block attractionExitForRepair = this.getAttractionExitForRepair();
		return !(attractionExitForRepair == null) && ConnectivityMapper.Instance.canReachEmployees(employee.currentPosition, attractionExitForRepair.centerPosition) && base.isWithinProximity(employee.currentPosition, attractionExitForRepair.centerPosition);
	}

	public override bool belongsToZone(Zone zone)
	{
		// Without an exit, the job belongs to no zone.
		Exit exit = this.getAttractionExitForRepair();
		return exit != null && zone.contains(exit.centerPosition);
	}

	public override bool hasBecomeIrrelevant()
	{
		return base.hasBecomeIrrelevant() || this.attraction == null;
	}

	public override bool canBeWorkedOn()
	{
		return this.getAttractionExitForRepair() != null;
	}

	/// <summary>
	/// The station whose exit the job currently targets; it is saved with the job.
	/// </summary>
	[Serialized]
	private int stationIndex;
}
