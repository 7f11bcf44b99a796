/*
 * Plain data holder sent to the client for one map node: its identity, its visibility and progress
 * flags, and its battle details; @ref names a field ref.
 */
namespace platform.message.campaign {
	public class CampaignNodeView {
		public string id;
		public string kind;
		public string name;
		public string land;
		public bool place;
		public bool seen;
		public bool visited;
		public bool current;
		public bool reachable;
		public bool cleared;
		public bool locked;
		public string owner;
		public bool battle;
		public string @ref;
		public string opponent;
		public string faction;
		public string difficulty;
		public string twist;
	}
}
