// Stands in for Polenter.Serialization.Advanced.PropertyProvider (SharpSerializer): which properties are written.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Polenter.Serialization.Advanced
{
	public class PropertyProvider
	{
		public PropertyProvider()
		{
			AttributesToIgnore = new List<Type>();
		}

		public IList<Type> AttributesToIgnore { get; private set; }

		/// <summary>Public instance properties with a setter (a private one too) and without an ignored attribute.</summary>
		public IList<PropertyInfo> GetProperties(Type type)
		{
			return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.CanRead && p.CanWrite && p.GetGetMethod() != null
				            && p.GetIndexParameters().Length == 0
				            && !AttributesToIgnore.Any(a => p.IsDefined(a, true)))
				.ToList();
		}
	}
}
