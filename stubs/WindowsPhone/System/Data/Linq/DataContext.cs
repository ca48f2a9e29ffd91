// Stands in for System.Data.Linq.DataContext (the phone's local database): rows kept in memory per connection string and in the isolated-store file it names (read on first use, written on SubmitChanges).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;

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

		/// <summary>The file in the isolated store that the connection string names ("datasource='isostore:/name.sdf'").</summary>
		private string FileName
		{
			get { return _connectionString.Substring(_connectionString.IndexOf("isostore:/", StringComparison.OrdinalIgnoreCase) + "isostore:/".Length).TrimEnd('\'', ';', ' '); }
		}

		public bool DatabaseExists()
		{
			lock (Databases)
				return Database() != null;
		}

		public void CreateDatabase()
		{
			lock (Databases)
			{
				if (Database() != null)
					throw new InvalidOperationException("Database exists: " + _connectionString);
				Save(Databases[_connectionString] = new Dictionary<Type, IList>());
			}
		}

		public void SubmitChanges()
		{
			foreach (var table in _tables)
				table.Submit();
			lock (Databases)
				Save(Database());
		}

		public void Dispose()
		{
		}

		internal List<T> Rows<T>()
		{
			lock (Databases)
			{
				var database = Database();
				if (database == null)
					throw new InvalidOperationException("The database does not exist: " + _connectionString);
				IList rows;
				if (!database.TryGetValue(typeof(T), out rows))
					database[typeof(T)] = rows = new List<T>();
				return (List<T>)rows;
			}
		}

		/// <summary>The database's tables, read from its file when this process first uses it; null when there is none.</summary>
		private Dictionary<Type, IList> Database()
		{
			Dictionary<Type, IList> database;
			if (Databases.TryGetValue(_connectionString, out database))
				return database;
			using (var store = IsolatedStorageFile.GetUserStoreForApplication())
			{
				if (!store.FileExists(FileName))
					return null;
				using (var stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read))
					database = XElement.Load(stream).Elements("table").Select(table => new { Type = Type.GetType((string)table.Attribute("type"), true), Rows = table.Elements().First() })
						.ToDictionary(table => table.Type, table => (IList)Serializer(table.Type).Deserialize(table.Rows.CreateReader()));
			}
			return Databases[_connectionString] = database;
		}

		/// <summary>Writes every table of the database to its file, each as its list of rows.</summary>
		private void Save(Dictionary<Type, IList> database)
		{
			var root = new XElement("database");
			foreach (var table in database)
			{
				var rows = new XDocument();
				lock (table.Value)
					using (var writer = rows.CreateWriter())
						Serializer(table.Key).Serialize(writer, table.Value);
				root.Add(new XElement("table", new XAttribute("type", table.Key.AssemblyQualifiedName), rows.Root));
			}
			using (var store = IsolatedStorageFile.GetUserStoreForApplication())
			using (var stream = store.OpenFile(FileName, FileMode.Create, FileAccess.Write))
				root.Save(stream);
		}

		private static XmlSerializer Serializer(Type rowType)
		{
			return new XmlSerializer(typeof(List<>).MakeGenericType(rowType));
		}
	}
}
