/*
 * Contract for a serializer of T: it writes a T to a string and reads one back from a file or a
 * string, each read taking a fallback value.
 */
using System.IO;

namespace TransformClipboard.Serialization
{
    public interface ISerializationTools<T>
    {
        string DefaultFileExtension { get; }

        string Serialize(T thing);

        T Deserialize(FileInfo fi, T errorNullDefault);

        T Deserialize(string serialized_object, T errorNullDefault);
    }
}
