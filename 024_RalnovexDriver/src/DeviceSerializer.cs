using System;
using System.IO;
using Ralnovex.Driver.Samples;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Ralnovex.Driver
{
	/// <summary>
	///     Serializes <see cref="IDevice" />s with JSON.
	/// </summary>
	public sealed class DeviceSerializer: IDeviceSerializer
	{
		private readonly JsonSerializerSettings typeSettings;
		private readonly JsonSerializerSettings untypedSettings;
		private readonly JsonSerializer typeSerializer;

		/// <summary>
		///     Init static fields.
		/// </summary>
		static DeviceSerializer()
		{
			Default = new DeviceSerializer();
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="DeviceSerializer" /> class.
		/// </summary>
		public DeviceSerializer()
		{
			var resolver = new CamelCasePropertyNamesContractResolver();
			var binder = new DeviceSerializationBinder();

			typeSettings = new JsonSerializerSettings
			{
				TypeNameHandling = TypeNameHandling.All,
				SerializationBinder = binder,
				ContractResolver = resolver,
				Formatting = Formatting.Indented,
				MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead
			};

			untypedSettings = new JsonSerializerSettings
			{
				TypeNameHandling = TypeNameHandling.None,
				ContractResolver = resolver,
				Formatting = Formatting.Indented,
				MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead
			};

			typeSerializer = new JsonSerializer {TypeNameHandling = typeSettings.TypeNameHandling, MetadataPropertyHandling = typeSettings.MetadataPropertyHandling, SerializationBinder = binder};
		}

		/// <summary>
		///     Gets the default <see cref="IDeviceSerializer" />.
		/// </summary>
		public static IDeviceSerializer Default { get; }

		/// <summary>
		///     Clones the specified device.
		/// </summary>
		/// <param name="device">The device to clone.</param>
		/// <returns>IDevice.</returns>
		public IDevice Clone(IDevice device)
		{
			var json = Serialize(device);
			return Deserialize(json);
		}

		/// <summary>
		///     Deserializes the specified json.
		/// </summary>
		/// <param name="json">The json.</param>
		/// <returns>IDevice.</returns>
		public IDevice Deserialize(string json)
		{
			return JsonConvert.DeserializeObject<IDevice>(json, typeSettings);
		}

		/// <summary>
		///     Deserializes the specified object.
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <returns>IDevice.</returns>
		public IDevice Deserialize(JObject obj)
		{
			return obj.ToObject<IDevice>(typeSerializer);
		}

		/// <summary>
		///     Deserializes the specified json into the specified type.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="json">The json data.</param>
		/// <returns></returns>
		public T Deserialize<T>(string json)
		{
			return JsonConvert.DeserializeObject<T>(json, untypedSettings);
		}

		/// <summary>
		///     Deserializes the specified json into the specified type and outputs the type.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="json">The json data.</param>
		/// <param name="type">The type, which can be used to merge with other json.</param>
		/// <returns></returns>
		public T Deserialize<T>(string json, out string type)
		{
			var obj = JsonConvert.DeserializeObject<JObject>(json, untypedSettings);
			if (obj == null)
			{
				throw new JsonSerializationException("Could not deserialize device:\n" + json);
			}

			type = obj["$type"]?.Value<string>();
			if (type == null)
			{
				throw new JsonSerializationException("Missing device type in json:\n" + json);
			}

			return obj.ToObject<T>();
		}

		/// <summary>
		///     Deserializes the specified resource name.
		/// </summary>
		/// <param name="resourceName">The resource name.</param>
		/// <param name="assembly">The assembly.</param>
		/// <returns>IDevice.</returns>
		/// <exception cref="System.Resources.MissingManifestResourceException"></exception>
		public IDevice Deserialize(string resourceName, System.Reflection.Assembly assembly)
		{
			using (var stream = assembly.GetManifestResourceStream(resourceName))
			{
				if (stream == null)
				{
					throw new System.Resources.MissingManifestResourceException("Could not find manifest resource " + resourceName + " in " + assembly.FullName);
				}

				using (var reader = new StreamReader(stream))
				{
					var json = reader.ReadToEnd();
					return Deserialize(json);
				}
			}
		}

		/// <summary>
		///     Deserializes the specified resource name.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="resourceName">Name of the resource.</param>
		/// <param name="assembly">The assembly.</param>
		/// <returns></returns>
		/// <exception cref="System.Resources.MissingManifestResourceException"></exception>
		public T Deserialize<T>(string resourceName, System.Reflection.Assembly assembly)
		{
			using (var stream = assembly.GetManifestResourceStream(resourceName))
			{
				if (stream == null)
				{
					throw new System.Resources.MissingManifestResourceException("Could not find manifest resource " + resourceName + " in " + assembly.FullName);
				}

				using (var reader = new StreamReader(stream))
				{
					var json = reader.ReadToEnd();
					return Deserialize<T>(json);
				}
			}
		}

		/// <summary>
		///     Merges the specified device with another device.
		/// </summary>
		/// <param name="device">The device.</param>
		/// <param name="type">The type.</param>
		/// <param name="json">The json.</param>
		/// <returns>System.String.</returns>
		public string Merge(IDevice device, string type, string json)
		{
			var original = JObject.FromObject(device, JsonSerializer.Create(typeSettings));

			var incoming = JsonConvert.DeserializeObject<JObject>(json);
			incoming["$type"] = type;

			original.Merge(incoming);

			return JsonConvert.SerializeObject(original, typeSettings);
		}

		/// <summary>
		///     Serializes a device to json.
		/// </summary>
		/// <param name="device">The device.</param>
		/// <returns>System.String.</returns>
		public string Serialize(IDevice device)
		{
			return JsonConvert.SerializeObject(device, typeSettings);
		}

		/// <summary>
		///     Serializes a sequence of devices to JSON.
		/// </summary>
		/// <param name="devices">The devices.</param>
		public System.Collections.Generic.IEnumerable<string> Serialize(System.Collections.Generic.IEnumerable<IDevice> devices)
		{
			return System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(devices, Serialize));
		}

		/// <summary>
		///     Serializes a sequence of watches without type information.
		/// </summary>
		/// <param name="watches">The watches.</param>
		/// <returns>System.String.</returns>
		public string Serialize(System.Collections.Generic.IEnumerable<Watch> watches)
		{
			return JsonConvert.SerializeObject(watches, untypedSettings);
		}

		/// <summary>
		///     Serializes a sequence of samples without type information.
		/// </summary>
		/// <param name="samples">The sample.</param>
		/// <returns>System.String.</returns>
		public string Serialize(System.Collections.Generic.IEnumerable<Sample> samples)
		{
			return JsonConvert.SerializeObject(samples, untypedSettings);
		}

		/// <summary>
		///     Deserializes the json into the specified type and serializes it again with type information.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="json"></param>
		/// <returns></returns>
		public string Serialize<T>(string json)
		{
			return JsonConvert.SerializeObject(Deserialize<T>(json), typeSettings);
		}

		/// <summary>
		///     Converts a <see cref="JObject" /> to device object.
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <returns>IDevice.</returns>
		public IDevice ToObject(JObject obj)
		{
			return obj.ToObject<IDevice>(typeSerializer);
		}
	}
}
