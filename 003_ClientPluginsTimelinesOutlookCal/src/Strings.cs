using System;

// Reads the strings that the original build hid in a resource; nothing is decoded here.
internal static class Strings
{
    public static string Lookup(int key)
    {
        throw new NotSupportedException("Hidden strings are not decoded.");
    }
}
