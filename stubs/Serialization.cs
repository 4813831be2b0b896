// A stand-in for the Unity engine, written for this project; not Unity's code.
// What Unity's serializer does for an object loaded from a scene or asset: a serialized field that
// holds nothing gets an empty value (strings "", arrays and lists empty, [Serializable] classes and
// UnityEvents new), so scripts find their inspector fields filled as in a scene file.

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serialization
    {
        internal static void Fill(object target, int depth = 0)
        {
            if (depth > 10)
            {
                return;
            }
            for (Type type = target.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsNotSerialized || field.GetValue(target) != null
                        || !(field.IsPublic || field.IsDefined(typeof(SerializeField), true)))
                    {
                        continue;
                    }
                    object value = Create(field.FieldType, depth);
                    if (value != null)
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        private static object Create(Type type, int depth)
        {
            if (type == typeof(string))
            {
                return string.Empty;
            }
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(type);
            }
            if (!type.IsClass || type.IsAbstract || typeof(Object).IsAssignableFrom(type) || !type.IsSerializable
                || type.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(type))
            {
                return null;
            }
            object value = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            Fill(value, depth + 1);
            return value;
        }
    }
}
