using System;
using Newtonsoft.Json;

namespace TcHmiExtensionContainer.Interop.Communication.Json
{
	/// <summary>
	/// <see cref="TcHmiClientJsonSerializer"/>.
	/// </summary>
	public interface IClientJsonSerializer
        {
		/// <summary>
		/// Look into <see cref="TcHmiClientJsonSerializer"/> for more information about this method.
		/// </summary>
		Type LoadType(string typeName);

		/// <summary>
		/// Look into <see cref="TcHmiClientJsonSerializer"/> for more information about this method.
		/// </summary>
		object Deserialize(JsonReader reader, JsonSerializer serializer, Type type);

		/// <summary>
		/// Look into <see cref="TcHmiClientJsonSerializer"/> for more information about this method.
		/// </summary>
		void Serialize(JsonWriter writer, object value, JsonSerializer serializer, string typeName);
        }
}
