/*
 * Drives DefaultGoogleStore and AndroidDRM through the stubbed Unity IAP, which initializes at
 * once and declines every purchase. The store is a shared instance, so the first test calls
 * ResetEvents before subscribing, and the DRM test initializes the store again before it queries.
 */
using System;
using System.Threading.Tasks;
using SelbeRio;
using SelbeRio.Interface.DRM.Android;
using UnityEngine.Purchasing;
using Xunit;

public class StoreTests
{
    private static readonly string Item = ProductConfig.getInstance().IAP_ITEM_NAME;

    private static void Initialize(DefaultGoogleStore store)
    {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(Item, ProductType.NonConsumable);
        UnityPurchasing.Initialize(store, builder);
    }

    [Fact]
    public void StoreRestoresAndAnswersEveryPurchaseUnpaid()
    {
        var store = DefaultGoogleStore.Instance;
        store.ResetEvents();
        bool? initialized = null;
        store.Initalized += (success, reason) => initialized = success;
        Initialize(store);
        // Initialize reports success before it returns, so no waiting is needed, and the store is
        // already in RESTORED.
        Assert.True(initialized);
        Assert.Equal(StoreState.RESTORED, store.State);

        var answers = 0;
        store.PurchaseResultRecived += (product, success, reason) => { answers++; Assert.False(success); };
        store.Purchase(Item);
        // Each purchase is answered exactly once, as declined, and the item stays unpurchased.
        Assert.Equal(1, answers);
        Assert.False(store.CheckIfPurchased(Item));

        store.ResetEvents();
        store.Purchase(Item);
        // After ResetEvents the earlier handler is detached, so answers stays at 1.
        Assert.Equal(1, answers);
    }

    [Fact]
    public async Task AndroidDrmAnswersNotSupportedAndNotPurchasedByEvent()
    {
        Initialize(DefaultGoogleStore.Instance);
        var drm = new AndroidDRM();
        drm.Initialize();

        // The DRM answers through events, so each answer is awaited with a 10-second limit and
        // continuations run outside the raise.
        var supported = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        drm.SupportResultRecived += backend => supported.TrySetResult(backend.Supported);
        drm.QuerySupport();
        Assert.False(await supported.Task.WaitAsync(TimeSpan.FromSeconds(10)));

        var purchased = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        drm.PurchaseStatusRecived += backend => purchased.TrySetResult(backend.Purchased);
        drm.QueryPurchaseStatus();
        Assert.False(await purchased.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        drm.CleanUp();
    }
}
