// Stand-in for the SocketEx plug-in's TcpClient: System.Net.Sockets.TcpClient with TimeSpan timeouts.
using System;

namespace SocketEx
{
    public class TcpClient : System.Net.Sockets.TcpClient
    {
        public TimeSpan ConnectTimeout { get; set; }

        public TimeSpan ReadTimeout
        {
            get { return TimeSpan.FromMilliseconds(ReceiveTimeout); }
            set { ReceiveTimeout = (int)value.TotalMilliseconds; }
        }

        public TimeSpan WriteTimeout
        {
            get { return TimeSpan.FromMilliseconds(SendTimeout); }
            set { SendTimeout = (int)value.TotalMilliseconds; }
        }
    }
}
