// Replaces the Revit Server client's host helper (Autodesk.Revit.RS.Common.ClientServer.Helper.Utils).
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Autodesk.Revit.RS.Common.ClientServer.Helper.Utils;

public static class SharedUtils
{
    public static bool areSameHost(string first, string second)
    {
        if (string.Equals(first, second, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }
        if (string.IsNullOrEmpty(first) || string.IsNullOrEmpty(second))
        {
            return false;
        }
        try
        {
            return Dns.GetHostAddresses(first).Intersect(Dns.GetHostAddresses(second)).Any();
        }
        catch (SocketException)
        {
            return false;
        }
    }
}
