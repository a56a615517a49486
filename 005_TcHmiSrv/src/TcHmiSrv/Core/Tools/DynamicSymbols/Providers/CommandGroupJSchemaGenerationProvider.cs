/*
 * Builds the schema for CommandGroup by hand. The result is a closed object with a string
 * "domain", a uint "result" and a "commands" array whose items use the schema the generator
 * produces for Command. Sub-schemas come from the generator passed in, so the settings of
 * whichever generator calls in apply to them too.
 */
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Schema.Generation;
using System;
using TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common;

namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers
{
  sealed internal class CommandGroupJSchemaGenerationProvider : TypeJSchemaGenerationProvider<CommandGroup, CommandGroupJSchemaGenerationProvider>
  {
    // Private
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private const string PropertyNameDomain = "domain";
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private const string PropertyNameResult = "result";
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private const string PropertyNameCommands = "commands";

    // Protected
    protected override JSchema GenerateSchema(Type objectType, JSchemaGenerator generator)
    {
      // Because additional properties are disallowed, a CommandGroup JSON object with any key
      // other than the three added below fails validation.
      JSchema value = new JSchema() { Type = JSchemaType.Object, AllowAdditionalProperties = false, };
      var properties = value.Properties;
      var required = value.Required;

      // Domain and result receive the schema's Required collection. Commands further down receives
      // null instead.
      AddProperty(properties, PropertyNameDomain, generator.Generate(typeof(string)), required);
      AddProperty(properties, PropertyNameResult, generator.Generate(typeof(uint)), required);

      // The Items list holds exactly one schema, the Command schema. AllowAdditionalItems is
      // false, so the array has no separate rule for items past that list.
      JSchema arrayOfCommands = new JSchema() { Type = JSchemaType.Array, AllowAdditionalItems = false };
      var items = arrayOfCommands.Items;
      items.Add(generator.Generate(typeof(Command)));
      AddProperty(properties, PropertyNameCommands, arrayOfCommands, null);

      return value;
    }

    // Constructor
    public CommandGroupJSchemaGenerationProvider()
    {
    }
  }
}
