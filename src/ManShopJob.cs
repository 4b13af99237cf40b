/*
 * Job that sends a shopkeeper to staff a ProductShop. The shop is exposed as the ISubjectJob
 * subject, so JobAgency can find or cancel the job by building. The job becomes irrelevant once
 * the shop is gone or closed, and it is hidden from the UI.
 */
using UnityEngine;

public class ManShopJob : Job, ISubjectJob
{
    [SerializedReference] public ProductShop shop { get; private set; }

    public BuildableObject subject
    {
        get { return shop; }
    }

    public ManShopJob()
    {
    }

    public ManShopJob(ProductShop shop)
    {
        this.shop = shop;
    }

    public override bool hasBecomeIrrelevant()
    {
        // The null check for shop happens here, before the other overrides read its position.
        return base.hasBecomeIrrelevant() || (shop == null || !shop.opened);
    }

    public override bool canBeAssignedTo(Employee employee)
    {
        if (!(employee is Shopkeeper)) return false;
        // Reachability is checked first; only a reachable shopkeeper goes on to the distance test
        // that widens with the job's age.
        if (!ConnectivityMapper.Instance.canReachEmployees(employee.currentPosition, shop.transform.position)) return false;
        return isWithinProximity(employee.currentPosition, shop.transform.position);
    }

    public override bool belongsToZone(Zone zone)
    {
        return zone.contains(shop.centerPosition);
    }

    public override bool canBeWorkedOn()
    {
        return true;
    }

    /// <summary>
    /// Points the shopkeeper's ManShopBehaviour at this job and switches to it.
    /// </summary>
    protected override void onAssignTo(Employee employee)
    {
        var behaviour = employee.getBehaviour<ManShopBehaviour>();
        behaviour.job = this;
        employee.changeBehaviour(behaviour);
    }

    public override string getDescription()
    {
        return I18N.GetString("Work at {0}", shop.getCustomizedColorizedName());
    }

    public override Sprite getIcon()
    {
        return ScriptableSingleton<UIAssetManager>.Instance.jobIconManShop;
    }

    public override bool exposeInUI()
    {
        return false;
    }
}
