using System.IO;
using System.Net;
using System.Net.Sockets;
using DataStorageClient;
using Xunit;

public unsafe class RevitServerNodeTests
{
    public RevitServerNodeTests()
    {
        // RsnIniPath is static, so this path is seen by every ServerInfo reader in the test
        // process.
        ServerInfo.RsnIniPath = Path.GetTempFileName();
        File.WriteAllText(ServerInfo.RsnIniPath, "localhost Host\n127.0.0.1 Accelerator\n");
    }

    /// <summary>
    /// Copies the list's texts into a managed array; a count of 0 gives an empty array.
    /// </summary>
    private static string[] Items(AStringList list)
    {
        var items = new string[list.count];
        for (var i = 0; i < list.count; i++)
        {
            items[i] = new string(list.items[i].chars);
        }
        return items;
    }

    [Fact]
    public void ListsRevitServerNodesAndHostNodesOfRsnIni()
    {
        var access = new DLLAccess_DataStorageClientInteropImpl();
        // All three lists start with null items and a count of 0.
        AStringList nodes = new AStringList(), hostNodes = new AStringList(), missing = new AStringList();

        Assert.True(InteropModule.PopulateRevitServerNodes(&access, &nodes));
        Assert.True(InteropModule.PopulateRevitServerHostNodes(&access, &hostNodes));
        // Names come back in line order. The unfiltered list holds both nodes, and the Host filter
        // keeps only localhost.
        Assert.Equal(new[] { "localhost", "127.0.0.1" }, Items(nodes));
        Assert.Equal(new[] { "localhost" }, Items(hostNodes));

        // Adding ".missing" names a file that does not exist, so readNodes returns false, adds
        // nothing, and the count stays 0.
        ServerInfo.RsnIniPath += ".missing";
        Assert.False(InteropModule.PopulateRevitServerNodes(&access, &missing));
        Assert.False(InteropModule.PopulateRevitServerHostNodes(&access, &missing));
        Assert.Equal(0, missing.count);
    }

    [Fact]
    public void FindsHostNodesBySameHost()
    {
        var access = new DLLAccess_DataStorageClientInteropImpl();
        var token = new SessionToken();

        Assert.True(InteropModule.IsHostNodeAString(&access, &token, TestNative.NewAString("127.0.0.1")));
        Assert.False(InteropModule.IsHostNodeAString(&access, &token, TestNative.NewAString("127.0.0.2")));
    }

    [Fact]
    public void AcceleratorIsAliveWhileItsServiceListens()
    {
        var access = new DLLAccess_DataStorageClientInteropImpl();
        var token = new SessionToken();
        var accelerator = TestNative.NewAString("127.0.0.1");
        // Port 0 lets the system pick a free port, and ServicePort is set to it so that
        // IsServiceAlive connects there.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        DataStorageLocalClient.ServicePort = ((IPEndPoint)listener.LocalEndpoint).Port;

        Assert.True(InteropModule.IsRevitServerAcceleratorAlive(&access, &token, accelerator));
        listener.Stop();
        // Once the listener stops, the connection attempt fails, and IsServiceAlive turns the
        // resulting AggregateException into false.
        Assert.False(InteropModule.IsRevitServerAcceleratorAlive(&access, &token, accelerator));
    }

    [Fact]
    public void SwitchesConnectionToFailback()
    {
        var access = new DLLAccess_DataStorageClientInteropImpl();

        // The state lives on the static NodeInfoManager.Instance, and only setConnectionToFailback
        // changes it. This check therefore needs no earlier switch in the same process.
        Assert.True(InteropModule.IsConnectionStateOnline(&access));
        InteropModule.SwitchConnectionToFailback(&access);
        Assert.False(InteropModule.IsConnectionStateOnline(&access));
    }
}
