/*
 * A tracked ride that keeps a list of its splash battle targets. Targets add and remove
 * themselves, and the list is exposed read-only. The targets are reported among the objects the
 * ride owns, killed together with the ride, and counted toward its excitement rating.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class SplashBattle : TrackedRide {
    private List<SplashBattleTarget> targets = new List<SplashBattleTarget>();
    private ReadOnlyCollection<SplashBattleTarget> targetsReadOnly;

    protected override void Awake() {
        base.Awake();

        // AsReadOnly wraps the list instead of copying it, so the wrapper created here reflects
        // every later add and remove.
        this.targetsReadOnly = this.targets.AsReadOnly();
    }

    public void addTarget(SplashBattleTarget target) {
        // Adding a target twice does nothing.
        if (!targets.Contains(target)) {
            targets.Add(target);
        }
    }

    public void removeTarget(SplashBattleTarget target) {
        targets.Remove(target);
    }

    public ReadOnlyCollection<SplashBattleTarget> getTargets() {
        return this.targetsReadOnly;
    }

    public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis) {
        base.retrieveObjectsBelongingToThis(objectsBelongingToThis);

        foreach (var target in this.targets) {
            objectsBelongingToThis.Add(target);
        }
    }

    protected override void onKill() {
        base.onKill();

        // Iterating from the end keeps the loop valid if a killed target removes itself from the
        // list.
        for (int i = targets.Count - 1; i >= 0; i--) {
            targets[i].Kill();
        }

        targets.Clear();
    }

    protected override float calculateExcitementRating(TrackedRideStats stats) {
        // The bonus is capped at 0.15 because Clamp01 runs before the multiply. For 10 targets:
        // 0.702165 - 0.112554 = 0.589611, and times 0.15 that is about 0.088.
        float bonus = Mathf.Clamp01(0.0702165f * targets.Count - 0.00112554f * Mathf.Pow(targets.Count, 2)) * 0.15f;
        return base.calculateExcitementRating(stats) + bonus;
    }
}
