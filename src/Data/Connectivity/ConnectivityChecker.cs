using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace SelbeRio.Data.Connectivity{
    /// <summary>
    /// Whether the device has a network; CheckInternet looks it up in the background and keeps the answer.
    /// </summary>
    public static class ConnectivityChecker {
        public static ConnectivityStatus Status {get; private set;} = ConnectivityStatus.UNKNOWN;

        public static void CheckInternet() {
            Status = ConnectivityStatus.CHECKING;
            Task.Run(() => Status = NetworkInterface.GetIsNetworkAvailable() ? ConnectivityStatus.CONNECTED : ConnectivityStatus.NOT_CONNECTED);
        }
    }
}
