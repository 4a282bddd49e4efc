// Replacement of the jump-list reader package (not served by NuGet): reads the entries of an
// automatic-destinations file, a compound file whose DestList stream lists the recent files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using JumpList.Automatic;
using OpenMcdf;

namespace JumpList
{
    public static class JumpList
    {
        public static AutomaticDestination LoadAutoJumplist(string path)
        {
            var entries = new List<DestListEntry>();
            using (var root = RootStorage.OpenRead(path))
            using (var reader = new BinaryReader(root.OpenStream("DestList"), Encoding.Unicode))
            {
                // Header: version, entry count, pinned count, then 20 bytes this reader does not need.
                var version = reader.ReadInt32();
                var count = reader.ReadInt32();
                reader.ReadBytes(24);
                for (var i = 0; i < count; i++)
                {
                    // Checksum, volume and object ids, NetBIOS name, entry number, access count.
                    reader.ReadBytes(96);
                    var lastModified = DateTimeOffset.FromFileTime(reader.ReadInt64());
                    reader.ReadInt32(); // pin status
                    if (version >= 3)
                        reader.ReadBytes(16);
                    var entryPath = new string(reader.ReadChars(reader.ReadUInt16()));
                    if (version >= 3)
                        reader.ReadInt32();
                    entries.Add(new DestListEntry { Path = entryPath, LastModified = lastModified });
                }
            }
            return new AutomaticDestination
            {
                SourceFile = path,
                AppId = new AppIdInfo { AppId = Path.GetFileNameWithoutExtension(path) },
                DestListEntries = entries
            };
        }
    }
}

namespace JumpList.Automatic
{
    public class AutomaticDestination
    {
        public string SourceFile { get; set; }
        public AppIdInfo AppId { get; set; }
        public List<DestListEntry> DestListEntries { get; set; }
    }

    public class AppIdInfo
    {
        public string AppId { get; set; }
    }

    public class DestListEntry
    {
        public string Path { get; set; }
        public DateTimeOffset LastModified { get; set; }
    }
}
