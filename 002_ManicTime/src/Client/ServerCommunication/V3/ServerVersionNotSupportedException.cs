using System;

namespace ManicTime.Client.ServerCommunication.V3
{
    /// <summary>The server is not one this client can talk to, or it is too old for it.</summary>
    public class ServerVersionNotSupportedException : Exception
    {
        public ServerVersionNotSupportedException(string message)
            : base(message)
        {
        }
    }
}
