/*
 * Resolves Json.NET contracts in a fixed order and returns the first non-null contract. An
 * optional pre-resolver goes first. Fixed contracts follow: primitive for types that
 * GeneralJSchemaGenerationProvider.IsGeneralButNoString accepts, string for string, and object for
 * enums. Then comes an optional post-resolver, and last a shared DefaultContractResolver.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Newtonsoft.Json.Serialization;
using TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common;

namespace TcHmiSrv.Core.Tools.DynamicSymbols
{
    /// <remarks>
    /// https://www.newtonsoft.com/json/help/html/T_Newtonsoft_Json_JsonConvert.htm
    /// </remarks>
    public class JsonSchemaContractResolver : IContractResolver
    {
        /// <summary>
        /// One default resolver is shared by all instances as the final fallback.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly IContractResolver s_defaultContractResolver = new DefaultContractResolver();

        public JsonSchemaContractResolver(IContractResolver preContractResolver, IContractResolver postContractResolver)
        {
            PreContractResolver = preContractResolver;
            PostContractResolver = postContractResolver;
        }

        public JsonSchemaContractResolver() : this(null, null)
        { }

        public IContractResolver PreContractResolver { get; set; }
        public IContractResolver PostContractResolver { get; set; }

        /// <summary>
        /// The pre-resolver sees the type before the null check, so a null type reaches it first.
        /// The exception is thrown only if it returns null.
        /// </summary>
        public JsonContract ResolveContract(Type type)
        {
            var preContractResolver = PreContractResolver;
            if (preContractResolver is not null)
            {
                var preContract = preContractResolver.ResolveContract(type);
                if (preContract is not null)
                {
                    return preContract;
                }
            }
            type.ThrowIfNull(nameof(type));

            if (GeneralJSchemaGenerationProvider.IsGeneralButNoString(type))
            {
                return new JsonPrimitiveContract(type);
            }

            if (type == typeof(string))
            {
                return new JsonStringContract(type);
            }

            // Enums get an object contract here, so they never reach the post-resolver or the
            // default resolver.
            if (type.IsEnum)
            {
                return new JsonObjectContract(type);
            }

            // Consulted only for types that none of the fixed checks above took. Both resolvers
            // are read from properties on every call, so changes made after construction take
            // effect.
            var postContractResolver = PostContractResolver;
            if (postContractResolver is not null)
            {
                var postContract = postContractResolver.ResolveContract(type);
                if (postContract is not null)
                {
                    return postContract;
                }
            }
            return s_defaultContractResolver.ResolveContract(type);
        }
    }
}
