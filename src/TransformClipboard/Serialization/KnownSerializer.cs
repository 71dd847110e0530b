/*
 * Lists the kinds of serializer, with Unknown as the zero value.
 */
namespace TransformClipboard.Serialization
{
    public enum KnownSerializer
    {
        Unknown,
        Default,
        XML,
        JSON,
    }
}
