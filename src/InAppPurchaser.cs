/*
 * Sells one non-consumable remove-ads product and four consumable diamond packs through Unity IAP.
 * Start registers the products once, and the store hands back its controller and extension
 * references in OnInitialized. Callers refer to products by a package number from 1 to 5;
 * GetProductID maps that number to a product ID, and BuyProduct starts the purchase. When the
 * store reports a purchase, ProcessPurchase maps the ID back to the same number and passes it to
 * Shop.instance.CompletedPurchase. The store references are static, so they outlive the instance
 * that set them up.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;


public class InAppPurchaser : MonoBehaviour, IStoreListener
{
    // https://docs.unity3d.com/Manual/UnityIAPSettingUp.html
    public static string kProductIDP1 = "removeads";
    public static string kProductIDP2 = "diamond1";
    public static string kProductIDP3 = "diamond2";
    public static string kProductIDP4 = "diamond3";
    public static string kProductIDP5 = "diamond4";

    public static InAppPurchaser instance;
    static IStoreController m_StoreController;          // The Unity Purchasing system.
    static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    static System.Action<bool> ey;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != null)
            Destroy(gameObject);
    }

    void Start()
    {
        // Initialization runs only while no store controller exists yet.
        if (m_StoreController == null)
            InitializePurchasing();
    }

    public void InitializePurchasing()
    {
        if (IsInitialized())
        {
            return;
        }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(kProductIDP1, ProductType.NonConsumable);
        builder.AddProduct(kProductIDP2, ProductType.Consumable);
        builder.AddProduct(kProductIDP3, ProductType.Consumable);
        builder.AddProduct(kProductIDP4, ProductType.Consumable);
        builder.AddProduct(kProductIDP5, ProductType.Consumable);
       
        // Initialization runs asynchronously; either OnInitialized or OnInitializeFailed is called
        // later.
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        // Both references are needed, because restoring purchases uses the extension provider.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public void BuyProduct(int package)
    {
        Product product = GetProduct(package);

        // If the store is not ready or the product cannot be bought, nothing happens and no
        // callback runs.
        if (product != null)
        {
            m_StoreController.InitiatePurchase(product);
        }
    }

    public string GetProductID(int package)
    {
        string productId = null;
        switch (package)
        {
            case 1:
                productId = kProductIDP1;
                break;
            case 2:
                productId = kProductIDP2;
                break;
            case 3:
                productId = kProductIDP3;
                break;
            case 4:
                productId = kProductIDP4;
                break;
            // Any number other than 1–4, such as 0, 5 or 99, selects the last diamond pack.
            default:
                productId = kProductIDP5;
                break;
        }

        return productId;
    }

    public Product GetProduct(int package)
    {
        string productId = GetProductID(package);

        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);
            // Returns null unless the store is ready and the product is currently available to
            // buy.
            if (product != null && product.availableToPurchase)
            {
                return product;
            }
        }
        return null;
    }

    public void RestorePurchases()
    {
        if (!IsInitialized())
            return;

        // Restoring purchases is done only on Apple platforms. Elsewhere, or before
        // initialization, the call does nothing.
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
        {
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            apple.RestoreTransactions(
                 result =>
                 {
                     // empty
                 });
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        m_StoreController = controller;
        // Storing these references is what makes IsInitialized true and enables buying.
        m_StoreExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sleeping and retrying.
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // IDs are compared by exact ordinal match. An unknown ID changes nothing, but is still
        // reported as complete below.
        if (String.Equals(args.purchasedProduct.definition.id, kProductIDP1, StringComparison.Ordinal))
        {
            Shop.instance.CompletedPurchase(1);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDP2, StringComparison.Ordinal))
        {
            Shop.instance.CompletedPurchase(2);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDP3, StringComparison.Ordinal))
        {
            Shop.instance.CompletedPurchase(3);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDP4, StringComparison.Ordinal))
        {
            Shop.instance.CompletedPurchase(4);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDP5, StringComparison.Ordinal))
        {
            Shop.instance.CompletedPurchase(5);
        }

        // Return a flag indicating whether this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
        // saving purchased products to the cloud, and when that save is delayed. 
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sleeping and retrying.
    }
}
