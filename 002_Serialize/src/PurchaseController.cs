using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Fungus;

/// <summary>
/// Bridges Unity IAP and a Fungus flowchart. Every outcome reaches the flowchart as a message name,
/// and the latest failure reason is kept for GetErrorMessage.
/// </summary>
public class PurchaseController : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Static, so all instances share one store connection. OnInitialized is the only place that
    /// sets it.
    /// </summary>
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    // Signals library with a message when completed.
    public Flowchart flowchart;

    [Tooltip("Set LicenseKey from Google Play Developer Console.")]
    public string AndroidAPIKey;

    // Product list
    public ItemTable itemList;

    ItemTable pendingItemList;

    // This is a reason of latest error.
    private string m_ErrorMsg;

    //
    // Fungus Messages
    //
    const string MSG_INIT_FAIL      = "INIT_FAIL";
    /// <summary>
    /// Sent when a purchase or restore is asked for with no network reachability.
    /// </summary>
    const string MSG_NETWORK_ENABLE = "NETWORK_ENABLE";
    /// <summary>
    /// Per-product messages are the product ID plus a suffix, e.g. "gem_100" + "_SUCCESS" gives
    /// "gem_100_SUCCESS". The flowchart must listen for exactly that name.
    /// </summary>
    const string MSG_SUFFIX_SUCCESS = "_SUCCESS";
    const string MSG_SUFFIX_FAIL    = "_FAIL";


    // Pair of product ID and product type.
    [Serializable]
    public class SamplePair : Serialize.KeyAndValue<string, ProductType>
    {
        public SamplePair(string key, ProductType value) : base(key, value)
        {
        }
    }

    // Dictionary class that represent a list of product.
    [Serializable]
    public class ItemTable : Serialize.TableBase<string, ProductType, SamplePair>
    {
    }

    // Called when the 'store system' and 'store subsystems' have been initialized.
    // StoreController also includes a description of the products.
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Overwrite member variables.
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        // Cleared so an earlier initialization failure reason no longer shows once the store is
        // up.
        m_ErrorMsg = string.Empty;
    }


    // Returns whether iap is available or not.
    private bool IsInitialized()
    {
        // return true if they are Initialized.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    // Called when 'store system' initialize failed.
    // InitializationFailureReason: Reason why 'store system' initialize failed.
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error + "\n");
        m_ErrorMsg = error.ToString();

        Utility.Utility.SendMessageToFlowchart(flowchart, MSG_INIT_FAIL);

        return;
    }

    // Called when Product purchase is finished.
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Debug.Log("Purchase OK: " + e.purchasedProduct.definition.id);
        Debug.Log("Receipt: " + e.purchasedProduct.receipt);

        Utility.Utility.SendMessageToFlowchart(flowchart, e.purchasedProduct.definition.id + MSG_SUFFIX_SUCCESS);

        // Complete tells the store the purchase is finished, so it is not passed to
        // ProcessPurchase again. Anything granted must be granted by the flowchart on this
        // message.
        return PurchaseProcessingResult.Complete;
    }

    // Called when Product purchase is failed.
    // Failed Product.
    public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
    {
        Debug.Log("Purchase failed: " + item.definition.id + "\n");
        Debug.Log(r + "\n");
        m_ErrorMsg = r.ToString();

        // The message carries the product ID, so each product can have its own failure block.
        Utility.Utility.SendMessageToFlowchart(flowchart, item.definition.id + MSG_SUFFIX_FAIL);

        return;
    }

    // Send an error message.
    // Returns a error message that is a reason of purchase failed.
    public string GetErrorMessage()
    {
        return m_ErrorMsg;
    }

	//
	// --- Unity methods ---
	//

    // Called before Update method is finished of First frame. 
	void Start () {

        var module = StandardPurchasingModule.Instance();
        var builder = ConfigurationBuilder.Instance(module);

        // The key must be configured on the builder before it is handed to Initialize below.
        builder.Configure<IGooglePlayConfiguration>().SetPublicKey(AndroidAPIKey);

        List<SamplePair> itemTableList = itemList.GetList();
        for (var i = 0; i < itemTableList.Count; i++)
        {
            // Every ID and type from the inspector list is registered. A product that is not
            // listed here cannot be found by Purchase later.
            builder.AddProduct(itemTableList[i].Id, itemTableList[i].productType);
        }

        // Asynchronous. The result arrives through OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);

        return;
	}

    // Called when an item purchase is started.
    // productId: ProductID that is the product you want to buy.
	public void Purchase (string productID) {

        Debug.Log("BuyProductID Called. productID:" + productID + "\n");

        // Reset on each request, so GetErrorMessage describes only this attempt.
        m_ErrorMsg = string.Empty;

        // Check network connection
        if( !Utility.Utility.hasNetworkConnection() )
        {
            m_ErrorMsg = "ネットワークに接続できません。";
            Utility.Utility.SendMessageToFlowchart( flowchart, MSG_NETWORK_ENABLE );
        }
        else
        {
            // If iap is not Initialized, return.
            if (IsInitialized())
            {
                // Find product from StoreController by using product ID.
                Product product = m_StoreController.products.WithID(productID);

                // If getting product was safety and availableToPurchase is true, start buying product.
                if (product != null && product.availableToPurchase)
                {
                    Debug.Log("InitiatePurchase start.\n");
                    // The result arrives later through ProcessPurchase or OnPurchaseFailed.
                    m_StoreController.InitiatePurchase(product);
                }
            }
        }
    }


    //
    // iOS
    //

    // Restore to the past purchase.
    public void RestorePurchases()
    {
        m_ErrorMsg = string.Empty;

        // is not Initialized, return.
        if (!IsInitialized())
        {
            // Returns without any flowchart message.
            return;
        }

        // Restore runs only on Apple players. Other platforms only log.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            // Check network connection
            if( !Utility.Utility.hasNetworkConnection() )
            {
                m_ErrorMsg = "ネットワークに接続できません。";
                Utility.Utility.SendMessageToFlowchart( flowchart, MSG_NETWORK_ENABLE );
            }
            else
            {
                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
                // The result is only logged here. No flowchart message is sent from this callback.
                apple.RestoreTransactions((result) =>
                {
                    if (result) { Debug.Log("Restore Succeded."); }
                    else { Debug.Log("Restore Failed."); }
                });
            }
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform." + " Current = " + Application.platform);
        }
    }
}
