// Stands in for System.Data.Linq.DataContext (the phone's local database): rows kept in memory per connection string.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace System.Data.Linq
{
	public class DataContext : IDisposable
	{
		private static readonly Dictionary<string, Dictionary<Type, IList>> Databases =
			new Dictionary<string, Dictionary<Type, IList>>();

		private readonly string _connectionString;
		private readonly List<ITable> _tables = new List<ITable>();

		public DataContext(string connectionString)
		{
			_connectionString = connectionString;
			// Like LINQ to SQL, the Table<T> fields of the derived context are filled here.
			foreach (var field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!field.FieldType.IsGenericType || field.FieldType.GetGenericTypeDefinition() != typeof(Table<>))
					continue;
				var table = (ITable)Activator.CreateInstance(field.FieldType, true);
				table.Attach(this);
				field.SetValue(this, table);
				_tables.Add(table);
			}
		}

		public bool DatabaseExists()
		{
			lock (Databases)
				return Databases.ContainsKey(_connectionString);
		}

		public void CreateDatabase()
		{
			lock (Databases)
			{
				if (Databases.ContainsKey(_connectionString))
					throw new InvalidOperationException("Database exists: " + _connectionString);
				Databases[_connectionString] = new Dictionary<Type, IList>();
			}
		}

		public void SubmitChanges()
		{
			foreach (var table in _tables)
				table.Submit();
		}

		public void Dispose()
		{
		}

		internal List<T> Rows<T>()
		{
			lock (Databases)
			{
				Dictionary<Type, IList> database;
				if (!Databases.TryGetValue(_connectionString, out database))
					throw new InvalidOperationException("The database does not exist: " + _connectionString);
				IList rows;
				if (!database.TryGetValue(typeof(T), out rows))
					database[typeof(T)] = rows = new List<T>();
				return (List<T>)rows;
			}
		}
	}
}
