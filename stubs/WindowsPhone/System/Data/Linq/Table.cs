// Stands in for System.Data.Linq.Table<T> (the phone's local database): queries the rows in memory.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace System.Data.Linq
{
	public sealed class Table<TEntity> : IQueryable<TEntity>, ITable where TEntity : class
	{
		private DataContext _context;
		private readonly List<TEntity> _inserts = new List<TEntity>();

		void ITable.Attach(DataContext context)
		{
			_context = context;
		}

		public void InsertOnSubmit(TEntity entity)
		{
			_inserts.Add(entity);
		}

		void ITable.Submit()
		{
			if (_inserts.Count == 0)
				return;
			var rows = _context.Rows<TEntity>();
			lock (rows)
				rows.AddRange(_inserts);
			_inserts.Clear();
		}

		private IQueryable<TEntity> Query
		{
			get
			{
				var rows = _context.Rows<TEntity>();
				lock (rows)
					return rows.ToList().AsQueryable();
			}
		}

		public Type ElementType
		{
			get { return typeof(TEntity); }
		}

		public Expression Expression
		{
			get { return Query.Expression; }
		}

		public IQueryProvider Provider
		{
			get { return new TextQueryProvider(Query.Provider); }
		}

		public IEnumerator<TEntity> GetEnumerator()
		{
			return Query.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
