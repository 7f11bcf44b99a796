/*
 * Admin command for the tournament service. It fetches the service from the container's tournament
 * registry, then dispatches on the first argument to show status, open a tournament, cancel it,
 * award a match or disqualify a player. A TournamentException raised by the service comes back as
 * a failed response carrying its message.
 */
using CallersBane.Server.Tournament;
using com.valralor.commons.ioc.container;
using org.picocontainer;
using platform.message.chat;
using platform.model.entity;
namespace platform.cli.admin
{
	public class TournamentCommand : AdminCliCommand
	{
		public override CliResponse Handle(Profile sender, System.Collections.Generic.List<string> args, System.Collections.Generic.List<string> argsUnchanged)
		{
			TournamentService service = bootstrapper.ServerContainer.GetContainer()
				.GetComponent<TournamentRegistry>().Service;
			// A null service means this server runs no tournaments, and this is checked before any
			// argument.
			if (service == null)
			{
				return new CliResponse(false, "There are no tournaments on this server.");
			}
			if (args.Count == 0)
			{
				return new CliResponse(false, Usage());
			}
			try
			{
				// Subcommands are matched exactly and case-sensitively, and anything else returns
				// the usage text.
				switch (args[0])
				{
					case "status":
						{
							return new CliResponse(true, service.Status());
						}
					case "open":
						{
							int minutes;
							if (args.Count < 2 || args.Count > 3 || !TryInt(args[1], out minutes))
							{
								return new CliResponse(false, "/tournament open minutes [check-in minutes]");
							}
							// Check-in defaults to the configured minutes capped by the start
							// delay: with 30 configured and open 10, check-in is 10. A third
							// argument replaces this default.
							int checkin = System.Math.Min(service.Settings.CheckinMinutes, minutes);
							if (args.Count == 3 && !TryInt(args[2], out checkin))
							{
								return new CliResponse(false, "/tournament open minutes [check-in minutes]");
							}
							service.OpenNow(minutes, checkin);
							return new CliResponse(true, "A tournament starts in " + Minutes(minutes)
								+ "; check-in opens " + Minutes(checkin) + " before.");
						}
					case "cancel":
						{
							// The reason is every word after cancel taken from argsUnchanged and
							// joined by single spaces, so cancel server restart gives server
							// restart. With no words, a default reason is used.
							string reason = argsUnchanged.Count <= 1
								? "An admin called it off." : string.Join(" ", argsUnchanged.GetRange(1,
									argsUnchanged.Count - 1));
							service.Cancel(reason);
							return new CliResponse(true, "Cancelled; fees refunded.");
						}
					case "result":
						{
							if (args.Count != 2)
							{
								return new CliResponse(false, "/tournament result player");
							}
							// The player name comes from argsUnchanged, not args, and is passed on
							// as typed.
							service.Award(argsUnchanged[1]);
							return new CliResponse(true, argsUnchanged[1] + " wins their current match.");
						}
					case "dq":
						{
							if (args.Count != 2)
							{
								return new CliResponse(false, "/tournament dq player");
							}
							service.Disqualify(argsUnchanged[1]);
							return new CliResponse(true, argsUnchanged[1]
								+ " is out of the tournament.");
						}
					default:
						{
							return new CliResponse(false, Usage());
						}
				}
			}
			catch (TournamentException tournamentException)
			{
				return new CliResponse(false, tournamentException.Message);
			}
		}

		private static string Minutes(int n)
		{
			// A value of 1 gives 1 minute, and any other value, such as 0 or 5, gives the plural.
			return n.ToString() + (n == 1 ? " minute" : " minutes");
		}

		private static bool TryInt(string s, out int n)
		{
			// Accepts digits with an optional sign and surrounding white space, parsed with the
			// invariant culture.
			return int.TryParse(s, System.Globalization.NumberStyles.Integer,
				System.Globalization.CultureInfo.InvariantCulture, out n);
		}

		public override string GetAction()
		{
			return "tournament";
		}

		public override string Usage()
		{
			return "/tournament status | open minutes [check-in minutes] | "
				+ "cancel [reason] | result player | dq player";
		}

		public override string Description()
		{
			return "Runs the weekly tournament: its state, an extra event, calling it off, a match's"
				+ " result, a disqualification.";
		}

		public override bool RespondsTo(string action)
		{
			return action.ToLowerInvariant() == GetAction();
		}

		public override bool UsableInLocation(Cli.UserLocation location)
		{
			return true;
		}
	}
}
