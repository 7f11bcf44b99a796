/*
 * A generic typed DAO whose every call goes through Dao.EntityManager(). Each operation therefore
 * runs in the calling thread's entity manager and opens a transaction if none is active. Nothing
 * here commits; changes persist only when Dao.Commit or Dao.CloseEntityManager ends the
 * transaction. The constructors ignore their Type arguments, so the entity type comes only from T.
 */
using System;
using System.Collections.Generic;
using javax.persistence;

namespace platform.model.entity
{
    public class Dao<T, ID>
    {
        public Dao()
        {
        }

        public Dao(System.Type persistentClass)
        {
        }

        public Dao(System.Type persistentClass, System.Type idClass)
        {
        }

        protected EntityManager GetEntityManager()
        {
            return Dao.EntityManager();
        }

        public int CountAll()
        {
            return (int) Query().Count();
        }

        public List<T> FindAll()
        {
            return Query().GetResultList();
        }

        public List<T> FindByExample(T exampleInstance)
        {
            return Query().GetResultList();
        }

        public T FindById(ID id)
        {
            return GetEntityManager().Find<T>(id);
        }

        public T FindById(ID id, LockModeType lockModeType)
        {
            return GetEntityManager().Find<T>(id, lockModeType);
        }

        public List<T> FindByNamedQuery(string name, params object[] @params)
        {
            TypedQuery<T> query = GetEntityManager().CreateNamedQuery<T>(name);
            SetParams(query, @params);
            return query.GetResultList();
        }

        public T FindOneByNamedQuery(string name, params object[] @params)
        {
            TypedQuery<T> query = GetEntityManager().CreateNamedQuery<T>(name);
            SetParams(query, @params);
            try
            {
                // Returns default(T), which is null for entity classes, when the query finds
                // nothing; any other exception from GetSingleResult reaches the caller.
                return query.GetSingleResult();
            }
            catch (NoResultException)
            {
                return default(T);
            }
        }

        public List<object[]> FindObjectListByNamedQuery(string name, params object[] @params)
        {
            TypedQuery<object[]> query = GetEntityManager().CreateNamedQuery<object[]>(name);
            SetParams(query, @params);
            return query.GetResultList();
        }

        public T FindFirstByNamedQuery(string name, params object[] @params)
        {
            // SetMaxResults(1) keeps GetSingleResult from seeing more than one row, so several
            // matches yield the first row in the query's own order.
            TypedQuery<T> query = GetEntityManager().CreateNamedQuery<T>(name).SetMaxResults(1);
            SetParams(query, @params);
            try
            {
                return query.GetSingleResult();
            }
            catch (NoResultException)
            {
                return default(T);
            }
        }

        public List<T> FindByNamedQueryAndNamedParams(string name, IDictionary<string, object> @params)
        {
            TypedQuery<T> query = GetEntityManager().CreateNamedQuery<T>(name);
            foreach (KeyValuePair<string, object> entry in @params)
            {
                query.SetParameter(entry.Key, entry.Value);
            }

            return query.GetResultList();
        }

        public void ExecuteNamedQuery(string name, params object[] @params)
        {
            // Meant for update or delete named queries; the count of affected rows is discarded.
            TypedQuery<object> query = GetEntityManager().CreateNamedQuery(name);
            SetParams(query, @params);
            query.ExecuteUpdate();
        }

        public List<T> FindByCriteria()
        {
            // Passing -1 for both values means no offset and no limit, so every row is returned.
            return FindByCriteria(-1, -1);
        }

        public List<T> FindByCriteria(int firstResult, int maxResults)
        {
            Query<T> query = Query();

            // Zero or negative values are skipped, so a firstResult of 0 and no offset give the
            // same result; for example (10, 5) returns rows 11 to 15 of the query.
            if (firstResult > 0)
            {
                query.SetFirstResult(firstResult);
            }

            if (maxResults > 0)
            {
                query.SetMaxResults(maxResults);
            }

            return query.GetResultList();
        }

        public int CountByCriteria()
        {
            return CountAll();
        }

        public void Delete(T entity)
        {
            GetEntityManager().Remove(entity);
        }

        public void DeleteAll()
        {
            // Loads every row and removes them one at a time, so the deletes go through the entity
            // manager, not one bulk statement.
            var found = FindAll();
            foreach (T e in found)
            {
                Delete(e);
            }
        }

        public T Save(T entity)
        {
            // Merge works for both new and detached entities; callers must use the returned
            // instance, which is the one the manager tracks.
            return GetEntityManager().Merge(entity);
        }

        public Query<T> Query()
        {
            return GetEntityManager().Query<T>();    
        }

        private static void SetParams<R>(TypedQuery<R> query, object[] @params)
        {
            // Positional parameters are 1-based, so @params[0] binds to ?1 and @params[1] to ?2.
            for (int i = 0; i < @params.Length; i++)
            {
                query.SetParameter(i + 1, @params[i]);
            }
        }
    }
}
