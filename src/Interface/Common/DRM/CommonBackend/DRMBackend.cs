namespace SelbeRio.Interface.Common.DRM.CommonBackend{
    /// <summary>
    /// A licence backend; it answers QuerySupport through SupportResultRecived and QueryPurchaseStatus through
    /// PurchaseStatusRecived, each handing the backend itself to the listener.
    /// </summary>
    public abstract class DRMBackend {
        public delegate void DRMBackendResultRecivedHandler(DRMBackend backend);
        public event DRMBackendResultRecivedHandler SupportResultRecived;
        public event DRMBackendResultRecivedHandler PurchaseStatusRecived;

        public abstract bool ShouldBeUsed {get;}
        public bool Supported {get; protected set;}
        public bool Purchased {get; protected set;}

        public abstract void Initialize();
        public abstract void CleanUp();

        public virtual void QuerySupport() {}
        public virtual void QueryPurchaseStatus() {}

        protected void DispatchSupport() {
            SupportResultRecived?.Invoke(this);
        }

        protected void DispatchPurchased() {
            PurchaseStatusRecived?.Invoke(this);
        }
    }
}
