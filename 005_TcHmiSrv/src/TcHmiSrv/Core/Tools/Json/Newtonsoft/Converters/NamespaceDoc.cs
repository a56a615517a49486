namespace TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters
{
  /// <summary>
  /// Contains classes for converting from or to TwinCAT HMI JSON based on the Newtonsoft framework.<br/>
  /// <br/>
  /// You can create a <see cref="global::Newtonsoft.Json.JsonSerializer"/> instance and use an instance of these
  /// converter for serializing/deserializing particular C# data structures to/from TwinCAT HMI JSON.<br/>
  /// <br/>
  /// The TwinCAT HMI JSON follows a strict schema which can be requested from the TcHmiSrv JSON command
  /// "requestSchemaInfo" using the project specific JSON API.
  /// </summary>
  /// <remarks>This namespace contains thread-safe things.</remarks>
  internal class NamespaceDoc
  {
  }
}
