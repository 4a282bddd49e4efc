using System;

// Reads the strings that the original build hid in a resource; nothing is decoded here.
internal static class x
{
    public static string jn(int key)
    {
        throw new NotSupportedException("Hidden strings are not decoded.");
    }
}
