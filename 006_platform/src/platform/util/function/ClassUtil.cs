/*
 * Builds an object by reflection from a class name or type plus a list of argument strings,
 * choosing the constructor whose parameters best fit the arguments. Each argument string becomes a
 * list of candidate typed values: an int, a float, a bool, an object built recursively when the
 * text parses to exactly one function, and last the string itself. Each constructor is scored by
 * how far down each argument's candidate list its first assignable value sits. The lowest score
 * wins. Failures are written to standard error and return null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using java.lang;

namespace platform.util.function {
	public class ClassUtil {
		/// <summary>
		/// Negative codes mark a constructor that can't be used; any real fitness is zero or more.
		/// </summary>
		private const int ERR_PARAMETER_COUNT = -1;
		private const int ERR_PARAMETER_TYPES = -2;
		private static IClassProvider emptyProvider = new ClassMapping();

		public static E NewInstance<E>(IClassProvider provider, Function function) where E : class {
			var clazz = provider.GetClass(function.name);
			if (clazz == null) {
				return null;
			}
			return NewInstance<E>(provider, clazz, function.args);
		}

		public static E NewInstance<E>(Type clazz, List<string> arguments) where E : class {
			return NewInstance<E>(emptyProvider, clazz, arguments);
		}

		private static E NewInstance<E>(IClassProvider provider, Type clazz, List<string> args) where E : class {
			// Constructors are ordered by metadata token so the result is the same on every run.
			// With the strict comparison below, the first constructor with the lowest score is
			// kept.
			var constructors = clazz.GetConstructors(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.OrderBy(c => c.MetadataToken)
				.ToArray();

			if (constructors.Length == 0) {
				Console.Error.WriteLine("Could not find any constructors: " + clazz.FullName);
				return null;
			}

			var typeMatches = GetTypeMatches(provider, args);

			int bestFitness = Int32.MaxValue;
			int bestError = 0;

			System.Reflection.ConstructorInfo bestConstructor = null;
			List<TypeValue> bestArgs = null;

			foreach (var constructor in constructors) {
				var outArgs = new List<TypeValue>();
				int fitness = GetTypeMatchFitness(constructor.GetParameters().Select(p => p.ParameterType).ToArray(), typeMatches, outArgs);

				if (fitness >= 0) {
					if (fitness < bestFitness) {
						bestFitness = fitness;
						bestArgs = outArgs;
						bestConstructor = constructor;
					}
				} else {
					// Among failures, the more negative code wins, so a type mismatch (-2) is
					// reported over a count mismatch (-1).
					if (fitness < bestError) {
						bestError = fitness;
					}
				}
			}

			if (bestConstructor == null) {
				if (ERR_PARAMETER_COUNT == bestError) {
					Console.Error.WriteLine("Could not find constructor with matching parameter count: " + clazz.FullName + " : " + args.Count);
				}
				if (ERR_PARAMETER_TYPES == bestError) {
					Console.Error.WriteLine("Could not find constructor with matching parameter types: " + clazz.FullName);
				}
				return null;
			}

			try {
				var argArray = TypeValue.GetValues(bestArgs);
				
				return (E) bestConstructor.Invoke(argArray);
			} catch (Exception e) {
				// Invoke wraps exceptions thrown inside the constructor, so the inner exception's
				// message is reported when there is one.
				Console.Error.WriteLine("Could not create instance: " + clazz.FullName + ": " + (e.InnerException ?? e).Message);
			}
			return null;
		}

		private static bool IsVarArgsLike(Type[] parameters) {
			return parameters.Length >= 1 && parameters[parameters.Length - 1].IsArray;
		}

		/// <summary>
		/// Example: parameters (int, string[]) accept one or more arguments, while (int, string)
		/// accept exactly two.
		/// </summary>
		private static bool IsTooFewArguments(Type[] parameters, int argumentCount) {
			if (parameters.Length != argumentCount) {
				if (!IsVarArgsLike(parameters)) {                        // doesn't support non-exact varargs
					return true;
				}
				if (parameters.Length > argumentCount + 1) {            // arg count isn't enough to use the array
					return true;
				}
			}
			return false;
		}

		private static List<TypeValue> GetEnumType(Type parameter, TypeValues typeValues) {
			//enum
			if (parameter.IsEnum) {
				var value = new TypeValue();
				if (EnumFromString(parameter, typeValues.param, value)) {
					return new List<TypeValue>() {
						value
					};
				}
			}
			return new List<TypeValue>();
		}

		private static List<TypeValue> GetNullType(Type parameter, TypeValues typeValues) {
			//null
			if ((!parameter.IsValueType || System.Nullable.GetUnderlyingType(parameter) != null) && typeValues.param.Equals("null")) {
				return new List<TypeValue>() {
					new TypeValue(parameter, (List<TypeValue>) null)
				};
			}
			return new List<TypeValue>();
		}

		private static List<TypeValue> GetArrayType(Type[] parameters, List<TypeValues> arguments, int i) {
			//array.
			if (i == parameters.Length - 1 && IsVarArgsLike(parameters)) {
				var parameter = parameters[i].GetElementType();     // e.g. for String[] it'll return String
				var typedArray = GetTypedArrayImplementing(arguments, i, arguments.Count - i, parameter);
				if (typedArray != null) {
					return new List<TypeValue> {
						new TypeValue(typedArray.GetType(), typedArray)
					};
				}
			}
			return new List<TypeValue>();
		}

		private static Type CastPrimitiveToBoxed(Type parameter, Type argument) {
			// Maps an int, float or bool candidate type to the matching nullable parameter type,
			// so the check below treats them as matching.
			if (argument == typeof(int) && parameter == typeof(int?) || (argument == typeof(float) && parameter == typeof(float?) || (argument == typeof(bool) && parameter == typeof(bool?)))) {
				return parameter;
			}
			return argument;
		}

		private static int GetTypeMatchFitness(Type[] parameters, List<TypeValues> args, List<TypeValue> outArgs) {
			//(parameter count doesn't match)
			if (IsTooFewArguments(parameters, args.Count)) {
				return ERR_PARAMETER_COUNT;
			}
			bool isVarArgsLike = IsVarArgsLike(parameters);
			int error = 0;
			for (int i = 0; i < parameters.Length; i++) {
				var parameter = parameters[i];
				// When a varargs-like constructor gets one argument fewer than it has parameters,
				// the array parameter receives an empty array.
				if (isVarArgsLike && args.Count == i) {
					outArgs.Add(new TypeValue(parameter, Array.CreateInstance(parameter.GetElementType(), 0)));
					continue;
				}
				var typeValues	= args[i];
				var types = new List<TypeValue>(typeValues.values);
				types.AddRange(GetEnumType(parameter, typeValues));
				types.AddRange(GetNullType(parameter, typeValues));
				// Candidate order sets the cost. The argument's own primitive, object and string
				// values come first, followed by enum, null and array candidates.
				types.AddRange(GetArrayType(parameters, args, i));

				bool matches = false;
				for (int j = 0; j < types.Count; j++) {
					var type = types[j];
					if (type != null && parameter.IsAssignableFrom(CastPrimitiveToBoxed(parameter, type.type))) {
						matches = true;
						outArgs.Add(types[j]);
						// Cost is the square of the candidate's index, so the first candidate
						// costs nothing. Example: for the text 5 with candidates int, float and
						// string (assuming no object is built), an int parameter costs 0, a float
						// parameter costs 1 and a string parameter costs 4.
						error += j * j;
						break;
					}
				}
				//parameter mismatch
				if (!matches) {
					return ERR_PARAMETER_TYPES;
				}
			}
			return error;
		}
		
		/// <summary>
		/// Returns null as soon as any argument lacks a candidate of the element type, so a partial
		/// array is never offered.
		/// </summary>
		private static object GetTypedArrayImplementing(List<TypeValues> typeValues, int startIndex, int count, Type clazz) {
			var argArray = new object[count];
			for (int i = 0; i < count; i++) {
				int fromIndex	= startIndex + i;
				object value	= typeValues[fromIndex].GetArgumentImplementing(clazz);

				if (value == null) {
					return null;
				}
				argArray[i] = value;
			}
			return GetTypedArray(clazz, argArray);
		}

		private static object GetTypedArray(Type clazz, object[] array) {
			var dest = Array.CreateInstance(clazz, array.Length);
			for (int i = 0; i < array.Length; i++) {
				dest.SetValue(array[i], i);
			}
			return dest;
		}

		private static bool EnumFromString(Type enumClass, string name, TypeValue target) {
			if (!enumClass.IsEnum) {
				return false;
			}
			name = name.ToLowerInvariant();
			foreach (var value in Enum.GetValues(enumClass)) {
				// Enum names match case-insensitively. For example, the text FOO matches a member
				// named Foo.
				if (value.ToString().ToLowerInvariant().Equals(name)) {
					target.type		= enumClass;
					target.value	= value;
					return true;
				}
			}
			return false;
		}

		private class TypeValue {
			public TypeValue() {}
			
			public TypeValue(Type type, object value) {
				this.type	= type;
				this.value	= value;
			}

			public TypeValue(Type type, List<TypeValue> values) {
				this.type	= type;
				this.values = values;
			}

			public bool IsArray() {
				return values != null;
			}

			public static object[] GetValues(List<TypeValue> typeValues) {
				var args = new object[typeValues.Count];
				for (int i = 0; i < typeValues.Count; i++) {
					args[i] = typeValues[i].value;
				}
				return args;
			}

			public Type		type;
			public	object	value;
			public	List<TypeValue>	values;
		}

		private class TypeValues {
			public readonly string param;
			public readonly List<TypeValue> values = new List<TypeValue>();

			public TypeValues(string param) {
				this.param = param;
			}

			public TypeValues Add(TypeValue value) {
				if (value != null) {
					values.Add(value);
				}
				return this;
			}

			public object GetArgumentImplementing(Type clazz) {
				foreach (var value in values) {
					if (clazz.IsInstanceOfType(value.value)) {
						return value.value;
					}
				}
				return null;
			}

			public static TypeValues Primitives(string param) {
				var values = new TypeValues(param);
				try {
					// Each parse that succeeds adds a candidate, and a failed parse adds nothing,
					// so one string can yield several candidates.
					int intValue = JavaNumbers.ParseInt(param);
					values.Add(new TypeValue(typeof(int), intValue));

				} catch (NumberFormatException) {}

				try {
					float floatValue = JavaNumbers.ParseFloat(param);
					values.Add(new TypeValue(typeof(float), floatValue));
				} catch (NumberFormatException) {}

				string pl = param.ToLowerInvariant();
				if (pl.Equals("true")) {
					values.Add(new TypeValue(typeof(bool), true));
				}
				if (pl.Equals("false")) {
					values.Add(new TypeValue(typeof(bool), false));
				}
				return values;
			}
		}

		private static List<TypeValues> GetTypeMatches(IClassProvider provider, List<string> @params) {
			var typeValues = new List<TypeValues>();
			foreach (var param in @params) {
				typeValues.Add(GetTypeMatches(provider, param));
			}
			return typeValues;
		}

		private static TypeValues GetTypeMatches(IClassProvider provider, string param) {
			var values = TypeValues.Primitives(param);

			// The argument is also tried as a function expression, which recurses into NewInstance
			// with the same provider. Text that parses into two or more functions is only
			// reported, never built.
			var functions = FunctionParserUtil.Parse(param);
			if (functions.Count == 1) {
				var obj = NewInstance<object>(provider, functions[0]);
				if (obj != null) {
					values.Add(new TypeValue(obj.GetType(), obj));
				}
			} else if (functions.Count >= 2) {
				Console.Error.WriteLine("Multiple functions not yet supported: " + param);
			}
			// The raw string is always added last, so a string parameter matches any argument,
			// though at that argument's highest cost.
			values.Add(new TypeValue(typeof(string), param));
			return values;
		}
	}
}
