using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using RENBERA.Shared.Helpers;

namespace RENBERA.SQLiteDatabase.Helpers.DapperHelpers
{
    /// <summary>
    /// Popis entity: tabulka (CONST_TableName), sloupce (nazev vlastnosti nebo ColumnAttribute), klic Id.
    /// </summary>
    public class EntityInfo<T> where T : class
    {
        private const string CONST_KeyProperty = "Id";

        private readonly string _tableName;
        private readonly Dictionary<string, PropertyInfo> _byColumn;

        private EntityInfo()
        {
            // The table name comes from a const field CONST_TableName on T; without that field the
            // name is null.
            _tableName = typeof(T).GetField("CONST_TableName")?.GetRawConstantValue() as string;
            // Column names must be unique ignoring case, or ToDictionary throws; lookups by column
            // name ignore case as well.
            _byColumn = typeof(T).GetProperties().ToDictionary(Get_CollumnName, StringComparer.OrdinalIgnoreCase);
        }

        public static EntityInfo<T> Create()
        {
            return new EntityInfo<T>();
        }

        public string GetTableName()
        {
            return _tableName;
        }

        public string Get_CollumnName<TProp>(Expression<Func<T, TProp>> selector)
        {
            return Get_CollumnName(ReflexionHelper.GetPropertyInfo(selector));
        }

        /// <summary>
        /// Naplni entitu z radku Dapperu (DapperRow); chybejici a NULL sloupce preskoci, sloupce mimo entitu ignoruje.
        /// </summary>
        public T FillFrom_DapperDynamic(T entity, object row)
        {
            // row must be a Dapper dynamic row, which implements IDictionary<string, object>; any
            // other object throws InvalidCastException here.
            foreach (var cell in (IDictionary<string, object>)row)
            {
                if (cell.Value == null || cell.Value is DBNull || !_byColumn.TryGetValue(cell.Key, out PropertyInfo property))
                    continue;

                // Values are converted to the property type, e.g. a long 1 from SQLite becomes
                // byte 1; a long 300 into a byte property throws OverflowException.
                property.SetValue(entity, Convert.ChangeType(cell.Value, property.PropertyType, CultureInfo.InvariantCulture));
            }
            return entity;
        }

        internal string Get_KeyCollumnName()
        {
            return Get_CollumnName(typeof(T).GetProperty(CONST_KeyProperty));
        }

        internal void Set_Key(T entity, long id)
        {
            // The Id property must be of type long, because the boxed long is set without
            // conversion.
            typeof(T).GetProperty(CONST_KeyProperty).SetValue(entity, id);
        }

        /// <summary>
        /// Hodnoty vlastnosti objektu (entita nebo anonymni objekt se jmeny vlastnosti entity) podle nazvu sloupce.
        /// </summary>
        internal Dictionary<string, object> Get_CollumnValues(object data)
        {
            // Every property name of data must exist on T, so anonymous objects have to use T's
            // property names.
            return data.GetType().GetProperties().ToDictionary(x => Get_CollumnName(typeof(T).GetProperty(x.Name)), x => x.GetValue(data));
        }

        private static string Get_CollumnName(PropertyInfo property)
        {
            return property.GetCustomAttribute<ColumnAttribute>()?.Name ?? property.Name;
        }
    }
}
