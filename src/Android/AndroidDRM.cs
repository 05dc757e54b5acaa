/*
 * Reports whether Google Play in-app purchasing is available and whether the configured product is
 * owned. Initialize either sets up Unity IAP with one non-consumable product and waits for the
 * store's init callback, or reads support straight from the store state when the store is no
 * longer waiting. The init callback, the disconnect listener and QuerySupport all route through
 * DispatchSupportEvent. That method keeps at most one delayed task, which reports support only
 * once an answer exists and a query was made.
 */
using SelbeRio.Interface.Common.DRM.CommonBackend;
using UnityEngine.Purchasing;
using UnityEngine;
using System.Threading.Tasks;
using System;

namespace SelbeRio.Interface.DRM.Android{
    public class AndroidDRM : DRMBackend
    {
        bool Initialized = false;
        /// <summary>
        /// Both flags must be true before the delayed task calls DispatchSupport.
        /// CalledSupportQuery is cleared after each report, so every later report needs a new
        /// QuerySupport call.
        /// </summary>
        bool SupportAnswerRecived = false;
        bool CalledSupportQuery = false;
        Task DelayedSupportTask = null;
        int SupportRetryCount = 0;
        const int MAX_SUPPORT_RETRY = 3;
        const int SUPPORT_QUERY_DELAY = 1000;

        public override bool ShouldBeUsed { get { return false;} }


        public override void Initialize() {
            if(!ShouldBeUsed || Initialized)
                return;
            if(DefaultGoogleStore.Instance.State == StoreState.WAITING_FOR_INITIALIZE) {
                Debug.Log("AndroidDRM Init (1)");
                Initialized = true;
                var standardPurchasingModule = StandardPurchasingModule.Instance();
                Debug.Log("USING STORE:"+standardPurchasingModule.appStore);
                var builder = ConfigurationBuilder.Instance(standardPurchasingModule);
                // A service disconnect during initialization counts as an answer, so support is
                // marked false and a report is scheduled.
                builder.Configure<IGooglePlayConfiguration>().SetServiceDisconnectAtInitializeListener(() => {
                    Debug.Log("Recived Disconect from Google IAP Service!");
                    SupportAnswerRecived = true;
                    Supported = false;
                    DispatchSupportEvent();
                });
                builder.AddProduct(ProductConfig.getInstance().IAP_ITEM_NAME,ProductType.NonConsumable);
                DefaultGoogleStore.Instance.Initalized += UnityIAPInitialized;
                UnityPurchasing.Initialize(DefaultGoogleStore.Instance, builder);
                Debug.Log("Initial init done!");
            }
            else {
                // The store has already left its waiting state, so the answer comes from that
                // state without waiting, and no report is scheduled here.
                Debug.Log("AndroidDRM Init (2)");
                SupportAnswerRecived = true;
                Supported = DefaultGoogleStore.Instance.State == StoreState.INITIALIZED;
            }
                   
        }

        public override void CleanUp()
        {
            DefaultGoogleStore.Instance.Initalized -= UnityIAPInitialized;
        }

        void UnityIAPInitialized(bool success, string reason) {
            Debug.Log("Recived init event ("+ success + ", "+reason+")");
            SupportAnswerRecived = true;
            Supported = success;
            DispatchSupportEvent();
            if(!Supported)
                Debug.LogWarning("AndroidDRM fail:"+reason);
        }


        public override void QuerySupport()
        {
          
            base.QuerySupport();
            CalledSupportQuery = true;
            // Marks support as false and already answered, so the next delayed check reports
            // unsupported.
            Supported = false;
            SupportAnswerRecived = true;
            CalledSupportQuery = true;

            DispatchSupportEvent();
        }

 
        public override void QueryPurchaseStatus()
        {
            base.QueryPurchaseStatus();

            Debug.Log("Started query for store item!");

            Purchased = DefaultGoogleStore.Instance.CheckIfPurchased(ProductConfig.getInstance().IAP_ITEM_NAME);
                DispatchPurchased();
        }

        private void DispatchSupportEvent() {
            // Only one delayed check is pending at a time, so further calls while it waits add
            // nothing.
            if(DelayedSupportTask == null)
                DelayedSupportTask = DelayedDispatchSupportEvent();
        }
        
        async Task DelayedDispatchSupportEvent() {
            await Task.Delay(SUPPORT_QUERY_DELAY);
            // If the answer or the query is still missing, another check is scheduled. Once a
            // query was made, each such round raises SupportRetryCount. On the fourth round the
            // count is 4, which exceeds MAX_SUPPORT_RETRY of 3, so support is forced false and
            // reported.
            if(!SupportAnswerRecived || !CalledSupportQuery) {
                DelayedSupportTask = DelayedDispatchSupportEvent();
                if(CalledSupportQuery) {
                    SupportRetryCount++;
                    if(SupportRetryCount <= MAX_SUPPORT_RETRY) {
                        DelayedSupportTask = DelayedDispatchSupportEvent();

                    }
                    else {
                        Supported = false;
                        SupportAnswerRecived = true;
                        DispatchSupport();
                        DelayedSupportTask = null;
                    }
                }
                return;
            }

            CalledSupportQuery = false;
            DispatchSupport();
            DelayedSupportTask = null;
        }
    }
}
