// Stand-in for SqlSugar, which no package registry here serves. It holds only the members this
// project calls, written from its callers, and does the work on SQLite through Microsoft.Data.Sqlite:
// the table is the class name, the key is the property marked [SugarColumn(IsPrimaryKey = true)],
// and filters are turned into SQL whose values are parameters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace SqlSugar
{
    /// <summary>
    /// Only these two settings exist in this stub, so every public property is a column of the same
    /// name. SqlSugar's attribute also has settings such as ColumnName and IsIgnore that change the
    /// mapping.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumn : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
    }

    /// <summary>
    /// This stub has no DbType and always opens SQLite, while SqlSugar picks the database from
    /// ConnectionConfig.DbType.
    /// </summary>
    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }
    }

    public class SqlSugarClient
    {
        public SqlSugarClient(ConnectionConfig config)
        {
            Ado = new AdoProvider(config.ConnectionString);
        }

        public AdoProvider Ado { get; }

        public QueryableProvider<T> Queryable<T>() where T : class, new() => new QueryableProvider<T>(Ado);

        public UpdateableProvider<T> Updateable<T>(T row) where T : class, new() => new UpdateableProvider<T>(Ado, row);

        public DeleteableProvider<T> Deleteable<T>() where T : class, new() => new DeleteableProvider<T>(Ado);
    }

    public class AdoProvider
    {
        private readonly string connectionString;

        internal AdoProvider(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>Runs the SQL (several statements may be given); values are the parameters' properties.</summary>
        public int ExecuteCommand(string sql, object parameters = null) => Execute(sql, Table.Values(parameters));

        public List<T> SqlQuery<T>(string sql, object parameters = null) where T : new() => Query<T>(sql, Table.Values(parameters));

        internal int Execute(string sql, Dictionary<string, object> values) => Run(sql, values, command => command.ExecuteNonQuery());

        internal List<T> Query<T>(string sql, Dictionary<string, object> values) where T : new() => Run(sql, values, command =>
        {
            var list = new List<T>();
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                var row = new T();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    var property = typeof(T).GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (property != null && !reader.IsDBNull(i))
                    {
                        var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                        property.SetValue(row, Convert.ChangeType(reader.GetValue(i), type, CultureInfo.InvariantCulture));
                    }
                }
                list.Add(row);
            }
            return list;
        });

        private TResult Run<TResult>(string sql, Dictionary<string, object> values, Func<SqliteCommand, TResult> work)
        {
            using var connection = new SqliteConnection(connectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var value in values)
            {
                command.Parameters.AddWithValue("@" + value.Key, value.Value ?? DBNull.Value);
            }
            return work(command);
        }
    }

    public class QueryableProvider<T> where T : class, new()
    {
        private readonly AdoProvider ado;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private string where = "";

        internal QueryableProvider(AdoProvider ado)
        {
            this.ado = ado;
        }

        public QueryableProvider<T> Where(Expression<Func<T, bool>> filter)
        {
            where = SqlFilter.And(where, filter, values);
            return this;
        }

        public List<T> ToList() => ado.Query<T>($"SELECT * FROM {typeof(T).Name}{where}", values);

        /// <summary>The first row that matches, or null.</summary>
        public T First(Expression<Func<T, bool>> filter) => Where(filter).ToPageList(1, 1).FirstOrDefault();

        /// <summary>Page pageIndex (counted from 1) of pageSize rows.</summary>
        public List<T> ToPageList(int pageIndex, int pageSize)
        {
            values["take"] = pageSize;
            values["skip"] = (pageIndex - 1) * pageSize;
            return ado.Query<T>($"SELECT * FROM {typeof(T).Name}{where} LIMIT @take OFFSET @skip", values);
        }
    }

    public class UpdateableProvider<T> where T : class, new()
    {
        private readonly AdoProvider ado;
        private readonly T row;
        private string[] keys = Table.Keys(typeof(T)).Select(p => p.Name).ToArray();

        internal UpdateableProvider(AdoProvider ado, T row)
        {
            this.ado = ado;
            this.row = row;
        }

        /// <summary>The columns that find the row to update, in place of the key: m => new { m.A, m.B }.</summary>
        public UpdateableProvider<T> WhereColumns(Expression<Func<T, object>> columns)
        {
            var body = columns.Body is UnaryExpression convert ? convert.Operand : columns.Body;
            IEnumerable<Expression> members = body is NewExpression created ? created.Arguments : new[] { body };
            keys = members.Select(m => ((MemberExpression)m).Member.Name).ToArray();
            return this;
        }

        /// <summary>Writes every other column of the row; returns the rows changed.</summary>
        public int ExecuteCommand()
        {
            var values = Table.Values(row);
            var set = values.Keys.Where(c => !keys.Contains(c)).Select(c => $"{c} = @{c}");
            var where = keys.Select(c => $"{c} = @{c}");
            return ado.Execute($"UPDATE {typeof(T).Name} SET {string.Join(", ", set)} WHERE {string.Join(" AND ", where)}", values);
        }
    }

    public class DeleteableProvider<T> where T : class, new()
    {
        private readonly AdoProvider ado;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private string where = "";

        internal DeleteableProvider(AdoProvider ado)
        {
            this.ado = ado;
        }

        public DeleteableProvider<T> Where(Expression<Func<T, bool>> filter)
        {
            where = SqlFilter.And(where, filter, values);
            return this;
        }

        /// <summary>Deletes the matching rows; returns how many.</summary>
        public int ExecuteCommand() => ado.Execute($"DELETE FROM {typeof(T).Name}{where}", values);
    }

    public class SimpleClient<T> where T : class, new()
    {
        private readonly SqlSugarClient db;

        public SimpleClient(SqlSugarClient db)
        {
            this.db = db;
        }

        private static string Key => Table.Keys(typeof(T)).First().Name;

        public List<T> GetList() => db.Queryable<T>().ToList();

        public List<T> GetList(Expression<Func<T, bool>> whereExpression) => db.Queryable<T>().Where(whereExpression).ToList();

        public T GetSingle(Expression<Func<T, bool>> whereExpression) => db.Queryable<T>().First(whereExpression);

        public T GetById(object id) =>
            db.Ado.Query<T>($"SELECT * FROM {typeof(T).Name} WHERE {Key} = @id", new Dictionary<string, object> { ["id"] = id }).FirstOrDefault();

        /// <summary>Inserts the row; an identity key is left to the database.</summary>
        public bool Insert(T row)
        {
            var values = Table.Values(row);
            foreach (var identity in Table.Keys(typeof(T)).Where(p => p.GetCustomAttribute<SugarColumn>().IsIdentity))
            {
                values.Remove(identity.Name);
            }
            var sql = $"INSERT INTO {typeof(T).Name} ({string.Join(", ", values.Keys)}) VALUES ({string.Join(", ", values.Keys.Select(c => "@" + c))})";
            return db.Ado.Execute(sql, values) > 0;
        }

        public bool Update(T row) => db.Updateable(row).ExecuteCommand() > 0;

        public bool Delete(Expression<Func<T, bool>> whereExpression) => db.Deleteable<T>().Where(whereExpression).ExecuteCommand() > 0;

        /// <summary>
        /// This stub matches only the first key property, while SqlSugar deletes by every primary
        /// key column.
        /// </summary>
        public bool Delete(T row) => DeleteById(Table.Keys(typeof(T)).First().GetValue(row));

        public bool DeleteById(object id) =>
            db.Ado.Execute($"DELETE FROM {typeof(T).Name} WHERE {Key} = @id", new Dictionary<string, object> { ["id"] = id }) > 0;
    }

    internal static class Table
    {
        internal static IEnumerable<PropertyInfo> Keys(Type type) =>
            type.GetProperties().Where(p => p.GetCustomAttribute<SugarColumn>()?.IsPrimaryKey == true);

        /// <summary>Column name to value, one a public property.</summary>
        internal static Dictionary<string, object> Values(object row) =>
            row == null ? new Dictionary<string, object>() : row.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(row));
    }

    /// <summary>Turns a filter lambda (==, != , &&, || on columns) into a WHERE clause.</summary>
    internal static class SqlFilter
    {
        internal static string And(string where, LambdaExpression filter, Dictionary<string, object> values) =>
            (where == "" ? " WHERE " : where + " AND ") + Translate(filter.Body, values);

        private static string Translate(Expression e, Dictionary<string, object> values)
        {
            if (!UsesRow(e))
            {
                var value = Expression.Lambda(e).Compile().DynamicInvoke();
                if (value == null)
                {
                    return "NULL";
                }
                var name = "p" + values.Count;
                values[name] = value;
                return "@" + name;
            }
            switch (e)
            {
                case UnaryExpression convert when convert.NodeType == ExpressionType.Convert:
                    return Translate(convert.Operand, values);
                case MemberExpression column when column.Expression is ParameterExpression:
                    return column.Member.Name;
                case BinaryExpression binary when binary.NodeType is ExpressionType.AndAlso or ExpressionType.OrElse:
                    var logic = binary.NodeType == ExpressionType.AndAlso ? "AND" : "OR";
                    return $"({Translate(binary.Left, values)} {logic} {Translate(binary.Right, values)})";
                case BinaryExpression binary when binary.NodeType is ExpressionType.Equal or ExpressionType.NotEqual:
                    var equal = binary.NodeType == ExpressionType.Equal;
                    var left = Translate(binary.Left, values);
                    var right = Translate(binary.Right, values);
                    if (left == "NULL" || right == "NULL")
                    {
                        return $"({(left == "NULL" ? right : left)} IS {(equal ? "" : "NOT ")}NULL)";
                    }
                    return $"({left} {(equal ? "=" : "<>")} {right})";
            }
            // Comparisons such as < or >, and method calls on columns, throw here, while SqlSugar
            // turns them into SQL.
            throw new NotSupportedException("The SqlSugar stand-in cannot turn this into SQL: " + e);
        }

        private static bool UsesRow(Expression e)
        {
            var finder = new RowFinder();
            finder.Visit(e);
            return finder.Found;
        }

        private class RowFinder : ExpressionVisitor
        {
            public bool Found { get; private set; }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                Found = true;
                return node;
            }
        }
    }
}
