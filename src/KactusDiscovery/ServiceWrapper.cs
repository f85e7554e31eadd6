/*
 * Creates a net.tcp channel with SecurityMode.None to servidor:puerto, using T's type name as the
 * path, and exposes it as Channel.
 */
using System.ServiceModel;

namespace KactusDiscovery
{

    public class ServiceWrapper<T>
    {

        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
        }
    }
}
