/*
 * Holds a person in front of a product shop for a short moment and decides whether they buy
 * something there. As a WalkToInterestCalculator it scores shops for people choosing where to
 * walk. When the person reaches a block that is a ProductShop, onReachNewBlock runs a chain of
 * checks (products offered, shop usable, already eating, nausea, price, affordability). A failed
 * check makes the person think, turn away and get a cooldown; a passed one queues an
 * ActionBuyProduct on the main thread. Unless a check already switched behaviour, tick turns the
 * person around once the half-second countdown has run out.
 */
using System.Linq;
using UnityEngine;

public class BuyProductBehaviour : PersonBehaviour, OnReachNewBlockListener, WalkToInterestCalculator {
  /// <summary>
  /// Set in onReachNewBlock and read by getDescription, which checks that it exists before using
  /// it.
  /// </summary>
  private ProductShop shop;

  [Serialized]
  private float shoppingCountdown;

  protected override void Initialize(bool isDeserialized, SerializationContext serializationContext) {
    base.Initialize(isDeserialized, serializationContext);
    // Stops the person and their walk animation while they stand at the counter.
    person.velocity = Vector3.zero;
    person.setAnimationSpeedFromWalkingSpeed(0);
    if (!isDeserialized) {
      // Only a fresh start sets the 0.5 second wait; a deserialized behaviour keeps the saved
      // remainder.
      shoppingCountdown = 0.5f;
    }
  }

  public override void tick(float deltaTime) {
    base.tick(deltaTime);
    shoppingCountdown -= deltaTime;

    // With a deltaTime of 0.3 per call, 0.5 drops to 0.2 and then to -0.1, so the second call
    // switches behaviour.
    if (shoppingCountdown > 0) {
      return;
    }

    person.instantlyChangeBehaviour<TurnAroundBehaviour>();
  }

  public float calculateInterest(Block block, Person person) {
    // Returning 0 rules the block out: it is not a shop, it or getting food is on cooldown, it
    // cannot be used, or the guest wants to leave. Otherwise the shop's own gauge decides.
    if (!(block is ProductShop)) return 0;

    if (
        person.hasCooldownOn((SerializedMonoBehaviour) block) ||
        person.hasCooldownOn(Person.Cooldown.COOLDOWN_GET_FOOD)
    ) {
      return 0;
    }

    if (!(block as ProductShop).canBeUsed()) return 0;
    if (person is Guest && (person as Guest).wantsToLeave) return 0;

    return (block as ProductShop).gaugeInterest(person);
  }

  public bool enforceTriggerOnReachNewBlock(Person person) {
    // Also used as the guard at the top of onReachNewBlock.
    return person.currentBlock is ProductShop;
  }

  public void onReachNewBlock(Person person) {
    if (!enforceTriggerOnReachNewBlock(person)) {
      return;
    }

    shop = (ProductShop) person.currentBlock;

    // A shop with no selected products is left alone: no turn-around and no cooldown are set here.
    if (shop.selectedProducts.Length == 0) {
      return;
    }

    if (!shop.canBeUsed()) {
      person.instantlyChangeBehaviour<TurnAroundBehaviour>();
      // The 60 second cooldown on this shop makes calculateInterest return 0 for it until it
      // expires.
      person.setCooldownOn(shop, 60);
      return;
    }

    person.velocity = Vector3.zero;

    // productInterest is computed once and reused for the angry-thought threshold and the final
    // purchase check.
    Product selectedProduct = shop.getMostInterestingProductFor(person);
    float productInterest = selectedProduct.calculateInterestFor(person);

    if (selectedProduct is ConsumableProduct) {
      if (person.IsConsuming) {
        person.think(new Thought(I18N.GetString("I should finish my {0} first.", person.ConsumedItem.getColorizedName()),
            Thought.Emotion.NEUTRAL));
        person.instantlyChangeBehaviour<TurnAroundBehaviour>();
        // The food cooldown blocks every shop in calculateInterest, not only this one.
        person.setCooldownOn(Person.Cooldown.COOLDOWN_GET_FOOD, 60);
        return;
      }

      // Above 0.66 nausea the person refuses consumables, with twice the cooldown used for the
      // already-eating case.
      if (person.Nausea > 0.66f) {
        person.think(new Thought(GlobalStrings.PERSON_THOUGHT_FEELING_SICK, Thought.Emotion.SICK));
        person.instantlyChangeBehaviour<TurnAroundBehaviour>();
        person.setCooldownOn(Person.Cooldown.COOLDOWN_GET_FOOD, 120);
        return;
      }
    }

    ProductSettings productSettings = ((ProductShopSettings) shop.getSettings()).getProductSettings(selectedProduct);

    if (
        person.calculatePriceStatisfaction(productSettings.price, selectedProduct.calculateValueFor(person)) <
        0.2f
    ) {
      // Everyone who finds the price too poor is turned away for 180 seconds, but only those with
      // interest above 0.33 voice an angry thought.
      if (productInterest > 0.33f) {
        person.think(new Thought(
            GlobalStrings.notPayingThatMuchForItemFromLocation(
                selectedProduct.getColorizedName(),
                shop.getCustomizedColorizedName()
            ),
            Thought.Emotion.ANGRY,
            shop
        ));
      }

      person.instantlyChangeBehaviour<TurnAroundBehaviour>();
      person.setCooldownOn(shop, 180);
      shop.onGuestReject();
      return;
    }

    if (!shop.canSellTo(person, selectedProduct)) {
      person.think(new Thought(
          GlobalStrings.cantAffordItemFromLocation(selectedProduct.getColorizedName(), shop.getCustomizedColorizedName()),
          Thought.Emotion.NEUTRAL,
          shop
      ));
      // Counts how often this person was turned away for lack of money.
      person.neededMoreMoneyTimes++;
      person.instantlyChangeBehaviour<TurnAroundBehaviour>();
      person.setCooldownOn(shop, 90);
      shop.onGuestReject();
      return;
    }

    // Zero or negative interest ends without a purchase or cooldown; the tick countdown still
    // turns the person around.
    if (productInterest <= 0) {
      return;
    }

    // The purchase is deferred to the main thread through the action queue rather than done here.
    ExecuteOnMainThread.add<ActionBuyProduct>().set(person, shop, selectedProduct);
  }

  public override int getTickInterval() {
    return 25;
  }

  public override string getDescription() {
    if (SerializedMonoBehaviour.exists(shop)) {
      return I18N.GetString("Buying something from {0}", shop.getCustomizedColorizedName());
    }
    return base.getDescription();
  }
}
