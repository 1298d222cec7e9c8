/*
 * Gives a field or property the key it uses in serialized data, as the JSON settings fields in
 * WebUtils do.
 */
using System;

namespace FendaDex
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class TPSerializeNameAttribute : Attribute
    {
        public TPSerializeNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
