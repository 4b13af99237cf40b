/*
 * Job info panel specialized for attractions, adding no members.
 */
namespace Parkitect.UI
{
	class AttractionJobInfoPanel: JobInfoPanel<Attraction>
	{
	}
}
