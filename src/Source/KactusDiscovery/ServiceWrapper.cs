using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Abre el canal WCF net.tcp hacia el servicio de Kactus: net.tcp://{server}/{service}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(String server, String service)
        {
            // No security on this binding, so the server must also use SecurityMode.None or the
            // channel won't connect.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + server + "/" + service);
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
