/// <summary>
/// Item whose description names itself together with the customized colored name of its serialized
/// attraction.
/// </summary>
public class AttractionVoucher : Item
{
    [Serialized]
    public Attraction attraction;

    public override string getDescription()
    {
        return I18N.GetString("{0} for {1}", getColorizedName(), attraction.getCustomizedColorizedName());
    }
}
