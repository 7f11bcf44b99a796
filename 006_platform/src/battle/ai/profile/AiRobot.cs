/*
 * Platform-side AI opponent that wraps a CallersBane.Gameplay.AiRobot. While constructing, it
 * builds chat tables from every AiChatRuleEntity and AiChatGroupEntity and installs them as
 * AiChatTables.Default. It then creates the core robot, doing both steps inside one lock on the
 * AiChatTables type. Because of that lock, no other AiRobot constructor can replace the default
 * tables between those two steps. Turn responses, name changes and surrender are passed on to the
 * core robot.
 */
using battle.ai.profile;
using CallersBane.Gameplay;
using platform.model.entity;
using platform.model.entity.chat;
using java.lang;
using System.Collections.Generic;

namespace battle.ai.profile
{

	public class AiRobot : Robot
	{
		private readonly AiDifficulty difficulty;
		private readonly CallersBane.Gameplay.AiRobot robot;

		public AiRobot(Profile robotProfile, AiDifficulty difficulty, AiModules aiModules) : base(robotProfile)
		{
			this.difficulty = difficulty;
			lock (typeof(AiChatTables))
			{
				AiChatTables.Default = ChatTables();
				this.robot = new CallersBane.Gameplay.AiRobot(robotProfile.Id().Value, robotProfile.name, difficulty, aiModules);
			}
		}

		private static AiChatTables ChatTables()
		{
			AiChatTables t = new AiChatTables();
			foreach (AiChatRuleEntity r in AiChatRuleEntity.All())
			{
				AiChatTables.RuleRow row = new AiChatTables.RuleRow();
				row.Effect = r.effect;
				row.Criteria = r.criteria;
				// The probability goes through FloatToString and ParseDouble, so the double comes
				// from the float's text form rather than from widening its binary value.
				row.Probability = java.lang.JavaNumbers.ParseDouble(java.lang.JavaNumbers.FloatToString((float)r.probability));
				row.GroupId = r.groupId;
				t.Rules.Add(row);
			}
			foreach (AiChatGroupEntity g in AiChatGroupEntity.All())
			{
				AiChatTables.GroupRow row = new AiChatTables.GroupRow();
				row.Id = g.id;
				row.Response = g.response;
				row.RobotName = g.robotName;
				t.Groups.Add(row);
			}
			return t;
		}

		public override CallersBane.Gameplay.Robot CoreRobot()
		{
			return robot;
		}

		/// <summary>
		/// Sets both the profile name and the core robot's name so the two stay the same.
		/// </summary>
		public void SetName(string name)
		{
			this.name = name;
			robot.Name = name;
		}

		public void SurrenderNextTurn()
		{
			robot.SurrenderNextTurn();
		}

		public AiDifficulty GetDifficulty()
		{
			return difficulty;
		}

		public override List<Effect> RespondTo(List<Effect> effects)
		{
			return robot.RespondTo(effects);
		}
	}

}
