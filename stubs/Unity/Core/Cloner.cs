// Stand-in for the Unity engine: Instantiate's copy of a GameObject hierarchy and its serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Clones objects the way Unity's serializer does: only serialized fields are copied (public or
    /// [SerializeField], not static/readonly/[NonSerialized], of serializable kinds), [Serializable] classes,
    /// arrays and lists are deep-copied, and references into the cloned hierarchy point to the clone.
    /// </summary>
    internal static class Cloner
    {
        private const int MaxDepth = 10;

        private static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, bool> _needsDeepCopy = new Dictionary<Type, bool>();

        internal static Object Clone(Object original, Transform parent, bool placeInWorld, Vector3 position, Quaternion rotation)
        {
            if (original is null || original._destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)CreateInstance(original.GetType());
                CopyFields(original, copy, original.GetType(), null, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var sourceRoot = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component source, Component clone)>();
            var cloneRoot = CloneStructure(sourceRoot, false, map, pairs);
            foreach (var (source, clone) in pairs)
            {
                CopyFields(source, clone, source.GetType(), map, 0);
            }
            cloneRoot.name = sourceRoot.name + "(Clone)";
            if (!(parent is null))
            {
                cloneRoot.transform.SetParent(parent, false);
            }
            if (placeInWorld)
            {
                cloneRoot.transform.position = position;
                cloneRoot.transform.rotation = rotation;
            }
            cloneRoot.SetActive(sourceRoot.activeSelf);
            return map[original];
        }

        /// <summary>Creates the clone's objects and components (no lifecycle calls: the root starts inactive).</summary>
        private static GameObject CloneStructure(GameObject source, bool activeSelf, Dictionary<Object, Object> map,
            List<(Component, Component)> pairs)
        {
            var clone = new GameObject(source.name, activeSelf);
            clone.layer = source.layer;
            map[source] = clone;
            if (source.transform is RectTransform)
            {
                clone.AddComponent<RectTransform>();
            }
            foreach (var component in source.Components)
            {
                if (component._destroyed)
                {
                    continue;
                }
                Component copy;
                if (component is Transform)
                {
                    copy = clone.transform;
                }
                else
                {
                    copy = (Component)CreateInstance(component.GetType());
                    clone.AttachComponent(copy);
                }
                map[component] = copy;
                pairs.Add((component, copy));
            }
            foreach (var child in source.transform.Children)
            {
                var childClone = CloneStructure(child.gameObject, child.gameObject.activeSelf, map, pairs);
                childClone.transform.SetParent(clone.transform, false);
            }
            return clone;
        }

        private static void CopyFields(object source, object target, Type type, Dictionary<Object, Object> map, int depth)
        {
            foreach (var field in GetSerializedFields(type))
            {
                field.SetValue(target, CopyValue(field.FieldType, field.GetValue(source), map, depth));
            }
        }

        private static object CopyValue(Type type, object value, Dictionary<Object, Object> map, int depth)
        {
            // A null field of a [Serializable] class type stays null in this stub's clone, unlike
            // Unity, whose serializer fills such a field with a new default instance when it
            // copies the object.
            if (value is null)
            {
                return null;
            }
            if (value is Object reference)
            {
                return map != null && map.TryGetValue(reference, out var mapped) ? mapped : reference;
            }
            if (type.IsArray)
            {
                var array = (Array)value;
                var elementType = type.GetElementType();
                var copy = Array.CreateInstance(elementType, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(elementType, array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var elementType = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    copy.Add(CopyValue(elementType, item, map, depth + 1));
                }
                return copy;
            }
            if (type.IsValueType)
            {
                if (NeedsDeepCopy(type))
                {
                    // value is already a boxed copy; replace its reference-holding fields by copies.
                    CopyFields(value, value, type, map, depth + 1);
                }
                return value;
            }
            if (type == typeof(string))
            {
                return value;
            }
            var instance = CreateInstance(type);
            if (depth < MaxDepth)
            {
                CopyFields(value, instance, type, map, depth + 1);
            }
            return instance;
        }

        /// <summary>A new instance through the parameterless constructor (or one with only optional parameters).</summary>
        private static object CreateInstance(Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            ConstructorInfo optionalOnly = null;
            foreach (var constructor in type.GetConstructors(flags))
            {
                var parameters = constructor.GetParameters();
                if (parameters.Length == 0)
                {
                    return constructor.Invoke(null);
                }
                if (optionalOnly == null && Array.TrueForAll(parameters, parameter => parameter.IsOptional))
                {
                    optionalOnly = constructor;
                }
            }
            if (optionalOnly != null)
            {
                var parameters = optionalOnly.GetParameters();
                var values = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    values[i] = parameters[i].DefaultValue;
                }
                return optionalOnly.Invoke(values);
            }
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        private static FieldInfo[] GetSerializedFields(Type type)
        {
            if (_fields.TryGetValue(type, out var fields))
            {
                return fields;
            }
            var list = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType);
                t = t.BaseType)
            {
                foreach (var field in t.GetFields(flags))
                {
                    if (field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false)
                        || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false))
                        || !IsSerializable(field.FieldType, true))
                    {
                        continue;
                    }
                    list.Add(field);
                }
            }
            fields = list.ToArray();
            _fields[type] = fields;
            return fields;
        }

        /// <summary>Whether the serializer keeps a field of this type.</summary>
        private static bool IsSerializable(Type type, bool allowContainer)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                return allowContainer && type.GetArrayRank() == 1 && IsSerializable(type.GetElementType(), false);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return allowContainer && IsSerializable(type.GetGenericArguments()[0], false);
            }
            if (type.IsPointer || type.IsAbstract || type.IsInterface
                || typeof(Delegate).IsAssignableFrom(type) || type.Assembly == typeof(object).Assembly)
            {
                return false;
            }
            return type.IsDefined(typeof(SerializableAttribute), false) || (type.IsValueType && type.Namespace == "UnityEngine");
        }

        private static bool NeedsDeepCopy(Type type)
        {
            if (_needsDeepCopy.TryGetValue(type, out var needs))
            {
                return needs;
            }
            _needsDeepCopy[type] = false;
            needs = false;
            foreach (var field in GetSerializedFields(type))
            {
                var fieldType = field.FieldType;
                if (!fieldType.IsValueType || NeedsDeepCopy(fieldType))
                {
                    needs = true;
                    break;
                }
            }
            _needsDeepCopy[type] = needs;
            return needs;
        }
    }
}
