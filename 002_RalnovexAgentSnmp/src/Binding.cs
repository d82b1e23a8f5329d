using System;
using System.ComponentModel;
using System.Globalization;
using System.Net;

namespace Ralnovex.Agent.Snmp;
/// <summary>
/// Represents an endpoint combined with security which can be bound to.
/// </summary>
[Serializable]
public sealed class Binding
{
    /// <summary>
    /// Minimum version value.
    /// </summary>
    public const int MinVersion = 1;
    /// <summary>
    /// Maximum version value.
    /// </summary>
    public const int MaxVersion = 3;

    /// <summary>
    /// Initializes a new instance of the <see cref="Binding" /> class.
    /// </summary>
    /// <param name="binding">The binding.</param>
    /// <param name="endpoint">The endpoint.</param>
    /// <exception cref="ArgumentNullException">
    /// 	<paramref name="binding" /> is <see langword="null" />.
    /// or
    /// 	<paramref name="endpoint" /> is null.
    /// </exception>
    public Binding(Binding binding, IPEndPoint endpoint)
    {
        // Copies settings from an existing binding onto a different endpoint. The proxy redirect
        // data is not copied and stays null.
        if (binding is null)
            throw new ArgumentNullException(nameof(binding));
        
        if (endpoint is null)
            throw new ArgumentNullException(nameof(endpoint));
        
        Version = binding.Version;
        EndPoint = endpoint;
        Security = binding.Security;
        AccessMode = binding.AccessMode;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Binding" /> class.
    /// </summary>
    /// <param name="version"> </param>
    /// <param name="endPoint">The end point.</param>
    /// <param name="security">The security.</param>
    /// <param name="accessMode"> </param>
    /// <exception cref="ArgumentNullException">
    /// 	<paramref name="endPoint" /> is null.
    /// or
    /// 	<paramref name="security" /> is null.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// 	<paramref name="version" /> is out of range, See <see cref="MinVersion" /> <see cref="MinVersion" />.
    /// or
    /// The value of community, as a byte array, must be less than or equal to 64 octets.
    /// </exception>
    public Binding(int version, IPEndPoint endPoint, Security security, AccessMode accessMode)
        : this(version, endPoint, security, accessMode, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Binding"/> class.
    /// </summary>
    /// <param name="version"></param>
    /// <param name="endPoint"></param>
    /// <param name="security"></param>
    /// <param name="accessMode"></param>
    /// <param name="snmpProxyRedirect"></param>
    public Binding(int version, IPEndPoint endPoint, Security security, AccessMode accessMode,
        SnmpProxyRedirect? snmpProxyRedirect)
    {
        if (endPoint is null)
            throw new ArgumentNullException(nameof(endPoint));
        
        if (security is null)
            throw new ArgumentNullException(nameof(security));

        // For versions 1 and 2 the credential user name is treated as the community string. It is
        // limited to 64 characters. This check runs before the version range check.
        if (version is 1 or 2 && security.Credential.UserName.Length > 64)
            throw new ArgumentOutOfRangeException(nameof(security),
                @"The community string must be less than or equal to 64 characters.");

        // Only versions 1, 2 and 3 are valid.
        if (version < MinVersion || version > MaxVersion)
            throw new ArgumentOutOfRangeException(nameof(version), version,
                $"'{nameof(version)}' must be {MinVersion}, {2} or {MaxVersion}.");

        // Only values from ReadOnly through ReadWrite are accepted. None gets its own message; any
        // other undefined value gets the standard enum error.
        AccessMode = accessMode is >= AccessMode.ReadOnly and <= AccessMode.ReadWrite
            ? accessMode
            : throw (accessMode is AccessMode.None
                ? new InvalidEnumArgumentException("accessMode.None cannot be specified as the access mode.")
                : new InvalidEnumArgumentException(nameof(accessMode), (int)accessMode, typeof(AccessMode)));

        Version = version;
        EndPoint = endPoint;
        Security = security;
        // May be null, in which case no redirect data accompanies the request.
        SnmpProxyRedirectData = snmpProxyRedirect;
    }

    /// <summary>
    /// Gets the access mode.
    /// </summary>
    /// <value>The access mode.</value>
    public AccessMode AccessMode { get; private set; }

    /// <summary>
    /// Gets the end point.
    /// </summary>
    /// <value>The end point.</value>
    public IPEndPoint EndPoint { get; private set; }

    /// <summary>
    /// Gets the security.
    /// </summary>
    /// <value>The security.</value>
    public Security Security { get; private set; }

    /// <summary>
    /// Gets the version.
    /// </summary>
    /// <value>The version.</value>
    public int Version { get; private set; }
    
    /// <summary>
    /// Proxy Redirect data which can be sent with this request, allowing
    /// data injection from prior tasks
    /// </summary>
    public SnmpProxyRedirect? SnmpProxyRedirectData {get; private set;} =  null;
    
    /// <summary>
    /// Returns a <see cref="string" /> that represents this instance.
    /// </summary>
    /// <returns>A <see cref="string" /> that represents this instance.</returns>
    public override string ToString()
    {
        // Shows the endpoint, version and security protocols. The credential itself is not
        // included.
        return string.Format(CultureInfo.InvariantCulture,
            "{0} v{1} (Auth: {2} Priv: {3})",
            EndPoint,
            Version,
            Security.SecurityOptions.AuthenticationProtocol,
            Security.SecurityOptions.PrivacyProtocol);
    }
}
