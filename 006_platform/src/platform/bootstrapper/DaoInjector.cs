/*
 * Container adapter that builds a Dao for the two requested generic type arguments.
 */
using System.Collections.Generic;
using com.valralor.commons.ioc.container.injectors;
using org.picocontainer;
using platform.model.entity;
namespace platform.bootstrapper
{
    public class DaoInjector : GenericsInjector<Dao<object, object>>
    {
        protected override object Create(PicoContainer container, List<System.Type> parameterClasses)
        {
            // With no type list the result is null. Otherwise the first two types pick Dao<A, B>
            // and are also passed to its constructor, and any further entries are ignored.
            if (parameterClasses != null)
            {
                System.Type daoClass = typeof(Dao<,>).MakeGenericType(parameterClasses[0],
                    parameterClasses[1]);
                return System.Activator.CreateInstance(daoClass, parameterClasses[0],
                    parameterClasses[1]);
            }
            return null;
        }
    }
}
