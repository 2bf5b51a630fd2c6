// Small replacement for the ModernHttpClient package (no registry serves it): only the members the app calls.
using System.Net.Http;

namespace ModernHttpClient
{
    /// <summary>The platform's HTTP handler; here the framework's own one does the work.</summary>
    public class NativeMessageHandler : HttpClientHandler
    {
    }
}
