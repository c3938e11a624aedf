// Stand-in for HP's UnifiedIODotNET printer I/O library (no registry serves it): plain HTTP to the printer.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;

namespace UnifiedIODotNET
{
    public enum StreamType
    {
        AnsiC2_ContentType
    }

    public class Address
    {
        readonly string host;

        Address(string host)
        {
            this.host = host;
        }

        public static Address CreateAddressFromIPAddress(string ipAddress)
        {
            IPAddress parsed;
            return IPAddress.TryParse(ipAddress, out parsed) && parsed.AddressFamily == AddressFamily.InterNetwork ? new Address(parsed.ToString()) : null;
        }

        public static Address CreateAddressFromPortName(string portName)
        {
            var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port\Ports\" + portName);
            return key == null ? null : CreateAddressFromIPAddress(key.GetValue("IPAddress") as string);
        }

        public HTTPRequest CreateHTTPRequest(StreamType streamType)
        {
            return new HTTPRequest(host);
        }
    }

    public class HTTPRequest
    {
        readonly string host;
        string method, contentType, uri;

        internal HTTPRequest(string host)
        {
            this.host = host;
        }

        public void SetMethod(string value)
        {
            method = value;
        }

        public void SetContentType(string value)
        {
            contentType = value;
        }

        public void SetURI(string value)
        {
            uri = value;
        }

        public HTTPResponse GetResponse()
        {
            var request = WebRequest.Create(String.Format("http://{0}{1}", host, uri));
            request.Method = method;
            request.ContentType = contentType;
            try
            {
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return new HTTPResponse(reader.ReadToEnd());
                }
            }
            catch (WebException)
            {
                return null;
            }
        }
    }

    public class HTTPResponse
    {
        readonly string content;

        internal HTTPResponse(string content)
        {
            this.content = content;
        }

        public string GetContent()
        {
            return content;
        }
    }
}
