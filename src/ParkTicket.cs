/*
 * A ticket item whose description shows the price paid, formatted as money.
 */
using System;

[DontSerialize]
public class ParkTicket : Item
{
	[NonSerialized]
	public float pricePaid;

	public override string getDescription()
	{
		return I18N.GetString("{0}, bought for {1}", getColorizedName(), TextUtility.formatMoney(pricePaid));
	}
}
