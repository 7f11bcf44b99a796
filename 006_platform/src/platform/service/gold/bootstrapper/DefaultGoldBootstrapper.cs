/*
 * Registers the four gold components as cached, so the container builds each one once and resolves
 * its constructor dependencies, such as ProfileDataService and VarsService, from the same
 * container.
 */
using com.valralor.commons.ioc.container;
using org.picocontainer;
using platform.service.gold;

namespace platform.service.gold.bootstrapper
{
	public class DefaultGoldBootstrapper : Bootstrapper
	{
		public void RegisterDependencies(MutablePicoContainer container)
		{
			container.As(new[] { Characteristics.CACHE }).AddComponent(typeof (ProfileGoldBalanceValidator));
			container.As(new[] { Characteristics.CACHE }).AddComponent(typeof (GoldBalanceModifier));
			container.As(new[] { Characteristics.CACHE }).AddComponent(typeof (GoldTransferFeeCalculator));
			container.As(new[] { Characteristics.CACHE }).AddComponent(typeof (GoldTransferer));
		}
	}
}
