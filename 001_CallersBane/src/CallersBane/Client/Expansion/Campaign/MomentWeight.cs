/*
 * Three weights, Small, Big and Epic, in declared order.
 */
namespace CallersBane.Client.Expansion.Campaign
{
	public enum MomentWeight
		{
		Small,

		Big,

		Epic,
		}
}
