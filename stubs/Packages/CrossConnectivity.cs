// Stand-in for Plugin.Connectivity (Xam.Plugin.Connectivity), which NuGet does not serve here:
// IsRemoteReachable makes a real TCP connection.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static Connectivity Current { get; } = new Connectivity();
    }

    /// <summary>
    /// Only IsRemoteReachable exists here; the plugin's Connectivity also offers IsConnected,
    /// IsReachable and ConnectivityChanged.
    /// </summary>
    public class Connectivity
    {
        public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            using (var client = new TcpClient())
            {
                try
                {
                    var connect = client.ConnectAsync(host, port);
                    if (await Task.WhenAny(connect, Task.Delay(msTimeout)) != connect)
                        return false;
                    await connect;
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
