/*
 * Tracks entity objects loaded or persisted in one context, keyed both by instance and by mapped
 * type plus row key, and keeps for each a snapshot of its stored row values. Reads go through
 * FindByKey and Hydrate: fields are filled first, and one-to-many collections are loaded only
 * after the outermost hydration ends, so cyclic graphs finish. Persist inserts at once. Flush
 * cascades collections, writes entries whose dehydrated values differ from their snapshot, then
 * deletes entries marked removed. Merge copies detached state onto managed instances through a
 * per-call map that also breaks cycles. The store transaction begins on first use, and raw row
 * helpers flush before touching the store.
 */
#nullable enable
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using CallersBane.Server.Store;

namespace javax.persistence {

  /// <summary>
  /// A persistence context: an identity map keyed by type and mapped table key, with
  /// dirty checking on flush. Entity objects are plain fields-populated instances.
  /// </summary>
  public sealed class EntityManager {
    /// <summary>Immutable entities are shared across contexts by row key; a shared
    /// instance is reused only while the stored row is the same array.</summary>
    private static readonly ConcurrentDictionary<ContextKey, KeyValuePair<object[], object>> SharedImmutable = new ConcurrentDictionary<ContextKey, KeyValuePair<object[], object>>();
    /// <summary>
    /// Empties the process-wide immutable cache, so every context rebuilds immutable entities on
    /// its next load.
    /// </summary>
    internal static void ClearSharedCache() => SharedImmutable.Clear();
    /// <summary>
    /// Tracking record per managed entity: Snapshot mirrors what the store holds and drives dirty
    /// checks and the old-values argument of Update; Removed defers the delete to the end of
    /// FlushCore.
    /// </summary>
    internal sealed class Entry {
      public object Entity = default!;
      public EntityMapping Mapping = default!;
      public RowKey Key = default!;
      public object[] Snapshot = default!;
      public bool Removed;
      /// <summary>Cascaded collections by OneToMany property; orphaned children are removed on flush.</summary>
      public Dictionary<PropertyMapping, List<object>>? Children;
    }

    /// <summary>
    /// Pairs the mapped type with the row key so equal keys in different entity tables do not
    /// collide.
    /// </summary>
    private readonly struct ContextKey : IEquatable<ContextKey> {
      public readonly Type Type;
      public readonly RowKey Key;
      public ContextKey(Type type, RowKey key) { Type = type; Key = key; }
      public bool Equals(ContextKey other) => Type == other.Type && Key.Equals(other.Key);
      public override bool Equals(object? obj) => obj is ContextKey c && Equals(c);
      public override int GetHashCode() => Type.GetHashCode() * 31 + Key.GetHashCode();
    }

    /// <summary>Identity equality for the context map.</summary>
    private sealed class RefEq : IEqualityComparer<object> {
      public static readonly RefEq Instance = new RefEq();
      public bool Equals(object? x, object? y) => ReferenceEquals(x, y);
      /// <summary>
      /// Identity hashing, so an entity that overrides Equals or GetHashCode is still tracked per
      /// instance.
      /// </summary>
      public int GetHashCode(object? obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj!);
    }

    internal readonly CallersBane.Server.Store.Database Database;
    private readonly EntityTransaction transaction;
    internal EntityManager(CallersBane.Server.Store.Database db) { Database = db; transaction = new EntityTransaction(this); }

    public EntityTransaction GetTransaction() => transaction;
    /// <summary>The active transaction, beginning one on demand.</summary>
    public CallersBane.Server.Store.Transaction StoreTransaction {
      get {
        // Every read path reaches the store through this property, so a find or a collection load
        // opens the transaction when none is active.
        if (!transaction.IsActive()) transaction.Begin();
        return transaction.Tx;
      }
    }

    public object GetDelegate() => this;

    /// <summary>
    /// Entries with a null Key sit only in byRef and order; order keeps registration order, which
    /// FlushCore follows for updates and deletes.
    /// </summary>
    private readonly Dictionary<ContextKey, Entry> byKey = new Dictionary<ContextKey, Entry>();
    private readonly Dictionary<object, Entry> byRef = new Dictionary<object, Entry>(RefEq.Instance);
    private readonly List<Entry> order = new List<Entry>();
    private bool open = true;
    public bool IsOpen() => open;
    public void Close() { open = false; Clear(); }

    internal static EntityMapping MappingOf(Type t) {
      // Walks up from the runtime type and uses the first class that declares the attribute
      // itself; for example, a subclass without it maps to its annotated base class.
      for (var c = t; c != null && c != typeof(object); c = c.BaseType)
        if (Attribute.IsDefined(c, typeof(EntityAttribute), false)) return EntityMapping.For(c);
      throw new ArgumentException("Unknown entity: " + t.FullName);
    }

    /// <summary>
    /// An entry marked removed stays tracked until flush but already reports false here.
    /// </summary>
    public bool Contains(object entity) => entity != null && byRef.TryGetValue(entity, out var e) && !e.Removed;

    /// <summary>
    /// Forgets all tracked entries without writing; rows already inserted by Persist remain in the
    /// transaction.
    /// </summary>
    public void Clear() { byKey.Clear(); byRef.Clear(); order.Clear(); }

    public void Detach(object entity) {
      if (entity == null || !byRef.TryGetValue(entity, out var e)) return;
      // Unregistering before the cascade makes a child whose collection leads back here find no
      // entry and return, so cycles end.
      Unregister(e);
      foreach (var p in e.Mapping.Properties)
        if (p.Kind == PropertyMapping.Kinds.OneToMany && p.Cascade && p.Field.GetValue(entity) is IEnumerable enumerable)
          foreach (var child in new List<object>(Cast(enumerable))) Detach(child);
    }

    private void Unregister(Entry e) {
      byRef.Remove(e.Entity);
      if (e.Key != null) byKey.Remove(new ContextKey(e.Mapping.Type, e.Key));
      order.Remove(e);
    }
    private void Register(Entry e) {
      byRef[e.Entity] = e;
      if (e.Key != null) byKey[new ContextKey(e.Mapping.Type, e.Key)] = e;
      order.Add(e);
    }

    private static IEnumerable<object> Cast(IEnumerable e) { foreach (var o in e) yield return o; }

    public T Find<T>(object id) => (T)Find(typeof(T), id);
    public T Find<T>(object id, LockModeType lockMode) => Find<T>(id);
    public object? Find(Type type, object id) {
      // A null id throws instead of returning null.
      if (id == null) throw new ArgumentException("id to load is required for loading");
      var m = MappingOf(type);
      return FindByKey(m, m.KeyOfId(id));
    }

    internal object? FindByKey(EntityMapping m, RowKey key) {
      if (key == null) return null;
      // A tracked hit returns the same instance without reading the store; a hit marked removed
      // yields null.
      if (byKey.TryGetValue(new ContextKey(m.Type, key), out var e)) return e.Removed ? null : e.Entity;
      var row = m.Table.Get(key, StoreTransaction);
      return row == null ? null : Hydrate(m, row);
    }

    /// <summary>
    /// Builds entity instances and their scalar/to-one state from one row. One-to-many
    /// collections in turn query child tables, and those nested loads hydrate children
    /// through this same Hydrate; building fields here means every entity in a cycle is
    /// registered by the time any collection is read, so loops terminate instead of
    /// recursing forever.
    /// </summary>
    internal object? Hydrate(EntityMapping m, object?[] row) {
      // The depth counter lets only the outermost call drain pendingLoads; if HydrateFields
      // throws, the depth is restored but the drain is skipped.
      ++hydrationDepth;
      object? result;
      try { result = HydrateFields(m, row); }
      finally { --hydrationDepth; }
      if (hydrationDepth == 0) CompletePendingLoads();
      return result;
    }

    private void CompletePendingLoads() {
      var queue = new List<Entry>();
      // The drain is FIFO and re-checks Count, so entries added by child hydration inside
      // LoadChildren are handled in this same loop.
      while (pendingLoads.Count > 0) {
        var e = pendingLoads[0];
        pendingLoads.RemoveAt(0);
        // Raising the depth keeps the nested Hydrate calls in LoadChildren from starting their own
        // drain.
        hydrationDepth++;
        try {
          foreach (var p in e.Mapping.Properties)
            if (p.Kind == PropertyMapping.Kinds.OneToMany) LoadChildren(e, p);
        } finally {
          hydrationDepth--;
        }
        queue.Add(e);
      }
      // PostLoad runs only after every collection in the burst is loaded, then immutable entities
      // are published with the snapshot array that later reuse compares against.
      foreach (var e in queue) {
        ((MethodInfo?)e.Mapping.PostLoad)?.Invoke(e.Entity, null);
        if (e.Mapping.Immutable) SharedImmutable[new ContextKey(e.Mapping.Type, e.Key)] = new KeyValuePair<object[], object>(e.Snapshot, e.Entity);
      }
    }

    private object? HydrateFields(EntityMapping m, object?[] row) {
      var key = RowKey.Of(m.Table.Schema, row);
      var ck = new ContextKey(m.Type, key);
      // An already tracked row returns its instance unchanged; neither its fields nor its snapshot
      // are refreshed from this row.
      if (byKey.TryGetValue(ck, out var existing)) return existing.Entity;
      // Reuse needs the very same array reference: if the store now holds a new array for that
      // key, a fresh instance is built. A reused instance is not queued, so its collections and
      // PostLoad are not run again.
      if (m.Immutable && SharedImmutable.TryGetValue(ck, out var shared) && shared.Key == row) {
        Register(new Entry { Entity = shared.Value, Mapping = m, Key = key, Snapshot = row });
        return shared.Value;
      }
      var e = NewInstance(m.Type);
      var entry = new Entry { Entity = e, Mapping = m, Key = key, Snapshot = row };
      // Registering before filling fields lets a many-to-one chain that leads back to this row
      // stop at the lookup above.
      Register(entry);
      foreach (var p in m.Properties) {
        switch (p.Kind) {
          case PropertyMapping.Kinds.Basic:
            p.Field.SetValue(e, EntityMapping.FromRowValue(row[p.Column], p.Field.FieldType, p));
            break;
          case PropertyMapping.Kinds.ManyToOne:
            var fk = row[p.Column];
            // a dangling fk resolves to null
            var target = fk == null ? null : FindByKey(EntityMapping.For(p.Target!), new RowKey(fk));
            p.Field.SetValue(e, target);
            break;
        }
      }
      // one-to-many collections wait for the outermost Hydrate to drain, after every
      // entity in this burst has fields, so child hydration cannot recurse on itself
      pendingLoads.Add(entry);
      return e;
    }

    /// <summary>Nested hydration must finish before loading a to-many so entities in a cycle exist.</summary>
    private int hydrationDepth;
    /// <summary>
    /// Entries whose one-to-many fields are not yet filled, waiting for the outermost Hydrate.
    /// </summary>
    private readonly List<Entry> pendingLoads = new List<Entry>();

    private void LoadChildren(Entry parent, PropertyMapping p) {
      var mTarget = EntityMapping.For(p.Target!);
      // The child-side property named by MappedBy gives the column holding the parent reference.
      var back = mTarget.Property(p.MappedBy!);
      // Only the parent's first key part is matched against that column.
      var parentId = parent.Key.Parts[0];
      var rows = mTarget.Table.Select(StoreTransaction, r => Values.SqlEquals(r[back.Column], parentId));
      var coll = NewCollection(p.Field.FieldType, p.Target!);
      var loaded = new List<object>();
      foreach (var row in rows) {
        var child = Hydrate(mTarget, row);
        AddTo(coll, child!);
        loaded.Add(child!);
      }
      p.Field.SetValue(parent.Entity, coll);
      (parent.Children ??= new Dictionary<PropertyMapping, List<object>>())[p] = loaded;
    }

    private static object NewCollection(Type declared, Type element) {
      // A concrete declared type is instantiated directly; of the interface and abstract types,
      // only IList<> and IReadOnlyList<> get a List<>. Any other, such as ICollection<T>, gets a
      // JavaHashSet<T>.
      if (!declared.IsInterface && !declared.IsAbstract) return NewInstance(declared);
      var g = declared.IsGenericType ? declared.GetGenericTypeDefinition() : null;
      if (g == typeof(IList<>) || g == typeof(IReadOnlyList<>)) return Activator.CreateInstance(typeof(List<>).MakeGenericType(element))!;
      return Activator.CreateInstance(typeof(java.util.JavaHashSet<>).MakeGenericType(element))!;
    }

    /// <summary>
    /// Looks up Add by the item's runtime type first and otherwise falls back to the first
    /// one-parameter Add.
    /// </summary>
    private static void AddTo(object collection, object item) =>
      (collection.GetType().GetMethod("Add", new[] { item.GetType() })
        ?? FindAdd(collection.GetType()))!.Invoke(collection, new[] { item });
    private static MethodInfo FindAdd(Type t) {
      foreach (var m in t.GetMethods())
        if (m.Name == "Add" && m.GetParameters().Length == 1) return m;
      throw new PersistenceException("No Add method on " + t);
    }

    /// <summary>Uses the parameterless constructor when there is one, otherwise an uninitialized instance.</summary>
    internal static object NewInstance(Type t) {
      var ctor = t.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
      // Without a parameterless constructor, the object is created uninitialized, so field
      // initializers and constructor logic do not run.
      return ctor != null ? ctor.Invoke(null)! : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t);
    }

    // ---- writes

    private object?[] Dehydrate(EntityMapping m, object entity) {
      var t = m.Table;
      var row = new object?[t.Schema.Columns.Count];
      foreach (var p in m.Properties) {
        // Collections have no column; their slots stay null.
        if (p.Kind == PropertyMapping.Kinds.OneToMany) continue;
        var v = p.Field.GetValue(entity);
        if (p.Kind == PropertyMapping.Kinds.ManyToOne && v != null) {
          var k = MappingOf(v.GetType()).KeyOf(v);
          // A reference is stored as the target's first key part, or null when the target has no
          // key yet.
          row[p.Column] = k == null ? null : k.Parts[0];
        } else row[p.Column] = CallersBane.Server.Store.Transaction.Normalize(t.Schema.Columns[p.Column], EntityMapping.ToRowValue(v, p));
      }
      return row;
    }

    /// <summary>
    /// Builds a per-column write mask from Insertable or Updatable. Columns no property maps stay
    /// false.
    /// </summary>
    private static bool[] Assigned(EntityMapping m, bool forInsert) {
      var a = new bool[m.Table.Schema.Columns.Count];
      foreach (var p in m.Properties) {
        if (p.Kind == PropertyMapping.Kinds.OneToMany) continue;
        if (forInsert ? p.Insertable : p.Updatable) a[p.Column] = true;
      }
      return a;
    }

    private static bool[] Balances(EntityMapping m) {
      // Stays null when no property is a balance column, and Update then receives null instead of
      // an all-false array.
      bool[] result = null;
      foreach (var p in m.Properties)
        if (p.Balance) (result ?? (result = new bool[m.Table.Schema.Columns.Count]))[p.Column] = true;
      return result;
    }

    private static object?[] Synced(Entry e, object?[] values) {
      // Cloning leaves the old snapshot array untouched, which matters because that array may be
      // the one held in the shared immutable cache.
      var s = (object?[])e.Snapshot.Clone();
      var schema = e.Mapping.Table.Schema;
      // Only updatable columns take the written values; the others keep the stored values, since
      // the Update mask did not write them.
      foreach (var p in e.Mapping.Properties)
        if (p.Kind != PropertyMapping.Kinds.OneToMany && p.Updatable)
          s[p.Column] = CallersBane.Server.Store.Transaction.Normalize(schema.Columns[p.Column], values[p.Column]);
      return s;
    }
    private static bool SameValue(object? a, object? b) {
      if (a == null || b == null) return a == null && b == null;
      if (a is Blob ba && b is Blob bb) return ReferenceEquals(ba, bb) || ba.Equals(bb);
      // Equals is type-sensitive: a boxed int 5 and a boxed long 5 compare unequal.
      return a.Equals(b);
    }

    public void Persist(object entity) {
      if (entity == null) throw new ArgumentException("attempt to persist null");
      if (byRef.TryGetValue(entity, out var e)) {
        // A managed entity not marked removed needs nothing; a removed one is revived along with
        // its still-tracked cascaded children.
        if (!e.Removed) return;
        e.Removed = false;
        foreach (var p in e.Mapping.Properties)
          if (p.Kind == PropertyMapping.Kinds.OneToMany && p.Cascade && p.Field.GetValue(entity) is IEnumerable cs)
            foreach (var c in new List<object>(Cast(cs))) if (byRef.ContainsKey(c)) Persist(c);
        return;
      }
      Insert(MappingOf(entity.GetType()), entity);
    }

    private Entry Insert(EntityMapping m, object entity) {
      ((MethodInfo?)m.PrePersist)?.Invoke(entity, null);
      var t = m.Table;
      var row = StoreTransaction.Insert(t, Dehydrate(m, entity), Assigned(m, true));
      // Generated ids come back from the stored row and are written into the entity before the key
      // and snapshot are taken.
      foreach (var id in m.Ids)
        if (id.Generated) id.Field.SetValue(entity, EntityMapping.FromRowValue(row[id.Column], id.Field.FieldType, id));
      // The snapshot is dehydrated again after ids are set, so it reflects the entity state, not
      // only the returned row.
      var entry = new Entry { Entity = entity, Mapping = m, Key = RowKey.Of(t.Schema, row), Snapshot = Dehydrate(m, entity) };
      // Registering before the cascade lets children dehydrate their reference to this parent
      // through its now-known key.
      Register(entry);
      foreach (var p in m.Properties)
        if (p.Kind == PropertyMapping.Kinds.OneToMany && p.Cascade) {
          var children = new List<object>();
          if (p.Field.GetValue(entity) is IEnumerable cs)
            foreach (var c in new List<object>(Cast(cs))) { Persist(c); children.Add(c); }
          (entry.Children ??= new Dictionary<PropertyMapping, List<object>>())[p] = children;
        }
      return entry;
    }

    /// <summary>Merges a detached instance: finds the managed copy by key (loading if
    /// absent) and copies the supplied state onto it, inserting when no row exists.</summary>
    private Dictionary<object, object>? mergeContext;
    public T Merge<T>(T entity) {
      if (entity == null) throw new ArgumentException("attempt to merge null");
      var top = mergeContext == null;
      if (top) mergeContext = new Dictionary<object, object>(RefEq.Instance);
      try { return (T)MergeInternal(entity); }
      finally { if (top) mergeContext = null; }
    }

    private object MergeInternal(object entity) {
      // Returning the earlier result stops cycles and keeps one managed copy per detached
      // instance.
      if (mergeContext!.TryGetValue(entity, out var seen)) return seen;
      var m = MappingOf(entity.GetType());
      if (byRef.TryGetValue(entity, out var e)) {
        mergeContext[entity] = entity;
        // The merge map already holds this instance when the throw happens; the top-level finally
        // discards it.
        if (e.Removed) throw new ArgumentException("Merging a removed entity instance");
        MergeChildren(m, entity, entity);
        return entity;
      }
      var key = ResolvedKey(m, entity);
      // A null key, from any null id part, counts as a new entity.
      var existing = key == null ? null : FindByKey(m, key);
      if (existing == null) {
        existing = NewInstance(m.Type);
        // Recording the mapping before copying lets references back to this entity inside its own
        // graph resolve to the new instance.
        mergeContext[entity] = existing;
        CopyState(m, entity, existing, true);
        // Insert cascades only over the collections the new instance already has, since CopyState
        // skips them; merged children are attached and inserted next.
        Insert(m, existing);
        MergeChildren(m, entity, existing!);
        return existing!;
      }
      mergeContext[entity] = existing;
      // Scalar ids are not copied onto an existing instance; many-to-one ids still are.
      CopyState(m, entity, existing!, false);
      MergeChildren(m, entity, existing!);
      return existing!;
    }

    /// <summary>Ids resolved through the merge context for entity-typed id columns.</summary>
    private RowKey? ResolvedKey(EntityMapping m, object entity) {
      var parts = new object[m.Ids.Count];
      for (int i = 0; i < m.Ids.Count; i++) {
        var id = m.Ids[i];
        object? v = id.Field.GetValue(entity);
        if (id.Kind == PropertyMapping.Kinds.ManyToOne && v != null) {
          // A referenced entity already merged in this call supplies its managed key, for example
          // one that just got a generated id.
          if (mergeContext != null && mergeContext.TryGetValue(v, out var mapped)) v = mapped;
          var k = MappingOf(v!.GetType()).KeyOf(v!);
          parts[i] = k == null ? null : k.Parts[0];
        } else parts[i] = CallersBane.Server.Store.Transaction.Normalize(m.Table.Schema.Columns[id.Column], EntityMapping.ToRowValue(v, id));
        if (parts[i] == null) return null;
      }
      return new RowKey(parts);
    }

    private void CopyState(EntityMapping m, object from, object to, bool includeIds) {
      foreach (var p in m.Properties) {
        if (p.Kind == PropertyMapping.Kinds.OneToMany || (p.IsId && !includeIds && p.Kind != PropertyMapping.Kinds.ManyToOne)) continue;
        var v = p.Field.GetValue(from);
        if (p.Kind == PropertyMapping.Kinds.ManyToOne && v != null) {
          // References go to the merged copy, else to the managed instance with the same key; an
          // unmanaged one with no row is kept as is.
          if (mergeContext!.TryGetValue(v, out var mapped)) v = mapped;
          else if (!byRef.ContainsKey(v)) {
            var mt = MappingOf(v.GetType());
            var k = mt.KeyOf(v);
            var existing = k == null ? null : FindByKey(mt, k);
            if (existing != null) v = existing;
          }
        } else {
          var bc = v as System.ICloneable;
          // Calendar and Date values are cloned so the managed entity does not share these mutable
          // objects with the detached one.
          if (bc != null && (v is java.util.Calendar || v is java.util.Date)) v = bc.Clone();
        }
        p.Field.SetValue(to, v);
      }
    }

    private void MergeChildren(EntityMapping m, object from, object to) {
      foreach (var p in m.Properties) {
        if (p.Kind != PropertyMapping.Kinds.OneToMany || !p.Cascade || p.Field.GetValue(from) is not IEnumerable cs) continue;
        if (from == to) {
          // managed: mutations are already live; just merge detached children
          if (!Cast(cs).All(byRef.ContainsKey)) {
            var list = new List<object>();
            foreach (var c in new List<object>(Cast(cs)))
              list.Add(byRef.ContainsKey(c) ? c : MergeInternal(c));
            var coll = NewCollection(p.Field.FieldType, p.Target!);
            foreach (var c in list) AddTo(coll, c);
            p.Field.SetValue(to, coll);
          }
          continue;
        }
        var collection = NewCollection(p.Field.FieldType, p.Target!);
        // A detached source always gets a new collection of merged children.
        foreach (var c in new List<object>(Cast(cs))) AddTo(collection, MergeInternal(c));
        p.Field.SetValue(to, collection);
      }
    }

    public void Remove(object entity) {
      if (entity == null) throw new ArgumentException("attempt to remove null");
      if (!byRef.TryGetValue(entity, out var e))
        throw new ArgumentException("Removing a detached instance " + entity.GetType().FullName + "#" + MappingOf(entity.GetType()).KeyOf(entity));
      if (e.Removed) return;
      foreach (var p in e.Mapping.Properties)
        if (p.Kind == PropertyMapping.Kinds.OneToMany && p.Cascade && p.Field.GetValue(entity) is IEnumerable cs)
          foreach (var c in new List<object>(Cast(cs))) if (byRef.ContainsKey(c)) Remove(c);
      e.Removed = true;
    }

    /// <summary>Cascaded saves run here, so relation changes inside a flush persist too.</summary>
    private bool flushing;
    public void Flush() {
      // A flush started during a flush, such as a query run from a PreUpdate callback, returns at
      // once.
      if (flushing) return; flushing = true;
      try { FlushCore(); } finally { flushing = false; }
    }
    private void FlushCore() {
      // With no active transaction, nothing is written and all changes stay tracked.
      if (!transaction.IsActive()) return;
      var tx = transaction.Tx;
      // cascades first: newly reachable objects become managed and get flushed too
      foreach (var e in new List<Entry>(order)) {
        if (e.Removed || e.Mapping.Immutable) continue;
        foreach (var p in e.Mapping.Properties) {
          if (p.Kind != PropertyMapping.Kinds.OneToMany || !p.Cascade) continue;
          var now = new List<object>();
          if (p.Field.GetValue(e.Entity) is IEnumerable cs) now.AddRange(Cast(cs));
          foreach (var c in now) if (!byRef.ContainsKey(c)) Persist(c);
          // Children recorded last time but absent now, and still tracked, are marked removed.
          if (p.OrphanRemoval && e.Children != null && e.Children.TryGetValue(p, out var before)) {
            var current = new HashSet<object>(now, RefEq.Instance);
            foreach (var c in before)
              if (!current.Contains(c) && byRef.ContainsKey(c)) Remove(c);
          }
          (e.Children ??= new Dictionary<PropertyMapping, List<object>>())[p] = now;
        }
      }
      foreach (var e in new List<Entry>(order)) {
        if (e.Removed || e.Mapping.Immutable) continue;
        // PreUpdate runs only for dirty entries, and dehydrating again afterwards writes any
        // changes it made.
        if (IsDirty(e)) {
          if (e.Mapping.PreUpdate != null) e.Mapping.PreUpdate.Invoke(e.Entity, null);
          var values = Dehydrate(e.Mapping, e.Entity);
          tx.Update(e.Mapping.Table, e.Key, values, Assigned(e.Mapping, false), e.Snapshot, Balances(e.Mapping));
          e.Snapshot = Synced(e, values);
        }
      }
      // Deletes run after all updates, and each deleted entry leaves all three maps.
      foreach (var e in new List<Entry>(order))
        if (e.Removed) { tx.Delete(e.Mapping.Table, e.Key); Unregister(e); }
    }

    private bool IsDirty(Entry e) {
      var values = Dehydrate(e.Mapping, e.Entity);
      foreach (var p in e.Mapping.Properties) {
        // Changes to non-updatable or collection properties never make an entry dirty.
        if (p.Kind == PropertyMapping.Kinds.OneToMany || !p.Updatable) continue;
        if (!SameValue(values[p.Column], e.Snapshot[p.Column])) return true;
      }
      return false;
    }

    // ---- queries

    public Query<T> Query<T>() => new Query<T>(this, MappingOf(typeof(T)));

    /// <summary>Named queries, untyped or typed.</summary>
    public TypedQuery<object> CreateNamedQuery(string name) => new TypedQuery<object>(this, name);
    public TypedQuery<R> CreateNamedQuery<R>(string name) => new TypedQuery<R>(this, name);

    /// <summary>Rows of a table as raw values with the entity context flushed first.</summary>
    public List<object?[]> SelectRows(string table, Func<object?[], bool>? where = null) {
      // Flushing first lets the raw select see pending updates and deletes; returned rows are not
      // tracked.
      Flush(); return Database.Table(table).Select(StoreTransaction, where);
    }

    internal List<object?[]> SelectRows(EntityMapping m, Func<object?[], bool>? where) {
      Flush(); return m.Table.Select(StoreTransaction, where);
    }

    /// <summary>INSERT IGNORE path: callers give named columns so defaults fill the rest.</summary>
    public int InsertRow(string table, string[] columns, object?[] values, bool ignore = false) {
      Flush();
      var t = Database.Table(table);
      var row = new object?[t.Schema.Columns.Count];
      var assigned = new bool[row.Length];
      for (int i = 0; i < columns.Length; i++) {
        var idx = t.Schema.ColumnIndex(columns[i]);
        // Unknown column names fail before anything is written.
        if (idx < 0) throw new PersistenceException("Unknown column '" + columns[i] + "' in 'field list'");
        row[idx] = Sql.Norm(values[i]); assigned[idx] = true;
      }
      try {
        StoreTransaction.Insert(t, row, assigned);
        return 1;
      } catch (StoreException ex) when (ignore && ex.Message.StartsWith("Duplicate entry", StringComparison.Ordinal)) {
        return 0;
      }
    }

    internal int DeleteRows(Table t, Func<object?[], bool> where) {
      Flush();
      var store = StoreTransaction;
      int n = 0;
      // Deletes through the store directly; tracked entities for these rows stay registered.
      foreach (var row in t.Select(store, where)) { store.Delete(t, RowKey.Of(t.Schema, row)); n++; }
      return n;
    }

    internal int UpdateRows(Table t, Func<object?[], bool>? where, Action<object?[]> set) {
      Flush();
      var store = StoreTransaction;
      int n = 0;
      foreach (var row in t.Select(store, where)) {
        var next = (object?[])row.Clone();
        set(next);
        var assigned = new bool[next.Length];
        // The mask marks only columns the callback changed; for example, if set changes just
        // column 3, only index 3 is written.
        for (int i = 0; i < next.Length; i++) assigned[i] = !Equals(next[i], row[i]);
        store.Update(t, RowKey.Of(t.Schema, row), next, assigned, null, null);
        n++;
      }
      return n;
    }
  }
}
