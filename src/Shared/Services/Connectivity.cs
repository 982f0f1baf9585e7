using System;

namespace Conference.Shared.Services
{
    /// <summary>
    /// The device's network state, given by the platform.
    /// </summary>
    public interface IConnectivity
    {
        bool IsConnected { get; }

        bool IsDoingNetworkActivity { get; set; }
    }

    public class NoInternetException : Exception
    {
        public NoInternetException() : base("No internet connection")
        {
        }
    }
}
