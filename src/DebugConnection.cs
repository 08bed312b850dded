using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using UnityEngine;

// an async tcp client/server pair
public class AsyncTCPClient
{
	public delegate void ConnectDelegate(AsyncTCPClient client);
	public delegate void ReceiveDelegate(AsyncTCPClient client, byte[] bytes, int offset, int size);
	public delegate void DisconnectDelegate(AsyncTCPClient client);
	public delegate void LogDelegate(string s);

	public ConnectDelegate onConnect;
	public ReceiveDelegate onReceive;
	public DisconnectDelegate onDisconnect;
	public LogDelegate onLog;

	public Socket socket;
	public object data;
	private byte[] receiveBuffer = new byte[32768];
	Action asyncConnectedCallback;

	Thread thread;

	//================================================================================

	public AsyncTCPClient()
	{
	
	}

	public AsyncTCPClient(Socket s)
	{
		// from a server accept, the listener starts the read thread once the accept callback has run

		socket = s;
		thread = new Thread(ThreadCallback);
	}

	internal void StartReceiving()
	{
		thread.Start();
	}

	public void Connect(IPAddress address, int port)
	{
		socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

		try {
			socket.Connect(address, port);
			thread = new Thread(ThreadCallback);
			thread.Start();
		} catch (Exception e) {
			Log("Connection failed with {0}", e);
			socket.Close();
			socket = null;
			throw;
		}
	}

	public void Send(byte[] bytes, int offset, int size)
	{
		try {
			int sent_count = socket.Send(bytes, offset, size, SocketFlags.None);
			if (sent_count != size) {
				Log("Closing socket as failed to send all bytes");
				Disconnect();
			}
		} catch (Exception e) {
			Log("Exception attempting to begin send {0}", e);
			Disconnect();
		}
	}

	public void Disconnect()
	{
		Socket s = socket;
		if (s != null) {
			s.Close();
			socket = null;
			thread.Join();
		}
	}

	void ThreadCallback()
	{
		// be polite and call back on connect (so it's symmetric to the server accept)
		if (onConnect != null)
			onConnect(this);

		try {
			while (socket != null) {
				if (socket.Poll(-1, SelectMode.SelectRead)) {
					int received_count = socket.Receive(receiveBuffer);
					if (received_count>0) {
						if (onReceive != null)
							onReceive(this, receiveBuffer, 0, received_count);
					} else {
						Log("Closing socket as receive returned 0 bytes");
						break;
					}
				} else {
					Log("Closing socket as read poll returned false");
					break;
				}
			}
		} catch (Exception e) {
			Log("Closing socket due to exception in read thread {0}", e);
		}

		Socket s = socket;
		if (s != null) {
			s.Close();
			socket = null;
		}

		if (onDisconnect != null)
			onDisconnect(this);
	}

	void Log(string format, params object[] args)
	{
		if (onLog != null)
			onLog(string.Format(format, args));
	}
}

public class AsyncTCPListener
{
	public delegate void LogDelegate(string s);

	public LogDelegate onLog;

	Thread thread;
	Socket listener;
	int port;
	Action<AsyncTCPClient> asyncAcceptCallback;

	//================================================================================

	public AsyncTCPListener()
	{
	
	}

	public void StartListening(int _port, Action<AsyncTCPClient> _asyncAcceptCallback)
	{
		port = _port;
		asyncAcceptCallback = _asyncAcceptCallback;
		try {
			IPEndPoint local_end_point = new IPEndPoint(IPAddress.Any, port);
			listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			listener.Bind(local_end_point);
			listener.Listen(100);
			thread = new Thread(ThreadCallback);
			thread.Start();
		} catch (Exception e) {
			Log("Exception starting listening: {0}", e);
			throw;
		}
	}

	public void StopListening()
	{
		if (listener != null) {
			listener.Close();
			listener = null;
			if (thread != null)
				thread.Join();
		}
	}

	void Log(string format, params object[] args)
	{
		if (onLog != null)
			onLog(string.Format(format, args));
	}

	//----------------

	void ThreadCallback()
	{
		while (listener != null) {
			// when we close the listener for whatever reason then we'll get an exception, a null socket, or the normal socket

			try {
				Socket accepted_socket = listener.Accept();
				if (accepted_socket == null) {
					Log("Stopped listener thread due to null socket");
					break;
				}

				AsyncTCPClient client = new AsyncTCPClient(accepted_socket);
				asyncAcceptCallback(client);
				client.StartReceiving();
			} catch (Exception e) {
				Log("Pause listener thread due to exception {0}", e);
				Thread.Sleep(1000); // wait for a little bit in case it's due to reaching the max number of open sockets or something to prevent dos
			}
		}
	}
}

// a tcp stream that manages connections, decodes the byte stream into methods that operate on messages, and
// calls back on a thread safe update() for processing
public class BufferedTCP
{
	public class Connection
	{
		public BufferedTCP tcp;
		public AsyncTCPClient client;
		public Socket socket => client.socket;
		public IPEndPoint localEndPoint;
		public IPEndPoint remoteEndPoint;

		public int receiveBufferPos;
		public byte[] receiveBuffer = new byte[16384];

		public void Send(int msg_id, byte[] bytes)
		{
			tcp.Send(this, msg_id, bytes);
		}

		public void Send(int msg_id, byte[] bytes, int offset, int size)
		{
			tcp.Send(this, msg_id, bytes, offset, size);
		}

		public void Disconnect()
		{
			client.Disconnect();
		}
	}

	public delegate void ConnectDelegate(Connection conn);
	public delegate void ReceiveDelegate(Connection conn, int msg_id, byte[] bytes);
	public delegate void DisconnectDelegate(Connection conn);

	public ConnectDelegate onConnect;
	public ReceiveDelegate onReceive;
	public DisconnectDelegate onDisconnect;

	AsyncTCPListener listener;

	List<Connection> connections = new List<Connection>();

	Queue<Action> asyncOperations = new Queue<Action>();

	byte[] sendBuffer = new byte[16384];

	//================================================================================

	public BufferedTCP()
	{
	
	}

	public void StartListening(int port)
	{
		if (listener != null)
			throw new Exception("Already listening");

		listener = new AsyncTCPListener();
		listener.onLog = AsyncLog;
		listener.StartListening(port, (client)=>{Accept(client);});
	}

	public void StopListening()
	{
		if (listener != null)
			listener.StopListening();
		listener = null;
	}

	public void Connect(IPAddress addr, int port)
	{
		AsyncTCPClient client = new AsyncTCPClient();
		client.onLog = AsyncLog;
		client.onConnect = AsyncClientConnect;
		client.Connect(addr, port);
	}

	public void Disconnect(Connection conn)
	{
		conn.client.Disconnect();
	}

	public void Close()
	{
		StopListening();
		for (int i=0; i<connections.Count; ++i)
			Disconnect(connections[i]);
	}

	public void Update()
	{
		// do async received messages on main thread
		while (true) {
			Action f;
			lock (asyncOperations) {
				if (asyncOperations.Count == 0)
					break;
				f = asyncOperations.Dequeue();
			}
			f();
		}
	}

	public void Send(Connection conn, int msg_id, byte[] bytes)
	{
		Send(conn, msg_id, bytes, 0, bytes.Length);
	}

	// message layout is int32 size_with_header, int32 msg_id, size_without_header bytes
	public void Send(Connection conn, int msg_id, byte[] bytes, int offset, int size)
	{
		// [length][id][...]

		int send_size = size + 8;
		if (sendBuffer.Length < send_size) {
			Debug.LogFormat("Resizing send buffer from {0} to {1}", sendBuffer.Length, send_size);
			Array.Resize(ref sendBuffer, send_size);
		}

		Buffer.BlockCopy(BitConverter.GetBytes(send_size), 0, sendBuffer, 0, 4);
		Buffer.BlockCopy(BitConverter.GetBytes(msg_id), 0, sendBuffer, 4, 4);
		Buffer.BlockCopy(bytes, offset, sendBuffer, 8, size);

		conn.client.Send(sendBuffer, 0, send_size);
	}


	void Accept(AsyncTCPClient client)
	{
		Connection conn = new Connection();
		conn.tcp = this;
		conn.client = client;
		conn.client.onReceive = AsyncClientReceive;
		conn.client.onDisconnect = AsyncClientDisconnect;
		conn.client.onLog = AsyncLog;
		conn.localEndPoint = (IPEndPoint)client.socket.LocalEndPoint;
		conn.remoteEndPoint = (IPEndPoint)client.socket.RemoteEndPoint;
		client.data = conn;

		lock (asyncOperations) {
			asyncOperations.Enqueue(()=>{
				connections.Add(conn);
				if (onConnect != null)
					onConnect(conn);
			});
		}
	}

	void AsyncClientConnect(AsyncTCPClient client)
	{
		// do a new connection made to a server
		Accept(client);
	}

	void AsyncClientReceive(AsyncTCPClient client, byte[] buff, int offset, int size)
	{
		// buffering like this isn't efficient but we can use a memory stream and buffer from there
		// instead of using a queue of arrays

		Connection conn = (Connection)client.data;

		AsyncLog(string.Format("Received {0}B from {1}", size, conn.remoteEndPoint));

		while (size > 0) {

			// accumulate any bytes until we have the length
			if (conn.receiveBufferPos < 4) {
				int recv = 4 - conn.receiveBufferPos;
				if (size < recv)
					recv = size;
				Buffer.BlockCopy(buff, offset, conn.receiveBuffer, conn.receiveBufferPos, recv);
				offset += recv;
				size -= recv;
				conn.receiveBufferPos += recv;
			}

			// if we have the length, grow the buffer, accumulate
			if (conn.receiveBufferPos >= 4) {
				int msgsize = BitConverter.ToInt32(conn.receiveBuffer, 0);

				// every message carries at least the 8 byte header
				if (msgsize < 8)
					throw new Exception(string.Format("Invalid message size {0} from {1}", msgsize, conn.remoteEndPoint));

				int recv = msgsize - conn.receiveBufferPos;
				if (size < recv)
					recv = size;

				// grow the buffer as the bytes actually arrive rather than up front from the header
				int needed = conn.receiveBufferPos + recv;
				if (needed > conn.receiveBuffer.Length) {
					int newsize = Math.Min(msgsize, Math.Max(needed, conn.receiveBuffer.Length * 2));
					AsyncLog(string.Format("Resizing receive buffer from {0} to {1}", conn.receiveBuffer.Length, newsize));
					Array.Resize(ref conn.receiveBuffer, newsize);
				}

				Buffer.BlockCopy(buff, offset, conn.receiveBuffer, conn.receiveBufferPos, recv);
				offset += recv;
				size -= recv;
				conn.receiveBufferPos += recv;

				if (conn.receiveBufferPos == msgsize) {
					// we have the full message, emit it
					// message layout is int32 size, int32 msg_id, size-form bytes
					int msg_id = BitConverter.ToInt32(conn.receiveBuffer, 4);
					byte[] msg = new byte[msgsize-8];
					Buffer.BlockCopy(conn.receiveBuffer, 8, msg, 0, msg.Length);

					conn.receiveBufferPos = 0;

					lock (asyncOperations) {
						asyncOperations.Enqueue(()=>{
							if (onReceive!=null)
								onReceive(conn, msg_id, msg);
						});
					}
				}
			}
		}
	}

	void AsyncClientDisconnect(AsyncTCPClient client)
	{
		lock (asyncOperations) {
			asyncOperations.Enqueue(()=>{
				Connection conn = (Connection)client.data;
				connections.Remove(conn);
				if (onDisconnect != null)
					onDisconnect(conn);
			});
		}
	}

	void AsyncLog(string s)
	{
		lock (asyncOperations)
			asyncOperations.Enqueue(()=>{Debug.Log(s);});
	}
}
