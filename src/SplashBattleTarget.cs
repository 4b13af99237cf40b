/*
 * A decoration that belongs to a splash battle ride and keeps the ride's target list in step. It
 * joins the list when assigned through setSplashBattle or when loaded from a save, and leaves it
 * when killed. Selection goes to the ride, except when bulldozing.
 */
using UnityEngine;

public class SplashBattleTarget : Deco {
    [Serialized] private SplashBattle splashBattle;

    public override void Initialize() {
        base.Initialize();

        // not isPreview but isDeserialized
        if (isDeserialized && !isPreview) {
            if (this.splashBattle != null) {
                this.splashBattle.addTarget(this);
            }
        }
    }

    protected override void onKill() {
        base.onKill();

        if (this.splashBattle != null) {
            this.splashBattle.removeTarget(this);
        }
    }

    public void setSplashBattle(SplashBattle splashBattle) {
        this.splashBattle = splashBattle;
        
        // Preview targets stay out of the ride's list, so they don't count toward its excitement
        // or get killed with it.
        if (!isPreview) {
            splashBattle.addTarget(this);
        }
    }
    
    public override bool isAvailable() {
        return false;
    }

    public override Builder instantiateBuilder() {
        Builder tmpBuilder = Instantiate(ScriptableSingleton<AssetManager>.Instance.splashBattleTargetBuilderGO);
        tmpBuilder.setBuiltObject(this);

        return tmpBuilder;
    }
    
    public override SerializedMonoBehaviour getRootObject(ObjectSelectionTool.SelectionType selectionType) {
        // With no ride this returns null. Bulldozing picks only this target, and every other
        // selection type returns the ride's root object.
        if (splashBattle == null) {
            return null;
        }

        if (selectionType == ObjectSelectionTool.SelectionType.Bulldozing) {
            return this;
        }

        return splashBattle.getRootObject(selectionType);
    }
}
