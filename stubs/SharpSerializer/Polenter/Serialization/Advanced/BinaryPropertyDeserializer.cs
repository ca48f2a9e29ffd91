// Stands in for Polenter.Serialization.Advanced.BinaryPropertyDeserializer (SharpSerializer): builds the object graph again.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Polenter.Serialization.Advanced.Binary;
using Polenter.Serialization.Advanced.Deserializing;
using Polenter.Serialization.Core.Binary;

namespace Polenter.Serialization.Advanced
{
	public sealed class BinaryPropertyDeserializer : IPropertyDeserializer
	{
		private readonly IBinaryReader _reader;
		private Dictionary<int, object> _references;

		public BinaryPropertyDeserializer(IBinaryReader reader)
		{
			_reader = reader;
		}

		public void Open(Stream stream)
		{
			_reader.Open(stream);
		}

		public object Deserialize()
		{
			_references = new Dictionary<int, object>();
			string name;
			return Read(out name);
		}

		public void Close()
		{
			_reader.Close();
		}

		private object Read(out string name)
		{
			var elementId = _reader.ReadElementId();
			name = _reader.ReadName();
			switch (elementId)
			{
				case Elements.Null:
					return null;
				case Elements.SimpleObject:
					return _reader.ReadValue(_reader.ReadType());
				case Elements.Reference:
					return _references[_reader.ReadNumber()];
			}

			var type = _reader.ReadType();
			var reference = _reader.ReadNumber();
			var count = _reader.ReadNumber();
			string itemName;
			switch (elementId)
			{
				case Elements.SingleArray:
				{
					var array = Array.CreateInstance(type.GetElementType(), count);
					_references[reference] = array;
					for (int i = 0; i < count; i++)
						array.SetValue(Read(out itemName), i);
					return array;
				}
				case Elements.Dictionary:
				{
					var dictionary = (IDictionary)Activator.CreateInstance(type, true);
					_references[reference] = dictionary;
					for (int i = 0; i < count; i++)
					{
						var key = Read(out itemName);
						dictionary.Add(key, Read(out itemName));
					}
					return dictionary;
				}
				case Elements.Collection:
				{
					var list = (IList)Activator.CreateInstance(type, true);
					_references[reference] = list;
					for (int i = 0; i < count; i++)
						list.Add(Read(out itemName));
					return list;
				}
				case Elements.ComplexObject:
				{
					// An object whose class has no parameterless constructor is made without one; its properties follow.
					var value = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
						? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
					_references[reference] = value;
					for (int i = 0; i < count; i++)
					{
						var propertyValue = Read(out itemName);
						type.GetProperty(itemName).SetValue(value, propertyValue, null);
					}
					return value;
				}
			}
			throw new InvalidDataException("Unknown element id " + elementId);
		}
	}
}
