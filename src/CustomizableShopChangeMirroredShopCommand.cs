using UnityEngine;

/// <summary>
/// Chooses the shop whose products a customizable shop copies, or none. The chosen shop is sent as
/// its reference name.
/// </summary>
public class CustomizableShopChangeMirroredShopCommand : OrderedCommand
{
    [SerializeField] private uint shopID;
    [SerializeField] private string mirroredShopReferenceName;

    public CustomizableShopChangeMirroredShopCommand()
    {
    }

    public CustomizableShopChangeMirroredShopCommand(CustomizableProductShop shop, ProductShop productShopToMirror)
    {
        shopID = shop.objectID;
        mirroredShopReferenceName = productShopToMirror != null ? productShopToMirror.getReferenceName() : null;
    }

    public override void run()
    {
        var shop = GameController.Instance.getSerializedObject<CustomizableProductShop>(shopID);
        if (shop == null)
        {
            Debug.LogWarning("Could not find object by id: " + shopID);
            return;
        }

        ProductShop productShopToMirror = string.IsNullOrEmpty(mirroredShopReferenceName) ? null : ScriptableSingleton<AssetManager>.Instance.getPrefab<ProductShop>(mirroredShopReferenceName);
        shop.setMirroredShop(productShopToMirror);
    }
}
