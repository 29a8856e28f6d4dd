using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class QaTests {
    static void Boot(GameSession game, string scene = "Bootstrap") {
        game.Start(scene);
        Assert.True(game.RunUntil(() => Application.loadedLevelName == "MainMenu" && PlayerData.Instance != null), game.Log);
    }

    [Fact]
    public void ConsoleLineReachesItsCommand() {
        using (var game = new GameSession()) {
            try {
                Boot(game);
                game.Do("SetHoursOffset 5");
                Assert.Equal(TimeSpan.FromHours(5), TimeManager.Offset);
                Assert.InRange((TimeManager.Now - DateTime.Now).TotalHours, 4.9, 5.1);
                // A property command: VersionNumber registers its watermark switch (off at start).
                Assert.True(VersionNumber.Instance.DisableWatermark);
                game.Do("disableversionnumber false");
                Assert.False(VersionNumber.Instance.DisableWatermark);
                // Wrong arguments and unknown names run nothing.
                game.Do("SetHoursOffset five");
                game.Do("SetHoursOffset 1 2");
                Assert.Equal(TimeSpan.FromHours(5), TimeManager.Offset);
                game.Do("NoSuchCommand");
                Assert.Contains("Unknown command: NoSuchCommand", game.Log);
            } finally {
                TimeManager.Offset = TimeSpan.Zero;
            }
        }
    }

    // One message of the debug output protocol: "Type\r\nHeader: value\r\n...\r\n\r\n<body>\r\n".
    static void Send(NetworkStream s, string type, string body) {
        byte[] b = Encoding.ASCII.GetBytes(body);
        byte[] head = Encoding.ASCII.GetBytes(type + "\r\nContent-Length: " + b.Length + "\r\n\r\n");
        s.Write(head, 0, head.Length); s.Write(b, 0, b.Length); s.Write(new byte[] { 13, 10 }, 0, 2);
    }

    static void Receive(NetworkStream s, ConcurrentQueue<string> into) {
        var r = new BinaryReader(s, Encoding.ASCII);
        Func<string> line = () => { var sb = new StringBuilder(); char c; while ((c = r.ReadChar()) != '\n') if (c != '\r') sb.Append(c); return sb.ToString(); };
        try {
            while (true) {
                string type = line(), h; int length = 0;
                while ((h = line()) != "") if (h.StartsWith("Content-Length:")) length = int.Parse(h.Substring(15).Trim());
                string body = Encoding.ASCII.GetString(r.ReadBytes(length));
                line();
                into.Enqueue(type + " " + body);
            }
        } catch (IOException) { } catch (ObjectDisposedException) { }
    }

    [Fact]
    public void DebugOutputServerStreamsTheLogAndRunsRemoteCommands() {
        using (var game = new GameSession()) {
            // The QA runner scenes load the server (port 1234 on loopback) once the game has booted.
            Boot(game, "SmokeTestRunner");
            Assert.True(game.RunUntil(() => DebugOutputServer.IsReady), game.Log);
            var received = new ConcurrentQueue<string>();
            Func<string, bool> got = text => { foreach (string m in received) if (m.Contains(text)) return true; return false; };
            try {
                using (var client = new TcpClient("127.0.0.1", 1234)) {
                    NetworkStream stream = client.GetStream();
                    new Thread(() => Receive(stream, received)) { IsBackground = true }.Start();
                    Assert.True(game.RunUntil(() => DebugOutputServer.Instance.ConnectionCount == 1));
                    UnityEngine.Debug.LogWarning("qa marker line");
                    Assert.True(game.RunUntil(() => got("qa marker line")), string.Join("\n", received));
                    Assert.True(got("Console {\"message\":\"qa marker line\""));
                    Assert.True(got("\"logType\":\"Warning\""));
                    Send(stream, "Command", "SetHoursOffset 3");
                    Send(stream, "Ping", "");
                    Send(stream, "Shutdown", "");
                    Assert.True(game.RunUntil(() => got("Error ")), string.Join("\n", received));
                    Assert.True(got("CommandResult SetHoursOffset: done"));
                    Assert.True(got("Pong "));
                    Assert.True(got("Error Unknown message type 'Shutdown'"));
                    Assert.Equal(TimeSpan.FromHours(3), TimeManager.Offset);
                }
                // A closed client is dropped from the server's connections.
                Assert.True(game.RunUntil(() => { DebugOutputServer.Instance.SendPing(); return DebugOutputServer.Instance.ConnectionCount == 0; }));
            } finally {
                TimeManager.Offset = TimeSpan.Zero;
                UnityEngine.Object.DestroyImmediate(DebugOutputServer.Instance.gameObject);
            }
        }
    }
}
