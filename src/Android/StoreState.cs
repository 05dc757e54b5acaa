/*
 * States of the in-app store: before initialization, initialized, purchases restored, or failed.
 */
namespace SelbeRio.Interface.DRM.Android{
    public enum StoreState {
        WAITING_FOR_INITIALIZE,
        INITIALIZED,
        RESTORED,
        FAILED
    }
}
