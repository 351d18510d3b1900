// Replaces the Revit Server client's DataStorageClient assembly: the nodes listed in RSN.ini (one a line,
// its name, then its role, Host or Accelerator), the connection state and the accelerator's service.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Autodesk.Revit.RS.Common.ClientServer.Helper.Utils;

namespace DataStorageClient;

public enum ConnectionState
{
    Online,
    Failback
}

public static class ServerInfo
{
    public static string RsnIniPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "RSN.ini");

    public static bool RevitServerNodes(out ArrayList nodes)
    {
        return readNodes(null, out nodes);
    }

    public static bool RevitServerHostNodes(out ArrayList nodes)
    {
        return readNodes("Host", out nodes);
    }

    internal static bool isNode(string role, string name)
    {
        readNodes(role, out var nodes);
        return nodes.Cast<string>().Any(node => SharedUtils.areSameHost(node, name));
    }

    private static bool readNodes(string role, out ArrayList nodes)
    {
        nodes = new ArrayList();
        if (!File.Exists(RsnIniPath))
        {
            return false;
        }
        foreach (var line in File.ReadAllLines(RsnIniPath))
        {
            var fields = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length == 2 && (role == null || string.Equals(fields[1], role, StringComparison.OrdinalIgnoreCase)))
            {
                nodes.Add(fields[0]);
            }
        }
        return true;
    }
}

public static class DataStorageDataClient
{
    public static bool IsHostNode(string name)
    {
        return ServerInfo.isNode("Host", name);
    }

    public static bool MultipleRevitApplicationsAreOpen()
    {
        return Process.GetProcessesByName("Revit").Length > 1;
    }
}

public static class DataStorageLocalClient
{
    public static int ServicePort { get; set; } = 80;

    public static bool IsAcceleratorNode(string name)
    {
        return ServerInfo.isNode("Accelerator", name);
    }

    public static bool IsServiceAlive(string name)
    {
        using (var client = new TcpClient())
        {
            try
            {
                return client.ConnectAsync(name, ServicePort).Wait(TimeSpan.FromSeconds(2));
            }
            catch (AggregateException)
            {
                return false;
            }
        }
    }
}

public class NodeInfoManager
{
    public static NodeInfoManager Instance { get; } = new NodeInfoManager();

    public ConnectionState ConnectionState { get; private set; } = ConnectionState.Online;

    public void setConnectionToFailback()
    {
        ConnectionState = ConnectionState.Failback;
    }
}
