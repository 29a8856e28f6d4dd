/// <summary>
/// One message read from a debug output connection: the message-type line, the Content-Type
/// header and the body.
/// </summary>
public class DebugOutputServerMessage
{
    public string _MessageType;
    public string _ContentType;
    public byte[] _Data;
}
