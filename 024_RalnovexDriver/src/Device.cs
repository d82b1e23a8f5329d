using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
namespace Ralnovex.Driver
{
    /// <summary>
    /// Represents a remote device and provides events to notify when the children devices collection changes.
    /// </summary>
    [DebuggerDisplay("ID: {Id,nq} Name: {Name,nq}")]
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Device : IDevice, IIdentifiable
    {
        private const int maxNameLength = 100;

        /// <summary>
        /// The ID is written and read through this private field as "id". The Id property is
        /// JsonIgnore, so deserialization sets the readonly field directly.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [JsonProperty(nameof(id))]
        private readonly string id;

        /// <summary>
        /// Initialises a new instance of the <see cref="Device"/> class.
        /// </summary>
        public Device() : this(Guid.NewGuid().ToString())
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Device"/> class with an existing ID.
        /// </summary>
        public Device(string id)
        {
            Validate.Id(id);
            this.id = id;
            Children = new DeviceCollection();
        }

        /// <summary>
        /// Children is left out of normal serialization. Clone re-includes it through
        /// CloneContractResolver.
        /// </summary>
        [JsonIgnore]
        public DeviceCollection Children { get; }


        [JsonIgnore]
        [Required(AllowEmptyStrings = true)]
        [MaxLength(maxNameLength)]
        public string Id => id;


        [Required(AllowEmptyStrings = false)]
        [MaxLength(maxNameLength)]
        public string Name { get; set; }


        [MaxLength(maxNameLength)]
        public string Description { get; set; }


        [DisplayName("Status")]
        public bool Enabled { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The runtime types must match exactly, so a subclass never equals a base instance
            // with the same values.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((Device) obj);
        }

        public override int GetHashCode()
        {
            // Only the ID goes into the hash, and the ID never changes after construction.
            // Renaming or enabling a device does not move it in hash-based collections.
            return id.GetHashCode();
        }

        private bool Equals(Device other)
        {
            // Description is not compared. A device that differs only in Description is not
            // treated as updated by DeviceCollection.Update.
            return id.Equals(other.id) && Enabled == other.Enabled && Name == other.Name;
        }

        /// <summary>
        /// Occurs after a device has been added to the <see cref="DeviceCollection"/> collection.
        /// </summary>
        public event EventHandler<DevicesAddedEventArgs> DevicesAdded;

        /// <summary>
        /// Occurs after one or more devices have been removed from the <see cref="DeviceCollection"/> collection.
        /// </summary>
        public event EventHandler<DevicesDeletedEventArgs> DevicesDeleted;

        /// <summary>
        /// Occurs after one or more devices have been updated in the <see cref="DeviceCollection"/> collection.
        /// </summary>
        public event EventHandler<DevicesUpdatedEventArgs> DevicesUpdated;

        /// <summary>
        /// Raises the <see cref="E:DevicesAdded"/> event.
        /// </summary>
        protected void OnDevicesAdded(DevicesAddedEventArgs e)
        {
            DevicesAdded?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:DevicesDeleted"/> event.
        /// </summary>
        protected void OnDevicesDeleted(DevicesDeletedEventArgs e)
        {
            DevicesDeleted?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:DevicesUpdated"/> event.
        /// </summary>
        protected void OnDevicesUpdated(DevicesUpdatedEventArgs e)
        {
            DevicesUpdated?.Invoke(this, e);
        }
    }
}
