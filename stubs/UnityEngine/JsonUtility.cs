// Stand-in for the Unity engine (not the real engine): JsonUtility with Unity's field rules, done by Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static class JsonUtility
    {
        // Replace: a field present in the text gets a new value; a missing one keeps what the constructor set.
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
        };

        public static string ToJson(object obj, bool prettyPrint = false) { return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings); }
        // As in Unity, text that does not parse throws an ArgumentException.
        public static T FromJson<T>(string json)
        {
            try { return JsonConvert.DeserializeObject<T>(json, settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        class FieldResolver : DefaultContractResolver
        {
            static bool IsList(Type t) { return t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }
            static bool IsBuiltIn(Type t) { return t.IsPrimitive || t.IsEnum || t == typeof(string) || (t.Namespace ?? "").StartsWith("System"); }

            // Unity stores primitives, strings, enums, structs, [Serializable] classes and arrays or Lists of those.
            static bool Stored(Type t)
            {
                if (IsList(t)) return Stored(t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0]);
                if (IsBuiltIn(t)) return t.IsPrimitive || t.IsEnum || t == typeof(string);
                return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
            }

            // Every type of the game or the engine is written as a plain object of its fields, even one that is a
            // collection (SerializableDictionary keeps its content in fields).
            protected override JsonContract CreateContract(Type objectType)
            {
                if (IsBuiltIn(objectType) || IsList(objectType)) return base.CreateContract(objectType);
                var contract = CreateObjectContract(objectType);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    contract.OnSerializingCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return contract;
            }

            // Fields only, base class first: public ones without [NonSerialized], others with [SerializeField].
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
                    members.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => (f.IsPublic ? !f.IsNotSerialized : f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && Stored(f.FieldType)));
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                property.Ignored = false;
                return property;
            }
        }
    }
}
