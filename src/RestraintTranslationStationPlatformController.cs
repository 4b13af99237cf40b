/// <summary>
/// Translation restraints whose objects are hidden once they snap closed and shown again when
/// opening starts or when they snap open, so they stay visible through both the closing move and
/// the opening move.
/// </summary>
public class RestraintTranslationStationPlatformController : RestraintTranslationController {
    protected override float startOpening() {
        float duration = base.startOpening();
        foreach (Restraint restraint in restraints) {
            restraint.transform.gameObject.SetActive(true);
        }
        return duration;
    }

    protected override void setToClosedPosition() {
        base.setToClosedPosition();
        foreach (Restraint restraint in restraints) {
            restraint.transform.gameObject.SetActive(false);
        }
    }

    protected override void setToOpenedPosition() {
        base.setToOpenedPosition();
        foreach (Restraint restraint in restraints) {
            restraint.transform.gameObject.SetActive(true);
        }
    }
}
