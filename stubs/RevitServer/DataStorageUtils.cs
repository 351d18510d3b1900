// Replaces the Revit Server client's DataStorageUtility assembly.
using System;

namespace DataStorageUtility;

public static class DataStorageUtils
{
    public static bool isWellFormedServerName(string name)
    {
        return Uri.CheckHostName(name) != UriHostNameType.Unknown;
    }
}
