using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds a session channel of contract T over net.tcp to net.tcp://{host}:{port}/{T's name
    /// without its leading I}, where port is the server's TCP port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string host, string port)
        {
            var address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name.Substring(1));
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
