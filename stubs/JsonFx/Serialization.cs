// Stand-in for JsonFx.Serialization (DataWriterSettings, resolver strategies, exceptions), handed on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using JsonFx.Serialization.Resolvers;

namespace JsonFx.Serialization
{
    public class SerializationException : InvalidOperationException
    {
        public SerializationException()
        {
        }

        public SerializationException(string message) : base(message)
        {
        }

        public SerializationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class DeserializationException : SerializationException
    {
        public DeserializationException(string message, long index) : base(message)
        {
            Index = index;
        }

        public DeserializationException(string message, long index, Exception innerException) : base(message, innerException)
        {
            Index = index;
        }

        public long Index { get; private set; }
    }

    public class DataWriterSettings
    {
        public DataWriterSettings() : this(new PocoResolverStrategy())
        {
        }

        public DataWriterSettings(IResolverStrategy strategy)
        {
            Strategy = strategy ?? new PocoResolverStrategy();
        }

        internal IResolverStrategy Strategy { get; private set; }
    }

    // The members JsonFx reads and writes: public fields and public read/write properties (or what a resolver strategy keeps).
    internal class FxContractResolver : DefaultContractResolver
    {
        readonly IResolverStrategy strategy;

        internal FxContractResolver(IResolverStrategy strategy)
        {
            this.strategy = strategy;
        }

        internal static JsonSerializerSettings Settings(IResolverStrategy strategy)
        {
            var settings = new JsonSerializerSettings
            {
                ContractResolver = new FxContractResolver(strategy),
                DateParseHandling = DateParseHandling.None,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
            settings.Converters.Add(new StringEnumConverter());
            return settings;
        }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var members = new List<MemberInfo>();
            foreach (var p in objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Every property is tested with isImmutableType false, so any property without a
                // public setter is always skipped, including the get-only properties of anonymous
                // types. JsonFx itself passes true for anonymous types and writes those read-only
                // properties.
                if (p.GetIndexParameters().Length > 0 || strategy.IsPropertyIgnored(p, false))
                {
                    continue;
                }
                members.Add(p);
            }
            foreach (var f in objectType.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (strategy.IsFieldIgnored(f))
                {
                    continue;
                }
                members.Add(f);
            }
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            property.Ignored = false;
            return property;
        }
    }
}

namespace JsonFx.Serialization.Resolvers
{
    public interface IResolverStrategy
    {
        bool IsPropertyIgnored(PropertyInfo member, bool isImmutableType);

        bool IsFieldIgnored(FieldInfo member);
    }

    public class PocoResolverStrategy : IResolverStrategy
    {
        public virtual bool IsPropertyIgnored(PropertyInfo member, bool isImmutableType)
        {
            var getter = member.CanRead ? member.GetGetMethod() : null;
            var setter = member.CanWrite ? member.GetSetMethod() : null;
            return getter == null || (!isImmutableType && setter == null);
        }

        public virtual bool IsFieldIgnored(FieldInfo member)
        {
            return !member.IsPublic || member.IsStatic;
        }
    }
}
