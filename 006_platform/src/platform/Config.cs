/*
 * Holds the server mode and the identity of this node. SetMode records the mode in the system
 * property scrolls.mode. Mode returns DEV as written, and every Is*Mode check compares against
 * what Mode returns. NodeId reads scrolls.node.id and relies on IsDevMode when that property is
 * absent.
 */
using java.lang;
using platform.util;

namespace platform
{
	public class Config
	{
		public enum ServerMode
		{
			DEV,
			LOCALDEV,
			LOCALTEST,
			STAGE,
			PROD,
			PRODTEST
		}

		private const string DEFAULT_DEV_NODE_ID = "dev";

		public const string SYSTEM_CHAT_NAME = "System";

		public const string SYSTEM_GAME_NAME = "Caller's Bane";

		public static void SetMode(ServerMode mode)
		{
			java.lang.JavaSystem.SetProperty("scrolls.mode", mode.ToString());
		}

		public static ServerMode Mode()
		{
			return ServerMode.DEV;
		}

		public static bool IsStageMode()
		{
			return ServerMode.STAGE == Config.Mode();
		}

		public static bool IsDevMode()
		{
			// DEV, LOCALDEV and LOCALTEST all count as dev mode here, so code that gates on
			// IsDevMode treats the two local modes the same way as DEV.
			return ServerMode.DEV == Config.Mode() || Config.IsLocalDevMode() || Config.IsLocalTestMode();
		}

		public static bool IsLocalDevMode()
		{
			return ServerMode.LOCALDEV == Config.Mode();
		}

		public static bool IsLocalTestMode()
		{
			return ServerMode.LOCALTEST == Config.Mode();
		}

		public static bool IsProdMode()
		{
			return ServerMode.PROD == Config.Mode();
		}

		public static bool IsProdTestMode()
		{
			return ServerMode.PRODTEST == Config.Mode();
		}

		/// <summary>
		/// The property wins when it is set. Without it, a dev-mode node is called "dev", and any
		/// other mode throws a RuntimeException so that a node cannot start without an id.
		/// </summary>
		public static string NodeId()
		{
			string text = java.lang.JavaSystem.GetProperty("scrolls.node.id");
			if (text != null)
			{
				return text;
			}
			if (Config.IsDevMode())
			{
				return "dev";
			}
			throw new java.lang.RuntimeException("scrolls.node.id must be defined");
		}
	}
}
