/*
 * Delivers messages to other servers through one background thread that drains a bounded queue.
 * Post wraps the server address, the message and an optional profile id into a RelayEvent, then
 * offers it to the queue. The broadcast helpers pick their target servers by role. Init starts the
 * thread under a lock; until then, events only accumulate in the queue. Each event is JSON-encoded
 * inside a wrapper message and written over a new RelayConnection, which is closed afterwards.
 */
using System;
using System.Threading;
using java.util.concurrent;
using platform.message;
using platform.message.server;
using platform.model.entity;
using platform.util;

namespace platform.service.relay
{
	using Server = platform.model.entity.Server;
	public class RelayService
	{
		
		static readonly Relay relay = new Relay();

		public static void  Init()
		{
			// Locking on the type lets only one concurrent Init start the thread; a thread that
			// has died is replaced by a new one.
			lock(typeof(RelayService))
			{
				if (!relay.IsAlive())
				{
					relay.Start();
				}
			}
		}
		
		public static int Waiting()
		{
			return relay.Waiting();
		}
		
		/// <summary> Sends the given message to any game server/lobby server that is running. </summary>
		/// <param name="message">
		/// the message to relay.
		/// </param>
		public static void  PostToGameAndLobbies(Message message)
		{
			foreach (Server server in ServersService.Servers())
			{
				// A server holding both the GAME and LOBBY roles still receives the message only
				// once.
				if (server.Roles().Contains(Server.ServerRole.GAME) || server.Roles().Contains(Server.ServerRole.LOBBY))
				{
					Post(server, message);
				}
			}
		}
		
		/// <summary> Sends the given message to every lobby. </summary>
		/// <param name="message">
		/// the message to relay.
		/// </param>
		public static void PostToLobbies(Message message)
		{
			foreach (Server server in ServersService.Servers(Server.ServerRole.LOBBY))
			{
				Post(server, message);
			}
		}
		
		public static void  Post(Server server, Message message, int? toProfileId)
		{
			relay.Add(new RelayEvent(server.Ip(), server.port, message, toProfileId));
		}
		
		public static void  Post(Server server, Message message)
		{
			relay.Add(new RelayEvent(server.Ip(), server.port, message, null));
		}
		
		class Relay
		{
			Thread thread;
			
			/// <summary>
			/// Holds at most 100 pending events.
			/// </summary>
			readonly BlockingQueue<RelayEvent> queue = new LinkedBlockingQueue<RelayEvent>(100);
			
			public Relay()
			{
			}

			public bool IsAlive()
			{
				return (thread != null) && thread.IsAlive;
			}

			public void Start()
			{
				// As a background thread, it does not keep the process alive.
				thread = new Thread(Run) { IsBackground = true, Name = "relay-service-thread" };
				thread.Start();
			}
			
			public int Waiting()
			{
				return queue.Size();
			}
			
			public void  Add(RelayEvent relayEvent)
			{
				try
				{
					// If the queue is still full after one second, Offer returns false and the
					// event is silently dropped.
					queue.Offer(relayEvent, 1, TimeUnit.SECONDS);
				}
				catch (ThreadInterruptedException)
				{
					// ignored
				}
			}
			
			public void  Run()
			{
				while (true)
				{
					try
					{
						while (true)
						{
							// Take blocks until an event is available.
							DoRelay(queue.Take());
						}
					}
					catch (System.Exception e)
					{
						// Any failure is logged, the thread pauses for a second, and the loop
						// resumes with the next event; the failed event is not retried.
						LogUtil.game.Error("Something went wrong in the relay.", e);
						try
						{
							Thread.Sleep(1000);
						}
						catch (ThreadInterruptedException)
						{
							// ignored
						}
					}
				}
			}
			
			private void  DoRelay(RelayEvent relayEvent)
			{
				// When a target profile id is set, the message is wrapped as
				// RelayToProfileWrapperMessage; otherwise a plain RelayWrapperMessage is used.
				string json = JsonMessageEncoder.Encode(relayEvent.toProfileId != null ? (Message) new RelayToProfileWrapperMessage(relayEvent.message, relayEvent.toProfileId) : new RelayWrapperMessage(relayEvent.message));
				RelayConnection connection = null;
				try
				{
					connection = new RelayConnection(relayEvent.ip, relayEvent.port);
					connection.Send(json);
					connection.Flush();
				}
				finally
				{
					// The connection stays null if its constructor threw, so there is nothing to
					// close.
					if (connection != null)
					{
						connection.Close();
					}
				}
			}
		}
	}
}
