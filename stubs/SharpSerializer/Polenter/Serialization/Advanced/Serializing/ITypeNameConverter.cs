// Stands in for Polenter.Serialization.Advanced.Serializing.ITypeNameConverter (SharpSerializer).
using System;

namespace Polenter.Serialization.Advanced.Serializing
{
	public interface ITypeNameConverter
	{
		string ConvertToTypeName(Type type);

		Type ConvertToType(string typeName);
	}
}
