/*
 * Creates and saves 9,990 profiles named @loadtester-10 to @loadtester-9999. Each name fills every
 * constructor argument and the user UUID.
 */
using platform.model.entity;

namespace scripts
{
	public class LoadTestSetup
	{
		public void SetUnitDefaultRules()
		{
			for (int i = 10; i < 10000; i++)
			{
				string text = "@loadtester-" + i;
				Profile profile = new Profile(text, text, text);
				profile.userUuid = (text);
				profile.Save();
			}
			Dao.CloseEntityManager();
		}
	}
}
