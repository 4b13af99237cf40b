/*
 * A flower decoration that only adds a flowerGO reference and otherwise initializes exactly like
 * Deco.
 */
using UnityEngine;

public class Flowers : Deco {
    public GameObject flowerGO;
    
    public override void Initialize() {
        base.Initialize();
    }
}
