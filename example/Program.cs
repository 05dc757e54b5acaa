// The game's part: activates the key given as the argument, then asks the in-app store backend about the full version.
using System;
using System.Threading.Tasks;
using SelbeRio;
using SelbeRio.Interface.DRM.Android;
using SelbeRio.Interface.DRM.Code.Activation;
using UnityEngine.Purchasing;
using Activator = SelbeRio.Interface.DRM.Code.Activation.Activator;

public static class Program
{
    public static async Task Main(string[] args)
    {
        // The activator is created for one package name.
        var activator = new Activator("com.selberio.example");
        var activation = new TaskCompletionSource<ActivationResult>();
        // A TaskCompletionSource turns the event into something Main can await. The handler is
        // attached before Activate, so a result raised during that call is still caught, and
        // TrySetResult ignores any later result instead of throwing.
        activator.ActivationResultRecived += result => activation.TrySetResult(result);
        // Without an argument the key passed is empty.
        activator.Activate(args.Length > 0 ? args[0] : "");
        Console.WriteLine("Activation result: " + await activation.Task);
        Console.WriteLine("Status: " + activator.Status);

        var drm = new AndroidDRM();
        // The backend is initialized before either query is sent.
        drm.Initialize();
        var support = new TaskCompletionSource<bool>();
        drm.SupportResultRecived += backend => support.TrySetResult(backend.Supported);
        drm.QuerySupport();
        Console.WriteLine("Android DRM supported: " + await support.Task);

        // The product ID comes from the shared ProductConfig, so it is the same one the tests buy.
        var item = ProductConfig.getInstance().IAP_ITEM_NAME;
        var store = DefaultGoogleStore.Instance;
        var initialized = new TaskCompletionSource<bool>();
        // This is subscribed before UnityPurchasing.Initialize, because the store is handed over
        // as the listener and may report during that call.
        store.Initalized += (success, reason) => initialized.TrySetResult(success);
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(item, ProductType.NonConsumable);
        UnityPurchasing.Initialize(store, builder);
        Console.WriteLine("Store initialized: " + await initialized.Task + " (" + store.State + ")");

        var purchase = new TaskCompletionSource<string>();
        store.PurchaseResultRecived += (product, success, reason) => purchase.TrySetResult(success + " " + reason);
        store.Purchase(item);
        Console.WriteLine("Purchase of " + item + ": " + await purchase.Task);
        Console.WriteLine("Purchased: " + store.CheckIfPurchased(item));

        var purchased = new TaskCompletionSource<bool>();
        drm.PurchaseStatusRecived += backend => purchased.TrySetResult(backend.Purchased);
        drm.QueryPurchaseStatus();
        Console.WriteLine("Android DRM purchased: " + await purchased.Task);
        // ResetEvents detaches the store handlers added above; the store is a shared instance, so
        // they would otherwise stay attached after Main.
        drm.CleanUp();
        store.ResetEvents();
    }
}
