/*
 * Reads key/string pairs from an embedded resource into a dictionary on first use and returns them
 * by key. The resource name is produced by TransformString with key 0.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class StringResources
{
    private delegate string StringDecoder(int key);

    public static string LookupString(int key)
    {
        return ResourceTable.Instance.GetString(key);
    }

    public static string TransformString(int key)
    {
        char[] chars = "ìÆçÿ".ToCharArray();
        int index = chars.Length;
        while ((index -= 1) >= 0)
        {
            chars[index] = (char)(chars[index] ^ 133 ^ key);
        }
        return new string(chars);
    }

    private sealed class ResourceTable
    {
        private static readonly StringDecoder Decoder = TransformString;
        /// <summary>
        /// This must stay below Decoder, because static initializers run in textual order and the
        /// constructor calls Decoder.
        /// </summary>
        public static readonly ResourceTable Instance = new ResourceTable();

        private readonly Dictionary<int, string> strings;

        private ResourceTable()
        {
            Stream stream = v.di(Assembly.GetExecutingAssembly().GetManifestResourceStream(Decoder(0)));
            long length = stream.Length;
            BinaryReader binaryReader = new BinaryReader(stream);
            strings = new Dictionary<int, string>();
            while (stream.Position < length)
            {
                // The key is the entry's start offset plus 64, XORed with 6277. For example,
                // offset 0 gives 6341. Offsets grow, so keys never repeat.
                strings.Add(((int)stream.Position + 64) ^ 6277, binaryReader.ReadString());
            }
        }

        public string GetString(int key)
        {
            // A missing key throws KeyNotFoundException.
            return strings[key];
        }
    }
}
