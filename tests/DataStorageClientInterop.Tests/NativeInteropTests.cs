/*
 * Unit tests for InteropModule's conversions between the native structs and the managed model
 * records, and for its native memory and handle helpers. Each test builds native structs on the
 * stack or in native memory and fills them through pointer casts. It then calls one conversion,
 * write, copy or release routine and checks the result by value, by address or byte by byte. The
 * handle tests wrap managed objects in GCHandles and require every free or release to zero its
 * holder.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;
using Model = Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

public unsafe class NativeInteropTests
{
    [Fact]
    public void ConvertsNativeElementIds()
    {
        var guid = Guid.NewGuid();
        var invariant = new InvariantElementId { originalId = 42 };
        *(Guid*)&invariant.episodeGuid = guid;
        var partition = new PartitionGUID();
        *(Guid*)&partition = guid;

        Assert.Equal(new Model.InvariantElementId(new Model.GUIDValue(guid), new Model.OriginalElementId(42)),
            InteropModule.ToManagedInvariantElementId(&invariant));
        Assert.Equal(new Model.WorksetElementId(new Model.GUIDValue(guid)), InteropModule.ToManagedWorksetElementId(&partition));
    }

    [Fact]
    public void ConvertsTimeToUnixSeconds()
    {
        // The expected value is exactly one billion seconds after the Unix epoch, so the
        // conversion must measure from the epoch in UTC.
        Assert.Equal(1000000000L, InteropModule.ToUnixTimeSeconds(new DateTime(2001, 9, 9, 1, 46, 40, DateTimeKind.Utc)));
    }

    [Fact]
    public void WritesEpisodeAndUserIds()
    {
        var episodeId = new EpisodeId();
        var userId = new UserID();

        // Each writer must return the very pointer it was given, and the asserts compare
        // addresses.
        Assert.True(InteropModule.WriteEpisodeId(&episodeId, new Model.EpisodeId(7)) == &episodeId);
        Assert.True(InteropModule.WriteUserId(&userId, new Model.UserId(3)) == &userId);
        Assert.Equal(7, episodeId.value);
        Assert.Equal(3, userId.value);
    }

    [Fact]
    public void CreatesServerDataStorage()
    {
        var access = new DLLAccess_DataStorageClientInteropImpl();
        DataStorageInterface* storage = InteropModule.CreateServerDataStorage(&access);

        Assert.True(storage != null);
        InteropModule.ReleaseMemory(storage);
    }

    [Fact]
    public void KeepsManagedValuesBehindGCHandles()
    {
        var identity = new Model.ModelIdentity(Guid.NewGuid());
        // The identity holder starts with a handle to null. The test then expects the same
        // instance back after setting it (Assert.Same), not a copy.
        var identityHandle = new ModelIdentityHandle { value = GCHandle.ToIntPtr(GCHandle.Alloc(null)) };
        var dataFormatHandle = new DataFormatVersionHandle { value = GCHandle.ToIntPtr(GCHandle.Alloc(new Model.DataFormatVersion(2))) };
        var permissionsFormatHandle = new PermissionsFormatVersionHandle { value = GCHandle.ToIntPtr(GCHandle.Alloc(new Model.PermissionsFormatVersion(3))) };

        Assert.True(InteropModule.SetModelIdentityHandle(&identityHandle, identity) == &identityHandle);
        Assert.Same(identity, InteropModule.GetModelIdentityFromHandle(&identityHandle));
        // The model types are records, so Equal passes for a new DataFormatVersion(2) holding the
        // same number.
        Assert.Equal(new Model.DataFormatVersion(2), InteropModule.GetDataFormatVersionFromHandle(&dataFormatHandle));
        Assert.Equal(new Model.PermissionsFormatVersion(3), InteropModule.GetPermissionsFormatVersionFromHandle(&permissionsFormatHandle));

        InteropModule.FreeModelIdentityHandle(&identityHandle);
        InteropModule.FreeDataFormatVersionHandle(&dataFormatHandle);
        InteropModule.FreePermissionsFormatVersionHandle(&permissionsFormatHandle);
        // Freeing must reset each holder's value to IntPtr.Zero.
        Assert.Equal(IntPtr.Zero, identityHandle.value);
        Assert.Equal(IntPtr.Zero, dataFormatHandle.value);
        Assert.Equal(IntPtr.Zero, permissionsFormatHandle.value);
    }

    [Fact]
    public void ReleasesAndZeroesHandleHolders()
    {
        // Each holder gets an 8-byte block from AllocateMemory, so the release calls have real
        // native memory to free.
        var stream = new ServerDataFileStreamHandle { value = (IntPtr)InteropModule.AllocateMemory(8) };
        var token = new ModelSessionTokenHandle { value = (IntPtr)InteropModule.AllocateMemory(8) };
        var updates = new PermissionsUpdatesHandle { value = (IntPtr)InteropModule.AllocateMemory(8) };
        var pointer = new ModelSessionTokenPointer { value = (IntPtr)InteropModule.AllocateMemory(8) };

        InteropModule.ReleaseServerDataFileStreamHandle(&stream);
        InteropModule.ReleaseModelSessionTokenHandle(&token);
        InteropModule.ReleasePermissionsUpdatesHandle(&updates);
        InteropModule.ReleaseModelSessionTokenPointer(&pointer);

        Assert.Equal(IntPtr.Zero, stream.value);
        Assert.Equal(IntPtr.Zero, token.value);
        Assert.Equal(IntPtr.Zero, updates.value);
        Assert.Equal(IntPtr.Zero, pointer.value);
    }

    [Fact]
    public void CopiesIntoNativeMemoryAndIndexesKingSnapshots()
    {
        var source = new AString { chars = (char*)Marshal.StringToHGlobalUni("Tower.rvt") };
        var copy = new AString();
        var request = new BorrowRequest();
        var requestCopy = new BorrowRequest();
        // All 40 bytes of the request are set to 7, so a byte-for-byte copy differs from the
        // zeroed target.
        new Span<byte>(&request, 40).Fill(7);
        // Three snapshots of 44 bytes each fit this buffer, matching KingSnapshotForRS's declared
        // Size of 44.
        byte* snapshots = stackalloc byte[3 * 44];
        var block = new KingSnapshotForRSList { items = (KingSnapshotForRS*)snapshots };

        InteropModule.CopyAStringToNative(&copy, &source);
        InteropModule.CopyBorrowRequestToNative(&requestCopy, &request);

        Assert.Equal("Tower.rvt", new string(copy.chars));
        // The copy must own a new buffer, not share the source's pointer.
        Assert.True(copy.chars != source.chars);
        Assert.Equal(new Span<byte>(&request, 40).ToArray(), new Span<byte>(&requestCopy, 40).ToArray());
        // Entry 2 starts at 2 × 44 = 88 bytes past the start of the block.
        Assert.True(InteropModule.GetKingSnapshotAt(&block, 2) == snapshots + 88);
    }
}
