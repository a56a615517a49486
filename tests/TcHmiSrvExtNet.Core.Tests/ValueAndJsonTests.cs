/*
 * Exercises the core Value type and the JSON, query and resolving helpers built on it. Value is
 * checked for building from initializers, type conversion, deep copies and comparison. Value,
 * Context, Command, CommandGroup, Alarm, Message and Event are each serialized and read back. Edge
 * cases cover unsigned 64-bit limits, whitespace-only JSON, AddRange on a caller-supplied list and
 * ShallowCopy independence. The final tests filter and sort rows of Values with query
 * descriptions, and read "::"-separated paths through plain objects into nested Values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TcHmiSrv.Core;
using TcHmiSrv.Core.Extensions;
using TcHmiSrv.Core.Tools.Json.Extensions;
using TcHmiSrv.Core.Tools.Queries.Extensions;
using TcHmiSrv.Core.Tools.Resolving.Handlers;
using ValueType = TcHmiSrv.Core.ValueType;

namespace TcHmiSrvExtNet.Core.Tests;

public class ValueAndJsonTests
{
    [Fact]
    public void Value_BuildsConvertsCopiesAndCompares()
    {
        // Collection initializers build a map; the inner list becomes a Vector holding an int, a
        // double and a bool.
        var map = new Value { { "n", 42 }, { "s", "7" }, { "list", new Value(new List<Value> { 1, 2.5, true }) } };

        Assert.True(map.IsMapOrStruct);
        Assert.Equal(ValueType.Vector, map["list"].Type);
        Assert.Equal(2.5, (double)map["list"][1]);
        // Setting Type converts the stored value in place, so the string "7" reads back as the
        // Int32 7 and 42 as the Int64 42L.
        map["n"].Type = ValueType.Int64;
        map["s"].Type = ValueType.Int32;
        Assert.Equal((42L, 7), ((long)map["n"], (int)map["s"]));

        // == compares contents, so the fresh copy equals the map; changing the copy's list
        // afterwards leaves the original's 1 in place and makes them differ.
        var copy = map.DeepCopy();
        Assert.True(copy == map);
        copy["list"][0] = 5;
        Assert.Equal(1, (int)map["list"][0]);
        Assert.False(copy == map);
        Assert.True(new Value(1) < new Value(2));
    }

    [Fact]
    public void Json_RoundTripsTheCoreTypes()
    {
        var value = new Value { { "a", new Value(new List<Value> { 1, "x" }) }, { "b", new Value { { "c", true } } } };
        // A nested vector and map must survive ToJson then FromJson with equal contents.
        Assert.True(value == value.ToJson().FromJson());

        var context = new Context { Domain = "TcHmiSrv", Session = new Session { User = "admin" } };
        Assert.Equal("admin", ContextExtensions.FromJson(context.ToJson()).Session.User);

        var command = new Command("Ext.Read") { WriteValue = value };
        var group = new CommandGroup("Ext", new List<Command> { command, new Command("Ext.Other") });
        Assert.Equal(command, CommandExtensions.FromJson(command.ToJson()));
        var groupBack = CommandGroupExtensions.FromJson(group.ToJson());
        Assert.Equal(new[] { "Ext.Read", "Ext.Other" }, groupBack.Select(c => c.Name));
        Assert.True(value == groupBack[0].WriteValue);

        var alarm = new Alarm(context, "Overheat") { Severity = Severity.Error };
        alarm.Parameters.Add("t", 90);
        // The default form also writes alarmState, which only the advanced form reads back.
        var alarmBack = AlarmExtensions.FromJson(alarm.ToJson(false, true), true);
        Assert.Equal(("Overheat", Severity.Error, 90), (alarmBack.Name, alarmBack.Severity, (int)alarmBack.Parameters["t"]));

        var message = new Message(context, Severity.Warning, "Hot");
        // Message and Event are compared by serializing again, so the check is that the JSON text
        // is unchanged by a round trip.
        Assert.Equal(message.ToJson(), MessageExtensions.FromJson(message.ToJson()).ToJson());
        var e = new Event(context, "Changed") { Payload = 3 };
        Assert.Equal(e.ToJson(), EventExtensions.FromJson(e.ToJson()).ToJson());
    }

    [Fact]
    public void Json_KeepsUInt64MaxValueUnsigned()
    {
        // ulong.MaxValue is outside the range of long, so this checks that the reader keeps it as
        // UInt64 rather than a signed type.
        var back = new Value(ulong.MaxValue).ToJson().FromJson();

        Assert.Equal(ValueType.UInt64, back.Type);
        Assert.Equal(ulong.MaxValue, (ulong)back);
    }

    [Fact]
    public async Task Json_TextWithoutTokensFailsInsteadOfHanging()
    {
        // Whitespace holds no JSON token; the read runs on its own task and races a 10-second
        // delay, so a hang fails the test instead of blocking it.
        var reading = Task.Run(() => Assert.ThrowsAny<JsonException>(() => " ".FromJson()));

        Assert.Same(reading, await Task.WhenAny(reading, Task.Delay(TimeSpan.FromSeconds(10))));
        // Awaiting the task rethrows any assertion failure from inside it.
        await reading;
    }

    [Fact]
    public void CommandGroup_AddRangeAddsToACallerSuppliedList()
    {
        // The cast selects the constructor that takes a list, and a Collection<Command> checks
        // that AddRange works on lists that are not List<T>.
        var group = new CommandGroup("Ext", (IList<Command>)new Collection<Command>());

        group.AddRange(new[] { new Command("Ext.A"), new Command("Ext.B") });

        Assert.Equal(new[] { "Ext.A", "Ext.B" }, group.Select(c => c.Name));
    }

    [Fact]
    public void Value_DecimalConvertsThroughIConvertible()
    {
        // The null format provider is passed straight through to the IConvertible conversion of
        // 1.5m.
        Assert.Equal(1.5m, ((IConvertible)new Value(1.5m)).ToDecimal(null));
    }

    [Fact]
    public void ShallowCopy_GivesTheCopyItsOwnStrings()
    {
        var group = new CommandGroup("Ext");
        var command = new Command("Ext.A");
        var context = new Context { Domain = "Ext" };

        // Changing a string on each shallow copy must leave the original's string untouched.
        group.ShallowCopy().Domain = "Other";
        command.ShallowCopy().Name = "Ext.B";
        context.ShallowCopy().Domain = "Other";

        Assert.Equal(("Ext", "Ext.A", "Ext"), (group.Domain, command.Name, context.Domain));
    }

    private static Value Row(int a, string b) => new Value { { "a", a }, { "b", b } };

    /// <summary>
    /// A filter is a map with comparator, value and path keys; a separate map with a logic key
    /// joins neighbouring filters.
    /// </summary>
    private static Value Filter(string comparator, Value value, string path) => new Value { { "comparator", comparator }, { "value", value }, { "path", path } };

    [Fact]
    public void Queries_CombinedFilterUsesEachPathAndOrdersByPath()
    {
        var rows = new[] { Row(3, "x"), Row(1, "y"), Row(2, "x"), Row(5, "x") };
        // Keeping a > 1 AND b == "x" drops (1, y), and sorting by a DESC turns 3, 2, 5 into 5, 3,
        // 2.
        var filters = new Value(new List<Value> { Filter(">", 1, "a"), new Value { { "logic", "AND" } }, Filter("==", "x", "b") });

        var result = rows.Where(filters).OrderBy("a DESC").Select(r => (int)r["a"]);

        Assert.Equal(new[] { 5, 3, 2 }, result);
    }

    private sealed class Holder
    {
        public Value Data { get; } = new Value { { "list", new Value(new List<Value> { "zero", "one" }) } };

        /// <summary>
        /// Child returns the same object, so a path can pass through an object property before
        /// entering a Value.
        /// </summary>
        public Holder Child => this;
    }

    [Fact]
    public void Resolving_ReadsAPathThroughObjectsAndValues()
    {
        var holder = new Holder();

        // "::" separates segments: Child and Data are object properties, while list and 1 index
        // into the Value, which yields "one".
        var read = ResolveHandler.DefaultHandler.ReadElements(holder, ResolveHandler.CreateQueue("Child::Data::list::1"), true);

        Assert.Equal("one", (string)(Value)read);
        // A one-segment path ending at an object returns that same object.
        Assert.Same(holder, ResolveHandler.DefaultHandler.ReadElements(holder, ResolveHandler.CreateQueue("Child"), true));
        // ResolveBy starts directly from a Value, without going through the handler.
        Assert.Equal("zero", (string)holder.Data.ResolveBy("list::0"));
    }
}
