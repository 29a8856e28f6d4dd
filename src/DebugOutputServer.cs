/*
 * Runs a TCP listener on the loopback address on a background thread and adds each accepted client
 * to a shared connection list. Log messages, pings and recordings are framed by AssembleMessage as
 * a type line, headers and a body, then written to every connection. On the main thread, Update
 * drives each connection, drops disconnected ones and runs queued deferred actions. The accept
 * thread, Update, broadcasts and Shutdown all take the lock on _connections before touching the
 * list.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MiniJSON;
using System.Collections.Generic;
using Opencoding.CommandHandlers;
using System.Text;
using System.IO;

public class DebugOutputServer : DependableSingleton<DebugOutputServer> {
    readonly List<DebugOutputConnection> _connections = new List<DebugOutputConnection>();
    /// <summary>
    /// Filled elsewhere under its own lock and drained once per Update call.
    /// </summary>
    readonly List<Action> _deferredActions = new List<Action>();
    Socket _socket;
    int _port;
    Thread _thread;
    public int ConnectionCount { get { return _connections.Count; } }

    protected override void Awake() {
        base.Awake();
        Opencoding.LogHistory.LogHandler.RegisterLogCallback(LogCallback);
        // Keeps Update running while the app is unfocused, so connections are still served and
        // pruned.
        Application.runInBackground = true;

        _port = 1234;
        _thread = new Thread(ThreadStart);
        _thread.IsBackground = true;
        _thread.Start();
        Ready();
    }

    void Update() {
        lock (_connections) {
            foreach (var connection in _connections) {
                connection.Update();
            }

            // Pruning happens after the loop because removing items inside the foreach would
            // throw.
            _connections.RemoveAll(x => x.Disconnected);
        }
        
        List<Action> deferredActions = null;
        lock (_deferredActions) {
            // The queue is copied and cleared under the lock, then run outside it. An action can
            // therefore enqueue more without deadlocking, and those new actions run on the next
            // Update.
            deferredActions = _deferredActions.ToList();
            _deferredActions.Clear();
        }

        foreach (var x in deferredActions) {
            x();
        }
    }

    void ThreadStart() {
        _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        // Closing the socket or aborting the thread in Shutdown ends the blocking Accept with one
        // of these exceptions, which quietly ends the loop; a port already in use ends it too.
        try {
            _socket.Bind(new IPEndPoint(IPAddress.Loopback, _port));
            // int.MaxValue is passed as the backlog, leaving the operating system to cap how many
            // pending clients may wait.
            _socket.Listen(int.MaxValue);
            while(true) {
                var socket = _socket.Accept();
                lock (_connections) {
                    _connections.Add(new DebugOutputConnection(socket));
                }
            }
        } catch (ObjectDisposedException) {
        } catch (ThreadAbortException) {
        } catch (SocketException) {
        }
    }

    public void LogMessage(string messageToSend, string traceToSend, LogType logtype) {
        LogCallback(messageToSend, traceToSend, logtype);
    }

    void LogCallback(string message, string stackTrace, LogType logType) {
        var dict = new Dictionary<string, string>();
        dict["message"] = message;
        dict["stackTrace"] = stackTrace;
        dict["logType"] = logType.ToString();
        BroadcastDebugMessage("Console", dict);
    }

    public void SendPing() {
        BroadcastDebugMessage("Ping");
    }

    public void SendRecording(string name, string data) {
        var dict = new Dictionary<string, string>();
        dict["name"] = name;
        dict["data"] = data;
        BroadcastDebugMessage("Recording", dict);
    }

    void BroadcastDebugMessage(string messageType, object obj) {
        // The JSON text is encoded as ASCII bytes and sent with an application/json content type.
        var encoded = Encoding.ASCII.GetBytes(Json.Serialize(obj));
        BroadcastDebugMessage(AssembleMessage(messageType, encoded, "application/json"));
    }

    public void BroadcastDebugMessage(string messageType, byte[] obj) {
        BroadcastDebugMessage(AssembleMessage(messageType, obj, "application/octet-stream"));
    }

    public void BroadcastDebugMessage(string messageType) {
        // A message with no body still carries a Content-Length header of 0, but no Content-Type.
        BroadcastDebugMessage(AssembleMessage(messageType, new byte[0], null));
    }

    void BroadcastDebugMessage(byte[] data) {
        lock (_connections) {
            foreach (var connection in _connections) {
                connection.Send(data);
            }
        }
    }

    /// <summary>
    /// For example, "Ping" with an empty body and no content type yields "Ping\r\nContent-Length:
    /// 0\r\n\r\n" followed by the closing "\r\n". The header count gives the exact body size, so a
    /// reader can find the trailing CRLF.
    /// </summary>
    public static byte[] AssembleMessage(string messageType, byte[] data, string contentType) {
        var stream = new MemoryStream();

        var firstLine = Encoding.ASCII.GetBytes(messageType);
        stream.Write(firstLine, 0, firstLine.Length);

        var headers = new Dictionary<string, string>() {
            {"Content-Length", data.Length.ToString()},
        };

        if (!string.IsNullOrEmpty(contentType)) {
            headers.Add("Content-Type", contentType);
        }

        var joinedHeaders = "\r\n" + string.Join("\r\n", headers.Select(x => x.Key + ": " + x.Value).ToArray()) + "\r\n\r\n";
        firstLine = Encoding.ASCII.GetBytes(joinedHeaders);
        stream.Write(firstLine, 0, firstLine.Length);

        stream.Write(data, 0, data.Length);
        stream.WriteByte(13);
        stream.WriteByte(10);

        // The stream is read back from position 0 into a new array of its exact length.
        var len = (int)stream.Length;
        var tempArray = new byte[len];
        stream.Position = 0;
        stream.Read(tempArray, 0, len);
        return tempArray;
    }

    void Shutdown() {
        // Connections are disposed under the lock so that a broadcast or Update cannot use one
        // mid-disposal.
        lock (_connections) {
            foreach (var ele in _connections) {
                ele.Dispose();
            }
            _connections.Clear();
        }

        if (_socket != null) { _socket.Close(); }
        // .NET has no Thread.Abort; closing the socket above already ends the accept loop.
        if (_thread != null) { _thread.Join(1000); }

        _socket = null;
        _thread = null;
    }

    protected override void OnDestroy() {
        Shutdown();
        base.OnDestroy();
    }
}
