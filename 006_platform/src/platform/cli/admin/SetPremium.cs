/*
 * Admin command that switches a profile between premium and demo by name, refusing any change that
 * would leave the state as it is.
 */
using System.Collections.Generic;
using platform.message.chat;
using platform.model.entity;
using platform.service;
using platform.util;

namespace platform.cli.admin
{
    public class SetPremium : AdminCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            // Exactly two arguments are accepted, the profile name and the flag, as in /setPremium
            // somename 1.
            if (args.Count != 2)
            {
                return new CliResponse(false, "Illegal number of arguments.");
            }
            // The name is lower-cased before the lookup, and the reply uses the stored user.name
            // rather than the typed text.
            Profile user = Profile.FindByName(java.lang.JString.ToLowerCase(java.util.JavaLists.Get<string>(args, 0)));
            if (user == null)
            {
                return new CliResponse(false, "Could not find any user with that name.");
            }
            // ParseBoolean reads the flag, and the usage text lists 0 and 1.
            bool on = AbstractCliCommand.ParseBoolean(java.util.JavaLists.Get<string>(args, 1));
            if (on && user.featureType == Profile.FeatureType.PREMIUM)
            {
                return new CliResponse(false, "The profile already has unlocked the game.");
            }
            // Any feature type other than PREMIUM counts as demo, so switching off any non-premium
            // profile is refused.
            if (!on && user.featureType != Profile.FeatureType.PREMIUM)
            {
                return new CliResponse(false, "The profile is already demo.");
            }
            if (on)
            {
                ProfileUtil.SetToPremium(user);
            }
            else
            {
                ProfileUtil.SetToDemo(user);
            }
            return new CliResponse(true, on ? "Successfully unlocked the game for " + user.name : "Successfully changed to demo for " + user.name);
        }

        public override string GetAction()
        {
            return "setPremium";
        }

        public override string Usage()
        {
            return "/setPremium name 0|1";
        }

        public override string Description()
        {
            return "Unlocks the game for a profile (demo upgrade to premium).";
        }

        public override bool RespondsTo(string action)
        {
            // Matches the action case-insensitively, so /SETPREMIUM and /setpremium both reach
            // this command.
            return java.lang.JString.ToLowerCase(action).Equals(java.lang.JString.ToLowerCase(GetAction()));
        }

        public override bool UsableInLocation(Cli.UserLocation location)
        {
            return true;
        }
    }
}
