/*
 * Tests the name checks: whether server names are well formed, whether two names are the same
 * host, and whether several Revit processes are running. The process test copies /bin/sleep to a
 * file named Revit in a new temporary folder and needs that file to exist. It starts that copy
 * once and then a second time, so the count of Revit processes goes from one to two.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

public unsafe class ServerNameTests
{
    /// <summary>
    /// The dotted name passes as a DNS name, while the space and the exclamation mark make
    /// Uri.CheckHostName return Unknown for "bad name!".
    /// </summary>
    [Theory]
    [InlineData("revit-server.example", true)]
    [InlineData("bad name!", false)]
    public void ChecksServerNames(string name, bool wellFormed)
    {
        var access = new DLLAccess_DataStorageClientInteropImpl();

        Assert.Equal(wellFormed, InteropModule.IsWellFormedServerNameAString(&access, TestNative.NewAString(name)));
    }

    [Theory]
    [InlineData("localhost", "127.0.0.1", true)]
    [InlineData("127.0.0.1", "127.0.0.2", false)]
    public void ComparesHosts(string first, string second, bool sameHost)
    {
        var access = new DLLAccess_DataStorageClientInteropImpl();

        Assert.Equal(sameHost, InteropModule.AreSameHostNodes(&access, TestNative.NewAString(first), TestNative.NewAString(second)));
    }

    [Fact]
    public void SeesSeveralRevitApplicationsOpen()
    {
        var access = new DLLAccess_DataStorageClientInteropImpl();
        // The process name comes from the file name, so this copy is found by
        // GetProcessesByName("Revit").
        var revit = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Revit");
        File.Copy("/bin/sleep", revit);
        // The argument 30 keeps each process alive for 30 seconds, long enough for the checks;
        // both are killed at the end.
        using var first = Process.Start(revit, "30");
        try
        {
            // With one copy running, the count is 1, which is not more than 1. This expects no
            // other Revit process to be running.
            Assert.False(InteropModule.IsMultipleRevitApplicationsOpen(&access));
            using var second = Process.Start(revit, "30");
            Assert.True(InteropModule.IsMultipleRevitApplicationsOpen(&access));
            second.Kill();
        }
        finally
        {
            first.Kill();
        }
    }
}
