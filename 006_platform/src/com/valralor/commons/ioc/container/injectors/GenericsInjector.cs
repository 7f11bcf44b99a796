/*
 * Base for injectors that supply one generic type family. The key is the open generic definition
 * of T, or T itself when T is not generic. To build an instance, it scans the consumer's public
 * constructors for the first parameter whose class equals that key. It then passes that
 * parameter's type arguments to the subclass's abstract Create.
 */
using System;
using System.Collections.Generic;
using org.picocontainer;
using org.picocontainer.injectors;
using com.valralor.commons.system;

namespace com.valralor.commons.ioc.container.injectors {
	public abstract class GenericsInjector<T> : FactoryInjector<object> {
		/// <summary>
		/// Example: T = List&lt;string&gt; gives List&lt;&gt;, so Provides also accepts requests
		/// for List&lt;int&gt;.
		/// </summary>
		private readonly Type factoryClass = typeof(T).IsGenericType ? typeof(T).GetGenericTypeDefinition() : typeof(T);

		protected abstract object Create(PicoContainer container, List<Type> parameterClasses);

		public override object GetComponentKey() {
			return factoryClass;
		}

		public override bool Provides(Type requested) {
			return requested == factoryClass || (requested.IsGenericType && requested.GetGenericTypeDefinition() == factoryClass);
		}

		public override object GetComponentInstance(PicoContainer container, object into) {
			List<Type> classes = GetClasses(into);
			return Create(container, into, classes);
		}

		protected object Create(PicoContainer container, object into, List<Type> parameterClasses) {
			// With an InjectInto target, the subclass Create runs even when no matching parameter
			// was found and receives null. For any other target, a null list means no instance.
			if(into is InjectInto || parameterClasses != null) {
				return Create(container, parameterClasses);
			}
			return null;
		}

		private List<Type> GetClasses(object into){
			InjectInto injectInto = into as InjectInto;
			if(injectInto != null) {
				return FindTypesInConstructor(injectInto.GetIntoClass());
			}
			Type type = into as Type;
			if(type == null) {
				return null;
			}
			return FindTypesInConstructor(GenericsHelper.GetClass(type));
		}

		private List<Type> FindTypesInConstructor(Type injectClass){
			// Constructors are checked in the order reflection returns them, and the first one
			// with a matching parameter wins.
			foreach(System.Reflection.ConstructorInfo constructor in injectClass.GetConstructors()) {
				List<Type> list = GetClasses(constructor);
				if(list != null) {
					return list;
				}
			}
			return null;
		}

		private List<Type> GetClasses(System.Reflection.ConstructorInfo constructor){
			foreach(System.Reflection.ParameterInfo parameter in constructor.GetParameters()) {
				Type type = parameter.ParameterType;
				Type parameterClass = GenericsHelper.GetClass(type);
				if(parameterClass != null && parameterClass.Equals(factoryClass)) {
					return GenericsHelper.GetTypeParametersAsClasses(type);
				}
			}
			return null;
		}
	}
}
