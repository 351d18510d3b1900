// Replaces the Revit Server client's permission source (Autodesk.Revit.RS.Common.ClientServer.PermissionSource):
// a permission file holds its permissions format version and its content, in JSON.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

namespace Autodesk.Revit.RS.Common.ClientServer.PermissionSource;

public enum SourceOption
{
    Read,
    Write
}

public class PermissionFileSource
{
    private Stream stream;
    private PermissionsFormatVersion formatVersion;

    public void openPermissionSource(string path, PermissionsFormatVersion formatVersion, SourceOption option, bool mustExist)
    {
        this.formatVersion = formatVersion;
        if (option == SourceOption.Write)
        {
            stream = File.Create(path);
        }
        else if (mustExist || File.Exists(path))
        {
            stream = File.OpenRead(path);
        }
    }

    public void closePermissionSource()
    {
        stream?.Dispose();
        stream = null;
    }

    protected void write<T>(IEnumerable<T> content)
    {
        JsonSerializer.Serialize(stream, new PermissionFile<T>(formatVersion, content.ToList()));
    }

    protected void read<T>(ICollection<T> content)
    {
        if (stream == null)
        {
            return;
        }
        var file = JsonSerializer.Deserialize<PermissionFile<T>>(stream);
        if (file.Version != formatVersion)
        {
            throw new InvalidDataException($"Permission file of format version {file.Version.Value}, not {formatVersion.Value}");
        }
        foreach (var item in file.Content)
        {
            content.Add(item);
        }
    }

    private record PermissionFile<T>(PermissionsFormatVersion Version, List<T> Content);
}
