/*
 * Wraps Unity IAP for Google Play in one lazily created instance that serves as the store
 * listener. Once Unity IAP passes the controller and extensions to OnInitialized, it restores
 * earlier transactions outside the editor and reports the result through Initalized, also setting
 * State. Purchases started with Purchase come back through ProcessPurchase or OnPurchaseFailed and
 * are forwarded to PurchaseResultRecived. Purchase and CheckIfPurchased rely on OnInitialized
 * having stored the controller first.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace SelbeRio.Interface.DRM.Android
{
    public class DefaultGoogleStore : IStoreListener
    {
        public delegate void PurchaseDelegate(Product product, bool success, string reason = "");
        
        #region Singleton

        private static DefaultGoogleStore _Instance;

        public static DefaultGoogleStore Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new DefaultGoogleStore();
                }

                return _Instance;
            }
        }

        #endregion  
        
        private IStoreController Controler;
        private IExtensionProvider Extension;
        public StoreState State;
        public event UnityAction<bool, string> Initalized;
        public event PurchaseDelegate PurchaseResultRecived;
        
        public void Purchase(string productName)
        {
            if(Controler != null)
            {
                // Until OnInitialized runs, Controler is null and the call is silently skipped, so
                // no purchase event fires.
                Controler.InitiatePurchase(Controler.products.WithID(productName));
            }
        }
        
        #region IStoreListener
        
            public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
            {
                Controler = controller;
                Extension = extensions;
                // Outside the editor, Initalized is raised later, by RestoreDone when the restore
                // callback returns; in the editor it is raised at once and State is left
                // unchanged.
                if (!Application.isEditor)
                {
                    Debug.Log("Trying to restore transactions from Google!");
                    Extension.GetExtension<IGooglePlayStoreExtensions>().RestoreTransactions(RestoreDoneOld);
                }
                else
                {
                    Initalized?.Invoke(false, "EDITOR");
                }
            }   
            
            public void OnInitializeFailed(InitializationFailureReason error)
            {
                // Subscribers then get text such as "NoProductsAvailable - NO_MESSAGE".
                OnInitializeFailed(error, "NO_MESSAGE");
            }
            
            public void OnInitializeFailed(InitializationFailureReason error, string message)
            {
                State = StoreState.FAILED;
                Initalized?.Invoke(false, error.ToString() + " - " + message);
            }
        
            public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
            {
                DispatchPurchaseEvent(product, false, failureReason.ToString());
            }   
            
            public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent)
            {
                DispatchPurchaseEvent(purchaseEvent.purchasedProduct, true);
                // Returning Complete tells Unity IAP the purchase is finished as soon as the
                // subscribers have run.
                return PurchaseProcessingResult.Complete;
            }   
        #endregion
        
        /// <summary>
        /// Clears every subscriber of both events at once.
        /// </summary>
        public void ResetEvents()
        {
            Initalized = null;
            PurchaseResultRecived = null;
        }
        
        public bool CheckIfPurchased(string productName)
        {
            Product Product = Controler.products.WithID(productName);
            // A product counts as owned only if it exists and has a receipt, so an unknown id
            // returns false.
            if (Product != null && Product.hasReceipt)
            {
                return true;
            }
            return false;
        }
        
        #region Mehtods
        private void RestoreDoneOld(bool result)
        {
            RestoreDone(result, "NO_MESSAGE");
        }
        
        private void RestoreDone(bool result, string reason)
        {
            // A successful restore sets RESTORED and a failed one sets FAILED, before subscribers
            // are told.
            State = result ? StoreState.RESTORED : StoreState.FAILED;
            Initalized?.Invoke(result, reason);
        }



        private void DispatchPurchaseEvent(Product product, bool success, string reason = "")
        {
            PurchaseResultRecived?.Invoke(product, success, reason);
        }
        #endregion
        
    }
}
