using UnityEngine;
using Xunit;

public class ParkTests
{
    /// <summary>
    /// Makes a park the way the scenario editor's new park does it, spawns a guest as the park does, which pays the
    /// entrance fee as it enters, then lets it pay for food out of its pocket into the park's books.
    /// </summary>
    [Fact]
    public void GuestSpendsMoneyInNewPark()
    {
        GameController controller = BlankAssets.newPark();
        Park park = controller.park;

        Assert.NotNull(park);
        Assert.Equal(GameController.savegameVersion, park.createdWithSavegameVersion);
        Assert.NotNull(park.getTerrain(new Vector3(3.5f, 0f, 4.5f)));
        Assert.Null(park.getTerrain(new Vector3(-1f, 0f, 4f)));
        Assert.True(park.isValidPosition(15, 15));
        Assert.False(park.isValidPosition(16, 0));
        Assert.Equal(new Vector3(15.99f, 0f, 0.01f), park.clampToValidPosition(new Vector3(40f, -3f, -2f)));

        controller.isInScenarioEditor = false;
        // A guest appears in the park's middle; on land the park owns, it pays the entrance fee as it enters.
        park.getTerrain(new Vector3(8f, 0f, 8f)).Ownership = OwnershipState.OWNED;
        park.parkInfo.setParkEntranceFee(5f);
        double parkMoney = park.parkInfo.money;
        Guest guest = park.spawnGuest();
        float guestMoney = guest.Money;

        Assert.Equal(1, park.getGuestCount());
        Assert.Equal(5f, guest.moneySpent);
        Assert.Equal(parkMoney + 5, park.parkInfo.money, 3);

        guest.makePurchase(MonthlyTransactions.Transaction.FOOD, 4.5f);

        Assert.Equal(guestMoney - 4.5f, guest.Money);
        Assert.Equal(9.5f, guest.moneySpent);
        Assert.Equal(parkMoney + 9.5, park.parkInfo.money, 3);
        MonthlyTransactions month = park.parkInfo.getMonthlyTransactions()[^1];
        Assert.Equal(5f, month.getSum(MonthlyTransactions.Transaction.PARK_ADMISSION));
        Assert.Equal(4.5f, month.getSum(MonthlyTransactions.Transaction.FOOD));

        BlankAssets.endPark();
    }
}
