/*
 * Ties the generic ObjectOpinionsTab to Shop and adds no members of its own.
 */
namespace Parkitect.UI
{
    public class ShopOpinionsTab : ObjectOpinionsTab<Shop>
    {
    }
}
