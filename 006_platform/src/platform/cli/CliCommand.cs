/*
 * Contract each CLI command implements: name matching, usage and description text, admin-role and
 * location checks, and Handle, which returns a CliResponse.
 */
using static platform.cli.Cli;
using platform.message.chat;
using platform.model.entity;
using System.Collections.Generic;

namespace platform.cli {
	public interface CliCommand {

		CliResponse Handle(Profile profile, List<string> arguments, List<string> options);

		bool RespondsTo(string command);

		string GetAction();

		string Usage();

		string Description();

		bool UsableBy(Profile.AdminRole role);

		bool UsableInLocation(UserLocation location);
	}

}
