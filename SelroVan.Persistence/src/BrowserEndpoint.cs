/*
 * Turns an absolute http or https page URL into a host, port and secure flag, or returns null when
 * the URL is empty, not absolute, or uses another scheme.
 */
using System;

namespace SelroVan.Persistence;

public readonly struct BrowserEndpoint
{
    public readonly string Host;
    public readonly ushort Port;
    public readonly bool Secure;

    public BrowserEndpoint(string host, ushort port, bool secure)
    {
        Host = host;
        Port = port;
        Secure = secure;
    }

    public static BrowserEndpoint? From(string pageUrl, ushort? webPortOverride, ushort plainWebPort)
    {
        if (string.IsNullOrEmpty(pageUrl)) return null;

        if (!Uri.TryCreate(pageUrl, UriKind.Absolute, out var uri)) return null;

        bool secure = string.Equals(uri.Scheme, "https", StringComparison.OrdinalIgnoreCase);
        bool plain = string.Equals(uri.Scheme, "http", StringComparison.OrdinalIgnoreCase);
        if (!secure && !plain) return null;

        ushort port = webPortOverride
                      ?? (secure ? (ushort)(uri.IsDefaultPort ? 443 : uri.Port) : plainWebPort);

        return new BrowserEndpoint(uri.Host, port, secure);
    }
}
