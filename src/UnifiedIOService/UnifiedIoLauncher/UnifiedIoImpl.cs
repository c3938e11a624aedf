/*
 * Serves the named-pipe contract through a UnifiedIODotNET Address. Initialize builds the Address
 * from an IPv4 string or a port name, VerifyAddress reports whether one exists, and GetLedmData
 * sends an HTTP GET for a path and returns the response body as text. Each call first resets the
 * launcher's idle timer. Errors are logged and turned into an empty result instead of a fault.
 */
using System;
using HP.SSF.Common;
using IdfSoftware.Contracts;
using UnifiedIODotNET;

namespace UnifiedIoLauncher
{
    public class UnifiedIoImpl : IUnifiedIoContract
    {
        const string Method = "GET";
        const string ContentType = "text/xml";
        
        string BaseHost { get; set; }
        UnifiedLedmSource Source { get; set; }

        /// <summary>
        /// Null until Initialize creates one; VerifyAddress and GetLedmData test it.
        /// </summary>
        Address Address { get; set; }

        public void Initialize(UnifiedLedmSource source, string host)
        {
            Program.ResetIdleTimer();
            try
            {
                Source = source;
                BaseHost = host;
                // Any other source value leaves Address as it was before.
                switch (Source)
                {
                    case UnifiedLedmSource.Ipv4Address:
                        Address = Address.CreateAddressFromIPAddress(BaseHost);
                        break;
                    case UnifiedLedmSource.PortName:
                        Address = Address.CreateAddressFromPortName(BaseHost);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Creation errors are logged and not rethrown, which leaves Address unchanged.
                Console.WriteLine("Unknown error initializing UnifiedIo: {0}", ex);
                DebugLog.LogDebugMessage(String.Format("Unknown error initializing UnifiedIo: {0}", ex));
            }
        }

        public bool VerifyAddress()
        {
            Program.ResetIdleTimer();
            return Address != null;
        }

        public string GetLedmData(string ledmFilePath)
        {
            Program.ResetIdleTimer();
            try
            {
                if (Address == null)
                {
                    return String.Empty;
                }
                var request = Address.CreateHTTPRequest(StreamType.AnsiC2_ContentType);
                if (request == null)
                {
                    return String.Empty;
                }
                request.SetMethod(Method);
                request.SetContentType(ContentType);
                // A leading slash is added only if missing: "ledm/x.xml" becomes "/ledm/x.xml". An
                // empty path throws in Substring, and the catch below returns an empty string.
                request.SetURI(String.Format("{0}{1}", (ledmFilePath.Substring(0, 1) == "/" ? String.Empty : "/"), ledmFilePath));
                var response = request.GetResponse();
                if (response == null)
                {
                    return String.Empty;
                }
                
                // An empty string is also returned for no address, no request or no response, so
                // callers can't tell these apart from empty content.
                return response.GetContent();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error getting LEDM data: {0}", ex);
                DebugLog.LogDebugMessage(String.Format("Error getting LEDM data: {0}", ex));
                return String.Empty;
            }
        }
    }
}
