// Stands in for Polenter.Serialization.Advanced.TypeNameConverter (SharpSerializer).
using System;
using Polenter.Serialization.Advanced.Serializing;

namespace Polenter.Serialization.Advanced
{
	public sealed class TypeNameConverter : ITypeNameConverter
	{
		public string ConvertToTypeName(Type type)
		{
			return type.AssemblyQualifiedName;
		}

		public Type ConvertToType(string typeName)
		{
			return Type.GetType(typeName, true);
		}
	}
}
