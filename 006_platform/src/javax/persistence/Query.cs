using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using CallersBane.Server.Store;

namespace javax.persistence {

	/// <summary>
	/// One stored row of an entity's table as a query sees it: values are read by property name
	/// (or by column name), as the store keeps them, without building the entity.
	/// </summary>
	public class Row {
		internal readonly EntityMapping Mapping;
		internal readonly object[] Cells;
		private readonly EntityManager em;

		internal Row(EntityMapping mapping, object[] values, EntityManager em) { Mapping = mapping; Cells = values; this.em = em; }

		internal int IndexOf(string name) {
			var p = Mapping.FindProperty(name);
			int i = p != null && p.Kind != PropertyMapping.Kinds.OneToMany ? p.Column : Mapping.Table.Schema.ColumnIndex(name);
			if (i < 0) throw new ArgumentException("Unknown property or column '" + name + "' of " + Mapping.Table.Name);
			return i;
		}

		/// <summary>The stored value of a property, or of a column when no property has the name.</summary>
		public object this[string name] => Cells[IndexOf(name)];
		/// <summary>The stored value of a column.</summary>
		public object Col(string column) {
			int i = Mapping.Table.Schema.ColumnIndex(column);
			if (i < 0) throw new ArgumentException("Unknown column '" + column + "' of " + Mapping.Table.Name);
			return Cells[i];
		}
		/// <summary>NULL reads as 0 and false, as a result set does.</summary>
		public long Long(string name) => Convert.ToInt64(this[name], CultureInfo.InvariantCulture);
		public int Int(string name) => (int)Long(name);
		public bool Bool(string name) => Long(name) != 0;
		public string Str(string name) => this[name] == null ? null : Convert.ToString(this[name], CultureInfo.InvariantCulture);

		/// <summary>The row a many-to-one property refers to; a missing row reads as all NULL.</summary>
		public Row Join(string property) {
			var target = EntityMapping.For(Mapping.Property(property).Target);
			object fk = this[property];
			object[] row = fk == null ? null : target.Table.Get(new RowKey(fk), em.StoreTransaction);
			return new Row(target, row ?? new object[target.Table.Schema.Columns.Count], em);
		}

		/// <summary>The managed entity of this row.</summary>
		public T Entity<T>() => (T)em.Hydrate(Mapping, Cells);
	}

	/// <summary>A row being changed by a bulk update; values set are brought to the store's types.</summary>
	public sealed class RowSetter {
		private readonly Row row;
		internal RowSetter(Row row) { this.row = row; }
		public object this[string name] {
			get { return row.Cells[row.IndexOf(name)]; }
			set { row.Cells[row.IndexOf(name)] = Sql.Norm(value); }
		}
	}

	/// <summary>
	/// A query over one entity's table: filters, ordering and paging run over the rows the
	/// transaction sees, after the context is flushed.
	/// </summary>
	public sealed class Query<T> {
		private readonly EntityManager em;
		private readonly EntityMapping mapping;
		private readonly List<Func<Row, bool>> filters = new List<Func<Row, bool>>();
		private readonly List<Comparison<Row>> order = new List<Comparison<Row>>();
		private bool random;
		private int first, max = -1;

		internal Query(EntityManager em, EntityMapping mapping) { this.em = em; this.mapping = mapping; }

		public Query<T> Where(Func<Row, bool> filter) { filters.Add(filter); return this; }

		/// <summary>Later orderings break the ties of earlier ones; NULL sorts lowest, enum members by declared rank.</summary>
		public Query<T> OrderBy(string property) => OrderBy(property, false);
		public Query<T> OrderByDesc(string property) => OrderBy(property, true);
		private Query<T> OrderBy(string property, bool descending) {
			order.Add((a, b) => {
				int i = a.IndexOf(property);
				int c = CompareColumn(mapping.Table.Schema.Columns[i], a.Cells[i], b.Cells[i]);
				return descending ? -c : c;
			});
			return this;
		}
		public Query<T> OrderBy<K>(Func<Row, K> key, bool descending) {
			order.Add((a, b) => {
				int c = Comparer<K>.Default.Compare(key(a), key(b));
				return descending ? -c : c;
			});
			return this;
		}
		public Query<T> OrderByRandom() { random = true; return this; }
		public Query<T> SetFirstResult(int firstResult) { first = firstResult; return this; }
		public Query<T> SetMaxResults(int maxResults) { max = maxResults; return this; }

		private static int CompareColumn(ColumnSchema c, object a, object b) {
			if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
			if (c.Kind == ColumnKind.Enum && a is string ea && b is string eb) return Values.EnumIndex(c, ea).CompareTo(Values.EnumIndex(c, eb));
			return Values.Compare(a, b);
		}

		private List<Row> Matching() {
			var rows = new List<Row>();
			foreach (var values in em.SelectRows(mapping, null)) {
				var row = new Row(mapping, values, em);
				if (filters.TrueForAll(f => f(row))) rows.Add(row);
			}
			return rows;
		}

		/// <summary>The matching rows, ordered and paged.</summary>
		public List<Row> Rows() {
			var rows = Matching();
			if (random) {
				var rnd = java.lang.JavaRandoms.NewRandom();
				for (int i = rows.Count - 1; i > 0; i--) { int j = rnd.NextInt(i + 1); var t = rows[i]; rows[i] = rows[j]; rows[j] = t; }
			}
			if (order.Count > 0) {
				// A stable sort keeps the key order (or the shuffle) among rows that tie.
				var indexed = new List<KeyValuePair<int, Row>>();
				for (int i = 0; i < rows.Count; i++) indexed.Add(new KeyValuePair<int, Row>(i, rows[i]));
				indexed.Sort((x, y) => {
					foreach (var o in order) { int c = o(x.Value, y.Value); if (c != 0) return c; }
					return x.Key.CompareTo(y.Key);
				});
				rows = indexed.ConvertAll(kv => kv.Value);
			}
			int from = Math.Min(Math.Max(first, 0), rows.Count);
			int count = max >= 0 ? Math.Min(max, rows.Count - from) : rows.Count - from;
			return rows.GetRange(from, count);
		}

		public List<T> GetResultList() => Rows().ConvertAll(r => (T)em.Hydrate(mapping, r.Cells));
		public List<R> Select<R>(Func<Row, R> projection) => Rows().ConvertAll(r => projection(r));
		public long Count() => Matching().Count;

		/// <summary>Bulk update of the matching rows, bypassing managed entities; returns the rows changed.</summary>
		public int Update(Action<RowSetter> set) {
			var keys = Keys();
			return em.UpdateRows(mapping.Table, r => keys.Contains(RowKey.Of(mapping.Table.Schema, r)),
				r => set(new RowSetter(new Row(mapping, r, em))));
		}

		/// <summary>Bulk delete of the matching rows, bypassing managed entities; returns the rows deleted.</summary>
		public int Delete() {
			var keys = Keys();
			return em.DeleteRows(mapping.Table, r => keys.Contains(RowKey.Of(mapping.Table.Schema, r)));
		}

		private HashSet<RowKey> Keys() {
			var keys = new HashSet<RowKey>();
			foreach (var row in Rows()) keys.Add(RowKey.Of(mapping.Table.Schema, row.Cells));
			return keys;
		}
	}

	/// <summary>
	/// SQL comparisons over stored values: a NULL on either side makes every comparison false;
	/// entities compare by key, booleans as 1/0, enums by name, dates by epoch milliseconds.
	/// </summary>
	public static class Sql {
		/// <summary>A value as the store compares it.</summary>
		public static object Norm(object v) {
			switch (v) {
				case null: return null;
				case bool b: return b ? 1L : 0L;
				case Enum e: return Enum.GetName(e.GetType(), e);
				case java.util.Calendar c: return c.GetTimeInMillis();
				case java.util.Date d: return d.GetTime();
				case int _: case short _: case sbyte _: case byte _: case uint _: case ushort _: return Convert.ToInt64(v, CultureInfo.InvariantCulture);
				case string _: case long _: case float _: case double _: case decimal _: case Blob _: return v;
			}
			for (var t = v.GetType(); t != null && t != typeof(object); t = t.BaseType)
				if (Attribute.IsDefined(t, typeof(EntityAttribute), false)) {
					var key = EntityMapping.For(t).KeyOf(v);
					return key == null ? null : key.Parts[0];
				}
			return v;
		}

		private static bool Both(ref object a, ref object b) {
			a = Norm(a); b = Norm(b);
			return a != null && b != null;
		}

		public static bool Eq(object a, object b) => Both(ref a, ref b) && Values.Compare(a, b) == 0;
		public static bool Ne(object a, object b) => Both(ref a, ref b) && Values.Compare(a, b) != 0;
		public static bool Gt(object a, object b) => Both(ref a, ref b) && Values.Compare(a, b) > 0;
		public static bool Ge(object a, object b) => Both(ref a, ref b) && Values.Compare(a, b) >= 0;
		public static bool Lt(object a, object b) => Both(ref a, ref b) && Values.Compare(a, b) < 0;
		public static bool Le(object a, object b) => Both(ref a, ref b) && Values.Compare(a, b) <= 0;

		public static object Lower(object v) => v == null ? null : Convert.ToString(Norm(v), CultureInfo.InvariantCulture).ToLowerInvariant();

		/// <summary>SQL LIKE with % and _ under the store's collation.</summary>
		public static bool Like(object v, string pattern) => v != null && pattern != null && Collation.Like(Convert.ToString(Norm(v), CultureInfo.InvariantCulture), pattern);

		public static bool In(object v, IEnumerable values) {
			if (values == null) return false;
			foreach (var o in values) if (Eq(v, o)) return true;
			return false;
		}
	}
}
