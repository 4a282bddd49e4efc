/// <summary>
/// Parses the binary history. After a header ending in an unsigned entry count, each entry skips a
/// 64-bit value and a flag. It then reads the directory, the name, a tick-based timestamp, an
/// integer and two strings, trimming the last one.
/// </summary>
internal static class RecordReader
{
    public static DocumentRecord[] ReadRecords(BinaryReader br)
    {
        br.ReadUInt32();
        br.ReadInt64();
        var count = br.ReadUInt32();

        return Enumerable.Range(1, (int)count).Select(_ =>
        {
            br.ReadInt64();
            br.ReadBoolean();
            return ReadEntry(br);
        }).ToArray();
    }

    private static DocumentRecord ReadEntry(BinaryReader br)
    {
        var directory = br.ReadString();
        var name = br.ReadString();

        var date = new DateTime(br.ReadInt64());
        var page = br.ReadInt32();
        var creator = br.ReadString();
        var author = br.ReadString().Trim();

        return new DocumentRecord(directory, name, date, page, creator, author);
    }
}
