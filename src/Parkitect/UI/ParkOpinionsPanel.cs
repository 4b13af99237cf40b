/*
 * Binds the inherited opinions tab to the current park on Awake.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class ParkOpinionsPanel : ObjectOpinionsTab<Park>
    {
        void Awake()
        {
            setObject(GameController.Instance.park);
        }
    }
}
