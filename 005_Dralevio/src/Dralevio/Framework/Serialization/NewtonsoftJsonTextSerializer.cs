using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Dralevio.Framework.Serialization
{
	/// <summary>Reads objects from JSON text with Newtonsoft.Json.</summary>
	public sealed class NewtonsoftJsonTextSerializer
	{
		private readonly JsonSerializer mk_Serializer;

		private NewtonsoftJsonTextSerializer(JsonSerializer ak_Serializer)
		{
			mk_Serializer = ak_Serializer;
		}

		/// <summary>Property names in camel case; ab_Indented indents what it writes.</summary>
		public static NewtonsoftJsonTextSerializer CreateCamelCase(bool ab_Indented)
		{
			return new NewtonsoftJsonTextSerializer(JsonSerializer.Create(new JsonSerializerSettings
			{
				ContractResolver = new CamelCasePropertyNamesContractResolver(),
				Formatting = ab_Indented ? Formatting.Indented : Formatting.None
			}));
		}

		public T Deserialize<T>(Stream ak_Stream)
		{
			using (var lk_Reader = new JsonTextReader(new StreamReader(ak_Stream)))
				return mk_Serializer.Deserialize<T>(lk_Reader);
		}
	}
}
