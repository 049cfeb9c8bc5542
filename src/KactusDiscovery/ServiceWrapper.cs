using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a sessionful channel of T to the application server's service.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// servidor is the server's address (host:port), servicio the service's name.
        /// </summary>
        public ServiceWrapper(string servidor, string servicio)
        {
            // NetTcpBinding carries the sessions that the contract requires.
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
