/*
 * Serves numeric constants from four typed tables that are loaded once from an embedded manifest
 * resource, and rebuilds typed arrays from byte blobs. The nested ResourceTables singleton is
 * built on first use: it gets the resource name from GetResourceName, passes the resource stream
 * through ResourceDecompressor.ll, and reads four count-prefixed sections in the order int, long,
 * float, double. The Get methods only index those tables. Deserialize passes its bytes through the
 * same ll call and reads one array with a count, type name and kind header.
 */
using System;
using System.IO;
using System.Reflection;

internal class ConstantSource {
    /// <summary>
    /// The first call to any Get method triggers loading; an index outside a table throws, and a
    /// table whose stored count was zero or negative stays null, so indexing it throws
    /// NullReferenceException.
    /// </summary>
    public static int GetInt(int a) {
        return ConstantSource.ResourceTables.Instance.intValues[a];
    }
    public static long GetLong(int a) {
        return ConstantSource.ResourceTables.Instance.longValues[a];
    }
    public static float GetFloat(int a) {
        return ConstantSource.ResourceTables.Instance.floatValues[a];
    }
    public static double GetDouble(int a) {
        return ConstantSource.ResourceTables.Instance.doubleValues[a];
    }
    public static System.Array Deserialize(byte[] a) {
        using (System.IO.Stream stream = ResourceDecompressor.ll(new System.IO.MemoryStream(a))) {
            return ConstantSource.ResourceTables.ReadArray(stream);
        }
    }
    public static string GetResourceName() {
        // Builds the name by XORing every character with 131, walking from the last character to
        // the first.
        char[] chars = "íâÇùÀ".ToCharArray();
        int index = chars.Length;
        while (--index >= 0) {
            chars[index] = (char)(chars[index] ^ 131);
        }
        return new string(chars);
    }
    private delegate string ResourceNameProvider();
    private sealed class ResourceTables {
        private static readonly ResourceNameProvider nameProvider;
        public static readonly ResourceTables Instance;
        internal int[] intValues;
        internal long[] longValues;
        internal float[] floatValues;
        internal double[] doubleValues;
        /// <summary>
        /// Runs once, before the first access to Instance; if loading throws, every later access
        /// fails with TypeInitializationException.
        /// </summary>
        static ResourceTables() {
            nameProvider = GetResourceName;
            Instance = new ResourceTables();
        }
        private ResourceTables() {
            System.IO.Stream resourceStream = ResourceDecompressor.ll(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(nameProvider()));
            ReadTables(resourceStream);
        }
        /// <summary>
        /// Sections must appear in this order, each count XORed with its own constant; elements are
        /// stored from the last index down, so a count of 3 fills index 2, then 1, then 0.
        /// </summary>
        private void ReadTables(System.IO.Stream stream) {
            System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(stream);
            int num = binaryReader.ReadInt32() ^ 629040585;
            // A count of zero or less reads no elements and leaves the field null, but reading
            // still moves on to the next section.
            if (num > 0) {
                intValues = new int[num];
                while (--num >= 0) {
                    intValues[num] = binaryReader.ReadInt32() ^ (-1640021384 ^ -303911505);
                }
            }
            num = binaryReader.ReadInt32() ^ 81801658;
            if (num > 0) {
                longValues = new long[num];
                while (--num >= 0) {
                    longValues[num] = binaryReader.ReadInt64() ^ 541366751;
                }
            }
            num = binaryReader.ReadInt32() ^ (-1979417259 ^ -699544761);
            if (num > 0) {
                floatValues = new float[num];
                while (--num >= 0) {
                    // Float and double elements are read as stored, unlike the XORed int and long
                    // elements.
                    floatValues[num] = binaryReader.ReadSingle();
                }
            }
            num = binaryReader.ReadInt32() ^ 1698342045;
            if (num > 0) {
                doubleValues = new double[num];
                while (--num >= 0) {
                    doubleValues[num] = binaryReader.ReadDouble();
                }
            }
        }
        /// <summary>
        /// The header is a count XORed with a constant, a type name string and a kind byte; kinds 1
        /// and 2 read the type name but never use it.
        /// </summary>
        internal static System.Array ReadArray(System.IO.Stream stream) {
            System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(stream);
            int num = binaryReader.ReadInt32() ^ 284586114;
            string typeName = binaryReader.ReadString();
            byte b = binaryReader.ReadByte();
            if (b == 1) {
                byte[] array = new byte[num];
                binaryReader.Read(array, 0, num);
                return array;
            }
            if (b == 2) {
                // Reads num characters, not bytes, decoded with the reader's default UTF-8
                // encoding.
                return binaryReader.ReadChars(num);
            }
            // Type.GetType with throwOnError true throws if the name cannot be resolved, and a
            // negative count makes CreateInstance throw.
            System.Array array2 = System.Array.CreateInstance(System.Type.GetType(typeName, true), num);
            ReadValues(b, array2, num, binaryReader);
            return array2;
        }
        /// <summary>
        /// Kind codes 3 to 13 each choose one reader method; SetValue throws if the boxed value
        /// cannot be stored in the element type, and an unknown kind throws only when num is above
        /// zero.
        /// </summary>
        private static void ReadValues(byte b, System.Array array, int num, System.IO.BinaryReader binaryReader) {
            for (int i = 0; i < num; i++) {
                object value;
                switch (b) {
                case 3:
                    value = binaryReader.ReadBoolean();
                    break;
                case 4:
                    value = binaryReader.ReadDouble();
                    break;
                case 5:
                    value = binaryReader.ReadInt16();
                    break;
                case 6:
                    value = binaryReader.ReadInt32();
                    break;
                case 7:
                    value = binaryReader.ReadInt64();
                    break;
                case 8:
                    value = binaryReader.ReadSByte();
                    break;
                case 9:
                    value = binaryReader.ReadSingle();
                    break;
                case 10:
                    value = binaryReader.ReadUInt16();
                    break;
                case 11:
                    value = binaryReader.ReadUInt32();
                    break;
                case 12:
                    value = binaryReader.ReadUInt64();
                    break;
                case 13:
                    value = binaryReader.ReadDecimal();
                    break;
                default:
                    throw new System.InvalidOperationException();
                }
                array.SetValue(value, i);
            }
        }
    }
}
