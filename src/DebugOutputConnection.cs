using UnityEngine;
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MiniJSON;

/// <summary>
/// This class represents one connection to the debugger. It mostly contains asynchronous data transfer
/// and decoding functions.
/// </summary>
public class DebugOutputConnection : IDisposable
{
    // Read buffer
    private BufferedStream _bufferedStream;
    // Binary reader operating on read buffer
    private BinaryReader _binaryReader;
    
    // Network stream used for communication.
    private NetworkStream _stream;
    
    // Thread handling command read operations.
    private Thread _thread;
	
	/// <summary>
	/// Filled by the reader thread and drained by Update on the main thread; every access takes
	/// this lock.
	/// </summary>
	private Queue<DebugOutputServerMessage> _messageQueue = new Queue<DebugOutputServerMessage>();
	
    // If true, no read or write operations can be done with this connection.
    private bool _disconnected = false;
	
    /// <summary>
    /// Return whether this connection is disconnected.
    /// </summary>
    public bool Disconnected
    {
        get
        {
            return _disconnected;
        }

        private set
        {
            _disconnected = value;
        }
    }
	
	/// <summary>
	/// Initializes a connection from the socket.Asynchronously listens for commands.
	/// </summary>
	/// <param name="socket">Socket to read and write data from..</param>
	public DebugOutputConnection(Socket socket)
	{
        _stream = new NetworkStream(socket);
        
        _bufferedStream = new BufferedStream(_stream);
        _binaryReader = new BinaryReader(_bufferedStream);
        
        // Reading blocks, so it runs on its own thread; the Thread is not stored in _thread.
        Thread thread = new Thread(Read);
        thread.IsBackground = true;
        thread.Start();
	}
	
	/// <summary>
	/// Handles any commands which have been received over the connection.
	/// </summary>
	public void Update()
	{
		// Commands are handled while the lock is held, so the reader thread waits until the whole
		// batch is done.
		lock(_messageQueue)
		{
            while(_messageQueue.Count > 0)
            {
			    DebugOutputServerMessage message = _messageQueue.Dequeue();
			
			    RemoteController.HandleCommand(this, message._MessageType, message._ContentType, message._Data);
            }
		}
	}

	public void SendMessage(string messageType, object obj)
	{
		// ASCII encoding turns non-ASCII characters in the JSON into '?'.
		byte[] data = Encoding.ASCII.GetBytes(Json.Serialize(obj));
		
		Send(DebugOutputServer.AssembleMessage(messageType, data, "application/json"));
	}
	
	/// <summary>
	/// Sends a message over.
	/// </summary>
	/// <param name="messageType">Message type.</param>
	/// <param name="obj">Data.</param>
	public void SendMessage(string messageType, byte[] obj)
	{
		Send(DebugOutputServer.AssembleMessage(messageType, obj, "application/octet-stream"));
	}

    public void SendMessage(string messageType, string content)
    {
        Send(DebugOutputServer.AssembleMessage(messageType, Encoding.ASCII.GetBytes(content), "text/plain"));
    }

    /// <summary>
    /// Sends a data buffer over this connection.
	/// </summary>
	/// <param name="data">Data to send over the connection.</param>
	public void Send(byte[] data)
	{
        if (Disconnected)
        {
            return;
        }
        // A write failure marks the connection disconnected; later sends are dropped silently.
        try
        {
            _stream.Write(data, 0, data.Length);
        }
        catch (IOException)
        {
            Disconnected = true;
        }
        catch (ObjectDisposedException)
        {
            Disconnected = true;
        }
	}
	
	/// <summary>
	/// Reads requests from the server.
	/// </summary>
	private void Read()
	{
		// On .NET an exception escaping a thread ends the whole process, so the end of the stream
		// (client gone, or Dispose) ends this reader thread and the connection.
		try { ReadMessages(); }
		catch (IOException) { Disconnected = true; }
		catch (ObjectDisposedException) { Disconnected = true; }
	}

	private void ReadMessages()
	{
		string messageType;
		
        while (true)
        {
            // Wire format: a message-type line, header lines ending with a blank line, then an
            // optional body of content-length bytes followed by a CRLF.
            messageType = ReadLine(_binaryReader);
            
            Dictionary<string, string> messageHeaders = new Dictionary<string, string>();
            
			// read the message headers
			while (true)
			{
                string headerLine = ReadLine(_binaryReader);
				
				if (headerLine == string.Empty) break;
				
                // Splits on the first colon only, so header values may themselves contain colons.
                string[] split = headerLine.Split(new char[] { ':' }, 2).Select(x => x.Trim()).ToArray();
				// Lines without a colon are ignored.
				if (split.Length < 2) continue;
				// Header names are lower-cased so lookups do not depend on case.
				messageHeaders[split[0].ToLower()] = split[1];
			}
			
			byte[] data = new byte[0];
            
            string contentType = String.Empty;
			
			if (messageHeaders.ContainsKey("content-length"))
			{
                int messageSize;
                // An unparsable or negative length ends the read loop, because the stream position
                // can no longer be trusted.
                if (!int.TryParse(messageHeaders["content-length"], out messageSize) || messageSize < 0)
                {
                    Disconnected = true;
                    return;
                }
				
                data = ReadBody(_binaryReader, messageSize);
                
				// Consumes the CRLF that follows the body.
				ReadLine(_binaryReader);
                
                // if no content type, default to text/plain
                if (! messageHeaders.TryGetValue("content-type", out contentType))
                {
                    // Without a body, contentType stays empty and data is a zero-length array.
                    contentType = "text/plain";
                }
            }
			
			lock(_messageQueue)
			{
                DebugOutputServerMessage osm = new DebugOutputServerMessage();
                osm._MessageType = messageType;
                osm._Data = data;
                osm._ContentType = contentType;
                
				_messageQueue.Enqueue(osm);
			}
        }
	}
    
    private static byte[] ReadBody(BinaryReader reader, int length)
    {
        using (MemoryStream body = new MemoryStream())
        {
            byte[] chunk = new byte[4096];
            int remaining = length;
            while (remaining > 0)
            {
                int read = reader.Read(chunk, 0, Math.Min(chunk.Length, remaining));
                // If the stream ends early, the body is returned shorter than length.
                if (read == 0) break;
                body.Write(chunk, 0, read);
                remaining -= read;
            }
            return body.ToArray();
        }
    }

    private string ReadLine(BinaryReader reader)
    {
        StringBuilder returnStr = new StringBuilder();
        
        // An end of stream here is not caught, so it escapes and stops the reader thread.
        char lastChar = reader.ReadChar();
        
        while (true)
        {
            try
            {
                char nextChar = reader.ReadChar();
                
                // Only CRLF ends a line; a lone '\n' stays in the text.
                if (lastChar == '\r' && nextChar == '\n')
                {
                    return returnStr.ToString();
                }
                else
                {
                    returnStr.Append(lastChar);
                    lastChar = nextChar;
                }
            }
            catch (EndOfStreamException)
            {
                // At end of stream the pending character is kept and the partial line is returned.
                returnStr.Append(lastChar);
                return returnStr.ToString();
            }
        }
    }

    /// <summary>
    /// Closes the connection's stream to free up its resources.
	/// </summary>
	public void Dispose()
	{
        if (_stream == null)
        {
            return;
        }
		
        _stream.Close();
        _stream = null;
	}
}
