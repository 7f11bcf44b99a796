/*
 * Persistence keeps one process-wide Database, set by Use, which also points EntityMapping at it
 * and clears the shared entity cache; CreateEntityManagerFactory throws until Use has run. Each
 * factory creates EntityManagers bound to that database. An EntityTransaction wraps one store
 * Transaction: it flushes the manager before committing and clears the manager whenever it rolls
 * back or a commit fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CallersBane.Server.Store;

namespace javax.persistence {
	public class PersistenceException : Exception {
		public PersistenceException(string message) : base(message) {}
		public PersistenceException(string message, Exception cause) : base(message, cause) {}
	}
	public sealed class NoResultException : PersistenceException {
		public NoResultException(string message) : base(message) {}
	}
	public sealed class NonUniqueResultException : PersistenceException {
		public NonUniqueResultException(string message) : base(message) {}
	}

	public static class Persistence {
		private static readonly object Lock = new object();
		private static Database database;

		/// <summary>
		/// The lock makes the database, mapping and cache switch happen together, and the cache is
		/// cleared on every call, even when the same database is passed again.
		/// </summary>
		public static void Use(Database db) {
			lock (Lock) {
				database = db;
				EntityMapping.Db = db;
				EntityManager.ClearSharedCache();
			}
		}
		public static Database Database { get { return database; } }

		public static EntityManagerFactory CreateEntityManagerFactory(string persistenceUnitName, IDictionary<string,string> overrides) {
			lock (Lock) {
				if (database == null) throw new PersistenceException("No database for persistence unit '" + persistenceUnitName + "': call Persistence.Use(Database) at startup");
				return new EntityManagerFactory(database);
			}
		}
	}

	public sealed class EntityManagerFactory {
		public readonly Database Database;

		internal EntityManagerFactory(Database db) { Database = db; }

		public EntityManager CreateEntityManager() { return new EntityManager(Database); }

		public bool IsOpen() { return true; }
	}

	public sealed class EntityTransaction {
		private readonly EntityManager em;
		internal Transaction Tx;
		private bool rollbackOnly;

		internal EntityTransaction(EntityManager em) { this.em = em; }

		public void Begin() {
			// Begin works again after Commit or Rollback because both reset Tx to null.
			if (IsActive()) throw new InvalidOperationException("Transaction already active");
			Tx = em.Database.Begin();
			rollbackOnly = false;
		}

		public void Commit() {
			if (!IsActive()) throw new InvalidOperationException("Transaction not active");
			try {
				em.Flush();
				Tx.Commit();
			} catch (StoreException e) {
				Tx.Rollback();
				em.Clear();
				throw new RollbackException("Error while committing the transaction", new PersistenceException(e.Message, e));
			} catch {
				Tx.Rollback();
				em.Clear();
				throw;
			} finally {
				// Tx is nulled even when the commit fails, so IsActive returns false and Begin can
				// start a new transaction.
				Tx = null;
			}
		}

		public void Rollback() {
			if (!IsActive()) throw new InvalidOperationException("Transaction not active");
			Tx.Rollback();
			Tx = null;
			em.Clear();
		}

		public bool IsActive() { return Tx != null && Tx.IsActive; }

		/// <summary>
		/// Begin resets this flag to false.
		/// </summary>
		public void SetRollbackOnly() { rollbackOnly = true; }
		public bool GetRollbackOnly() { return rollbackOnly; }
	}

	public sealed class RollbackException : PersistenceException {
		public RollbackException(string message, Exception cause) : base(message, cause) {}
	}
}
