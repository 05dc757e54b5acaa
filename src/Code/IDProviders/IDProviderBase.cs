namespace SelbeRio.Interface.DRM.Code.IDProviders{
    /// <summary>
    /// Gives the ID that activations are bound to; ID is only set once Ready is true after RequestID.
    /// </summary>
    public abstract class IDProviderBase {
        public bool Ready {get; protected set;}
        public string ID {get; protected set;}

        public abstract void RequestID();
        public abstract PlatformIDType GetIDType();
    }
}
