/*
 * Defines the exception for object serialization failures, with a message-only constructor and a
 * message-plus-inner-exception constructor.
 */
namespace LantaRix.Data.Serialization
{
    using System;

    [Serializable]
    public class ObjectSerializationException : Exception
    {
        public ObjectSerializationException(string message) : base(message)
        {
        }

        public ObjectSerializationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
