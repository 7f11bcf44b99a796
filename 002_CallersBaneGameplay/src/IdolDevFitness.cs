namespace CallersBane.Gameplay
{
	/// <summary>
	/// Developer AI's fitness function for States where Idols are in focus. Takes into account
	/// all Idols on the board.
	/// </summary>
	public class IdolDevFitness : Fitness
	{
		private readonly double hpModifier;

		public IdolDevFitness(double hpModifier)
		{
			this.hpModifier = hpModifier;
		}

		public override double Evaluate(AiGameState gs)
		{
			double fitness = 0;
			int lostCount = 0;
			foreach (Idol idol in gs.Player.Board.Idols)
			{
				double hp = idol.Hp;
				fitness += hpModifier * hp;
				if (idol.IsDestroyed())
				{
					lostCount++;
				}
			}
			// Losing one idol costs 1 to 10 depending on Trust, while two or more cost 100 to 1000
			// each. For example, Trust 1 with two idols lost gives -2000.
			if (lostCount == 1)
			{
				fitness -= 1 + (9 * gs.Trust);
			}
			else if (lostCount == 2)
			{
				fitness -= 2 * (100 + (900 * gs.Trust));
			}
			else if (lostCount >= 3)
			{
				fitness -= lostCount * (100 + (900 * gs.Trust));
			}
			return fitness;
		}
	}
}
