/*
 * Decides whether the scenario being edited may be saved and collects the reasons it may not. A
 * build challenge only needs a name; any other scenario runs six independent checks, and their
 * results are folded together with merge, so every failing check adds its own bullet line instead
 * of the first failure hiding the rest. Each check returns either the shared ok value or a failed
 * result holding one localized, indented bullet.
 */
using System.Collections.Generic;

public class ScenarioSaveChecker
{
    public struct ScenarioSaveResult
    {
        public static readonly ScenarioSaveResult ok = new ScenarioSaveResult(true, null);

        public bool canSave { get; private set; }

        public string error { get; private set; }

        public ScenarioSaveResult(bool canSave, string error)
        {
            this.canSave = canSave;
            this.error = error;
        }

        /// <summary>
        /// Keeps the first failure's text and appends later ones on a new line, e.g. a failed "A"
        /// merged with a failed "B" gives canSave false and "A", newline, "B"; merging a passing
        /// result returns this result unchanged.
        /// </summary>
        public ScenarioSaveResult merge(ScenarioSaveResult result)
        {
            if (!result.canSave)
            {
                string errorString = this.error;
                // When this result has no text yet, the incoming error is taken alone so the
                // message does not start with an empty line.
                if (string.IsNullOrEmpty(errorString))
                {
                    errorString = result.error;
                }
                else
                {
                    errorString += System.Environment.NewLine + result.error;
                }

                return new ScenarioSaveResult(false, errorString);
            }

            return new ScenarioSaveResult(this.canSave, this.error);
        }
    }

    public static ScenarioSaveResult check()
    {
        ScenarioSaveResult res = ScenarioSaveResult.ok;

        // Only non build challenge scenarios need guests, supplies and research, so the checks
        // below run just for them.
        if (GameController.Instance.park.scenario is BuildChallengeScenario == false)
        {   //it's a normal scenario 
            res = res.merge(checkForEntrances());
            res = res.merge(checkForSpawns());
            res = res.merge(checkForDeliveries());
            res = res.merge(checkForTrashDumps());
            res = res.merge(checkForResearch());
            res = res.merge(checkForTransport());
        }
        else
        {   //its a build challenge
            // This returns at once with a plain, unbulleted message, and res is still ok here
            // because nothing has been merged in this branch.
            if (string.IsNullOrEmpty((GameController.Instance.park.scenario as BuildChallengeScenario).buildChallengeName)) return new ScenarioSaveResult(false, "Build Challenge Name hasn't been set.");
        }

        return res;
    }

    private static ScenarioSaveResult checkForEntrances()
    {
        if (GameController.Instance.park.parkEntrances.Count <= 0)
        {
            return new ScenarioSaveResult(false, "• <indent=0.7em>" + I18N.GetString("You need at least 1 entrance.") + "</indent>");
        }
        return ScenarioSaveResult.ok;
    }

    private static ScenarioSaveResult checkForSpawns()
    {
        // With zero spawns the connection test below cannot succeed, so the simpler message is
        // given instead.
        if (GameController.Instance.park.getSpawns().Count <= 0)
        {
            return new ScenarioSaveResult(false, "• <indent=0.7em>" + I18N.GetString("You need at least 1 spawn.") + "</indent>");
        }
        else if (GameController.Instance.park.parkEntrances.Count > 0)
        {
            foreach (Spawn spawn in GameController.Instance.park.getSpawns())
            {
                Path spawnPath = GameController.Instance.park.blockData.getBlock(spawn.tilePosition) as Path;
                // A spawn not standing on a path tile cannot connect to anything and is skipped
                // rather than failing the check.
                if (spawnPath == null) continue;

                foreach (ParkEntranceBuilding entrance in GameController.Instance.park.parkEntrances)
                {
                    foreach (Path path in entrance.getPathTiles())
                    {
                        // Equal guest connectivity IDs mean the two path tiles belong to the same
                        // walkable network, so one connected spawn is enough to pass.
                        if (path.connectivityIDGuests == spawnPath.connectivityIDGuests)
                            return ScenarioSaveResult.ok;
                    }
                }
            }

            return new ScenarioSaveResult(false, "• <indent=0.7em>" + I18N.GetString("There needs to be a path connecting a guest spawn point to a park entrance.") + "</indent>");
        }

        return ScenarioSaveResult.ok;
    }

    private static ScenarioSaveResult checkForDeliveries()
    {
        if(GameController.Instance.park.deliveriesPads.Count <= 0)
        {
            return new ScenarioSaveResult(false, "• <indent=0.7em>" + I18N.GetString("You need at least 1 deliveries pad or 1 deliveries building.") + "</indent>");
        }
        return ScenarioSaveResult.ok;
    }

    private static ScenarioSaveResult checkForTrashDumps()
    {
        if (GameController.Instance.park.trashBagReceivers.Count <= 0)
        {
            return new ScenarioSaveResult(false, "• <indent=0.7em>" + I18N.GetString("You need at least 1 trash dump or 1 deliveries building.") + "</indent>");
        }
        return ScenarioSaveResult.ok;
    }

    private static ScenarioSaveResult checkForResearch()
    {
        foreach (KeyValuePair<string, ResearchItem> entry in GameController.Instance.park.scenario.research.getItems())
        {
            if (entry.Value.researchable is Attraction)
            {
                ResearchRule rule = GameController.Instance.park.scenario.research.getRule(entry.Key);
                // A missing rule counts as locked; at least one attraction whose rule is unlocked
                // is required.
                if (rule?.isUnlocked ?? false) 
                {
                    return ScenarioSaveResult.ok;
                }
            }
        }

        return new ScenarioSaveResult(false, "• <indent=0.7em>" + I18N.GetString("You need to unlock at least 1 attraction in the research options of the scenario.") + "</indent>");
    }

    private static ScenarioSaveResult checkForTransport()
    {
        bool hasDepot = false;
        foreach (ITrashBagReceiver receiver in GameController.Instance.park.trashBagReceivers)
        {
            // Only a Depot among the trash receivers makes the transport system relevant.
            if (receiver is Depot)
            {
                hasDepot = true;
                break;
            }
        }
        if (GameController.Instance.park.deliveriesBuildings.Count <= 0)
        {
            // The check fails only when a depot exists and there is no deliveries building; with
            // no depot it passes regardless.
            if (hasDepot)
            {
                return new ScenarioSaveResult(false, "• <indent=0.7em>" + I18N.GetString("You need atleast 1 delivery building for the transport system.") + "</indent>");
            }
        }
        return ScenarioSaveResult.ok;
    }
}
