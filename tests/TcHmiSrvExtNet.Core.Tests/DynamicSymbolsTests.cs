/*
 * Checks the JSON schema generator on the Motor model, and DynamicSymbolsProvider's commands.
 * ObjectSymbol exposes a live Motor so that reads and writes by path reach the object.
 * SymbolWithDirectValue carries hand-written schemas for the scalar, recursive and conflicting
 * cases. Run sends one command through HandleCommands and requires both an empty return and
 * HMI_SUCCESS before handing back the read value.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Schema.Generation;
using TcHmiSrv.Core;
using TcHmiSrv.Core.Tools.DynamicSymbols;
using TcHmiSrv.Core.Tools.Json.Extensions;
using TcHmiSrv.Core.Tools.Json.Newtonsoft;
using TcHmiSrv.Core.Tools.Resolving.Handlers;

namespace TcHmiSrvExtNet.Core.Tests;

/// <summary>
/// Its two members appear in the generated schema as the enum values 0 and 1.
/// </summary>
public enum Mode { Off, On }

public class Gear
{
    /// <summary>
    /// The default 3 is what the provider test reads before writing 5.
    /// </summary>
    public int Ratio { get; set; } = 3;
}

/// <summary>
/// Mixes a string, an enum, a nested class and three Core types, each of which gets a different
/// kind of $ref in the schema.
/// </summary>
public class Motor
{
    public string Name { get; set; } = "M1";
    public Mode Mode { get; set; }
    public Gear Gear { get; set; } = new Gear();
    public Value Extra { get; set; }
    public Alarm Alarm { get; set; }
    public Command Command { get; set; }
}

public class DynamicSymbolsTests
{
    private const string Definitions = "#/definitions/";
    /// <summary>
    /// Definitions are keyed by the full type name.
    /// </summary>
    private const string MotorId = "TcHmiSrvExtNet.Core.Tests.Motor", GearId = "TcHmiSrvExtNet.Core.Tests.Gear", ModeId = "TcHmiSrvExtNet.Core.Tests.Mode";

    /// <summary>
    /// A symbol over a .NET object: reads and writes by path go through to the object.
    /// </summary>
    private sealed class ObjectSymbol : Symbol
    {
        /// <summary>
        /// Not readonly, because WriteElements takes the target by ref.
        /// </summary>
        private object _target;

        public ObjectSymbol(object target, JsonSchemaValue schema) : base(schema, schema) => _target = target;

        /// <summary>
        /// ReadElements walks the path elements into the object (Gear then Ratio gives 3 on a new
        /// Motor), and the result is converted into a Value.
        /// </summary>
        protected internal override Value Read(Queue<string> elements, Context context) =>
            (Value)ResolveHandler.JsonValueConverter(ResolveHandler.DefaultHandler.ReadElements(_target, elements, true), typeof(Value));

        protected internal override Value Write(Queue<string> elements, Value value, Context context)
        {
            // The written value is returned as the answer, not re-read from the object.
            ResolveHandler.DefaultHandler.WriteElements(ref _target, elements, value, ResolveHandler.ValueJsonConverter, true);
            return value;
        }
    }

    // Enums of the user's own get their schema from the default enum provider.
    private static JsonSchemaValue Generate(System.Type type) => TcHmiJSchemaGenerator.CreateGenerator(SchemaPropertyOrderHandling.Default, SchemaReferenceHandling.All, true,
        new[] { TcHmiJSchemaGenerator.DefaultEnumGenerationProvider }, null, null).Generate(type);

    private static Value Run(DynamicSymbolsProvider provider, string mapping, string path = null, Value writeValue = null)
    {
        // The command's name and Mapping are both the mapping; path and writeValue stay null
        // unless given.
        var command = new Command(mapping) { Mapping = mapping, Path = path, WriteValue = writeValue };
        Assert.Empty(provider.HandleCommands(new CommandGroup("Ext", new List<Command> { command })));
        Assert.Equal(ErrorValue.HMI_SUCCESS, command.Result);
        return command.ReadValue;
    }

    [Fact]
    public void Generator_MakesTheSchemaOfAClassWithNestedMembersEnumsAndCoreTypes()
    {
        var schema = Generate(typeof(Motor)).ToValue(false);
        var definitions = schema["definitions"];
        var properties = definitions[MotorId]["properties"];

        // The root refers to Motor's definition. String and int map to tchmi:general types, Alarm
        // maps to tchmi:server's alarm, and Value gets a definition of its own. Command's
        // definition is closed, and its result refers to ErrorValue.
        Assert.Equal(Definitions + MotorId, (string)schema["$ref"]);
        Assert.Equal("tchmi:general#/definitions/String", (string)properties["Name"]["$ref"]);
        Assert.Equal(Definitions + GearId, (string)properties["Gear"]["$ref"]);
        Assert.Equal("tchmi:general#/definitions/INT32", (string)definitions[GearId]["properties"]["Ratio"]["$ref"]);
        Assert.Equal(Definitions + ModeId, (string)properties["Mode"]["$ref"]);
        Assert.Equal(new Value(new List<Value> { 0, 1 }), definitions[ModeId]["enum"]);
        Assert.Equal("tchmi:server#/definitions/alarm", (string)properties["Alarm"]["$ref"]);
        Assert.Equal(Definitions + "TcHmiSrv.Core.Value", (string)properties["Extra"]["$ref"]);
        var command = definitions["TcHmiSrv.Core.Command"];
        Assert.False((bool)command["additionalProperties"]);
        Assert.Equal(Definitions + "TcHmiSrv.Core.ErrorValue", (string)command["properties"]["result"]["$ref"]);
    }

    [Fact]
    public void Provider_AnswersSymbolCommandsAndReadsAndWritesThroughToTheObject()
    {
        var motor = new Motor();
        using var provider = new DynamicSymbolsProvider(new Dictionary<string, Symbol> { ["Motor"] = new ObjectSymbol(motor, Generate(typeof(Motor))) });

        // ListSymbols lists each symbol as a property whose allOf[0] refers to its type, with
        // nested definitions such as Gear included.
        var list = Run(provider, "ListSymbols").ToValue();
        Assert.Equal(Definitions + MotorId, (string)list["properties"]["Motor"]["allOf"][0]["$ref"]);
        Assert.True(list["definitions"].ContainsKey(GearId));
        Assert.True(Run(provider, "GetDefinitions").ToValue()["definitions"].ContainsKey(MotorId));
        // GetSchema takes a symbol path in WriteValue, with :: between elements, and answers only
        // the definitions that path needs: Gear alone, not Motor.
        var gear = Run(provider, "GetSchema", writeValue: "Motor::Gear").ToValue();
        Assert.Equal(Definitions + GearId, (string)gear["$ref"]);
        Assert.Equal(new[] { GearId }, gear["definitions"].Keys);

        Assert.Equal(3, (int)Run(provider, "Motor", "Gear::Ratio"));
        // Writing 5 to Gear::Ratio changes the motor object itself.
        Run(provider, "Motor", "Gear::Ratio", 5);
        Assert.Equal(5, motor.Gear.Ratio);
    }

    [Fact]
    public void GetSchema_AnswersForASymbolReferringToAScalarDefinition()
    {
        const string json = "{\"$ref\":\"#/definitions/Speed\",\"definitions\":{\"Speed\":{\"type\":\"integer\"}}}";
        using var provider = new DynamicSymbolsProvider(new Dictionary<string, Symbol> { ["Speed"] = new SymbolWithDirectValue(7, null, new JsonSchemaValue(json.FromJson(), true)) });

        var result = provider.GetSchema("Speed");

        // The schema comes back unchanged: a $ref to an integer definition.
        Assert.Equal(json, result.ToJson());
    }

    [Fact]
    public void GetSchema_AnswersForASymbolWithARecursiveDefinition()
    {
        // Node refers to itself, so GetSchema has to stop at a definition it already holds; the
        // answer must equal the input.
        const string json = "{\"$ref\":\"#/definitions/Node\",\"definitions\":{\"Node\":{\"type\":\"object\",\"properties\":{\"next\":{\"$ref\":\"#/definitions/Node\"}}}}}";
        using var provider = new DynamicSymbolsProvider(new Dictionary<string, Symbol> { ["List"] = new SymbolWithDirectValue(null, null, new JsonSchemaValue(json.FromJson(), true)) });

        var result = provider.GetSchema("List");

        Assert.Equal(json, result.ToJson());
    }

    [Fact]
    public void GetSchema_ResolvesANamedPropertyOfAClosedObject()
    {
        using var provider = new DynamicSymbolsProvider(new Dictionary<string, Symbol> { ["Motor"] = new ObjectSymbol(new Motor(), Generate(typeof(Motor))) });

        // The path goes through Command, whose closed definition lists result as a named property,
        // so the answer is result's ErrorValue $ref.
        var result = Run(provider, "GetSchema", writeValue: "Motor::Command::result").ToValue();

        Assert.Equal(Definitions + "TcHmiSrv.Core.ErrorValue", (string)result["$ref"]);
    }

    [Fact]
    public void Add_KeepsNoSymbolWhoseDefinitionConflicts()
    {
        // Both symbols name their definition Speed but give it different types.
        Symbol Speed(string type) => new SymbolWithDirectValue(null, null, new JsonSchemaValue(("{\"$ref\":\"#/definitions/Speed\",\"definitions\":{\"Speed\":{\"type\":\"" + type + "\"}}}").FromJson(), true));
        using var provider = new DynamicSymbolsProvider(new Dictionary<string, Symbol> { ["A"] = Speed("integer") });

        Assert.Throws<DefinitionMismatchException>(() => provider.Add("B", Speed("string")));

        // The failed Add leaves B out of the provider.
        Assert.False(provider.ContainsKey("B"));
    }

    [Fact]
    public void ValidatingReader_RaisesTheErrorOfAMessageThatBreaksTheSchema()
    {
        // A Newtonsoft JSchema is made from the generated Command schema, and messages are checked
        // against it while they are deserialized.
        var schema = JSchema.Parse(Generate(typeof(Command)).ToString());
        Command Read(string json) => TcHmiJsonSerializer.Deserialize<Command>(new JSchemaValidatingReader(new JsonTextReader(new StringReader(json))) { Schema = schema });
        var json = new Command("Ext.Read").ToJson();

        Assert.Equal("Ext.Read", Read(json).Name);
        // Inserting "bogus":1 before the name key breaks the closed Command definition, and the
        // error's path names bogus.
        var exception = Assert.Throws<JSchemaValidationException>(() => Read(json.Replace("\"name\"", "\"bogus\":1,\"name\"")));
        Assert.Contains("bogus", exception.ValidationError.Path);
    }
}
