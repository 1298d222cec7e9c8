/*
 * Makes JsonFx work on fields only: every property is ignored, and a field is skipped when the
 * base strategy skips it or it carries NonSerializedAttribute.
 */
using System;
using System.Reflection;
using JsonFx.Serialization.Resolvers;

namespace Match3
{
    public class StageConfigJsonResolver : PocoResolverStrategy
    {
        public override bool IsPropertyIgnored(PropertyInfo member, bool isImmutableType)
        {
            return true;
        }

        public override bool IsFieldIgnored(FieldInfo member)
        {
            return base.IsFieldIgnored(member) || member.IsDefined(typeof(NonSerializedAttribute), true);
        }
    }
}
