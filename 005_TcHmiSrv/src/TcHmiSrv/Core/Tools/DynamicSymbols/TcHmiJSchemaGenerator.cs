/*
 * Builds JSON schemas for .NET types with Json.NET Schema and starts with a fixed list of
 * providers for the server's own types. Instances come only from the CreateGenerator factories,
 * which run the private constructor, apply the settings and add any caller providers. Several base
 * settings are pinned, and their setters throw. Generate takes the EscapeUris read lock, then the
 * schema ID generator read lock inside DangerousGenerateSchema, and pairs the base schema with the
 * escape flag read under that lock, so writers of either setting wait for running generations to
 * finish.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Schema.Generation;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using TcHmiSrv.Core.Tools.DynamicSymbols.Providers;
using TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common;

namespace TcHmiSrv.Core.Tools.DynamicSymbols
{
  public sealed class TcHmiJSchemaGenerator : JSchemaGenerator
  {
    // Private
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private const string FieldNameGenerationProviders = "_generationProviders";

    /// <summary>
    /// Read and written under _escapeUrisLock by the public property; UnsafeEscapeUris reads it
    /// without the lock.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool _escapeUris;
    /// <summary>
    /// Never null: both the constructor and the SchemaIdGenerator setter reject null.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Func<Type, string> _schemaIdGenerator;
    /// <summary>
    /// Fixed resolver returned by ContractResolver. Only its inner pre and post resolvers can be
    /// replaced, through PreContractResolver and PostContractResolver.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly JsonSchemaContractResolver _contractResolver = new JsonSchemaContractResolver();
    /// <summary>
    /// Two separate locks let an escape flag writer and a schema ID writer proceed independently.
    /// During Generate both are held for reading, always in the order escape lock first, then
    /// schema ID lock.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly ReaderWriterLockSlim _escapeUrisLock = new ReaderWriterLockSlim();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly ReaderWriterLockSlim _schemaIdGeneratorLock = new ReaderWriterLockSlim();

    // Static constructor
    static TcHmiJSchemaGenerator()
    {
      // Runs once, before the first use of the type, so the license is registered before any
      // generator exists.
      Newtonsoft.Json.Schema.License.RegisterLicense("JSON-SCHEMA-LICENSE-KEY-PLACEHOLDER");
    }

    // Constructor
    private TcHmiJSchemaGenerator(Func<Type, string> schemaIdGenerator)
    {
      // Null is rejected here rather than at first use, so UnsafeGenerateSchemaId can rely on a
      // generator being present.
      _schemaIdGenerator = schemaIdGenerator ?? throw new ArgumentNullException(nameof(schemaIdGenerator));

      // The base class reads its own private provider field, not the overridden property. Writing
      // this instance's list into that field through reflection makes both sides use one list. If
      // the field is missing, MissingFieldException is thrown. The property initializer has
      // already run at this point, so the value written is not null.
      Type baseType = typeof(JSchemaGenerator);
      FieldInfo field = baseType.GetField(FieldNameGenerationProviders, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
        ?? throw new MissingFieldException(baseType.FullName, FieldNameGenerationProviders);
      field.SetValue(this, GenerationProviders);
    }

    // Public
    public override IList<JSchemaGenerationProvider> GenerationProviders { get; } = new Internals.Collections.Generic.ExtendableList<JSchemaGenerationProvider>(
      new JSchemaGenerationProvider[]
      {
        DefaultJSchemaGenerationProvider<GeneralJSchemaGenerationProvider>.GenerationProvider,
        DefaultJSchemaGenerationProvider<ReferenceJSchemaGenerationProvider>.GenerationProvider,
        DefaultJSchemaGenerationProvider<AccessJSchemaGenerationProvider>.GenerationProvider,
        DefaultJSchemaGenerationProvider<CustomEnumJSchemaGenerationProvider<AlarmChangeType>>.GenerationProvider,
        DefaultJSchemaGenerationProvider<AlarmConfirmationStateJSchemaGenerationProvider>.GenerationProvider,
        DefaultJSchemaGenerationProvider<AlarmJSchemaGenerationProvider>.GenerationProvider,
        DefaultJSchemaGenerationProvider<AlarmStateJSchemaGenerationProvider>.GenerationProvider,
        DefaultJSchemaGenerationProvider<CustomEnumJSchemaGenerationProvider<CommandGroupFlags>>.GenerationProvider,
        DefaultJSchemaGenerationProvider<CommandGroupJSchemaGenerationProvider>.GenerationProvider,
        DefaultJSchemaGenerationProvider<CommandJSchemaGenerationProvider>.GenerationProvider,
        DefaultJSchemaGenerationProvider<CustomEnumJSchemaGenerationProvider<CommandOption>>.GenerationProvider,
        DefaultJSchemaGenerationProvider<CustomEnumJSchemaGenerationProvider<ConfigChangeType>>.GenerationProvider,
        DefaultJSchemaGenerationProvider<ContextJSchemaGenerationProvider>.GenerationProvider,
        DefaultJSchemaGenerationProvider<CustomEnumJSchemaGenerationProvider<EndpointInfo>>.GenerationProvider,
        DefaultJSchemaGenerationProvider<CustomEnumJSchemaGenerationProvider<ErrorValue>>.GenerationProvider,
        DefaultJSchemaGenerationProvider<EventJSchemaGenerationProvider>.GenerationProvider,
        DefaultJSchemaGenerationProvider<EventTypeJSchemaGenerationProvider>.GenerationProvider,
        DefaultJSchemaGenerationProvider<CustomEnumJSchemaGenerationProvider<InternalCommandOption>>.GenerationProvider,
        DefaultJSchemaGenerationProvider<CustomEnumJSchemaGenerationProvider<ListenerType>>.GenerationProvider,
        DefaultJSchemaGenerationProvider<CustomEnumJSchemaGenerationProvider<MapperChangeState>>.GenerationProvider,
        DefaultJSchemaGenerationProvider<MessageJSchemaGenerationProvider>.GenerationProvider,
        DefaultJSchemaGenerationProvider<CustomEnumJSchemaGenerationProvider<RequestType>>.GenerationProvider,
        DefaultJSchemaGenerationProvider<SessionJSchemaGenerationProvider>.GenerationProvider,
        DefaultJSchemaGenerationProvider<SeverityJSchemaGenerationProvider>.GenerationProvider,
        DefaultJSchemaGenerationProvider<ValueJSchemaGenerationProvider>.GenerationProvider,
        DefaultJSchemaGenerationProvider<ValueTypeJSchemaGenerationProvider>.GenerationProvider,
      },
      null);

    /// <summary>
    /// Each access builds a new generator through CreateDefaultGenerator, so changes to one
    /// returned instance never reach the next.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static TcHmiJSchemaGenerator DefaultGenerator => CreateDefaultGenerator();

    /// <summary>
    /// Shared default enum provider; CreateEnumGenerationProvider builds new ones with a chosen
    /// type and default flag instead.
    /// </summary>
    public static JSchemaGenerationProvider DefaultEnumGenerationProvider => DefaultJSchemaGenerationProvider<EnumJSchemaGenerationProvider>.GenerationProvider;

    /// <summary>
    /// Pinned to assembly-qualified names; assigning any value throws, even the current one.
    /// </summary>
    public override SchemaIdGenerationHandling SchemaIdGenerationHandling
    {
      get => SchemaIdGenerationHandling.AssemblyQualifiedName;
      set => throw new InvalidOperationException("Cannot set the JSON schema ID generation handling.");
    }

    /// <summary>
    /// Pinned so that referenced schemas go under definitions; assigning any value throws.
    /// </summary>
    public override SchemaLocationHandling SchemaLocationHandling
    {
      get => SchemaLocationHandling.Definitions;
      set => throw new InvalidOperationException("Cannot set the JSON schema location handling.");
    }

    public override Required DefaultRequired
    {
      get => base.DefaultRequired;
      set
      {
        // Only Always and DisallowNull are allowed, matching the two values CreateGenerator maps
        // its required flag to. Any other value throws and leaves the previous setting in place.
        if (value != Required.Always && value != Required.DisallowNull)
        {
          throw new InvalidOperationException("Cannot set the default required state of JSON schemas to the specified value: " + value);
        }

        base.DefaultRequired = value;
      }
    }

    /// <summary>
    /// The getter always returns the wrapper built with this instance, and assigning a resolver
    /// throws.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override IContractResolver ContractResolver
    {
      get => _contractResolver;
      set => throw new InvalidOperationException("Cannot set the contract resolver.");
    }

    /// <summary>
    /// Forwards to the wrapper without locking; null is passed through as given.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public IContractResolver PreContractResolver
    {
      get => _contractResolver.PreContractResolver;
      set => _contractResolver.PreContractResolver = value;
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public IContractResolver PostContractResolver
    {
      get => _contractResolver.PostContractResolver;
      set => _contractResolver.PostContractResolver = value;
    }

    /// <summary>
    /// The write lock waits for every Generate call that holds the read lock, so a new value never
    /// changes a schema that is being produced.
    /// </summary>
    public bool EscapeUris
    {
      get
      {
        _escapeUrisLock.EnterReadLock();
        try
        {
          return _escapeUris;
        }
        finally
        {
          _escapeUrisLock.ExitReadLock();
        }
      }
      set
      {
        _escapeUrisLock.EnterWriteLock();
        try
        {
          _escapeUris = value;
        }
        finally
        {
          _escapeUrisLock.ExitWriteLock();
        }
      }
    }

    /// <summary>
    /// The setter checks for null before taking the lock, so a rejected value never blocks other
    /// threads. The write lock waits for running generations, which hold the read lock inside
    /// DangerousGenerateSchema.
    /// </summary>
    public Func<Type, string> SchemaIdGenerator
    {
      get
      {
        _schemaIdGeneratorLock.EnterReadLock();
        try
        {
          return _schemaIdGenerator;
        }
        finally
        {
          _schemaIdGeneratorLock.ExitReadLock();
        }
      }
      set
      {
        ArgumentNullExceptionExtensions.ThrowIfNull(value, nameof(value));

        _schemaIdGeneratorLock.EnterWriteLock();
        try
        {
          _schemaIdGenerator = value;
        }
        finally
        {
          _schemaIdGeneratorLock.ExitWriteLock();
        }
      }
    }

    // Internal
    internal bool UnsafeEscapeUris() => _escapeUris;

    /// <summary>
    /// Reads _schemaIdGenerator without taking its lock, unlike the SchemaIdGenerator getter, and
    /// calls it with the type to produce the ID.
    /// </summary>
    internal string UnsafeGenerateSchemaId(Type type)
    {
      Func<Type, string> schemaIdGenerator = _schemaIdGenerator ?? throw new InvalidOperationException("Schema ID generator cannot be null.");
      return schemaIdGenerator(type);
    }

    // Private
    private static string GenerateDefaultSchemaId(Type type)
    {
      // Uses the CLR type name. For example, typeof(List<int>) gives
      // "System.Collections.Generic.List`1[System.Int32]", and nested generic arguments are
      // written in the same bracketed form.
      ArgumentNullExceptionExtensions.ThrowIfNull(type, nameof(type));
      return type.ToString();
    }

    private static TcHmiJSchemaGenerator CreateDefaultGenerator()
    {
      // Default ordering, references for all types, required set to Always, no extra providers or
      // resolvers. Through the six-argument overload it also gets escapeUris false and
      // GenerateDefaultSchemaId.
      return CreateGenerator(SchemaPropertyOrderHandling.Default, SchemaReferenceHandling.All, true, null, null, null);
    }

    /// <summary>
    /// Holds the schema ID read lock across the whole base generation, so the ID generator cannot
    /// be swapped partway through one schema.
    /// </summary>
    private JSchema DangerousGenerateSchema(Type type)
    {
      _schemaIdGeneratorLock.EnterReadLock();
      try
      {
        return base.Generate(type);
      }
      finally
      {
        _schemaIdGeneratorLock.ExitReadLock();
      }
    }

    // Public
    public static TcHmiJSchemaGenerator CreateGenerator(SchemaPropertyOrderHandling schemaPropertyOrderHandling, SchemaReferenceHandling schemaReferenceHandling, bool required, IEnumerable<JSchemaGenerationProvider> generationProviders, IContractResolver preContractResolver, IContractResolver postContractResolver, bool escapeUris, Func<Type, string> schemaIdGenerator)
    {
      // The constructor runs before the initializer, so the base provider field is already linked
      // when settings are applied. DefaultRequired is given only the two values its setter
      // accepts, so it never throws here.
      TcHmiJSchemaGenerator generator = new TcHmiJSchemaGenerator(schemaIdGenerator)
      {
        SchemaPropertyOrderHandling = schemaPropertyOrderHandling,
        SchemaReferenceHandling = schemaReferenceHandling,
        DefaultRequired = required ? Required.Always : Required.DisallowNull,
        PreContractResolver = preContractResolver,
        PostContractResolver = postContractResolver,
        EscapeUris = escapeUris,
      };

      // Caller providers are added to the instance's own list, one by one in enumeration order, so
      // the order of the built-in providers is unchanged. A null sequence adds nothing.
      var providers = generator.GenerationProviders;

      if (generationProviders != null)
      {
        foreach (var provider in generationProviders)
        {
          providers.Add(provider);
        }
      }

      return generator;
    }

    public static TcHmiJSchemaGenerator CreateGenerator(SchemaPropertyOrderHandling schemaPropertyOrderHandling, SchemaReferenceHandling schemaReferenceHandling, bool required, IEnumerable<JSchemaGenerationProvider> generationProviders, IContractResolver preContractResolver, IContractResolver postContractResolver)
    {
      // Escapes no URIs and uses the CLR type name as the schema ID.
      return CreateGenerator(schemaPropertyOrderHandling, schemaReferenceHandling, required, generationProviders, preContractResolver, postContractResolver, false, GenerateDefaultSchemaId);
    }

    public static JSchemaGenerationProvider CreateEnumGenerationProvider(Type enumType, bool hasDefault)
    {
      return new EnumJSchemaGenerationProvider(enumType, hasDefault);
    }

    /// <summary>
    /// Walks the providers in list order and returns the first one that implements
    /// ITypeJSchemaGenerationProvider and reports that it can handle objectType. Providers without
    /// that interface are skipped. If the list is null or nothing matches, the result is null, so
    /// the caller must check for it.
    /// </summary>
    public static JSchemaGenerationProvider GetGenerationProvider(Type objectType, IEnumerable<JSchemaGenerationProvider> generationProviders)
    {
      if (generationProviders != null)
      {
        foreach (var provider in generationProviders)
        {
          if (provider is ITypeJSchemaGenerationProvider typeProvider && typeProvider.CanGenerateSchema(objectType))
          {
            return provider;
          }
        }
      }

      return null;
    }

    public static JSchemaGenerationProvider GetGenerationProvider(Type objectType, JSchemaGenerator generator)
    {
      // Only the generator is checked for null here; objectType is passed on unchecked to each
      // provider's CanGenerateSchema.
      ArgumentNullExceptionExtensions.ThrowIfNull(generator, nameof(generator));
      return GetGenerationProvider(objectType, generator.GenerationProviders);
    }

    public static JSchemaGenerationProvider GetGenerationProvider(Type objectType)
    {
      // Because DefaultGenerator builds a new instance, every call pays for a full generator setup
      // before searching its providers.
      return GetGenerationProvider(objectType, (JSchemaGenerator)DefaultGenerator);
    }

    /// <summary>
    /// The escape lock is taken before DangerousGenerateSchema takes the schema ID lock. The flag
    /// stored in JsonSchemaValue is therefore the one in force for the whole generation.
    /// </summary>
    public JsonSchemaValue Generate(Type type)
    {
      _escapeUrisLock.EnterReadLock();
      try
      {
        return new JsonSchemaValue(DangerousGenerateSchema(type), _escapeUris);
      }
      finally
      {
        _escapeUrisLock.ExitReadLock();
      }
    }
  }
}
