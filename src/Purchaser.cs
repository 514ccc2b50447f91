/*
 * Wraps Unity IAP for one non-consumable product. The store controller and extensions are static,
 * so initialization runs once and later instances reuse them. IsBuyingPremium blocks repeat
 * purchases and is cleared on each outcome: unavailable product, uninitialized store,
 * ProcessPurchase or OnPurchaseFailed. A completed purchase is saved in PlayerPrefs and updates
 * MainController's UI.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

public class Purchaser : MonoBehaviour, IStoreListener
{
    public static Purchaser instance;

    /// <summary>
    /// Must match the store's product id; ProcessPurchase also compares against it.
    /// </summary>
    public static string productIdBuyApp = "premium";

    private static IStoreController storeController;          // The Unity Purchasing system.
    private static IExtensionProvider storeExtensionProvider; // The store-specific Purchasing subsystems.

    public bool IsBuyingPremium = false;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        if (storeController == null)
        {
            InitializePurchasing();
        }
    }

    public void InitializePurchasing()
    {
        // Requires both store objects, while Start only checks storeController.
        if (IsInitialized())
        {
            return;
        }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(productIdBuyApp, ProductType.NonConsumable);
        // Asynchronous; the result arrives through OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        return storeController != null && storeExtensionProvider != null;
    }

    public void BuyPremium()
    {
        // Taps made while a purchase is pending are ignored.
        if (IsBuyingPremium) return;
        
        IsBuyingPremium = true;
        InputController.instance.ClearInputs();
        
        if (Application.isEditor)
        {
            // In the editor the purchase starts after a one-second coroutine delay; on a device it
            // starts at once.
            StartCoroutine(UnityHelper.CallbackAfter(() => BuyProductID(productIdBuyApp), 1f));
        }
        else
        {
            BuyProductID(productIdBuyApp);
        }
    }

    void BuyProductID(string productId)
    {
        if (IsInitialized())
        {
            // WithID can return null for an unknown id, which the next check handles.
            Product product = storeController.products.WithID(productId);

            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                // The outcome arrives later through ProcessPurchase or OnPurchaseFailed, and both
                // reset the flag.
                storeController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                IsBuyingPremium = false;
            }
        }
        else
        {
            NativeToolkit.ShowAlert("Could not buy premium", "Make sure you're connected to the internet, otherwise try again later.", null, "Ok");
            Debug.Log("BuyProductID FAIL. Not initialized.");
            IsBuyingPremium = false;
        }
    }
    
    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            NativeToolkit.ShowAlert("Could not restore purchase", "Make sure you're connected to the internet, otherwise try again later.", null, "Ok");
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // Restoring runs only on iOS and macOS players, through the Apple extension; other
        // platforms just log.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");

            var apple = storeExtensionProvider.GetExtension<IAppleExtensions>();
            // The callback reports only whether restoring ran; restored products arrive through
            // ProcessPurchase.
            apple.RestoreTransactions((result) => {
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");
        storeController = controller;
        storeExtensionProvider = extensions;
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }


    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // The flag is cleared for any product, including restored ones.
        IsBuyingPremium = false;
        
        // Ordinal, case-sensitive match.
        if (String.Equals(args.purchasedProduct.definition.id, productIdBuyApp, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            PremiumBuySuccess();
        }
        
        // Complete marks the transaction finished for any product id.
        return PurchaseProcessingResult.Complete;
    }

    private void PremiumBuySuccess()
    {
        MainController.instance.HideAllContextMenus();
        // The "premium" key persists ownership; Save writes it to disk right away.
        PlayerPrefs.SetInt("premium", 1);
        PlayerPrefs.Save();
        InputController.instance.ClearInputs();
        MainController.instance.HasPremium = true;
        MainController.instance.RestorePurchaseButton.gameObject.SetActive(false);
        MainController.instance.BuyPremiumSidebar.gameObject.SetActive(false);
        // The thank-you menu appears 0.1 seconds later, on MainController's coroutine.
        MainController.instance.StartCoroutine(UnityHelper.CallbackAfter(() =>
        {
            MainController.instance.BoughtPremiumMenu.gameObject.SetActive(true);
        }, 0.1f));
        MainController.instance.ShareButton.GetComponent<LoadingAnimation>().enabled = false;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        IsBuyingPremium = false;
        // Stops the share button's loading animation, as a successful purchase does.
        MainController.instance.ShareButton.GetComponent<LoadingAnimation>().enabled = false;

        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
            product.definition.storeSpecificId, failureReason));
    }
}
