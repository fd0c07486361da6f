/*
 * Adds file-path loading and saving to serializable objects by opening a FileStream on the path
 * and passing it to the abstract stream overloads that subclasses implement. Loading needs an
 * existing file, while saving creates or overwrites it.
 */
using System;
using System.IO;
using System.Reflection.Emit;

namespace LantaRix.Data.Serialization
{
	[Serializable]
	public abstract class SerializableObject : ISerializableObject
	{
        public virtual void LoadData(string fileName)
        {
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                LoadData(fileStream);
            }
        }

        public virtual void SaveData(string fileName)
        {
            using (FileStream fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                SaveData(fileStream);
            }
        }

        public abstract void LoadData(Stream stream);

        public abstract void SaveData(Stream stream);
	}
}
