/*
 * Reads a JSON value that may be an array, a single object, a bare scalar or null into a List<T>
 * or IReadOnlyList<T> property, returning a list or throwing. ReadJson dispatches on the token
 * type. For string-keyed dictionary item types, objects whose members are all objects become
 * dictionaries keyed by member name. Other objects are keyed by the member that the value type's
 * KeyFieldAttribute names, which is resolved once per type and cached. Writing is not supported.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	using System;
	using System.Collections;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;

	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using Newtonsoft.Json.Serialization;

	public class SingleOrListConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType) => IsList(objectType);

		/// <summary>
		/// With CanWrite false the serializer writes these properties itself, so WriteJson is not
		/// reached.
		/// </summary>
		public override bool CanWrite => false;

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// Checked again because a converter applied through an attribute is used without
			// CanConvert being asked.
			if (!IsList(objectType))
			{
				throw new Newtonsoft.Json.JsonSerializationException(
					"This converter can only be used on List<> or IReadOnlyList<> properties.");
			}

			var itemType = objectType.GetGenericArguments()[0];
			var token = JToken.ReadFrom(reader);

			switch (token.Type)
			{
				case JTokenType.Array:
					return ConvertJsonArray(token, itemType, serializer);

				case JTokenType.Object:
					return ConvertJsonSingleObject((JObject) token, itemType, serializer);

				// Must precede the JValue case, since a JSON null is also a JValue; it yields an
				// empty list rather than a list holding null.
				case JTokenType.Null:
					return ConvertJsonNullValue(itemType);

				// Other scalars become a one-item list: "up" with a string item type gives ["up"].
				case var _ when token is JValue value:
					return ConvertJsonValue(value, itemType, serializer);

				default:
					throw new Newtonsoft.Json.JsonSerializationException(
						$"Unsupported token type '{token.Type}'.");
			}
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException("Writing JSON is not supported by this converter.");
		}

		/// <summary>
		/// For plain item types each element is converted. For dictionary item types, an array of
		/// name-to-object maps gives one dictionary per element; otherwise all elements merge into
		/// one dictionary keyed by the key field. An empty array passes the map test, as All is
		/// true on none, and gives an empty list.
		/// </summary>
		private static IList ConvertJsonArray(JToken token, Type itemType, JsonSerializer serializer)
		{
			return IsDictionary(itemType)
				? IsJsonDictionaries(token.Children<JObject>())
					? ConvertJsonDictionaries(token, itemType, serializer)
					: ConvertJsonObjectsWithKeyField(token, itemType, serializer)
				: ConvertJsonObjects(token, itemType, serializer);
		}

		/// <summary>
		/// Example: [ {"a":{...},"b":{...}}, {"c":{...}} ] gives two dictionaries, keyed a and b,
		/// then c.
		/// </summary>
		private static IList ConvertJsonDictionaries(JToken token, Type itemType, JsonSerializer serializer)
		{
			// List<Dictionary<string, T>> from [ { "Key1": T, "Key2" : T, ... }, ... ]
			var valueType = itemType.GetGenericArguments()[1];
			var list = CreateList(itemType);

			foreach (var obj in token.Children<JObject>())
			{
				var dictionary = ConvertJsonDictionary(obj, valueType, serializer);
				list.Add(dictionary);
			}

			return list;
		}

		private static IDictionary ConvertJsonDictionary(JObject obj, Type valueType, JsonSerializer serializer)
		{
			var map = CreateDictionary(valueType);

			foreach (var property in obj.Properties())
			{
				var value = property.Value.ToObject(valueType, serializer);
				map[property.Name] = value;
			}

			return map;
		}

		/// <summary>
		/// Classifies each object separately. A name-to-object map becomes a dictionary of its
		/// members, and any other object becomes a one-entry dictionary keyed by its key field
		/// value. The key field is resolved only at the first such object, so a value type without
		/// KeyFieldAttribute fails only when it is needed. A non-object item throws.
		/// </summary>
		private static IList ConvertJsonDictionary(IEnumerable<JToken> items, Type itemType, JsonSerializer serializer)
		{
			// List<Dictionary<string, T>> from [ {"device": A, "time": T}, ...]
			var valueType = itemType.GetGenericArguments()[1];
			var list = CreateList(itemType);
			string keyField = null;

			foreach (var token in items)
			{
				if (token is JObject obj)
				{
					if (IsJsonDictionary(obj))
					{
						var dictionary = ConvertJsonDictionary(obj, valueType, serializer);
						list.Add(dictionary);
					}
					else
					{
						if (keyField == null)
						{
							keyField = GetKeyField(valueType);
						}

						var dictionary = ConvertJsonObjectWithKeyField(obj, keyField, valueType, serializer);
						list.Add(dictionary);
					}
				}
				else
				{
					throw new Newtonsoft.Json.JsonSerializationException(
						$"Expected JObject for dictionary item.");
				}
			}

			return list;
		}

		/// <summary>
		/// A JSON null never leaves the property null; it gets an empty list of the item type.
		/// </summary>
		private static IList ConvertJsonNullValue(Type itemType)
		{
			return CreateList(itemType);
		}

		private static IList ConvertJsonObjects(JToken token, Type itemType, JsonSerializer serializer)
		{
			var list = CreateList(itemType);

			foreach (var obj in token.Children())
			{
				var item = obj.ToObject(itemType, serializer);
				list.Add(item);
			}

			return list;
		}

		/// <summary>
		/// Example with VirtualWanMember, whose key field is 'interface': [
		/// {"interface":"wan1",...}, {"interface":"wan2",...} ] gives a one-element list whose
		/// dictionary maps wan1 and wan2 to their members. A repeated key keeps the later object;
		/// an object lacking the key throws.
		/// </summary>
		private static IList ConvertJsonObjectsWithKeyField(JToken token, Type itemType, JsonSerializer serializer)
		{
			// Facilitates converting Key/Value JSON pairs to a single object where the Key
			// is stored in a field of type T specified by KeyField.
			var valueType = itemType.GetGenericArguments()[1];
			var keyField = GetKeyField(valueType);
			var map = CreateDictionary(valueType);

			foreach (var obj in token.Children<JObject>())
			{
				var pair = GetKeyValuePair(obj, valueType, keyField, serializer);
				map[pair.Key] = pair.Value;
			}

			var list = CreateList(itemType);
			list.Add(map);
			return list;
		}

		private static IDictionary ConvertJsonObjectWithKeyField(JObject obj, string keyField, Type valueType, JsonSerializer serializer)
		{
			var pair = GetKeyValuePair(obj, valueType, keyField, serializer);
			var dictionary = CreateDictionary(valueType);
			dictionary[pair.Key] = pair.Value;
			return dictionary;
		}

		/// <summary>
		/// A name-to-object map with a plain item type gives one item per member, with names
		/// dropped. Any object with a dictionary item type goes to the per-object dictionary
		/// conversion, and any other object gives one item. An empty {} is not a map, so with a
		/// dictionary item type it needs a key field and throws.
		/// </summary>
		private static IList ConvertJsonSingleObject(JToken token, Type itemType, JsonSerializer serializer)
		{
			var list = CreateList(itemType);
			var obj = (JObject) token;

			if (IsJsonDictionary(obj))
			{
				return IsDictionary(itemType)
					? ConvertJsonDictionary(new[] { obj }, itemType, serializer)
					: AddJsonProperties(obj);
			}

			return IsDictionary(itemType)
				? ConvertJsonDictionary(new[] { obj }, itemType, serializer)
				: AddJsonObject(obj);

			// Converts { "Key1": {...}, "Key2": {...} } into List<T> since the Response<T>.Result is an array.
			IList AddJsonProperties(JObject jsonObject)
			{
				foreach (var property in jsonObject.Properties())
				{
					var item = property.Value.ToObject(itemType, serializer);
					list.Add(item);
				}

				return list;
			}

			// Converts a single { ... } into a List<T> holding one item since the Response<T>.Result is an array.
			IList AddJsonObject(JObject jsonObject)
			{
				var item = jsonObject.ToObject(itemType, serializer);
				list.Add(item);
				return list;
			}
		}

		private static IList ConvertJsonValue(JValue token, Type itemType, JsonSerializer serializer)
		{
			var list = CreateList(itemType);
			var item = token.ToObject(itemType, serializer);
			list.Add(item);
			return list;
		}

		private static IDictionary CreateDictionary(Type valueType)
		{
			var ctor = typeof(Dictionary<,>).MakeGenericType(typeof(string), valueType);
			var dictionary = (IDictionary) Activator.CreateInstance(ctor);
			return dictionary;
		}

		/// <summary>
		/// Dictionary instances added to it also satisfy IDictionary&lt;,&gt; or
		/// IReadOnlyDictionary&lt;,&gt; element types.
		/// </summary>
		public static IList CreateList(Type type)
		{
			var ctor = typeof(List<>).MakeGenericType(type);
			var instance = (IList) Activator.CreateInstance(ctor);
			return instance;
		}

		/// <summary>
		/// Holds each value type's key field name so attribute reflection runs once per type.
		/// </summary>
		private static readonly ConcurrentDictionary<Type, string> keyFieldCache = new ConcurrentDictionary<Type, string>();

		/// <summary>
		/// The attribute is read from the type itself, not inherited. A throwing factory caches
		/// nothing, so a type lacking the attribute fails on every lookup.
		/// </summary>
		private static string GetKeyField(Type valueType)
		{
			// Gets the KeyFieldAttribute or throws an exception
			return keyFieldCache.GetOrAdd(valueType, t =>
			{
				var attr = t.GetCustomAttribute<KeyFieldAttribute>(false);

				if (attr == null)
				{
					throw new Newtonsoft.Json.JsonSerializationException(
						$"Missing {nameof(KeyFieldAttribute)} on type {t}");
				}

				if (string.IsNullOrWhiteSpace(attr.KeyField))
				{
					throw new Newtonsoft.Json.JsonSerializationException(
						$"{nameof(KeyFieldAttribute.KeyField)} must be a non-empty string on type {t}");
				}

				return attr.KeyField;
			});
		}

		/// <summary>
		/// The whole object, key field included, becomes the value, so VirtualWanMember.Interface
		/// still holds the key; the key is the key token's text.
		/// </summary>
		private static KeyValuePair<string, object> GetKeyValuePair(JObject obj, Type valueType, string keyField, JsonSerializer serializer)
		{
			// Converts { "Key": { "Field1": "value", "Field2": "value", ... } } into KV<Key, V>
			var keyToken = obj[keyField];

			if (keyToken == null || keyToken.Type == JTokenType.Null)
			{
				throw new Newtonsoft.Json.JsonSerializationException(
					"Missing key field '" + keyField + "' in JSON.");
			}

			var key = keyToken.ToString();
			var value = obj.ToObject(valueType, serializer);
			var pair = new KeyValuePair<string, object>(key, value);
			return pair;
		}

		/// <summary>
		/// Only string-keyed Dictionary&lt;,&gt;, IDictionary&lt;,&gt; or
		/// IReadOnlyDictionary&lt;,&gt; count; Dictionary&lt;int, T&gt; is converted as an ordinary
		/// item.
		/// </summary>
		private static bool IsDictionary(Type type)
		{
			if (!type.IsGenericType)
			{
				return false;
			}

			var genericType = type.GetGenericTypeDefinition();
			var genericArgs = type.GetGenericArguments();

			// Property must only define two generic parameters: typeof<string, T>
			return genericArgs.Length == 2 &&
			       genericArgs[0] == typeof(string) &&
			       (genericType == typeof(Dictionary<,>) ||
			        genericType == typeof(IReadOnlyDictionary<,>) ||
			        genericType == typeof(IDictionary<,>));
		}

		public static bool IsJsonDictionaries(IEnumerable<JObject> objects)
		{
			return objects.All(IsJsonDictionary);
		}

		/// <summary>
		/// Needs at least one member, each an object or null: {"a":{}} qualifies, while {} and
		/// {"a":1} do not.
		/// </summary>
		private static bool IsJsonDictionary(JObject obj)
		{
			return obj.HasValues && obj.Properties().All(property =>
				property.Value.Type == JTokenType.Object ||
				property.Value.Type == JTokenType.Null);
		}

		private static bool IsList(Type type)
		{
			if (!type.IsGenericType)
			{
				return false;
			}

			var genericType = type.GetGenericTypeDefinition();
			return genericType == typeof(List<>) ||
			       genericType == typeof(IReadOnlyList<>);
		}
	}
}
