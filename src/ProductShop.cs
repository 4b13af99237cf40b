/*
 * Runs a shop that sells a chosen set of products, tracks its ingredient stock and deliveries,
 * staffs it with a shopkeeper and performs each sale. The lazily built settings object holds
 * per-product selection, price and ingredient percentages; selectedProducts is rebuilt from it
 * whenever a selection changes, which also resets the cached food flags. checkOrderIngredients
 * runs after initialization, state changes, sales, deliveries and selection changes, ordering
 * crates from the park and updating the out-of-resources flag, pip and shutters. checkShopKeeper
 * balances shopkeeper hiring and firing against all open shops that need one, and buyProduct
 * consumes stock, charges or redeems a voucher and spawns the bought product.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Parkitect.UI;
using UnityEngine;


/**
 * Represents shops that sell product, e.g. ice cream, burgers, etc. There are subclasses that might override certain mechanics (food, drink), but they also have
 * to inherit from this base class.
 *
 * The shop checks whether it has enough resources to produce all selected products. If it is running low, it will request additional resources.
 */
public class ProductShop : Shop
{
    public delegate void OnOutOfResourcesChangedHandler();

    public delegate void OnResourcesOrderedHandler();

    public delegate void OnSelectedProductsChangedHandler();

    /// <summary>
    /// The full catalogue returned by getPossibleProducts; only the subset in selectedProducts is
    /// offered, ordered for and used by the cached food flags.
    /// </summary>
    public Product[] products;

    public MainThreadEvent OnShopkeeperChanged = new MainThreadEvent();

    /// <summary>
    /// Set only through setShopkeeper, which also cancels pending ManShopJob entries for this shop
    /// and raises OnShopkeeperChanged.
    /// </summary>
    [SerializedReference] public Shopkeeper shopkeeper { get; private set; }

    public bool isOutOfResources { get; private set; }

    [Serialized] public Depot depot { get; private set; }

    public bool requiresShopkeeper = true;

    /// <summary>
    /// Starts empty and is replaced as a whole, never edited in place, by updateInitialProducts and
    /// onSelectedProductsChanged from the selected entries of the settings.
    /// </summary>
    public Product[] selectedProducts { get; protected set; } = new Product[0];

    /// <summary>
    /// Amounts ordered but not yet delivered, kept by addOrderedResourceDelivery and
    /// removeOrderedResourceDelivery; checkOrderIngredients adds them to stock when deciding
    /// whether to reorder, so pending crates are not ordered twice.
    /// </summary>
    [NonSerialized] public Stock resourcesInTransit = new Stock();

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    public Stock stock = new Stock();

    /// <summary>
    /// ParkTime at which the shop became out of resources, or -1 while it has enough; the
    /// out-of-stock notification measures its delay from here.
    /// </summary>
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private int outOfResourcesSince = -1;

    [Serialized, DontSerializeIfValue(false), DontSerializeIn(SerializationContext.Context.Blueprint)]
    public bool servesPoisonedFood
    {
        get { return __servesPoisonedFood; }
        // Besides storing the flag, the setter switches the fog particle emission on or off to
        // match it.
        set
        {
            __servesPoisonedFood = value;
            
            checkDirtyParticles(value);
        }
    }

    /// <summary>
    /// Counted in buyProduct each time a voucher pays for a product; excluded from blueprints and
    /// scenarios.
    /// </summary>
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public int vouchersRedeemed { get; private set; }

    public event OnOutOfResourcesChangedHandler OnOutOfResourcesChanged;
    public event OnResourcesOrderedHandler OnResourcesOrdered;
    public event OnSelectedProductsChangedHandler OnSelectedProductsChanged;

    private Parkitect.UI.InfoPip outOfResourcesInfoPip;
    private bool hasSellableProducts;
    private bool __servesPoisonedFood;
    /// <summary>
    /// The three Dirty flags start true so the first read of each cached food property computes it;
    /// both methods that rebuild selectedProducts set them true again.
    /// </summary>
    private bool __sellsFoodDirty = true;
    private bool __sellsFood;
    private bool __sellsFoodAffectingHungerDirty = true;
    private bool __sellsFoodAffectingHunger;
    private bool __sellsFoodAffectingThirstDirty = true;
    private bool __sellsFoodAffectingThirst;
    private ParticleSystem[] dirtyFogParticles;
    public GameObject dirtyFogGO;
    /// <summary>
    /// canBeCleaned returns this value directly.
    /// </summary>
    public bool needsCleaning;
    /// <summary>
    /// Instantiates dirtyFogGO under the shop only on the first enable, then sets emission on every
    /// particle system in it; a disable before any instance exists returns without creating one.
    /// </summary>
    private void checkDirtyParticles(bool enabled)
    {
        if (enabled && dirtyFogParticles == null)
        {
            GameObject instance = GameObject.Instantiate(dirtyFogGO, this.transform);
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localRotation = Quaternion.identity;
            dirtyFogParticles = instance.GetComponentsInChildren<ParticleSystem>();
        }
        
        if(dirtyFogParticles == null)
            return;
        
        foreach (var psystem in dirtyFogParticles)
        {
            var emission = psystem.emission;
            emission.enabled = enabled;
        }
    }

    /// <summary>
    /// True when the selected products affect hunger or thirst; reading it also fills those two
    /// caches if they are dirty.
    /// </summary>
    public bool sellsFood
    {
        get
        {
            if (__sellsFoodDirty)
            {
                __sellsFoodDirty = false;
                __sellsFood = sellsFoodAffectingHunger || sellsFoodAffectingThirst;
            }

            return __sellsFood;
        }
    }

    /// <summary>
    /// This and sellsFoodAffectingHunger use the default effectDirection of -1, so only ingredients
    /// with a negative effect on the stat count.
    /// </summary>
    public bool sellsFoodAffectingThirst
    {
        get
        {
            if (__sellsFoodAffectingThirstDirty)
            {
                __sellsFoodAffectingThirstDirty = false;
                __sellsFoodAffectingThirst = checkSellsProductsAffectingStat(ConsumableEffect.AffectedStat.THIRST);
            }

            return __sellsFoodAffectingThirst;
        }
    }

    public bool sellsFoodAffectingHunger
    {
        get
        {
            if (__sellsFoodAffectingHungerDirty)
            {
                __sellsFoodAffectingHungerDirty = false;
                __sellsFoodAffectingHunger = checkSellsProductsAffectingStat(ConsumableEffect.AffectedStat.HUNGER);
            }

            return __sellsFoodAffectingHunger;
        }
    }
    
    public override bool canBeCleaned => needsCleaning;
    protected ProductShopSettings __productShopSettings;

    /// <summary>
    /// With resources turned off the shutters open at once, since no stock is needed. A depot
    /// restored with the shop is told about this connection again. Previews skip the shopkeeper
    /// subscription and product setup.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        // if you don't need to worry about resources, then open the shop asap
        if (!GameController.Instance.park.settings.resourcesEnabled)
            openShutters();
        
        if(this.depot != null)
            depot.onShopConnectionAdded(this);

        if (!isPreview)
        {
            OnShopkeeperChanged.mainThreadEvent += updateShutterState;

            updateInitialProducts();
        }
    }

    private ProductShopSettings ProductShopSettings => (ProductShopSettings)getSettings();

    public override void eventFixedStart()
    {
        base.eventFixedStart();

        if (!isPreview)
        {
            // checkShopKeeper is skipped for shops loaded from a multiplayer context, while the
            // ingredient check runs for every non-preview shop.
            if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
                checkShopKeeper();
            
            checkOrderIngredients();
        }
    }

    /// <summary>
    /// Every state change reevaluates staffing; opening also checks stock, while closing drops all
    /// deliveries ordered for this shop.
    /// </summary>
    protected override void onStateChanged()
    {
        base.onStateChanged();

        checkShopKeeper();

        if (opened)
        {
            checkOrderIngredients();
        }
        else
        {
            // reset all deliveries that were ordered for this shop
            gameController.park.clearDeliveriesFor(this);
        }
    }

    /// <summary>
    /// Builds the settings once and caches them: one ProductSettings per possible product, keyed by
    /// its reference name, with default selection and price, a subscription to
    /// onSelectedProductsChanged, and resource settings keyed by each ingredient's resource
    /// reference name. Two products sharing a reference name share one key, and the later one wins.
    /// </summary>
    public override ShopSettings getSettings()
    {
        if (__productShopSettings == null)
        {
            __productShopSettings = new ProductShopSettings();

            foreach (Product possibleProduct in getPossibleProducts())
            {
                ProductSettings productSettings = new ProductSettings();

                productSettings.product = possibleProduct;
                productSettings.setSelected(allProductsSelectedByDefault());
                productSettings.setPrice(possibleProduct.defaultPrice);
                productSettings.OnSelectedChanged += onSelectedProductsChanged;

                // add resource settings
                foreach (Ingredient ingredient in possibleProduct.ingredients)
                {
                    productSettings.resourceNameSettingsAssoc[ingredient.resource.getReferenceName()] =
                        ingredient.resource.getResourceSettings();
                }

                __productShopSettings.productNameSettingsAssoc[possibleProduct.getReferenceName()] = productSettings;
            }
        }

        return __productShopSettings;
    }

    /**
     * Checks if this shop can sell at least one product which as an effect of a certain stat.
     *
     * effectDirection: -1 for negative effects, 0 for any effect and 1 for positive effects
     */
    private bool checkSellsProductsAffectingStat(ConsumableEffect.AffectedStat affectedStat, int effectDirection = -1)
    {
        // Walks selected products, their ingredients and each resource's effects, returning on the
        // first match. Mathf.Sign returns 1 for 0, so an effect amount of 0 matches direction 1
        // but not the default -1.
        for (int i = 0; i < selectedProducts.Length; i++)
        {
            Product p = selectedProducts[i];

            for (int j = 0; j < p.ingredients.Length; j++)
            {
                Ingredient ingredients = p.ingredients[j];

                for (int k = 0; k < ingredients.resource.effects.Length; k++)
                {
                    ConsumableEffect e = ingredients.resource.effects[k];

                    if (e.affectedStat == affectedStat)
                    {
                        if (effectDirection == 0 || Mathf.Sign(e.amount) == Mathf.Sign(effectDirection))
                            return true;
                    }
                }
            }
        }

        return false;
    }

    /** checks if a shop is capable of selling something */
    public bool checkCanSellProductsAffectingStat(ConsumableEffect.AffectedStat affectedStat, int effectDirection = -1)
    {
        // Same search as checkSellsProductsAffectingStat but over the whole products array, so it
        // answers what the shop could sell rather than what it currently sells.
        for (int i = 0; i < products.Length; i++)
        {
            Product p = products[i];

            for (int j = 0; j < p.ingredients.Length; j++)
            {
                Ingredient ingredients = p.ingredients[j];

                for (int k = 0; k < ingredients.resource.effects.Length; k++)
                {
                    ConsumableEffect e = ingredients.resource.effects[k];

                    if (e.affectedStat == affectedStat)
                    {
                        if (effectDirection == 0 || Mathf.Sign(e.amount) == Mathf.Sign(effectDirection))
                            return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Sums each matching effect scaled by the ingredient's resource percentage for this shop, over
    /// selected products only; e.g. an effect of -10 at percentage 0.5 adds -5.
    /// </summary>
    public float getSellsTotalStatEffect(ConsumableEffect.AffectedStat affectedStat)
    {
        float total = 0f;
        ProductShopSettings settings = (ProductShopSettings)getSettings();

        for (int i = 0; i < selectedProducts.Length; i++)
        {
            Product p = selectedProducts[i];
            ProductSettings productSettings = settings.getProductSettings(p);

            for (int j = 0; j < p.ingredients.Length; j++)
            {
                Ingredient ingredients = p.ingredients[j];
                ResourceSettings resourceSettings = productSettings.getResourceSetting(ingredients.resource);

                for (int k = 0; k < ingredients.resource.effects.Length; k++)
                {
                    ConsumableEffect e = ingredients.resource.effects[k];

                    if (e.affectedStat == affectedStat)
                    {
                        total += e.amount * resourceSettings.percentage;
                    }
                }
            }
        }

        return total;
    }

    /// <summary>
    /// Sums raw effect amounts over all products, ignoring selection and percentages.
    /// </summary>
    public float getTotalStatEffect(ConsumableEffect.AffectedStat affectedStat)
    {
        float total = 0f;

        for (int i = 0; i < products.Length; i++)
        {
            Product p = products[i];

            for (int j = 0; j < p.ingredients.Length; j++)
            {
                Ingredient ingredients = p.ingredients[j];

                for (int k = 0; k < ingredients.resource.effects.Length; k++)
                {
                    ConsumableEffect e = ingredients.resource.effects[k];

                    if (e.affectedStat == affectedStat)
                    {
                        total += e.amount;
                    }
                }
            }
        }

        return total;
    }

    /// <summary>
    /// Also refreshes the out-of-stock notification; the sale is allowed when the person's money
    /// covers the configured price, e.g. 3 against a price of 2.5 passes.
    /// </summary>
    public bool canSellTo(Person person, Product product)
    {
        checkOutOfResourcesMessage();

        return product != null && person.Money >= ProductShopSettings.getProductSettings(product).price;
    }

    /// <summary>
    /// A shop that needs a shopkeeper is unusable without one; otherwise it needs at least one
    /// sellable product, as set by checkOrderIngredients, and the base checks to pass.
    /// </summary>
    public override bool canBeUsed()
    {
        checkOutOfResourcesMessage();

        if (requiresShopkeeper && shopkeeper == null)
            return false;

        return this.hasSellableProducts && base.canBeUsed();
    }

    /// <summary>
    /// Each ingredient needs percentage × defaultAmount in stock; e.g. defaultAmount 2 at
    /// percentage 0.5 requires 1. With resources turned off any non-null product can be produced.
    /// </summary>
    public bool canProduce(Product product)
    {
        checkOutOfResourcesMessage();

        if (product == null)
            return false;

        if (!GameController.Instance.park.settings.resourcesEnabled)
            return true;

        foreach (Ingredient ingredients in product.ingredients)
        {
            ResourceSettings resourceSettings = ProductShopSettings.getProductSettings(product)
                .getResourceSetting(ingredients.resource);

            if (!stock.containsEnough(ingredients.resource,
                resourceSettings.percentage * ingredients.defaultAmount))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Does nothing unless the shop is out of resources. Integer division of elapsed ParkTime by 60
    /// gives the minutes in the message, e.g. 900 elapsed gives 15, and nothing is posted below 10.
    /// The key includes instanceID, so each shop has its own cooldown entry on the global
    /// notification bar, and the notification is queued for the main thread.
    /// </summary>
    private void checkOutOfResourcesMessage()
    {
        if (!isOutOfResources)
            return;

        int minutesOutOfStock = (ParkInfo.ParkTime - outOfResourcesSince) / 60;

        // give it some time until displaying the warning
        if (minutesOutOfStock < 10)
            return;

        string referenceName = instanceID + "_out_of_stock";

        if (!NotificationBar.Instance.global.hasCooldownOn(referenceName, 600f))
        {
            ExecuteOnMainThread.add<ActionTriggerGlobalNotification>().set(referenceName, new Notification(
                I18N.GetString("{0} has been out of stock for {1} minutes.", getCustomizedColorizedName(),
                    minutesOutOfStock),
                I18N.GetString("Make sure your Haulers can reach the shop."), Notification.Type.DEFAULT,
                centerPosition));
        }
    }

    /// <summary>
    /// Picks a product at random, weighted by each one's interest for the person. E.g. interests 1
    /// and 3 give a total of 4; a draw of 2.5 passes the first cumulative sum of 1 and stops at 4,
    /// choosing the second product. The first product is the fallback when no cumulative sum
    /// reaches the draw.
    /// </summary>
    public virtual Product getMostInterestingProductFor(Person person)
    {
        float[] probabilities = new float[selectedProducts.Length];
        float totalProbabilities = 0f;


        int j = 0;
        foreach (Product p in selectedProducts)
        {
            float probability = p.calculateInterestFor(person);

            probabilities[j] = probability;
            totalProbabilities += probability;
            j++;
        }

        float random = RandomGenerator.Instance().Range(0, totalProbabilities);
        Product selectedProduct = selectedProducts[0];

        float cumulativeProbabilities = 0f;
        for (int i = 0; i < selectedProducts.Length; i++)
        {
            cumulativeProbabilities += probabilities[i];

            if (cumulativeProbabilities >= random)
            {
                selectedProduct = selectedProducts[i];
                break;
            }
        }

        return selectedProduct;
    }

    /// <summary>
    /// Runs one sale. With resources enabled, each ingredient's percentage × defaultAmount is
    /// removed from stock before checkOrderIngredients runs, so the reorder decision sees the
    /// reduced stock.
    /// </summary>
    public Product buyProduct(Person person, Product product)
    {
        // subtract products from stock
        ProductSettings productSettings = ProductShopSettings.getProductSettings(product);

        if (GameController.Instance.park.settings.resourcesEnabled)
        {
            foreach (Ingredient ingredient in product.ingredients)
            {
                ResourceSettings resourceSettings = productSettings.getResourceSetting(ingredient.resource);
                stock.modify(ingredient.resource, -(resourceSettings.percentage * ingredient.defaultAmount));
            }
        }

        increaseCustomersCount();
        productSettings.increaseSalesCount();

        checkOrderIngredients();

        ShopVoucher voucher = person.getVoucherFor(this);

        float moneySpent = productSettings.price;

        // Consumable products are booked as FOOD regardless of the shop's own transaction type.
        MonthlyTransactions.Transaction transactionType = getTransactionType();
        if (product is ConsumableProduct)
        {
            transactionType = MonthlyTransactions.Transaction.FOOD;
        }

        // A voucher for this shop pays the whole price: it is removed from the inventory and
        // killed, the redemption count rises, and moneySpent becomes 0, so the transaction record
        // and the product rating both see 0.
        if (voucher != null)
        {
            person.removeFromInventory(voucher, true);
            voucher.Kill();
            incrementVouchersRedeemed();
            moneySpent = 0;
        }
        else
        {
            person.makePurchase(transactionType, moneySpent);
        }

        addTransaction(productSettings.product.getReferenceName(), moneySpent);

        // The sold product is a fresh instance of the product's prefab, linked back to this shop
        // and initialized only if that has not already happened.
        Product obtainedProduct = instantiateProduct(productSettings, product.gameObject);
        obtainedProduct.boughtFrom = this;
        if(!obtainedProduct.hasBeenInitialized)
            obtainedProduct.Initialize();

        obtainedProduct.rate(person, moneySpent);

        EventManager.Instance.RaiseOnProductBought(obtainedProduct);

        // Each sale adds 1/SHOP_PRODUCTS_SOLD_UNTIL_DIRTY, so dirtiness grows by 1 after that many
        // sales.
        dirtiness += 1.0f / Global.SHOP_PRODUCTS_SOLD_UNTIL_DIRTY;
        if (shopkeeper != null)
            shopkeeper.raiseProductsSold();

        return obtainedProduct;
    }

    /// <summary>
    /// Spawns the prefab at the origin; when the shop has custom colors for the product, all four
    /// color slots are set to IGNORE and a clone of the color array is applied, so the instance and
    /// the settings never share one array.
    /// </summary>
    protected virtual Product instantiateProduct(ProductSettings productSettings, GameObject productGO)
    {
        Product product = GameObject.Instantiate(productGO, Vector3.zero, Quaternion.identity).GetComponent<Product>();

        if (productSettings.colors != null)
        {
            CustomColors customColors = product.GetComponent<CustomColors>();

            if (customColors != null)
            {
                customColors.slot0Initialization = CustomColors.InitializationOption.IGNORE;
                customColors.slot1Initialization = CustomColors.InitializationOption.IGNORE;
                customColors.slot2Initialization = CustomColors.InitializationOption.IGNORE;
                customColors.slot3Initialization = CustomColors.InitializationOption.IGNORE;

                customColors.setColors((Color[]) productSettings.colors.Clone(), false);
            }
        }

        return product;
    }

    /**
    * Orders resources in advance, before the product shop gets out of resources
    */
    public void checkOrderIngredients()
    {
        // With resources off every product counts as sellable and nothing is ordered; blueprints
        // and closed shops return before any check and leave the previous flags untouched.
        if (!GameController.Instance.park.settings.resourcesEnabled)
        {
            hasSellableProducts = true;
            return;
        }

        // blueprint
        if (dontSerialize)
            return;

        // shop isn't open, don't make any orders
        if (!opened)
            return;

        // hasSellableProducts is reset here and set again if any selected product has every
        // ingredient in stock; the per-product flag outOfResources stays true only in that case.
        bool isOutOfResources = false;
        hasSellableProducts = false;

        // check if this shop has enough supply to produce all product
        foreach (Product p in selectedProducts)
        {
            ProductSettings productSettings = ProductShopSettings.getProductSettings(p);
            bool outOfResources = true;

            foreach (Ingredient i in p.ingredients)
            {
                ResourceSettings resourceSettings = productSettings.getResourceSetting(i.resource);
                float availableAmount = stock.getAmount(i.resource);
                // neededAmount is one product's worth, e.g. defaultAmount 2 at percentage 0.5
                // gives 1. An order is placed when neededAmount × SHOP_ORDER_AT_STOCK_LEFT exceeds
                // stock plus the amount in transit, for neededAmount × SHOP_ORDER_AMOUNT rounded
                // to the nearest integer.
                float neededAmount = i.defaultAmount * resourceSettings.percentage;

                if (neededAmount * Global.SHOP_ORDER_AT_STOCK_LEFT >
                    availableAmount + resourcesInTransit.getAmount(i.resource))
                {
                    // order additional material
                    int amount = Mathf.RoundToInt(neededAmount * Global.SHOP_ORDER_AMOUNT);

                    gameController.park.orderResources(this, i.resource, amount);

                    if (OnResourcesOrdered != null)
                        OnResourcesOrdered.Invoke();
                }

                // Only stock on hand counts here, so crates still in transit do not keep the shop
                // from being flagged out of resources.
                if (neededAmount > availableAmount)
                {
                    isOutOfResources = true;
                    outOfResources = false;
                }
            }

            if (outOfResources)
            {
                hasSellableProducts = true;
            }
        }


        // cancel ordered resources which this shop is no longer in need of
        HashSet<Resource> allIngredients = new HashSet<Resource>();
        // Collects every resource used by a selected product; any delivery still addressed here
        // for a resource outside that set is detached and reset, e.g. after a product was
        // deselected.
        for (int i = 0; i < selectedProducts.Length; i++)
        {
            Product p = selectedProducts[i];

            for (int j = 0; j < p.ingredients.Length; j++)
            {
                Ingredient ingredients = p.ingredients[j];
                allIngredients.Add(ingredients.resource);
            }
        }

        ReadOnlyCollection<ResourceDelivery> resources = gameController.park.getResourceDeliveries();
        for (int i = 0; i < resources.Count; i++)
        {
            ResourceDelivery resourceDelivery = resources[i];

            if (resourceDelivery.deliverTo == this && !allIngredients.Contains(resourceDelivery.resource))
            {
                resourceDelivery.setDeliverTo(null);
                gameController.park.resetDelivery(resourceDelivery);
            }
        }

        // Only a change of the flag touches outOfResourcesSince, the pip and the event; an
        // existing start time is kept when the flag turns on.
        if (isOutOfResources != this.isOutOfResources)
        {
            if (isOutOfResources)
            {
                if (outOfResourcesSince == -1)
                    outOfResourcesSince = ParkInfo.ParkTime;
            }
            else
            {
                outOfResourcesSince = -1;
            }

            this.isOutOfResources = isOutOfResources;

            updatePipState();

            if (OnOutOfResourcesChanged != null)
                OnOutOfResourcesChanged.Invoke();
        }

        // Shutters are updated on every run that gets past the early returns.
        updateShutterState();
    }

    /// <summary>
    /// The no-resources pip shows only for an open, out-of-resources shop with no not-connected
    /// pip, and is killed as soon as any of those stops holding.
    /// </summary>
    protected override void updatePipState()
    {
        base.updatePipState();

        if (isPreview)
            return;

        bool outOfResources = isOutOfResources && opened && notConnectedPip == null;

        if (!outOfResources && outOfResourcesInfoPip != null)
        {
            if(outOfResourcesInfoPip != null)
                outOfResourcesInfoPip.Kill();
            outOfResourcesInfoPip = null;
        }
        else if (outOfResources && outOfResourcesInfoPip == null)
        {
            outOfResourcesInfoPip = GameObject.Instantiate(AssetManager.Instance.infoPipNoResources);
            outOfResourcesInfoPip.target = this.transform;
            outOfResourcesInfoPip.OnClicked += onOpenInfoWindow;
        }
    }

    private ManShopJob getManShopJob()
    {
        return gameController.park.jobAgency.findJob<ManShopJob>(this);
    }

    /// <summary>
    /// Counts open shops that need a shopkeeper and all Shopkeeper employees in the park, hires for
    /// this shop when open or fires when closed, and then kills one shopkeeper without a shop for
    /// each keeper beyond the number of open shops. E.g. 3 keepers for 2 such shops runs the
    /// removal loop once.
    /// </summary>
    private void checkShopKeeper()
    {
        if (!requiresShopkeeper || isPreview)
            return;

        int shopsToManCount = 0;
        int staffCount = 0;

        foreach (Shop shop in GameController.Instance.park.shops)
        {
            if (shop is ProductShop productShop && productShop.requiresShopkeeper &&
                (productShop.opened))
            {
                shopsToManCount++;
            }
        }

        foreach (Employee employee in GameController.Instance.park.getEmployees())
        {
            if (employee is Shopkeeper)
                staffCount++;
        }

        // hire new shopkeepers as needed
        if (opened)
        {
            ConnectivityMapper.Instance.triggerInstantRemappingIfRequired();

            // When the park has no spawn, or none reachable by staff from this shop, the
            // shopkeeper is spawned, placed at the shop's center with its rotation, switched
            // straight to selling and assigned without a job.
            if (shopkeeper == null)
            {
                if (gameController.park.getSpawns().Count == 0 ||
                    !gameController.park.hasReachableSpawnForStaff(this))
                {
                    var spawnedShopkeeper = hireShopKeeper();

                    spawnedShopkeeper.setPosition(centerPosition);
                    spawnedShopkeeper.setRotation(transform.rotation);
                    spawnedShopkeeper.onMoved();
                    spawnedShopkeeper.instantlyChangeBehaviour<SellProductsBehaviour>();

                    setShopkeeper(spawnedShopkeeper);
                    return;
                }
            }

            // Otherwise staffing goes through a ManShopJob, created if missing; a shopkeeper is
            // hired for it only when it is unassigned and open shops outnumber shopkeepers, and
            // staffCount is raised so the removal loop sees the hire.
            if (shopkeeper == null)
            {
                var job = getManShopJob();
                var miscOOPNullCheckOperator = job == null;
                if (miscOOPNullCheckOperator == true)
                {
                    job = new ManShopJob(this);
                    gameController.park.jobAgency.addJob(job);
                }

                if (job.assignedTo == null && shopsToManCount > staffCount)
                {
                    Shopkeeper spawnedShopkeeper = hireShopKeeper();
                    job.assignTo(spawnedShopkeeper);
                    staffCount++;
                }
            }
        }
        else
        {
            // A closed shop releases both a seated shopkeeper and one still assigned to its job,
            // lowering staffCount first so the removal loop sees the departure.
            if (shopkeeper != null || getManShopJob()?.assignedTo != null)
            {
                staffCount--;
                killShopKeeper();
            }
        }

        // remove any shopkeepers without a shop
        for (int i = 0; i < staffCount - shopsToManCount; i++)
        {
            foreach (Employee person in GameController.Instance.park.getEmployees())
            {
                // Each pass kills at most one shopkeeper whose productShop is null.
                if (person is Shopkeeper shopkeeper && shopkeeper.productShop == null)
                {
                    shopkeeper.Kill();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Spawns at the staff spawn the park reports as reachable for this shop and announces the
    /// hire.
    /// </summary>
    private Shopkeeper hireShopKeeper()
    {
        var shopkeeper = (Shopkeeper) gameController.park.spawnPerson(Prefabs.Shopkeeper,
            gameController.park.getReachableSpawnForStaff(this));

        EventManager.Instance.RaiseOnEmployeeHired(shopkeeper);

        return shopkeeper;
    }

    /// <summary>
    /// Kills both the current shopkeeper and any employee still assigned to this shop's ManShopJob.
    /// </summary>
    private void killShopKeeper()
    {
        if (shopkeeper != null)
            shopkeeper.Kill();

        ManShopJob job = getManShopJob();
        if (job?.assignedTo != null)
            job.assignedTo.Kill();
    }

    /// <summary>
    /// Once fully clean, the shop stops serving poisoned food, which also turns the fog particles
    /// off.
    /// </summary>
    public override void clean(float cleanAmount)
    {
        base.clean(cleanAmount);
        if (isClean())
        {
            servesPoisonedFood = false;
        }
    }

    /// <summary>
    /// Assigning the same shopkeeper again does nothing; otherwise pending ManShopJob entries for
    /// this shop are cancelled and listeners, including updateShutterState, are notified.
    /// </summary>
    public void setShopkeeper(Shopkeeper shopkeeper)
    {
        if (this.shopkeeper == shopkeeper)
            return;

        this.shopkeeper = shopkeeper;

        // shopkeeper isn't needed anymore, kill active jobs if any
        gameController.park.jobAgency.cancelJobs<ManShopJob>(this);

        OnShopkeeperChanged.raise();
    }

    /// <summary>
    /// Moves the shop's registration from the old depot to the new one, then resets its deliveries
    /// through the park.
    /// </summary>
    public void setDepot(Depot depot)
    {
        if (this.depot == depot)
            return;

        if (this.depot != null)
            this.depot.onShopConnectionRemoved(this);

        this.depot = depot;

        if (this.depot != null)
            this.depot.onShopConnectionAdded(this);

        gameController.park.resetDeliveriesFor(this);
    }

    /// <summary>
    /// Non-preview shops drop the shutter subscription added in Initialize, close, and leave their
    /// depot.
    /// </summary>
    protected override void onKill()
    {
        base.onKill();

        if (isPreview)
            return;

        OnShopkeeperChanged.mainThreadEvent -= updateShutterState;
        this.close();

        if (depot != null)
            depot.onShopConnectionRemoved(this);
    }

    /// <summary>
    /// The out-of-resources pip is a separate object, so its GameObject is destroyed along with the
    /// shop.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (outOfResourcesInfoPip != null)
            UnityEngine.Object.Destroy(outOfResourcesInfoPip.gameObject);
    }

    /// <summary>
    /// Returns the highest interest among selected products, floored at 0, and 0 when none are
    /// selected.
    /// </summary>
    protected override float calculateInterest(Person person)
    {
        float highestInterest = 0;

        if (selectedProducts.Length == 0)
            return 0;

        foreach (Product p in selectedProducts)
        {
            float interest = p.calculateInterestFor(person);

            if (interest > highestInterest)
                highestInterest = interest;
        }

        return highestInterest;
    }

    public void addOrderedResourceDelivery(ResourceDelivery resourceDelivery)
    {
        resourcesInTransit.modify(resourceDelivery.resource, resourceDelivery.amount);
    }

    public void removeOrderedResourceDelivery(ResourceDelivery resourceDelivery)
    {
        resourcesInTransit.modify(resourceDelivery.resource, -resourceDelivery.amount);
    }

    /// <summary>
    /// Adds the crate amount to stock, kills the crate and reruns the stock check, so flags and
    /// orders reflect the new stock before the delivery event is raised.
    /// </summary>
    public virtual void onReceiveResourceDelivery(ResourceDelivery resourceDelivery)
    {
        stock.modify(resourceDelivery.resource, resourceDelivery.amount);
        resourceDelivery.Kill();
        checkOrderIngredients();

        EventManager.Instance.RaiseOnCrateDelivered(resourceDelivery);
    }

    /// <summary>
    /// Subclasses can return false so that getSettings starts with no product selected.
    /// </summary>
    protected virtual bool allProductsSelectedByDefault()
    {
        return true;
    }

    /// <summary>
    /// Copies the park's synchronized price onto each selected product marked for it; a negative
    /// result leaves the price unchanged.
    /// </summary>
    private void synchronizePrices()
    {
        foreach (Product p in selectedProducts)
        {
            ProductSettings productSettings = ProductShopSettings.getProductSettings(p);

            if (productSettings.synchronizedPrice)
            {
                float sync = gameController.park.getSynchronizedProductPrice(p, this);

                if (sync >= 0)
                    productSettings.setPrice(sync);
            }
        }
    }

    private void incrementVouchersRedeemed()
    {
        vouchersRedeemed++;
    }

    public virtual Product[] getPossibleProducts()
    {
        return this.products;
    }

    /// <summary>
    /// Builds selectedProducts from the settings at initialization, clears the food caches and
    /// applies synchronized prices; under the freeShopProducts setting it then zeroes every
    /// selected price, overriding the synchronized one.
    /// </summary>
    protected void updateInitialProducts()
    {
        List<Product> activeProducts = new List<Product>();

        foreach (KeyValuePair<string, ProductSettings> pair in ProductShopSettings.productNameSettingsAssoc)
        {
            if (pair.Value.selected)
                activeProducts.Add(pair.Value.product);
        }

        this.selectedProducts = activeProducts.ToArray();

        __sellsFoodDirty = true;
        __sellsFoodAffectingHungerDirty = true;
        __sellsFoodAffectingThirstDirty = true;

        synchronizePrices();

        if (gameController.park.settings.freeShopProducts)
        {
            foreach (Product p in selectedProducts)
            {
                ProductShopSettings.getProductSettings(p).setPrice(0f);
            }
        }

        updatePipState();

        // sanity check
        if (selectedProducts.Length == 0)
            Debug.LogWarning("No sold product has been assigned to shop of type: " + getReferenceName());
    }

    /// <summary>
    /// Handler for each product's OnSelectedChanged: rebuilds selectedProducts, clears the food
    /// caches and reruns the stock check so orders follow the new selection before
    /// OnSelectedProductsChanged is raised.
    /// </summary>
    public virtual void onSelectedProductsChanged()
    {
        List<Product> activeProducts = new List<Product>();

        foreach (KeyValuePair<string, ProductSettings> pair in ProductShopSettings.productNameSettingsAssoc)
        {
            if (pair.Value.selected)
                activeProducts.Add(pair.Value.product);
        }

        this.selectedProducts = activeProducts.ToArray();

        __sellsFoodDirty = true;
        __sellsFoodAffectingHungerDirty = true;
        __sellsFoodAffectingThirstDirty = true;

        checkOrderIngredients();

        if (OnSelectedProductsChanged != null)
            OnSelectedProductsChanged();
    }
}
