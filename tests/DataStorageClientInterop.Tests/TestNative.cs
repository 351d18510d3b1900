/*
 * Builds a native AString for tests: the struct comes from InteropModule.AllocateMemory and its
 * text from Marshal.StringToHGlobalUni, and neither is freed here.
 */
using System.Runtime.InteropServices;

internal static unsafe class TestNative
{
    internal static AString* NewAString(string value)
    {
        var text = (AString*)InteropModule.AllocateMemory((ulong)sizeof(AString));
        text->chars = (char*)Marshal.StringToHGlobalUni(value);
        return text;
    }
}
