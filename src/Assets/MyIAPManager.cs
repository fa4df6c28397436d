using UnityEngine;
using System;
using System.Collections;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

// Deriving the Purchaser class from IStoreListener enables it to receive messages from Unity Purchasing.
public class MyIAPManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// These are static, so the store connection outlives this component and is shared by every
    /// MyIAPManager. Start initializes only while it is unset.
    /// </summary>
    private static IStoreController m_StoreController;            // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider;    // The store-specific Purchasing subsystems.
				
    /// <summary>
    /// These IDs are not registered in InitializePurchasing, so buying them through the helpers
    /// below fails the product look-up.
    /// </summary>
    public static string kProductIDConsumable = "consumable";
    public static string kProductIDNonConsumable = "nonconsumable";
    public static string kProductIDSubscription = "subscription";

    // Use this for initialization
    void Start()
    {
        // If we haven't set up the Unity Purchasing reference
        if (m_StoreController == null)
        {
            // Begin to configure our connection to Purchasing
            InitializePurchasing();
        }
    }

    /// <summary>
    /// This registers two non-consumable products, each under the same ID on both stores. The
    /// result arrives later in OnInitialized or OnInitializeFailed, and until then purchases are
    /// refused.
    /// </summary>
    public void InitializePurchasing()
    {
        // If we have already connected to Purchasing ...
        if (IsInitialized())
		{
			// ... we are done here.
			return;
		}
		
		// Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Add a product to sell / restore by way of its identifier, associating the general identifier
        // with its store-specific identifiers.
        builder.AddProduct("100_gold_coins", ProductType.NonConsumable, new IDs(){
                { "100_gold_coins", GooglePlay.Name },
                { "100_gold_coins", MacAppStore.Name }
        });
        // Continue adding the non-consumable product.
    
		builder.AddProduct("edsvoices2dollars", ProductType.NonConsumable, new IDs(){
                { "edsvoices2dollars", GooglePlay.Name },
                { "edsvoices2dollars", MacAppStore.Name }
        });
        
		// Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
        // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }


    public void BuyConsumable()
    {
        // Buy the consumable product using its general identifier. Expect a response either 
        // through ProcessPurchase or OnPurchaseFailed asynchronously.
        BuyProductID(kProductIDConsumable);
    }

    public void BuyNonConsumable()
    {
        // Buy the non-consumable product using its general identifier. Expect a response either 
        // through ProcessPurchase or OnPurchaseFailed asynchronously.
        BuyProductID(kProductIDNonConsumable);
    }

    public void BuySubscription()
    {
        // Buy the subscription product using its the general identifier. Expect a response either 
        // through ProcessPurchase or OnPurchaseFailed asynchronously.
        BuyProductID(kProductIDSubscription);
    }
    /// <summary>
    /// This needs a MainScript on the same GameObject for its status text. Only IDs registered in
    /// InitializePurchasing can be found; any other ID ends in the FAIL branch.
    /// </summary>
    public void BuyProductID(string productId)
    {
        Debug.Log("Buying something!");
        GetComponent<MainScript>().SetText("Buying something!");
        
        
        // If Purchasing has been initialized ...
        if (IsInitialized())
        {
            // ... look up the Product reference with the general product identifier and the Purchasing 
            // system's products collection.
            Product product = m_StoreController.products.WithID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {
                // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
                // asynchronously.
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id)); 
				GetComponent<MainScript>().AddText(string.Format("Purchasing product asychronously: '{0}'", product.definition.id)); 

                m_StoreController.InitiatePurchase(product);
            }
            // Otherwise ...
            else
            {
                // ... report the product look-up failure situation  
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        // Otherwise ...
        else
        {
            // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
			// retrying initiailization.
            Debug.Log("BuyProductID FAIL. Not initialized.");
			GetComponent<MainScript>().AddText("BuyProductID FAIL. Not initialized.");
        }
    }
    
    
    // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
    // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer || 
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            // ... begin restoring purchases
            Debug.Log("RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions((result) => {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                // no purchases are available to be restored.
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        // Otherwise ...
        else
        {
            // We are not running on an Apple device. No work is necessary to restore purchases.
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }


    //  
    // --- IStoreListener
    //

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        Debug.Log("OnInitialized: PASS"); 
        GetComponent<MainScript>().SetText("OnInitialized: PASS");
        
        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;

		

		// Ownership is rebuilt from receipts on every successful start: reset to 0, then set to 1
		// if either product has a receipt. A failed start leaves the stored value as it was.
		PlayerPrefs.SetInt("ownsapp",0);
		Product p=controller.products.WithID("100_gold_coins");
		
		if (p!=null) {
			
			if (p.hasReceipt) {
				
				PlayerPrefs.SetInt("ownsapp",1);
			}
		}

		p=controller.products.WithID("edsvoices2dollars");
		
		if (p!=null) {
			
			if (p.hasReceipt) {
				
				PlayerPrefs.SetInt("ownsapp",1);
			}
		}

    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        // Purchasing stays uninitialized after this, so BuyProductID refuses purchases and ownsapp
        // keeps its last stored value.
        GetComponent<MainScript>().AddText("OnInitializeFailed InitializationFailureReason:" + error);
    }


    /// <summary>
    /// Only 100_gold_coins unlocks: it stores ownership, reports the purchase and sends the pending
    /// rating. Unrecognized IDs, including the other registered product, show the fail panel.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // A product purchase attempt did succeed. Check whether the purchase is valid and do something with it.
        
        
        if (String.Equals(args.purchasedProduct.definition.id, kProductIDConsumable, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
        
        }
        // Test edge case where product is a Non-Consumable
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDNonConsumable, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
       
        // Test edge case where product is a Subscription
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDSubscription, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
        
        }
		else if (String.Equals(args.purchasedProduct.definition.id, "100_gold_coins", StringComparison.Ordinal))
        {
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			GetComponent<MainScript>().AddText(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			
			// submit(1) starts MainScript.PostData, which reads ownsapp into the form right away,
			// so the flag must be stored first.
			PlayerPrefs.SetInt("ownsapp",1);
			StartCoroutine(PostData());
			GetComponent<MainScript>().submit(1);
		}
		else {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
            GetComponent<MainScript>().AddText(string.Format("ProcessPurchase: FAIL. Unrecognized: '{0}'", args.purchasedProduct.definition.id));
			GetComponent<MainScript>().showFail();
        }

        // Complete tells Unity Purchasing the purchase is finished, so it is not delivered again
        // on the next launch. It is returned for every product, recognized or not.
        return PurchaseProcessingResult.Complete;
    }


    /// <summary>
    /// The log shows the store-specific ID, not the general one used in BuyProductID.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        GetComponent<MainScript>().AddText(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }

	/// <summary>
	/// This reports only that a purchase happened; a failed request is logged and not retried.
	/// </summary>
	IEnumerator PostData()
	{
		string postDataURL = "http://ratings-portal.example/addpurchase.php";

		print("Updating purchases");
		WWWForm form = new WWWForm();

		form.AddField( "ownsapp", "1" );
		
		// Create a download object
		WWW www = new WWW(postDataURL, form );
		
		print("Sending to :"+postDataURL+"&rand="+UnityEngine.Random.Range(0,99999));
		// Wait until the download is done
		yield return www;
		
		print("Sending done!");
		if (www.error != null) {
			print("There was an error saving data: " + www.error);
		}
		
	}
}
