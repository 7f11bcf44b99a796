/*
 * Recompiles every stored custom game as a single-player quickmatch or multiplayer unranked game,
 * saving compileSuccess false on errors and refreshed fields on success.
 */
using battle.setup;

namespace platform.model.entity.customgame
{
	public class CustomGameService
	{
		public static void RecompileAll()
		{
			int i = 0;
			foreach (var customGame in CustomGameEntity.FindAll())
			{
				SetupPipeCompiler.CompileInfo info = SetupPipeCompiler.Compile(customGame.code, customGame.isSinglePlayer ? global::battle.Game.GameType.SP_QUICKMATCH : global::battle.Game.GameType.MP_UNRANKED);
				if (info.errors.Count != 0)
				{
					customGame.compileSuccess = false;
					customGame.Save();
				}
				else
				{
					customGame.UpdateFields(info.game);
					customGame.compileSuccess = true;
					customGame.Save();

					// Closes the entity manager after every 100 successful compiles.
					if (++i % 100 == 0)
					{
						Dao.CloseEntityManager();
					}
				}
			}
			Dao.CloseEntityManager();
		}
	}
}
