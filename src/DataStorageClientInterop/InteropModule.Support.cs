/*
 * Holds helpers shared by the interop: a GUID conversion that reinterprets memory in place, a copy
 * of a managed string list into a native AStringList, and trace reporting for exceptions.
 */
using System;
using System.Collections;
using System.Diagnostics;

internal struct DLLAccess_DataStorageClientInteropImpl
{
}

internal static unsafe partial class InteropModule
{
    internal static Guid ToManagedGuid(GUID* nativeGuid)
    {
        // The 16 bytes are read as they lie, so the native GUID layout (uint, two ushorts, then 8
        // bytes) must match System.Guid.
        return *(Guid*)nativeGuid;
    }

    internal static void PopulateList(ArrayList managedList, AStringList* nativeList)
    {
        foreach (string item in managedList)
        {
            AppendAString(nativeList, item);
        }
    }

    internal static void ReportException(Exception ex)
    {
        Trace.TraceError(ex.ToString());
    }
}
