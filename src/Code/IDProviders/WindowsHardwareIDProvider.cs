using UnityEngine;

namespace SelbeRio.Interface.DRM.Code.IDProviders{
    /// <summary>
    /// The device's hardware ID from Unity, or "INVALID_ID" where Unity has none.
    /// </summary>
    public class WindowsHardwareIDProvider : IDProviderBase {
        public override void RequestID() {
            var id = SystemInfo.deviceUniqueIdentifier;
            ID = string.IsNullOrEmpty(id) || id == SystemInfo.unsupportedIdentifier ? "INVALID_ID" : id;
            Ready = true;
        }

        public override PlatformIDType GetIDType() {
            return PlatformIDType.Hardware_ID;
        }
    }
}
