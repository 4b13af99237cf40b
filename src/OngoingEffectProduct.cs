/// <summary>
/// An item whose ingredient effects are spread over duration seconds while held. Each tick adds
/// deltaTime to the used time and applies every effect scaled by shop percentage × defaultAmount ×
/// deltaTime / duration, so the full amounts arrive over the duration. Once the used time exceeds
/// duration it queues a depletion action instead, and onDepleted then removes or kills the item
/// according to its two flags.
/// </summary>
public abstract class OngoingEffectProduct : Product, ITickedWhileIdleItem
{
	public int duration;

	public bool removeFromInventoryWhenDepleted;

	public bool destroyWhenDepleted;

	[Serialized]
	private float usedTime = 0f;

	public void tick(Person person, float deltaTime)
	{
		usedTime += deltaTime;
		if (usedTime > (float)duration)
		{
			ExecuteOnMainThread.add<ActionItemDepleted>().set(person, this);
			return;
		}
		ProductSettings productSettings = null;
		if (boughtFrom != null)
		{
			productSettings = (boughtFrom.getSettings() as ProductShopSettings).getProductSettings(this);
		}
		foreach (Ingredient ingredient in ingredients)
		{
			float percentage = 1f;
			if (productSettings != null)
			{
				percentage = productSettings.getResourceSetting(ingredient.resource).percentage;
			}
			ConsumableEffect[] effects = ingredient.resource.effects;
			foreach (ConsumableEffect consumableEffect in effects)
			{
				consumableEffect.applyTo(person, percentage * ingredient.defaultAmount * deltaTime / (float)duration);
			}
		}
	}

	public virtual void onDepleted(Person person)
	{
		if (removeFromInventoryWhenDepleted)
		{
			person.removeFromInventory(this, true);
		}
		if (destroyWhenDepleted)
		{
			Kill();
		}
	}
}
