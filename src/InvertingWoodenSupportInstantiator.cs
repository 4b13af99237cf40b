/*
 * Picks one of two delegate instantiators per segment. Segments for which isInverting(85) or
 * entranceOrExitIsSteeperThan(46) holds go to the steel instantiator with the steel configuration;
 * all others go to the wooden one with the wooden configuration. The passed supportConfiguration
 * is ignored, and afterSupportInstantiation runs on the chosen delegate right after it
 * instantiates.
 */
using UnityEngine;

public class InvertingWoodenSupportInstantiator : SupportInstantiator
{
	public SupportInstantiator steelSupportInstantiator;
	public WoodenSupportInstantiator woodenSupportInstantiator;
	public SupportConfiguration steelSupportConfiguration;
	public SupportConfiguration woodenSupportConfiguration;

	public override void instantiateSupports(MeshGenerator meshGenerator, TrackSegment4 trackSegment, GameObject putMeshOnGO, SupportConfiguration supportConfiguration)
	{
		if (trackSegment.isInverting(85) || trackSegment.entranceOrExitIsSteeperThan(46))
		{
			steelSupportInstantiator.instantiateSupports(meshGenerator, trackSegment, putMeshOnGO, this.steelSupportConfiguration);
			steelSupportInstantiator.afterSupportInstantiation(trackSegment);
		}
		else
		{
			woodenSupportInstantiator.instantiateSupports(meshGenerator, trackSegment, putMeshOnGO, this.woodenSupportConfiguration);
			woodenSupportInstantiator.afterSupportInstantiation(trackSegment);
		}
	}
}
