/*
 * Shared data access for one entity type. Each manager instance builds its own SqlSugarClient from
 * the static ConnectionString, and every helper hands the call to a new SimpleClient over that
 * client. Each table's manager subclass inherits these calls and adds its own queries on Db.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using SqlSugar;

namespace PMS.NetCore.BusinessCore
{
    public class DbContext
    {
        /// <summary>Set once at start; every manager made with new connects with it.</summary>
        public static string ConnectionString { get; set; }
    }

    /// <summary>The data access that every table's manager inherits.</summary>
    public class DbContext<T> : DbContext where T : class, new()
    {
        /// <summary>
        /// This is built when the manager is constructed, with the string as it is at that moment.
        /// So ConnectionString must be set before any manager exists, and later changes do not
        /// reach managers already made.
        /// </summary>
        public SqlSugarClient Db { get; } = new SqlSugarClient(new ConnectionConfig { ConnectionString = ConnectionString });

        public SimpleClient<T> CurrentDb => new SimpleClient<T>(Db);

        public List<T> GetList() => CurrentDb.GetList();

        public List<T> GetList(Expression<Func<T, bool>> whereExpression) => CurrentDb.GetList(whereExpression);

        public T GetById(object id) => CurrentDb.GetById(id);

        public bool Insert(T obj) => CurrentDb.Insert(obj);

        public bool Update(T obj) => CurrentDb.Update(obj);

        public bool Delete(object id) => CurrentDb.DeleteById(id);

        public bool Delete(T obj) => CurrentDb.Delete(obj);

        public bool Delete(Expression<Func<T, bool>> whereExpression) => CurrentDb.Delete(whereExpression);
    }
}
