using System;
using System.IO;

// Reads the constants that the original build hid in a resource; nothing is decoded here.
internal static class ResourceDecompressor
{
    public static Stream ll(Stream stream)
    {
        throw new NotSupportedException("Hidden strings are not decoded.");
    }
}
