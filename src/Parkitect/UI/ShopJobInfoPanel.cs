/*
 * Ties the generic JobInfoPanel to Shop and adds no members of its own.
 */
namespace Parkitect.UI
{
    class ShopJobInfoPanel : JobInfoPanel<Shop>
    {
    
    }
}
