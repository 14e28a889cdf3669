using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds a session channel of contract T over net.tcp to net.tcp://{valueA}:{valueB}/{T's name
    /// without its leading I}. valueA is the server's host and valueB its TCP port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name.Substring(1));
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
