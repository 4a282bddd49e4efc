using System;
using System.IO;

// Reads the strings that the original build hid in a resource; nothing is decoded here.
internal static class v
{
    public static Stream di(Stream stream)
    {
        throw new NotSupportedException("Hidden strings are not decoded.");
    }
}
