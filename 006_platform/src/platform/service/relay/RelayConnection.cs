using System;
using System.Net.Sockets;
using System.IO;
using System.Text;

namespace platform.service.relay
{
	internal class RelayConnection
	{
		private readonly string ip;
		private readonly TcpClient socket;
		private readonly StreamWriter @out;
		private bool closed;

		internal RelayConnection(string ip, int port)
		{
			this.ip = ip;
			try 
			{
				socket = new TcpClient(ip, port);
			} 
			catch (SocketException e) 
			{
				// Wrapped so that callers deal with a single IOException type.
				throw new IOException(e.Message, e);
			}
			// UTF-8 without a byte order mark, so the stream starts with the first message and not
			// BOM bytes.
			@out = new StreamWriter(socket.GetStream(), new UTF8Encoding(false));
		}

		internal void Send(string msg)
		{
			try
			{
				@out.Write(msg);
				// Flushed per message, so each one is sent without waiting for later writes.
				@out.Flush();
			}
			catch (IOException)
			{
				// Our connection to this server is broken. We can't do anything except wait for the. Relay service to notice and reconnect.
			}
		}

		internal bool IsClosed()
		{
			return closed;
		}

		internal void Flush()
		{
			try
			{
				@out.Flush();
			}
			catch (IOException)
			{
				// Ignore
			}
		}

		internal void Close()
		{
			try
			{
				@out.Close();
			}
			catch (IOException)
			{
				// Ignore
			}
			try
			{
				// Set before closing the socket, so IsClosed is true even if Close throws.
				closed = true;
				socket.Close();
			}
			catch (Exception)
			{
				// Ignore
			}
		}

		internal string Ip()
		{
			return ip;
		}
	}
}
