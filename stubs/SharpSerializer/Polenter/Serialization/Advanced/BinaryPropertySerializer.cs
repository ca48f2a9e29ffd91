// Stands in for Polenter.Serialization.Advanced.BinaryPropertySerializer (SharpSerializer): walks the object graph.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Polenter.Serialization.Advanced.Binary;
using Polenter.Serialization.Advanced.Serializing;
using Polenter.Serialization.Core.Binary;

namespace Polenter.Serialization.Advanced
{
	public sealed class BinaryPropertySerializer : IPropertySerializer
	{
		private readonly IBinaryWriter _writer;
		private Dictionary<object, int> _references;
		private PropertyProvider _propertyProvider;

		public BinaryPropertySerializer(IBinaryWriter writer)
		{
			_writer = writer;
		}

		public void Open(Stream stream)
		{
			_writer.Open(stream);
		}

		public void Serialize(object data, PropertyProvider propertyProvider)
		{
			_propertyProvider = propertyProvider;
			_references = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
			Write(null, data);
		}

		public void Close()
		{
			_writer.Close();
		}

		private void Write(string name, object value)
		{
			if (value == null)
			{
				_writer.WriteElementId(Elements.Null);
				_writer.WriteName(name);
				return;
			}

			var type = value.GetType();
			if (BinaryWriterTools.IsSimple(type))
			{
				_writer.WriteElementId(Elements.SimpleObject);
				_writer.WriteName(name);
				_writer.WriteType(type);
				_writer.WriteValue(value);
				return;
			}

			int reference;
			if (_references.TryGetValue(value, out reference))
			{
				_writer.WriteElementId(Elements.Reference);
				_writer.WriteName(name);
				_writer.WriteNumber(reference);
				return;
			}
			reference = _references.Count;
			_references.Add(value, reference);

			if (type.IsArray)
			{
				var array = (IList)value;
				WriteHeader(Elements.SingleArray, name, type, reference, array.Count);
				foreach (var item in array)
					Write(null, item);
			}
			else if (value is IDictionary dictionary)
			{
				WriteHeader(Elements.Dictionary, name, type, reference, dictionary.Count);
				foreach (DictionaryEntry entry in dictionary)
				{
					Write(null, entry.Key);
					Write(null, entry.Value);
				}
			}
			else if (value is IList list)
			{
				WriteHeader(Elements.Collection, name, type, reference, list.Count);
				foreach (var item in list)
					Write(null, item);
			}
			else
			{
				var properties = _propertyProvider.GetProperties(type);
				WriteHeader(Elements.ComplexObject, name, type, reference, properties.Count);
				foreach (var property in properties)
					Write(property.Name, property.GetValue(value, null));
			}
		}

		private void WriteHeader(byte elementId, string name, System.Type type, int reference, int count)
		{
			_writer.WriteElementId(elementId);
			_writer.WriteName(name);
			_writer.WriteType(type);
			_writer.WriteNumber(reference);
			_writer.WriteNumber(count);
		}
	}
}
