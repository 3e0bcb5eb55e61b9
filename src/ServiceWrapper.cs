namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Creates the sessionful net.tcp channel of contract <typeparamref name="T"/> to the
    /// application server.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Builds the channel to net.tcp://{valueA}:{valueB}/{contract name}.
        /// </summary>
        /// <param name="valueA">Host name or address of the application server.</param>
        /// <param name="valueB">Port of the application server.</param>
        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name));
            this.Channel = factory.CreateChannel();
        }

        /// <summary>
        /// The channel that the constructor created.
        /// </summary>
        public T Channel { get; private set; }
    }
}
