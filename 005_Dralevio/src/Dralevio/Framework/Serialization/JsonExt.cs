using Newtonsoft.Json;

namespace Dralevio.Framework.Serialization
{
	public static class JsonExt
	{
		/// <summary>Writes the object as JSON text.</summary>
		public static string ToJson(this object ak_Object) => JsonConvert.SerializeObject(ak_Object);
	}
}
