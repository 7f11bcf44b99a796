using battle;
using java.lang;

namespace platform.service.spectate
{
	public static class SpectatePermissionExtensions
	{
		/// <summary>
		/// Registers the text used when a SpectatePermission is turned into a string.
		/// </summary>
		static SpectatePermissionExtensions()
		{
			JavaEnums.RegisterToString<SpectatePermission>(JavaToString);
		}
		
		/// <summary>
		/// Empty on purpose. Calling it runs the static constructor.
		/// </summary>
		public static void Register() {}
		
		public static bool IsAllowed(this SpectatePermission self)
		{
			// ALLOW and ALLOW_CHAT both allow watching.
			return self != SpectatePermission.DISALLOW;
		}

		public static bool IsChatAllowed(this SpectatePermission self)
		{
			return self == SpectatePermission.ALLOW_CHAT;
		}

		public static string JavaToString(this SpectatePermission self)
		{
			if (self == SpectatePermission.DISALLOW)
			{
				return "This game is not spectatable.";
			}
			if (self == SpectatePermission.ALLOW)
			{
				return "This game is spectatable (private chat).";
			}
			// Any value other than DISALLOW and ALLOW reads as public chat.
			return "This game is spectatable (public chat).";
		}
	}
}
