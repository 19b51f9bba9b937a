// Stand-in for the maker's persistence framework (Valvavel.Core.Persistence): query entities, loaded through the
// current context's provider with named parameters (@Name in the select).
namespace Valvavel.Core.Persistence
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data.Odbc;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;

    public class SqlParameter
    {
        public SqlParameter(string name, object value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }

    public class SqlParameterCollection : Collection<SqlParameter>
    {
    }

    /// <summary>
    /// Names the provider through which a query entity is loaded.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class QueryEntityAttribute : Attribute
    {
        public QueryEntityAttribute(string providerName)
        {
            this.ProviderName = providerName;
        }

        public string ProviderName { get; private set; }
    }

    public class QueryEntityAccessor<T>
        where T : new()
    {
        public bool TryLoadEntity(SqlParameterCollection parameters, string select, out T entity)
        {
            IList<T> entities = this.LoadEntities(parameters, select);
            entity = entities.FirstOrDefault();
            return entities.Count > 0;
        }

        /// <summary>
        /// Runs the select and fills the properties of one entity a row from the columns of the same names.
        /// </summary>
        public IList<T> LoadEntities(SqlParameterCollection parameters, string select)
        {
            var attribute = (QueryEntityAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(QueryEntityAttribute));
            IDatabaseProvider provider = EntityContextScope.CurrentContext.GetProviderInstance(attribute.ProviderName);
            var entities = new List<T>();
            using (new DatabaseConnectionScope(provider))
            using (OdbcCommand command = ((DatabaseProvider)provider).Connection.CreateCommand())
            {
                command.CommandText = Regex.Replace(select, @"@(\w+)", match =>
                {
                    command.Parameters.AddWithValue(match.Groups[1].Value, parameters.First(p => p.Name == match.Groups[1].Value).Value);
                    return "?";
                });
                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var entity = new T();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            PropertyInfo property = typeof(T).GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                            if (property != null)
                            {
                                property.SetValue(entity, Convert.ChangeType(reader.GetValue(i), property.PropertyType));
                            }
                        }

                        entities.Add(entity);
                    }
                }
            }

            return entities;
        }
    }
}
