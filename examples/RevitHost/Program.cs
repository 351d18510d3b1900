// Plays Revit's part: creates the interop's DLLAccess object and makes, through it, the calls that take it.
using System;

internal static unsafe class Program
{
    private static void Main(string[] args)
    {
        // The access struct has no fields, and each InteropModule call below takes only its
        // address.
        var access = new DLLAccess_DataStorageClientInteropImpl();
        DataStorageInterface* storage = InteropModule.CreateServerDataStorage(&access);
        Console.WriteLine($"Server data storage created: {storage != null}");
        // NativeDelete frees the storage with Marshal.FreeHGlobal, so the pointer must not be used
        // after this line.
        InteropModule.NativeDelete(storage);

        // Both lists start with null items and a count of 0, and Join turns such a list into an
        // empty string.
        var nodes = new AStringList();
        var hostNodes = new AStringList();
        Console.WriteLine($"Revit Server nodes: {InteropModule.PopulateRevitServerNodes(&access, &nodes)}, {Join(&nodes)}");
        Console.WriteLine($"Host nodes: {InteropModule.PopulateRevitServerHostNodes(&access, &hostNodes)}, {Join(&hostNodes)}");

        var token = new SessionToken();
        foreach (var name in args)
        {
            // fixed pins the managed string, so the AString can point at its characters until the
            // block ends; the AString does not own that buffer.
            fixed (char* chars = name)
            {
                var server = new AString { chars = chars };
                Console.WriteLine($"{name}: well formed {InteropModule.IsWellFormedServerNameAString(&access, &server)}"
                    + $", host node {InteropModule.IsHostNodeAString(&access, &token, &server)}"
                    + $", same host as the first node {nodes.count > 0 && InteropModule.AreSameHostNodes(&access, nodes.items, &server)}"
                    + $", accelerator alive {InteropModule.IsRevitServerAcceleratorAlive(&access, &token, &server)}");
            }
        }

        Console.WriteLine($"Connection online: {InteropModule.IsConnectionStateOnline(&access)}");
        InteropModule.SwitchConnectionToFailback(&access);
        Console.WriteLine($"Connection online after failback: {InteropModule.IsConnectionStateOnline(&access)}");
        Console.WriteLine($"Several Revit applications open: {InteropModule.IsMultipleRevitApplicationsOpen(&access)}");
    }

    private static string Join(AStringList* list)
    {
        var names = new string[list->count];
        for (var i = 0; i < list->count; i++)
        {
            names[i] = new string(list->items[i].chars);
        }
        return string.Join(" ", names);
    }
}
