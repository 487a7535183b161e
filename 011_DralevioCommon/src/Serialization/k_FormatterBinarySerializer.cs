using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Dralevio.Common.Serialization
{
	/// <summary>Turns objects into bytes and back.</summary>
	public interface ISerializer
	{
		byte[] Serialize(object ak_Value);
		object Deserialize(byte[] ak_Data);
	}

	/// <summary>The shared instance of a serializer type.</summary>
	public static class k_SerializerFactory<T> where T : ISerializer, new()
	{
		public static readonly T Instance = new T();
	}

	/// <summary>Serializes [Serializable] objects with the binary formatter.</summary>
	public sealed class k_FormatterBinarySerializer : ISerializer
	{
		public byte[] Serialize(object ak_Value)
		{
			using (var lk_Stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(lk_Stream, ak_Value);
				return lk_Stream.ToArray();
			}
		}

		public object Deserialize(byte[] ak_Data)
		{
			using (var lk_Stream = new MemoryStream(ak_Data))
				return new BinaryFormatter().Deserialize(lk_Stream);
		}
	}
}
