/*
 * Opinions tab specialized for attractions, adding no members.
 */
namespace Parkitect.UI
{
	public class AttractionOpinionsTab : ObjectOpinionsTab<Attraction>
	{
	}
}
