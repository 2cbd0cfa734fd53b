using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal WCF (net.tcp, con sesión) hacia el AppServer de Kactus en el equipo y puerto dados.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string puerto)
        {
            // SecurityMode.None has to match the AppServer's binding, or the net.tcp handshake
            // fails.
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                                                new EndpointAddress("net.tcp://" + host + ":" + puerto + "/"));
            // CreateChannel does not connect, so an unreachable host only fails on the first call.
            Channel = factory.CreateChannel();
        }
    }
}
