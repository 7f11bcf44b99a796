using System;
using System.Reflection;

namespace com.google.gson {
	/// <summary>An immutable data object that holds all of the metadata associated with a field.</summary>
	/// 
	/// <seealso cref="ExclusionStrategy"/>
	public sealed class FieldAttributes {
		private readonly FieldInfo field;

		///<summary>
		///Constructs a new field attributes object from the {@code field}.
		///</summary>
		///
		///<param name="field">
		///the field object that holds the attributes
		///</param>
		public FieldAttributes(FieldInfo field) {
			this.field = field;
		}

		/**
		 * Returns the annotation that is of the specified type.
		 *
		 * @param <T> the type of the annotation being retrieved
		 * @return the annotation instance, or {@code null} if it does not exist.
		 */
		public T GetAnnotation<T>() where T : Attribute {
			// Inherited attributes are not searched; returns null when absent.
			return (T) Attribute.GetCustomAttribute(field, typeof(T), false);
		}

		///<summary>Gets the name of the field.</summary>
		public String GetName() {
			return field.Name;
		}

		///<summary>Returns the {@code Class} object that this field represents.</summary>
		public Type GetDeclaredClass() {
			// Type of the field's value, not of its owner.
			return field.FieldType;
		}

		///<summary>Returns the {@code Class} object of the class that declares this field.</summary>
		public Type GetDeclaringClass() {
			return field.DeclaringType;
		}
	}
}
