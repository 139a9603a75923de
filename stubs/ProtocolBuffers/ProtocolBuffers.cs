// Stand-in for Google.ProtocolBuffers: the program only imports the namespace (APIClient.cs) and calls nothing in it.
namespace Google.ProtocolBuffers
{
    public sealed class ByteString { }
}
