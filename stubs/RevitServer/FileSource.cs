// Replaces the Revit Server client's permission file sources
// (Autodesk.Revit.RS.Common.ClientServer.PermissionSource.FileSource).
using System.Collections.Generic;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

namespace Autodesk.Revit.RS.Common.ClientServer.PermissionSource.FileSource;

public class UserFileSource : PermissionFileSource
{
    public void writeUserTable(UserTable userTable)
    {
        write(userTable);
    }

    public void readUserTable(out UserTable userTable)
    {
        userTable = new UserTable();
        read(userTable);
    }
}

public class WorksetPermissionFileSource : PermissionFileSource
{
    public void writeAllRecords(ICollection<PermissionRecord> records)
    {
        write(records);
    }

    public void readAll(ICollection<PermissionRecord> records)
    {
        read(records);
    }
}

public class RequestFileSource : PermissionFileSource
{
    public void writeAll(RequestsPack requestsPack)
    {
        write(requestsPack);
    }

    public void readAll(RequestsPack requestsPack)
    {
        read(requestsPack);
    }
}
