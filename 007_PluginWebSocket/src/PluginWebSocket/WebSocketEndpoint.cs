using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Internals.Functions;

namespace PluginWebSocket
{
    /// <summary>
    /// A value representing the WebSocket endpoint.
    /// </summary>
    public struct WebSocketEndpoint : IEquatable<WebSocketEndpoint>
    {
        #region Identifiers

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const String IdentifierWebSocketProtocol = "ws";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const String IdentifierWebSocketSecureProtocol = "wss";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const String EndpointSeparatorProtocolIp = "://";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const Char EndpointSeparatorIpPort = ':';

        #endregion

        #region Properties

        /// <summary>
        /// Gets the WebSocket protocol(s) being utilized.
        /// </summary>
        public WebSocketProtocol Protocol { get; }

        /// <summary>
        /// Gets the <see cref="IPAddress"/> indicating the endpoint to listen upon.
        /// </summary>
        public IPAddress Address { get; }

        /// <summary>
        /// Gets the value indicating the port to listen upon.
        /// </summary>
        public UInt16 Port { get; }

        /// <summary>
        /// Returns a value indicating the URI scheme.
        /// </summary>        
        public String Scheme
        {
            get
            {
                // Only these two exact protocol values map to a scheme. Any other value throws,
                // and ToString throws along with it.
                switch (Protocol)
                {
                    case WebSocketProtocol.WebSocket:
                        return IdentifierWebSocketProtocol;

                    case WebSocketProtocol.WebSocketSecure:
                        return IdentifierWebSocketSecureProtocol;

                    default:
                        throw new InvalidOperationException("Unknown WebSocket protocol.");
                }
            }
        }

        #endregion

        #region Construction/Destruction

        /// <summary>
        /// Initializes a new instance of the Endpoint object.
        /// </summary>
        /// <param name="protocol">A value indicating the WebSocket protocol to utilize.</param>
        /// <param name="address">A value indicting the endpoint to listen upon.</param>        
        /// <param name="port">A value indicating the port to listen upon.</param>
        public WebSocketEndpoint(WebSocketProtocol protocol, IPAddress address, UInt16 port)
        {
            // Protocol and port are stored without checks; only the address is validated. A
            // default(WebSocketEndpoint) skips every constructor and carries a null Address, which
            // == handles.
            Protocol = protocol;
            Address = address ?? throw new ArgumentNullException(nameof(address));
            Port = port;
        }

        /// <summary>
        /// Initializes a new instance of the Endpoint object.
        /// </summary>
        /// <param name="protocol">A value indicating the WebSocket protocol to utilize.</param>
        /// <param name="address">A value indicting the endpoint to listen upon.</param>        
        /// <param name="port">A value indicating the port to listen upon.</param>
        public WebSocketEndpoint(WebSocketProtocol protocol, String address, UInt16 port)
            : this(protocol, IPAddress.Parse(address), port)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Endpoint object.
        /// </summary>
        /// <param name="protocol">A value indicating the WebSocket protocol to utilize.</param>
        /// <param name="hostNameOrAddress">A value indicting the endpoint to listen upon.</param>
        /// <param name="addressFamily">A value that represents the address family.</param>        
        /// <param name="port">A value indicating the port to listen upon.</param>
        public WebSocketEndpoint(WebSocketProtocol protocol, String hostNameOrAddress, AddressFamily addressFamily, UInt16 port)
            : this(protocol, ResolveAddress(hostNameOrAddress, new AddressFamily[] { addressFamily }), port)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Endpoint object.
        /// </summary>
        /// <param name="protocol">A value indicating the WebSocket protocol to utilize.</param>
        /// <param name="hostNameOrAddress">A value indicting the endpoint to listen upon.</param>
        /// <param name="addressFamilies">A list of address families to filter by.</param>
        /// <param name="port">A value indicating the port to listen upon.</param>
        public WebSocketEndpoint(WebSocketProtocol protocol, String hostNameOrAddress, IEnumerable<AddressFamily> addressFamilies, UInt16 port)
            : this(protocol, ResolveAddress(hostNameOrAddress, addressFamilies), port)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Endpoint object.
        /// </summary>
        /// <param name="protocol">The value indicating the WebSocket protocol to utilize.</param>
        /// <param name="endpoint">A value that represents the network endpoint as an Internet Protocol (IP) address and a port number.</param>
        public WebSocketEndpoint(WebSocketProtocol protocol, IPEndPoint endpoint)
            : this(protocol, GetAddress(endpoint), Convert.ToUInt16(GetPort(endpoint)))
        {
        }        

        /// <summary>
        /// Initializes a new instance of the Endpoint object.
        /// </summary>
        /// <param name="uri">The endpoint <see cref="Uri"/>.</param>        
        public WebSocketEndpoint(Uri uri)
        {
            ArgumentNullException.ThrowIfNull(uri, nameof(uri));
            switch (uri.Scheme)
            {
                case IdentifierWebSocketProtocol:
                    Protocol = WebSocketProtocol.WebSocket;
                    break;

                    case IdentifierWebSocketSecureProtocol:
                    Protocol = WebSocketProtocol.WebSocketSecure;
                    break;

                default:
                    throw new ArgumentException($"The specified URI does not identify a WebSocket protocol: {uri}", nameof(uri));
            }

            // The host must be an IP literal; a host name throws FormatException here instead of
            // being resolved. The constructors taking hostNameOrAddress do resolve names.
            Address = IPAddress.Parse(uri.Host);
            // Uri reports -1 when it knows no port for the scheme, and Convert.ToUInt16 then
            // throws OverflowException.
            Port = Convert.ToUInt16(uri.Port);
        }

        /// <summary>
        /// Initializes a new instance of the Endpoint object.
        /// </summary>
        /// <param name="endpoint">A value representing the endpoint.</param>        
        public WebSocketEndpoint(String endpoint)
            : this(new Uri(endpoint))
        {
        }

        #endregion

        #region Operators

        /// <summary>
        /// Determines whether two endpoints are equal.
        /// </summary>
        /// <param name="current">The first <see cref="WebSocketEndpoint"/> value.</param>
        /// <param name="other">The second <see cref="WebSocketEndpoint"/> value.</param>
        /// <returns><c>true</c> if they are equal; otherwise, <c>false</c>.</returns>
        public static Boolean operator ==(WebSocketEndpoint current, WebSocketEndpoint other)
        {
            // Protocol and port are compared first. Addresses are compared with IPAddress.Equals,
            // so two null addresses, as in default values, are equal, and a null address never
            // equals a set one.
            if (current.Protocol != other.Protocol || current.Port != other.Port)
            {
                return false;
            }

            var address = current.Address;
            var otherAddress = other.Address;
            if (address is null)
            {
                return otherAddress is null;
            }

            return otherAddress is not null && address.Equals(otherAddress);
        }

        /// <summary>
        /// Determines whether two endpoints are not equal.
        /// </summary>
        /// <param name="current">The first <see cref="WebSocketEndpoint"/> value.</param>
        /// <param name="other">The second <see cref="WebSocketEndpoint"/> value.</param>
        /// <returns><c>true</c> if they are not equal; otherwise, <c>false</c>.</returns>
        public static Boolean operator !=(WebSocketEndpoint current, WebSocketEndpoint other)
            => !(current == other);

        #endregion

        #region Private

        /// <summary>
        /// Returns the first unicast address whose family is in addressFamilies, or the first of
        /// any family when the list is null. An empty list matches nothing. An interface that
        /// reports no gateway yields null before its addresses are looked at.
        /// </summary>
        private static IPAddress GetLocalAddressCore(IPInterfaceProperties properties, IEnumerable<AddressFamily> addressFamilies)
        {
            var gatewayAddresses = properties?.GatewayAddresses;
            if (gatewayAddresses is null || gatewayAddresses.Count <= 0)
            {
                return null;
            }

            foreach (var unicastAddress in properties.UnicastAddresses)
            {
                var address = unicastAddress.Address;
                if (addressFamilies is null)
                {
                    return address;
                }

                var family = address.AddressFamily;
                foreach (var addressFamily in addressFamilies)
                {
                    if (family == addressFamily)
                    {
                        return address;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// These null checks run inside a constructor initializer, before any constructor body
        /// could check.
        /// </summary>
        private static IPAddress GetAddress(IPEndPoint endpoint)
        {
            ArgumentNullException.ThrowIfNull(endpoint, nameof(endpoint));
            return endpoint.Address;
        }

        /// <summary>
        /// IPEndPoint.Port is always within 0 to 65535, so the caller's Convert.ToUInt16 cannot
        /// overflow.
        /// </summary>
        private static Int32 GetPort(IPEndPoint endpoint)
        {
            ArgumentNullException.ThrowIfNull(endpoint, nameof(endpoint));
            return endpoint.Port;
        }

        #endregion

        #region Public

        /// <summary>
        /// Get the local <see cref="IPAddress"/>.
        /// </summary>
        /// <param name="networkInterfaceTypes">A list of network interface types to filter by.</param>
        /// <param name="addressFamilies">A list of address families to filter by.</param>
        /// <returns>The local <see cref="IPAddress"/>.</returns>
        public static IPAddress GetLocalAddress(IEnumerable<NetworkInterfaceType> networkInterfaceTypes, IEnumerable<AddressFamily> addressFamilies)
        {
            // Interfaces are tried in the order the system lists them, and the first acceptable
            // address wins. A null type list accepts every interface; a type listed twice only
            // repeats the same check.
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                var properties = networkInterface.GetIPProperties();
                if (networkInterfaceTypes is null)
                {
                    var address = GetLocalAddressCore(properties, addressFamilies);
                    if (address is not null)
                    {
                        return address;
                    }
                }
                else
                {
                    var interfaceType = networkInterface.NetworkInterfaceType;
                    foreach (var networkInterfaceType in networkInterfaceTypes)
                    {
                        if (interfaceType == networkInterfaceType)
                        {
                            var address = GetLocalAddressCore(properties, addressFamilies);
                            if (address is not null)
                            {
                                return address;
                            }
                        }
                    }
                }
            }

            // Finding no matching interface and address throws SocketException with
            // AddressNotAvailable; this method never returns null.
            throw new SocketException(Convert.ToInt32(SocketError.AddressNotAvailable));
        }

        /// <summary>
        /// Get the local <see cref="IPAddress"/>.
        /// </summary>
        /// <param name="networkInterfaceTypes">A list of network interface types to filter by.</param>
        /// <returns>The local <see cref="IPAddress"/>.</returns>
        public static IPAddress GetLocalAddress(IEnumerable<NetworkInterfaceType> networkInterfaceTypes)
            => GetLocalAddress(networkInterfaceTypes,
                               new AddressFamily[]
                               {
                                   AddressFamily.InterNetwork
                               });

        /// <summary>
        /// Get the local <see cref="IPAddress"/>.
        /// </summary>
        /// <param name="addressFamilies">A list of address families to filter by.</param>
        /// <returns>The local <see cref="IPAddress"/>.</returns>
        public static IPAddress GetLocalAddress(IEnumerable<AddressFamily> addressFamilies)
            => GetLocalAddress(new NetworkInterfaceType[]
                               {
                                   NetworkInterfaceType.Ethernet,
                                   NetworkInterfaceType.Wireless80211
                               },
                               addressFamilies);

        /// <summary>
        /// Get the local <see cref="IPAddress"/>.
        /// </summary>        
        /// <returns>The local <see cref="IPAddress"/>.</returns>
        public static IPAddress GetLocalAddress()
            => GetLocalAddress(new NetworkInterfaceType[]
                               {
                                   NetworkInterfaceType.Ethernet,
                                   NetworkInterfaceType.Wireless80211
                               },
                               new AddressFamily[]
                               {
                                   AddressFamily.InterNetwork
                               });

        /// <summary>
        /// Resolves a host name or IP address.
        /// </summary>
        /// <param name="hostNameOrAddress">The host name or IP address to resolve.</param>
        /// <param name="addressFamilies">The collection of addresses that identify the host.</param>
        /// <returns>The IP address to which <paramref name="hostNameOrAddress"/> resolved.</returns>
        public static IPAddress ResolveAddress(String hostNameOrAddress, IEnumerable<AddressFamily> addressFamilies)
        {
            // Lookup failures from Dns.GetHostEntry propagate. The first entry in AddressList
            // order whose family is listed wins; with a null list the first entry is returned
            // whatever its family.
            var hostInformation = Dns.GetHostEntry(hostNameOrAddress);
            foreach (var address in hostInformation.AddressList)
            {
                if (addressFamilies is null)
                {
                    return address;
                }

                var family = address.AddressFamily;
                foreach (var addressFamily in addressFamilies)
                {
                    if (family == addressFamily)
                    {
                        return address;
                    }
                }
            }

            // Also reached when the list is empty, or when the host has no address in the listed
            // families, such as an IPv6-only host under the IPv4 default.
            throw new SocketException(Convert.ToInt32(SocketError.AddressFamilyNotSupported));
        }

        /// <summary>
        /// Resolves a host name or IP address.
        /// </summary>
        /// <param name="hostNameOrAddress">The host name or IP address to resolve.</param>
        /// <returns>The IP address to which <paramref name="hostNameOrAddress"/> resolved.</returns>
        public static IPAddress ResolveAddress(String hostNameOrAddress)
            => ResolveAddress(hostNameOrAddress,
                              new AddressFamily[]
                              {
                                  AddressFamily.InterNetwork
                              });

        /// <summary>
        /// Returns a value representing the endpoint from the specified <see cref="String"/>.
        /// </summary>
        /// <param name="endpoint">The value to parse.</param>        
        /// <returns>The <see cref="WebSocketEndpoint"/> value.</returns>
        public static WebSocketEndpoint Parse(String endpoint)
            => new(endpoint);

        /// <summary>
        /// Returns a value representing the endpoint from the specified <see cref="String"/>.
        /// </summary>
        /// <param name="endpointString">A <see cref="String"/> value that represents the endpoint to parse.</param>
        /// <param name="endpoint">When this method returns, contains a <see cref="WebSocketEndpoint"/> value equivalent to the endpoint
        /// contained in <paramref name="endpointString"/> if the conversion succeeded, or zero if the conversion failed. The conversion fails if the
        /// <paramref name="endpointString"/> parameter is <c>null</c> or <see cref="String.Empty"/>, or is not of the correct format.</param>
        /// <returns><c>true</c> if <paramref name="endpointString"/> represents a valid endpoint; otherwise, <c>false</c>.</returns>
        public static Boolean TryParse(String endpointString, out WebSocketEndpoint endpoint)
        {
            // Any exception while parsing becomes false, including null or empty input and bad
            // schemes, hosts or ports. On failure, endpoint is default and its Address is null.
            try
            {
                endpoint = Parse(endpointString);
                return true;
            }
            catch
            {
                endpoint = default;
                return false;
            }
        }

        #endregion

        #region Overrides: IEquatable<WebSocketEndpoint>

        /// <summary>
        /// Determines whether another object equals the current one.
        /// </summary>
        /// <param name="other">The <see cref="WebSocketEndpoint"/> to compare.</param>
        /// <returns><c>true</c> if they are equal; otherwise, <c>false</c>.</returns>
        public Boolean Equals(WebSocketEndpoint other)
            => this == other;

        #endregion

        #region Overrides

        /// <inheritdoc/>
        public override Boolean Equals(Object obj)
            => obj is WebSocketEndpoint other && Equals(other);

        /// <inheritdoc/>
        public override Int32 GetHashCode()
            => HashCodeHelper.Default.GenerateShallow(Protocol,
                                                      Address,
                                                      Port);

        /// <inheritdoc/>
        public override String ToString()
            => $"{Scheme}{EndpointSeparatorProtocolIp}{(Address.AddressFamily == AddressFamily.InterNetworkV6 ? $"[{Address}]" : Address)}{EndpointSeparatorIpPort}{Port}";

        #endregion
    }
}
