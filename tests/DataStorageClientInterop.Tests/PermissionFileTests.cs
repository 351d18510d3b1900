/*
 * Round-trip tests for the permission files. Each one writes a user table, workset checkout
 * records or a requests pack to a fresh temporary path through InteropModule. It then reads the
 * file back with the same permissions format version and expects equal contents. A second test
 * checks three cases: a version mismatch throws, a missing user-table file throws, and a missing
 * requests file reads back empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using Model = Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

public unsafe class PermissionFileTests
{
    private static readonly Model.PermissionsFormatVersion Version = new Model.PermissionsFormatVersion(1);

    private static AString* NewPath()
    {
        // A random Guid file name in the temp folder keeps paths apart between tests and runs;
        // nothing is created on disk here.
        return TestNative.NewAString(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
    }

    private static Model.PermissionRecord Record(short user)
    {
        return new Model.PermissionRecord(new Model.UserId(user), new Model.WorksetElementId(new Model.GUIDValue(Guid.NewGuid())));
    }

    [Fact]
    public void WritesAndReadsBackPermissionFiles()
    {
        // Assert.Equal compares the read-back collections entry by entry, and the records in them
        // compare by value.
        var users = new Model.UserTable { { new Model.UserId(1), "anna" }, { new Model.UserId(2), "ben" } };
        var checkouts = new List<Model.PermissionRecord> { Record(1), Record(2) };
        // Lists compare in order, so the requests must come back in the order written: user 2,
        // then user 1.
        var requests = new Model.RequestsPack { Record(2), Record(1) };
        AString* usersPath = NewPath(), checkoutsPath = NewPath(), requestsPath = NewPath();

        InteropModule.WriteUserTableToFile(usersPath, users, Version);
        InteropModule.WriteWorksetCheckoutsToFile(checkoutsPath, checkouts, Version);
        InteropModule.WriteRequestsPackToFile(requestsPath, requests, Version);

        Assert.Equal(users, InteropModule.ReadUserTableFromFile(usersPath, Version));
        Assert.Equal(checkouts, InteropModule.ReadWorksetCheckoutsFromFile(checkoutsPath, Version));
        Assert.Equal(requests, InteropModule.ReadRequestsPackFromFile(requestsPath, Version));
    }

    [Fact]
    public void RefusesOtherVersionsAndMissingFilesThatMustExist()
    {
        AString* path = NewPath(), missing = NewPath();
        // The file is written with version 2 and read expecting version 1, which gives the
        // InvalidDataException below.
        InteropModule.WriteUserTableToFile(path, new Model.UserTable(), new Model.PermissionsFormatVersion(2));

        Assert.Throws<InvalidDataException>(() => InteropModule.ReadUserTableFromFile(path, Version));
        // A missing user-table file must throw, while a missing requests file on the next line
        // must read as an empty collection.
        Assert.Throws<FileNotFoundException>(() => InteropModule.ReadUserTableFromFile(missing, Version));
        Assert.Empty(InteropModule.ReadRequestsPackFromFile(missing, Version));
    }
}
