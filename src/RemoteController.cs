using System.Text;
using UnityEngine;

/// <summary>
/// Answers the messages a tool sends over a debug output connection (handled on the main thread,
/// from DebugOutputServer's Update):
/// "Command" runs its body as a debug console line and answers "CommandResult" with the
/// console's answer; "Ping" answers "Pong". Anything else answers "Error".
/// </summary>
public static class RemoteController
{
    public static void HandleCommand(DebugOutputConnection connection, string messageType, string contentType, byte[] data)
    {
        string body = data == null ? string.Empty : Encoding.UTF8.GetString(data);
        switch (messageType)
        {
            case "Command":
                string line = body.Trim();
                Debug.Log("[RemoteController] command: " + line);
                string answer = Opencoding.Console.DebugConsole.ExecuteCommand(line);
                connection.SendMessage("CommandResult", answer ?? string.Empty);
                break;
            case "Ping":
                connection.SendMessage("Pong", string.Empty);
                break;
            default:
                connection.SendMessage("Error", "Unknown message type '" + messageType + "'");
                break;
        }
    }
}
