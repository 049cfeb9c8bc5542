using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a sessionful channel of T to the application server's service.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// valueA is the server's address (host:port), valueB the service's name.
        /// </summary>
        public ServiceWrapper(string valueA, string valueB)
        {
            // NetTcpBinding carries the sessions that the contract requires.
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
