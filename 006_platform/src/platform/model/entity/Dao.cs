/*
 * Keeps one entity manager per thread and one factory shared by all threads, and rebuilds either
 * one when Persistence.Database no longer matches the database it was made for. EntityManager()
 * opens a transaction if none is active, so callers always work inside one. Commit and Rollback
 * touch only an active transaction. CloseEntityManager ends the transaction, rolling back if it is
 * marked rollback-only and committing otherwise, and then closes the manager.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using javax.persistence;
using platform.util;

namespace platform.model.entity {
  public static class Dao {
    static readonly Object LOCK = new Object();
    static readonly ThreadLocal<EntityManager> threadLocalEntityManager = new ThreadLocal<EntityManager>();
    private static EntityManagerFactory emf;

    public static EntityManagerFactory EntityManagerFactory() {
      // The lock makes concurrent first calls build one factory, not several; dev mode adds the
      // show_sql property.
      lock(LOCK) {
        if (emf == null || emf.Database != Persistence.Database) {
          var props = new Dictionary<string, string>();
          if (Config.IsDevMode()) {
            props["show_sql"] = "true";
          }
          emf = Persistence.CreateEntityManagerFactory("scrolls", props);
        }
        return emf;
      }
    }

    static EntityManager Current() {
      var em = threadLocalEntityManager.Value;
      // The slot is empty after a close or on a new thread; either case, or a changed database,
      // gives this thread a fresh manager.
      if (em == null || em.Database != Persistence.Database) {
        em = EntityManagerFactory().CreateEntityManager();
        threadLocalEntityManager.Value = em;
      }
      return em;
    }

    public static EntityManager EntityManager() {
      var em = Current();
      var tx = em.GetTransaction();
      if (!tx.IsActive()) {
        tx.Begin();
      }
      return em;
    }

    public static void Rollback() {
      var tx = Current().GetTransaction();
      if (tx.IsActive()) {
        tx.Rollback();
      }
    }

    public static void Commit() {
      var tx = Current().GetTransaction();
      if (tx.IsActive()) {
        tx.Commit();
      }
    }

    /// <summary>
    /// Discards every exception and logs nothing, because it passes silent as true.
    /// </summary>
    public static void SafeSilentCloseEntityManager() {
      try {
        CloseEntityManager(true);
      } catch (Exception) {
      }
    }

    /// <summary>
    /// A PersistenceException is not logged again here because the non-silent close has already
    /// logged it; other exceptions get a short log line, and a failure while logging is also
    /// discarded.
    /// </summary>
    public static void SafeCloseEntityManager() {
      try {
        CloseEntityManager();
      } catch (PersistenceException) {
      } catch (Exception) {
        try {
          LogUtil.game.Error("Exception closing entity manager.");
        } catch (Exception) {
        }
      }
    }

    public static void CloseEntityManager() {
      CloseEntityManager(false);
    }

    public static void CloseEntityManager(bool silent) {
      var em = Current();
      try {
        // The slot is cleared before the commit, so even if the commit throws, the next call on
        // this thread builds a new manager; the finally block still closes the old one.
        threadLocalEntityManager.Value = null;
        var tx = em.GetTransaction();
        if (tx.IsActive()) {
          if (tx.GetRollbackOnly()) {
            tx.Rollback();
          } else {
            tx.Commit();
          }
        }
      } catch (PersistenceException e) {
        if (!silent) {
          LogUtil.game.Error("Close entity manger failed.", e);
        }
        throw;
      } finally {
        em.Close();
      }
    }

  }
}
