/*
 * Empty PropertyAttribute tagging ScenarioMarker.scenarioGUID; it carries no data.
 */
using UnityEngine;

public class ScenarioGUIDProperty : PropertyAttribute {
}
