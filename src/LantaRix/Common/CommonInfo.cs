using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace LantaRix.Common
{
    /// <summary>
    /// Runtime facts used by the library: where resource files lie, how to reflect over an
    /// object's fields, and estimates of object sizes in memory.
    /// </summary>
    public static class CommonInfo
    {
        /// <summary>
        /// An object's own instance fields, public and private.
        /// </summary>
        public const BindingFlags FlagsInspectObject =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Size of an object reference, which is the runtime's pointer size.
        /// </summary>
        public static int ObjectReferenceSizeBytes
        {
            get { return IntPtr.Size; }
        }

        /// <summary>
        /// Size of an empty string object: the object header, the int length and the
        /// terminating char. Each character of the string adds two bytes to it.
        /// </summary>
        public static int StringObjectSize
        {
            get { return ObjectHeaderSize + sizeof(int) + sizeof(char); }
        }

        /// <summary>
        /// The sync block index and the type handle that every object on the heap starts with.
        /// </summary>
        private static int ObjectHeaderSize
        {
            get { return 2 * IntPtr.Size; }
        }

        /// <summary>
        /// Returns the file name as given when that file exists, else its path in the program's
        /// directory when it exists there, else the name as given.
        /// </summary>
        public static string FindResourceFile(string fileName)
        {
            if (File.Exists(fileName))
                return fileName;

            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            return File.Exists(path) ? path : fileName;
        }

        /// <summary>
        /// Estimates the bytes that the object itself takes: its header and the instance fields
        /// of its type and base types, references counted by pointer size. Objects that the
        /// fields refer to are not counted.
        /// </summary>
        public static long GetObjectTypeSize(object obj)
        {
            long size = ObjectHeaderSize;
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(FlagsInspectObject))
                    size += FieldSize(f.FieldType);
            return size;
        }

        private static int FieldSize(Type type)
        {
            if (!type.IsValueType)
                return ObjectReferenceSizeBytes;
            MethodInfo sizeOf = typeof(Unsafe).GetMethod("SizeOf").MakeGenericMethod(type);
            return (int)sizeOf.Invoke(null, null);
        }
    }
}
