/*
 * Admin command listing every online profile with its rooms and whether it is in an unfinished
 * game.
 */
using System.Text;
using battle;
using platform.message.chat;
using platform.model.entity;
using platform.service;
using platform.util;
namespace platform.cli.admin
{
	public class Who : AdminCliCommand
	{
		public override CliResponse Handle(Profile sender, System.Collections.Generic.List<string> args, System.Collections.Generic.List<string> argsUnchanged)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Online users:\n");
			foreach (Profile profile in UserRegistry.AllProfiles())
			{
				System.Collections.Generic.List<Room> rooms = RoomRegistry.RoomsFor(profile);
				StringBuilder roomNamesString = new StringBuilder();
				// Room names are joined with commas, so rooms A and B give rooms[A, B], and no
				// rooms give rooms[].
				for (int i = 0; i < rooms.Count; i++)
				{
					roomNamesString.Append(rooms[i].name);
					if (i < rooms.Count - 1)
					{
						roomNamesString.Append(", ");
					}
				}
				// Playing is yes only when the profile has a game and that game is not over, so a
				// finished game that is still registered counts as no.
				Game game = GameRegistry.GameFor(profile);
				bool playing = false;
				if (game != null)
				{
					playing = !game.IsGameOver();
				}
				sb.Append("\n").Append(profile.name).Append(" -- rooms[").Append(roomNamesString)
					.Append("] playing[").Append(playing ? "yes" : "no").Append("]");
			}
			return new CliResponse(true, sb.ToString());
		}

		public override string GetAction()
		{
			return "who";
		}

		public override string Usage()
		{
			return "/who";
		}

		public override string Description()
		{
			return "List online users and their current status.";
		}
	}
}
