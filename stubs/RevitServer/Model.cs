// Replaces the Revit Server client's data contracts (Autodesk.Revit.RS.Common.ClientServer.DataContract.Model),
// written from what InteropModule calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

public record GUIDValue(Guid Value);

public record OriginalElementId(int Value);

public record InvariantElementId(GUIDValue EpisodeGuid, OriginalElementId OriginalId);

public record WorksetElementId(GUIDValue Value);

public record EpisodeId(int Value)
{
    public int asInteger()
    {
        return Value;
    }
}

public record UserId(short Value)
{
    public short asShort()
    {
        return Value;
    }
}

public record PermissionsFormatVersion(int Value);

public record DataFormatVersion(int Value);

public record ModelIdentity(Guid Value);

public class UserTable : Dictionary<UserId, string>
{
}

public record PermissionRecord(UserId User, WorksetElementId Workset);

public class RequestsPack : List<PermissionRecord>
{
}
