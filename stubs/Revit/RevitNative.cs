// Stand-in for Revit's native side (Revit is a CAD system and is not rebuilt): the native types that
// InteropModule is handed pointers to, in a plain layout, and the native calls it makes.
using System;
using System.Runtime.InteropServices;

internal struct GUID
{
    internal uint Data1;
    internal ushort Data2;
    internal ushort Data3;
    internal unsafe fixed byte Data4[8];
}

internal struct GUIDValue
{
    internal GUID guid;
}

internal struct EpisodeGuid
{
    internal GUIDValue value;
}

internal struct InvariantElementId
{
    internal EpisodeGuid episodeGuid;
    internal int originalId;
}

internal struct PartitionGUID
{
    internal GUIDValue value;
}

internal struct EpisodeId
{
    internal int value;
}

internal struct UserID
{
    internal short value;
}

internal unsafe struct AString
{
    internal char* chars;
}

internal unsafe struct AStringList
{
    internal AString* items;
    internal int count;
}

internal unsafe struct KingSnapshotForRSList
{
    internal KingSnapshotForRS* items;
}

[StructLayout(LayoutKind.Sequential, Size = 44)]
internal struct KingSnapshotForRS
{
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct BorrowRequest
{
}

[StructLayout(LayoutKind.Sequential, Size = 96)]
internal struct ServerDataStorage
{
}

internal struct BlockTimerCondition
{
    internal char condition;
}

internal struct ServerDataFileStreamHandle
{
    internal IntPtr value;
}

internal struct BufferHandle
{
    internal IntPtr value;
}

internal struct StdStringBuffer
{
    internal IntPtr value;
}

internal struct ModelSessionTokenHandle
{
    internal IntPtr value;
}

internal struct ModelSessionTokenPointer
{
    internal IntPtr value;
}

internal struct ModelIdentityHandle
{
    internal IntPtr value;
}

internal struct DataFormatVersionHandle
{
    internal IntPtr value;
}

internal struct PermissionsFormatVersionHandle
{
    internal IntPtr value;
}

internal struct PermissionsUpdatesHandle
{
    internal IntPtr value;
}

internal static class TreeNodeAllocator
{
    internal struct NodeInfo
    {
    }
}

internal struct LatestServerStreamNonelementVersionHelper
{
}

internal struct NonelementVersionHelper
{
}

internal struct VersionNumber
{
}

internal struct VersionInterval
{
}

internal struct DataKey
{
}

internal struct DataIdentifier
{
}

internal struct CObject
{
}

internal struct CDumpContext
{
}

internal struct CArchive
{
}

internal struct ServerDataFileStream
{
}

internal struct ServerDataReadSequence
{
}

internal struct ServerDataWriteSequence
{
}

internal struct TreeNodeInfoHandle
{
}

internal struct DataStorageInterface
{
}

internal struct SessionToken
{
}

internal struct DataLockResult
{
}

internal struct Username
{
}

internal struct ModelSessionToken
{
}

internal struct PermissionsUpdates
{
}

internal static unsafe partial class InteropModule
{
    internal static int GetOriginalElementIdValue(InvariantElementId* id)
    {
        return id->originalId;
    }

    internal static EpisodeGuid* GetEpisodeGuid(InvariantElementId* id)
    {
        return &id->episodeGuid;
    }

    internal static GUIDValue* GetEpisodeGuidValue(EpisodeGuid* episodeGuid)
    {
        return &episodeGuid->value;
    }

    internal static GUIDValue* GetPartitionGuidValue(PartitionGUID* partitionGuid)
    {
        return &partitionGuid->value;
    }

    internal static GUID* GetNativeGuid(GUIDValue* value)
    {
        return &value->guid;
    }

    internal static char* GetAStringChars(AString* value)
    {
        return value->chars;
    }

    internal static void ConstructEpisodeId(EpisodeId* target, int value)
    {
        target->value = value;
    }

    internal static void ConstructUserId(UserID* target, short value)
    {
        target->value = value;
    }

    internal static ServerDataStorage* ConstructServerDataStorage(ServerDataStorage* storage)
    {
        *storage = default;
        return storage;
    }

    internal static void CopyConstructAString(AString* target, AString* source)
    {
        target->chars = (char*)Marshal.StringToHGlobalUni(new string(source->chars));
    }

    internal static void CopyConstructBorrowRequest(BorrowRequest* target, BorrowRequest* source)
    {
        *target = *source;
    }

    internal static void AppendAString(AStringList* list, string value)
    {
        list->items = (AString*)Marshal.ReAllocHGlobal((IntPtr)list->items, (IntPtr)((list->count + 1) * sizeof(AString)));
        list->items[list->count++].chars = (char*)Marshal.StringToHGlobalUni(value);
    }

    internal static void* NativeNew(ulong size)
    {
        return (void*)Marshal.AllocHGlobal((IntPtr)(long)size);
    }

    internal static void NativeDelete(void* memory)
    {
        Marshal.FreeHGlobal((IntPtr)memory);
    }

    internal static void* PlacementNew(ulong size, void* place)
    {
        return place;
    }

    internal static void FreeNativePlacement(void* memory, void* place)
    {
    }

    internal static void ReleaseNativeObject(void* memory, uint count)
    {
        Marshal.FreeHGlobal((IntPtr)memory);
    }

    internal static void FreeNativeBlock(void* memory)
    {
        Marshal.FreeHGlobal((IntPtr)memory);
    }

    internal static void DestroyNonelementVersionHelper(NonelementVersionHelper* helper)
    {
    }

    internal static void DestroyServerDataFileStream(ServerDataFileStream* stream)
    {
    }

    internal static void DestroyBufferObject(ulong buffer)
    {
    }

    internal static void DestroyTreeNodeInfo(TreeNodeAllocator.NodeInfo* info)
    {
    }

    internal static void DestroyUsername(Username* username)
    {
    }

    internal static void DestroyModelSessionToken(ModelSessionToken* token)
    {
    }

    internal static void DestroyPermissionsUpdates(PermissionsUpdates* updates)
    {
    }

    internal static void DestroyDataIdentifier(DataIdentifier* id)
    {
    }
}
