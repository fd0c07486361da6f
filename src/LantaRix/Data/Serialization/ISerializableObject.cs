/*
 * Contract for objects that read their data from a stream and write it to one.
 */
using System.IO;

namespace LantaRix.Data.Serialization
{
    public interface ISerializableObject
    {
        void LoadData(Stream stream);

        void SaveData(Stream stream);
    }
}
