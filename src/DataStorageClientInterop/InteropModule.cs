/*
 * Converts between native data-storage structures reached through raw pointers and the managed
 * model types, and exposes managed server, connection and permission-file services to native
 * callers. Native handles hold either a native object pointer or a GCHandle to a managed object in
 * their first 8 bytes. Release helpers destroy or free what that slot points to and, in most
 * cases, zero it afterwards. File helpers open a permission source, read or write one payload, and
 * always close the source in a finally block. Managed calls that could throw are wrapped so that
 * the exception is reported and a false result goes back to the native side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.Revit.RS.Common.ClientServer.Helper.Utils;
using Autodesk.Revit.RS.Common.ClientServer.PermissionSource;
using Autodesk.Revit.RS.Common.ClientServer.PermissionSource.FileSource;
using Model = Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

internal static unsafe partial class InteropModule
{
    /// <summary>
    /// Builds the managed id from two parts of the native id: its original element id value, and
    /// the GUID inside its episode GUID.
    /// </summary>
    internal static Model.InvariantElementId ToManagedInvariantElementId(InvariantElementId* nativeInvElemId)
    {
        var originalId = new Model.OriginalElementId(GetOriginalElementIdValue(nativeInvElemId));
        // The GUID goes through several steps: episode GUID wrapper, then its value, then the
        // native GUID, then the managed Guid.
        Guid guid = ToManagedGuid(GetNativeGuid(GetEpisodeGuidValue(GetEpisodeGuid(nativeInvElemId))));
        var guidValue = new Model.GUIDValue(guid);
        return new Model.InvariantElementId(guidValue, originalId);
    }

    /// <summary>
    /// A workset id carries only the partition GUID, converted the same way as the episode GUID
    /// above.
    /// </summary>
    internal static Model.WorksetElementId ToManagedWorksetElementId(PartitionGUID* nativePartitionGUID)
    {
        Guid guid = ToManagedGuid(GetNativeGuid(GetPartitionGuidValue(nativePartitionGUID)));
        var guidValue = new Model.GUIDValue(guid);
        return new Model.WorksetElementId(guidValue);
    }

    /// <summary>
    /// Counts whole seconds since the Unix epoch by dividing elapsed ticks by ticks per second,
    /// which drops any fraction. For example, 90.7 seconds after the epoch is 907,000,000 ticks,
    /// and integer division by 10,000,000 gives 90.
    /// </summary>
    internal static long ToUnixTimeSeconds(DateTime managedDateTime)
    {
        TimeSpan elapsed = managedDateTime.Subtract(DateTime.UnixEpoch);
        return (long)((ulong)elapsed.Ticks / TimeSpan.TicksPerSecond);
    }

    /// <summary>
    /// Constructs the native episode id in caller-provided memory from the managed integer value,
    /// and returns the same pointer so the call can be nested.
    /// </summary>
    internal static EpisodeId* WriteEpisodeId(EpisodeId* target, Model.EpisodeId managedEpisodeId)
    {
        ConstructEpisodeId(target, managedEpisodeId.asInteger());
        return target;
    }

    /// <summary>
    /// Same pattern as WriteEpisodeId, using the managed user id's short value.
    /// </summary>
    internal static UserID* WriteUserId(UserID* target, Model.UserId managedUserId)
    {
        ConstructUserId(target, managedUserId.asShort());
        return target;
    }

    internal static void DisposeLatestServerStream(LatestServerStreamNonelementVersionHelper* helper)
    {
        DestroyNonelementVersionHelper((NonelementVersionHelper*)helper);
    }

    internal static void SetLatestServerStreamVersion(LatestServerStreamNonelementVersionHelper* helper, VersionNumber* version)
    {
    }

    internal static void SetLatestServerStreamKey(LatestServerStreamNonelementVersionHelper* helper, DataKey* key, DataIdentifier* id)
    {
    }

    internal static void ResetLatestServerStream(LatestServerStreamNonelementVersionHelper* helper)
    {
    }

    internal static void FlushLatestServerStream(LatestServerStreamNonelementVersionHelper* helper)
    {
    }

    internal static void CloseLatestServerStream(LatestServerStreamNonelementVersionHelper* helper)
    {
    }

    internal static void DumpCObject(CObject* obj, CDumpContext* dc)
    {
    }

    internal static void DisposeCObject(CObject* obj)
    {
    }

    internal static void SerializeCObject(CObject* obj, CArchive* ar)
    {
    }

    internal static void PlacementDelete(void* memory, void* place)
    {
    }

    /// <summary>
    /// Allocation goes through NativeNew and release through NativeDelete, so memory from one must
    /// be freed with the other.
    /// </summary>
    internal static void* AllocateMemory(ulong size)
    {
        return NativeNew(size);
    }

    internal static void ReleaseMemory(void* memory)
    {
        NativeDelete(memory);
    }

    internal static bool IsServerDataFileStreamValid(ServerDataFileStream* stream)
    {
        return true;
    }

    /// <summary>
    /// The handle's first 8 bytes hold the stream pointer. A non-null stream is destroyed before
    /// its memory is freed. The slot is then zeroed, so a second release finds null and skips the
    /// destroy.
    /// </summary>
    internal static void ReleaseServerDataFileStreamHandle(ServerDataFileStreamHandle* handle)
    {
        ServerDataFileStream* stream = *(ServerDataFileStream**)handle;
        if (stream != null)
        {
            DestroyServerDataFileStream(stream);
            NativeDelete(stream);
        }
        *(long*)handle = 0L;
    }

    internal static ulong GetServerDataReadSequencePosition(ServerDataReadSequence* sequence)
    {
        return 0ul;
    }

    /// <summary>
    /// Treats the first 8 bytes of the handle as the buffer. When they are nonzero, the buffer
    /// object is destroyed and then released through ReleaseNativeObject.
    /// </summary>
    internal static void ReleaseStdStringBuffer(StdStringBuffer* handle)
    {
        ulong buffer = (ulong)(*(long*)handle);
        if (buffer != 0ul)
        {
            DestroyBufferObject(buffer);
            ReleaseNativeObject(*(void**)handle, 1u);
        }
    }

    /// <summary>
    /// Same release sequence as ReleaseStdStringBuffer, applied to a buffer handle.
    /// </summary>
    internal static void ReleaseBufferHandle(BufferHandle* handle)
    {
        ulong buffer = (ulong)(*(long*)handle);
        if (buffer != 0ul)
        {
            DestroyBufferObject(buffer);
            ReleaseNativeObject(*(void**)handle, 1u);
        }
    }

    internal static void DisposeTreeNodeInfoHandle(TreeNodeInfoHandle* handle)
    {
        DestroyTreeNodeInfo((TreeNodeAllocator.NodeInfo*)handle);
    }

    internal static BlockTimerCondition* SetBlockTimerCondition(BlockTimerCondition* target, char condition)
    {
        *(char*)target = condition;
        return target;
    }

    /// <summary>
    /// Allocates raw memory and then constructs the storage in it. If construction throws,
    /// constructed stays false, the finally block frees the memory and the exception propagates. If
    /// allocation returns null, null is returned without constructing anything.
    /// </summary>
    internal static DataStorageInterface* CreateServerDataStorage(DLLAccess_DataStorageClientInteropImpl* access)
    {
        ServerDataStorage* memory = (ServerDataStorage*)NativeNew((ulong)sizeof(ServerDataStorage));
        bool constructed = false;
        ServerDataStorage* storage;
        try
        {
            storage = memory != null ? ConstructServerDataStorage(memory) : null;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                NativeDelete(memory);
            }
        }
        return (DataStorageInterface*)storage;
    }

    internal static bool IsWellFormedServerNameAString(DLLAccess_DataStorageClientInteropImpl* access, AString* targetNode)
    {
        // new string(char*) copies characters up to the first null terminator, so the AString's
        // characters must be null-terminated.
        return DataStorageUtility.DataStorageUtils.isWellFormedServerName(new string(GetAStringChars(targetNode)));
    }

    /// <summary>
    /// Any exception from the managed check is reported and turned into false, so it never crosses
    /// into native code.
    /// </summary>
    internal static bool IsMultipleRevitApplicationsOpen(DLLAccess_DataStorageClientInteropImpl* access)
    {
        try
        {
            return DataStorageClient.DataStorageDataClient.MultipleRevitApplicationsAreOpen();
        }
        catch (Exception ex)
        {
            ReportException(ex);
            return false;
        }
    }

    /// <summary>
    /// Returns whatever RevitServerHostNodes reported, whether or not the native list was filled.
    /// The list is filled only when at least one node came back. An exception is reported, and the
    /// result set so far is returned.
    /// </summary>
    internal static bool PopulateRevitServerHostNodes(DLLAccess_DataStorageClientInteropImpl* access, AStringList* listOfRevitServerHostNodes)
    {
        ArrayList hostNodes = null;
        bool result = false;
        try
        {
            result = DataStorageClient.ServerInfo.RevitServerHostNodes(out hostNodes);
            if (hostNodes.Count > 0)
            {
                PopulateList(hostNodes, listOfRevitServerHostNodes);
            }
        }
        catch (Exception ex)
        {
            ReportException(ex);
        }
        return result;
    }

    /// <summary>
    /// Returns true only when the lookup succeeds and yields at least one node. The native list is
    /// still filled on success with an empty result, but false is returned in that case.
    /// </summary>
    internal static bool PopulateRevitServerNodes(DLLAccess_DataStorageClientInteropImpl* access, AStringList* listOfRevitServerNodes)
    {
        ArrayList serverNodes = null;
        try
        {
            if (DataStorageClient.ServerInfo.RevitServerNodes(out serverNodes))
            {
                PopulateList(serverNodes, listOfRevitServerNodes);
                return serverNodes.Count > 0;
            }
        }
        catch (Exception ex)
        {
            ReportException(ex);
        }
        return false;
    }

    /// <summary>
    /// Both native strings are copied into managed strings, and the host comparison itself is left
    /// to SharedUtils.areSameHost.
    /// </summary>
    internal static bool AreSameHostNodes(DLLAccess_DataStorageClientInteropImpl* access, AString* firstHostNode, AString* secondHostNode)
    {
        string first = new string(GetAStringChars(firstHostNode));
        string second = new string(GetAStringChars(secondHostNode));
        return SharedUtils.areSameHost(first, second);
    }

    /// <summary>
    /// Reads the connection state from the NodeInfoManager singleton, so the result reflects
    /// process-wide state rather than anything in the access object.
    /// </summary>
    internal static bool IsConnectionStateOnline(DLLAccess_DataStorageClientInteropImpl* access)
    {
        return DataStorageClient.NodeInfoManager.Instance.ConnectionState == DataStorageClient.ConnectionState.Online;
    }

    /// <summary>
    /// Changes that shared singleton state, which later IsConnectionStateOnline calls will observe.
    /// </summary>
    internal static void SwitchConnectionToFailback(DLLAccess_DataStorageClientInteropImpl* access)
    {
        DataStorageClient.NodeInfoManager.Instance.setConnectionToFailback();
    }

    internal static bool IsHostNodeAString(DLLAccess_DataStorageClientInteropImpl* access, SessionToken* token, AString* revitServerHost)
    {
        try
        {
            return DataStorageClient.DataStorageDataClient.IsHostNode(new string(GetAStringChars(revitServerHost)));
        }
        catch (Exception ex)
        {
            ReportException(ex);
            return false;
        }
    }

    /// <summary>
    /// Opens the user file source for writing, writes the table, and closes the source in finally,
    /// so it is closed even when open or write throws.
    /// </summary>
    internal static void WriteUserTableToFile(AString* filePath, Model.UserTable userTable, Model.PermissionsFormatVersion permissionsFormatVersion)
    {
        string path = new string(GetAStringChars(filePath));
        var source = new UserFileSource();
        try
        {
            source.openPermissionSource(path, permissionsFormatVersion, SourceOption.Write, false);
            source.writeUserTable(userTable);
        }
        finally
        {
            source.closePermissionSource();
        }
    }

    /// <summary>
    /// The table created here is replaced by readUserTable's out argument. It is returned only if
    /// an exception occurs after it is assigned, and in that case the exception propagates anyway.
    /// </summary>
    internal static Model.UserTable ReadUserTableFromFile(AString* filePath, Model.PermissionsFormatVersion permissionsFormatVersion)
    {
        var userTable = new Model.UserTable();
        string path = new string(GetAStringChars(filePath));
        var source = new UserFileSource();
        try
        {
            // Read calls for user tables and workset checkouts pass true as the final flag, while
            // the write calls and the requests-pack read pass false.
            source.openPermissionSource(path, permissionsFormatVersion, SourceOption.Read, true);
            source.readUserTable(out userTable);
        }
        finally
        {
            source.closePermissionSource();
        }
        return userTable;
    }

    /// <summary>
    /// Writes every checkout record through the workset permission source, with the same open,
    /// write, close-in-finally sequence.
    /// </summary>
    internal static void WriteWorksetCheckoutsToFile(AString* filePath, ICollection<Model.PermissionRecord> worksetCheckouts, Model.PermissionsFormatVersion permissionsFormatVersion)
    {
        string path = new string(GetAStringChars(filePath));
        var source = new WorksetPermissionFileSource();
        try
        {
            source.openPermissionSource(path, permissionsFormatVersion, SourceOption.Write, false);
            source.writeAllRecords(worksetCheckouts);
        }
        finally
        {
            source.closePermissionSource();
        }
    }

    /// <summary>
    /// The reader appends into the list supplied here, so an empty file yields an empty list rather
    /// than null.
    /// </summary>
    internal static List<Model.PermissionRecord> ReadWorksetCheckoutsFromFile(AString* filePath, Model.PermissionsFormatVersion permissionsFormatVersion)
    {
        var records = new List<Model.PermissionRecord>();
        string path = new string(GetAStringChars(filePath));
        var source = new WorksetPermissionFileSource();
        try
        {
            source.openPermissionSource(path, permissionsFormatVersion, SourceOption.Read, true);
            source.readAll(records);
        }
        finally
        {
            source.closePermissionSource();
        }
        return records;
    }

    /// <summary>
    /// Same write sequence as the other permission files, applied to a requests pack.
    /// </summary>
    internal static void WriteRequestsPackToFile(AString* filePath, Model.RequestsPack requestsPack, Model.PermissionsFormatVersion permissionsFormatVersion)
    {
        string path = new string(GetAStringChars(filePath));
        var source = new RequestFileSource();
        try
        {
            source.openPermissionSource(path, permissionsFormatVersion, SourceOption.Write, false);
            source.writeAll(requestsPack);
        }
        finally
        {
            source.closePermissionSource();
        }
    }

    /// <summary>
    /// Reads into a pack created here, so the pack is returned even when readAll adds nothing.
    /// </summary>
    internal static Model.RequestsPack ReadRequestsPackFromFile(AString* filePath, Model.PermissionsFormatVersion permissionsFormatVersion)
    {
        var requestsPack = new Model.RequestsPack();
        string path = new string(GetAStringChars(filePath));
        var source = new RequestFileSource();
        try
        {
            source.openPermissionSource(path, permissionsFormatVersion, SourceOption.Read, false);
            source.readAll(requestsPack);
        }
        finally
        {
            source.closePermissionSource();
        }
        return requestsPack;
    }

    internal static bool IsVersionIntervalValid(ServerDataStorage* storage, VersionInterval* versions)
    {
        return true;
    }

    internal static void ResetServerDataStorage(ServerDataStorage* storage)
    {
    }

    /// <summary>
    /// The result's storage is destroyed as a Username, so the native result must begin with that
    /// object.
    /// </summary>
    internal static void ReleaseDataLockResult(DataLockResult* result)
    {
        DestroyUsername((Username*)result);
    }

    /// <summary>
    /// The &amp;&amp; short-circuits, so the service-alive probe runs only for a host recognised as
    /// an accelerator node. Either call throwing gives a reported exception and false.
    /// </summary>
    internal static bool IsRevitServerAcceleratorAlive(DLLAccess_DataStorageClientInteropImpl* access, SessionToken* token, AString* revitServerAccelerator)
    {
        string accelerator = new string(GetAStringChars(revitServerAccelerator));
        try
        {
            return DataStorageClient.DataStorageLocalClient.IsAcceleratorNode(accelerator)
                && DataStorageClient.DataStorageLocalClient.IsServiceAlive(accelerator);
        }
        catch (Exception ex)
        {
            ReportException(ex);
            return false;
        }
    }

    /// <summary>
    /// Same destroy, free and zero sequence as ReleaseServerDataFileStreamHandle, applied to a
    /// model session token.
    /// </summary>
    internal static void ReleaseModelSessionTokenHandle(ModelSessionTokenHandle* handle)
    {
        ModelSessionToken* token = *(ModelSessionToken**)handle;
        if (token != null)
        {
            DestroyModelSessionToken(token);
            NativeDelete(token);
        }
        *(long*)handle = 0L;
    }

    /// <summary>
    /// Frees the block with FreeNativeBlock without calling a destroy function first, then zeroes
    /// the slot.
    /// </summary>
    internal static void ReleaseModelSessionTokenPointer(ModelSessionTokenPointer* handle)
    {
        FreeNativeBlock(*(void**)handle);
        *(long*)handle = 0L;
    }

    /// <summary>
    /// The handle's first 8 bytes hold an IntPtr made by GCHandle.ToIntPtr. Freeing the GCHandle
    /// lets the collector reclaim the identity, and zeroing the slot marks the handle as released.
    /// </summary>
    internal static void FreeModelIdentityHandle(ModelIdentityHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)handle));
        gcHandle.Free();
        *(long*)handle = 0L;
    }

    /// <summary>
    /// The GCHandle must already be allocated. Only its target is replaced, so the handle value in
    /// the slot stays the same, and the same pointer is returned.
    /// </summary>
    internal static ModelIdentityHandle* SetModelIdentityHandle(ModelIdentityHandle* handle, Model.ModelIdentity identity)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)handle));
        gcHandle.Target = identity;
        return handle;
    }

    /// <summary>
    /// The cast throws InvalidCastException if the handle's target is some other managed type.
    /// </summary>
    internal static Model.ModelIdentity GetModelIdentityFromHandle(ModelIdentityHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)handle));
        return (Model.ModelIdentity)gcHandle.Target;
    }

    /// <summary>
    /// Same GCHandle free-and-zero sequence as FreeModelIdentityHandle.
    /// </summary>
    internal static void FreeDataFormatVersionHandle(DataFormatVersionHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)handle));
        gcHandle.Free();
        *(long*)handle = 0L;
    }

    /// <summary>
    /// Unwraps the managed data format version stored behind the GCHandle.
    /// </summary>
    internal static Model.DataFormatVersion GetDataFormatVersionFromHandle(DataFormatVersionHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)handle));
        return (Model.DataFormatVersion)gcHandle.Target;
    }

    /// <summary>
    /// Same GCHandle free-and-zero sequence, for a permissions format version handle.
    /// </summary>
    internal static void FreePermissionsFormatVersionHandle(PermissionsFormatVersionHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)handle));
        gcHandle.Free();
        *(long*)handle = 0L;
    }

    /// <summary>
    /// Unwraps the managed permissions format version stored behind the GCHandle.
    /// </summary>
    internal static Model.PermissionsFormatVersion GetPermissionsFormatVersionFromHandle(PermissionsFormatVersionHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)handle));
        return (Model.PermissionsFormatVersion)gcHandle.Target;
    }

    /// <summary>
    /// The list's first 8 bytes are the address of a contiguous array, and the element address is
    /// that base plus index times the element size. For example, with a 40-byte element, index 3 is
    /// 120 bytes past the base. No bounds check is made, so the caller must keep index within the
    /// list.
    /// </summary>
    internal static KingSnapshotForRS* GetKingSnapshotAt(KingSnapshotForRSList* snapshots, int index)
    {
        return (KingSnapshotForRS*)(*(long*)snapshots + index * (long)sizeof(KingSnapshotForRS));
    }

    /// <summary>
    /// Same destroy, free and zero sequence as the other native handles, applied to permissions
    /// updates.
    /// </summary>
    internal static void ReleasePermissionsUpdatesHandle(PermissionsUpdatesHandle* handle)
    {
        PermissionsUpdates* updates = *(PermissionsUpdates**)handle;
        if (updates != null)
        {
            DestroyPermissionsUpdates(updates);
            NativeDelete(updates);
        }
        *(long*)handle = 0L;
    }

    /// <summary>
    /// Placement-constructs a copy of source inside caller-owned memory at destination. If the copy
    /// constructor throws, constructed stays false and FreeNativePlacement undoes the placement
    /// before the exception propagates.
    /// </summary>
    internal static void CopyBorrowRequestToNative(void* destination, BorrowRequest* source)
    {
        BorrowRequest* target = (BorrowRequest*)PlacementNew((ulong)sizeof(BorrowRequest), destination);
        bool constructed = false;
        try
        {
            if (target != null)
            {
                CopyConstructBorrowRequest(target, source);
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                FreeNativePlacement(target, destination);
            }
        }
    }

    /// <summary>
    /// Copy-constructs the AString directly in destination. A null destination is skipped, and the
    /// call still counts as completed.
    /// </summary>
    internal static void CopyAStringToNative(void* destination, AString* source)
    {
        bool constructed = false;
        try
        {
            if (destination != null)
            {
                CopyConstructAString((AString*)destination, source);
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                PlacementDelete(destination, destination);
            }
        }
    }

    /// <summary>
    /// Only the identifier is destroyed; the sequence argument is not used.
    /// </summary>
    internal static void ReleaseWriteSequenceIdentifier(ServerDataWriteSequence* sequence, DataIdentifier* id)
    {
        DestroyDataIdentifier(id);
    }

    internal static void CloseServerDataWriteSequence(ServerDataWriteSequence* sequence)
    {
    }

    internal static void ResetServerDataWriteSequence(ServerDataWriteSequence* sequence)
    {
    }
}
