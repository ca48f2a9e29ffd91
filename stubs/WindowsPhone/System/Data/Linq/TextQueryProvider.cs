// Part of the System.Data.Linq stand-in: the phone's database compares text regardless of case (its default
// collation), so a query's string Contains runs that way over the rows kept in memory.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace System.Data.Linq
{
	internal sealed class TextQueryProvider : ExpressionVisitor, IQueryProvider
	{
		private static readonly Reflection.MethodInfo ContainsMethod = typeof(string).GetMethod("Contains", new[] { typeof(string) });
		private static readonly Reflection.MethodInfo IndexOfMethod = typeof(string).GetMethod("IndexOf", new[] { typeof(string), typeof(StringComparison) });
		private readonly IQueryProvider _rows;

		public TextQueryProvider(IQueryProvider rows)
		{
			_rows = rows;
		}

		protected override Expression VisitMethodCall(MethodCallExpression node)
		{
			if (node.Method != ContainsMethod)
				return base.VisitMethodCall(node);
			var call = Expression.Call(Visit(node.Object), IndexOfMethod, Visit(node.Arguments[0]), Expression.Constant(StringComparison.OrdinalIgnoreCase));
			return Expression.GreaterThanOrEqual(call, Expression.Constant(0));
		}

		public IQueryable CreateQuery(Expression expression)
		{
			return (IQueryable)Activator.CreateInstance(typeof(Query<>).MakeGenericType(expression.Type.GetGenericArguments()[0]), this, expression);
		}

		public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
		{
			return new Query<TElement>(this, expression);
		}

		public object Execute(Expression expression)
		{
			return _rows.Execute(Visit(expression));
		}

		public TResult Execute<TResult>(Expression expression)
		{
			return _rows.Execute<TResult>(Visit(expression));
		}

		private sealed class Query<T> : IOrderedQueryable<T>
		{
			private readonly TextQueryProvider _provider;

			public Query(TextQueryProvider provider, Expression expression)
			{
				_provider = provider;
				Expression = expression;
			}

			public Type ElementType { get { return typeof(T); } }

			public Expression Expression { get; private set; }

			public IQueryProvider Provider { get { return _provider; } }

			public IEnumerator<T> GetEnumerator()
			{
				return _provider._rows.CreateQuery<T>(_provider.Visit(Expression)).GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}
	}
}
