// Stand-in for Plugin.Connectivity: the machine's network state and a real TCP reachability check.
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new ConnectivityImplementation();
    }

    class ConnectivityImplementation : IConnectivity
    {
        // Loopback counts: the replacements of the servers the app calls listen there.
        public bool IsConnected => NetworkInterface.GetAllNetworkInterfaces().Any(i =>
            i.OperationalStatus == OperationalStatus.Up || i.NetworkInterfaceType == NetworkInterfaceType.Loopback);

        public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            try
            {
                using var cliente = new TcpClient();
                using var prazo = new CancellationTokenSource(msTimeout);
                await cliente.ConnectAsync(host, port, prazo.Token);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}

namespace Plugin.Connectivity.Abstractions
{
    /// <summary>
    /// Unlike the plugin's IConnectivity, this one has only these two members: no
    /// ConnectivityChanged event, IsReachable, connection types or bandwidths.
    /// </summary>
    public interface IConnectivity
    {
        bool IsConnected { get; }
        Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000);
    }
}
