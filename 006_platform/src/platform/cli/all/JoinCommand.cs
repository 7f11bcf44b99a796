using System.Collections.Generic;
using platform.message.chat;
using platform.message.room;
using platform.model.entity;
using platform.service;

namespace platform.cli.all
{
    /// <summary>
    /// Joins a chat room by name, creating it if it doesn't exist; bans and full rooms apply as
    /// when entering a room from the room list.
    /// </summary>
    public class JoinCommand : AbstractCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            var roomName = GetRemainingAsOne(argsUnchanged, 0).Trim();
            if (roomName.Length == 0)
            {
                return new CliResponse(false, GetAction() + " takes <room> as argument.");
            }
            // The room is entered through the normal room message, as if the client had sent it.
            var enter = new RoomEnter(roomName);
            enter.Init();
            MessageCenter.Receive(enter);
            return null;
        }

        public override string GetAction()
        {
            return "join";
        }

        public override string Usage()
        {
            return "/join <room>";
        }

        public override string Description()
        {
            return "Joins a chat room.";
        }

        public override bool UsableBy(Profile.AdminRole adminRole)
        {
            return true;
        }
    }
}
