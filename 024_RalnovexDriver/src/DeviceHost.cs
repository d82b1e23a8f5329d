/*
 * DeviceHost keeps the top-level devices in a dictionary keyed by Id and guards it with one lock.
 * It starts, pauses, resumes and stops any device that implements IControllable. AddOrUpdate
 * either adds a new controller, replaces one whose Id matches but which is not equal, or swaps
 * only its children. Each device is added through OnDeviceAdded, which hooks its events and
 * registers its certificate thumbprint. Each device is removed through OnDeviceDeleted, which
 * reverses those steps and disposes the device. Events from hooked devices are raised again with
 * the host as sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralnovex.Driver.Samples;
using Ralnovex.Driver.Security;

namespace Ralnovex.Driver
{
	/// <summary>
	///     Hosts multiple controllers (and devices).
	/// </summary>
	public sealed class DeviceHost: ISampleSource, IDisposable
	{
		/// <summary>
		/// Holds only controllers; their children are reached through Children and are never keys
		/// here.
		/// </summary>
		private readonly IDictionary<string, IDevice> controllerCache;
		/// <summary>
		/// Monitor locks are reentrant, so private helpers can lock again while a public caller
		/// already holds this lock without deadlocking.
		/// </summary>
		private readonly object cacheLock;
		/// <summary>
		/// Read and written outside the lock; set only after Dispose has torn everything down.
		/// </summary>
		private bool disposed;

		/// <summary>
		///     Initializes a new instance of the <see cref="DeviceHost" /> class.
		/// </summary>
		public DeviceHost()
		{
			controllerCache = new Dictionary<string, IDevice>();
			cacheLock = new object();
		}

		/// <summary>
		///     Occurs when a device requests configuration data.
		/// </summary>
		public EventHandler ConfigurationRequested;

		/// <summary>
		///     Occurs when <see cref="IDevice" />s are added.
		/// </summary>
		public event EventHandler<DevicesAddedEventArgs> DevicesAdded;

		/// <summary>
		///     Occurs when <see cref="IDevice" />s are deleted.
		/// </summary>
		public event EventHandler<DevicesDeletedEventArgs> DevicesDeleted;

		/// <summary>
		///     Occurs when <see cref="IDevice" />s are updated.
		/// </summary>
		public event EventHandler<DevicesUpdatedEventArgs> DevicesUpdated;

		/// <summary>
		///     Occurs when monitored <see cref="ISample" />s are collected.
		/// </summary>
		public event EventHandler<SamplesCollectedEventArgs> SamplesCollected;

		/// <summary>
		///     Gets the <see cref="IDevice" />s hosted by this instance.
		/// </summary>
		public IEnumerable<IDevice> Devices
		{
			get
			{
				lock (cacheLock)
				{
					// Returns a copy so callers can enumerate it after the lock is released while
					// the cache keeps changing.
					return new List<IDevice>(controllerCache.Values);
				}
			}
		}

		/// <summary>
		///     Adds or updates one or more controllers.
		/// </summary>
		/// <param name="controllers">The controllers.</param>
		public void AddOrUpdate(IEnumerable<IDevice> controllers)
		{
			if (disposed)
			{
				throw new ObjectDisposedException("DeviceHost");
			}

			if (controllers == null)
			{
				throw new ArgumentNullException("controllers");
			}

			lock (cacheLock)
			{
				// The whole batch runs under one lock. Failures during add or start are caught
				// inside the single-item overload, but its argument checks throw and end the batch
				// part way.
				foreach (var controller in controllers)
					AddOrUpdate(controller);
			}
		}

		/// <summary>
		///     Adds or updates a controller and its children.
		/// </summary>
		/// <param name="controller">The controller.</param>
		public void AddOrUpdate(IDevice controller)
		{
			if (disposed)
			{
				throw new ObjectDisposedException("DeviceHost");
			}

			if (controller == null)
			{
				throw new ArgumentNullException("controller");
			}

			// Only two levels are allowed: a controller and its direct children.
			if (controller.Children.SelectMany(child => child.Children).Any())
			{
				throw new ArgumentException("A device cannot have any grandchildren");
			}

			try
			{
				lock (cacheLock)
				{
					IDevice existing;
					// For example, an unknown Id means add and start. A known Id that is not
					// Equals means stop, remove, add and start. An equal controller leads to a
					// check of its children.
					if (!controllerCache.TryGetValue(controller.Id, out existing))
					{
						AddController(controller);
						Start(controller);
					}
					else if (!existing.Equals(controller))
					{
						// Stopping before removal halts the old device before OnDeviceDeleted
						// detaches its handlers and disposes it.
						Stop(existing);
						RemoveController(existing);

						AddController(controller);
						Start(controller);
					}
					else
					{
						// When the children are equivalent, nothing changes and no events are
						// raised.
						if (controller.Children.SequenceEquivalent(existing.Children))
						{
							return;
						}

						// The existing controller instance and its subscriptions are kept; only
						// its children change while it is paused.
						Pause(existing);

						UpdateChildren(controller.Children, existing);

						Resume(existing);
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are logged and swallowed, so the caller gets no sign that the add failed.
				log.ErrorFormat("Error adding device '{0}':\n{1}", controller.Name, ex);
			}
		}

		/// <summary>
		///     Discovers the <see cref="IDevice" />.
		/// </summary>
		/// <param name="id">The identifier.</param>
		public void Discover(string id)
		{
			// Works on the Devices snapshot outside the lock; the cast throws InvalidCastException
			// for a matching device that is not an IController.
			var devices = Devices.Where(dev => dev.Id == id).ToList();

			foreach (var device in devices)
				((IController) device).Discover();
		}

		/// <summary>
		///     Removes one or more controllers.
		/// </summary>
		/// <param name="controllerIds">The identifiers.</param>
		public void Remove(IEnumerable<string> controllerIds)
		{
			if (controllerIds == null)
			{
				throw new ArgumentNullException("controllerIds");
			}

			lock (cacheLock)
			{
				// A null or blank Id throws here, leaving the earlier removals in the batch
				// already done.
				foreach (var controllerId in controllerIds)
					Remove(controllerId);
			}
		}

		/// <summary>
		///     Removes a <see cref="IController" /> and it's <see cref="IDevice" />s.
		/// </summary>
		/// <param name="controllerId">The identifier.</param>
		public void Remove(string controllerId)
		{
			if (disposed)
			{
				throw new ObjectDisposedException("DeviceHost");
			}

			if (string.IsNullOrWhiteSpace(controllerId))
			{
				throw new ArgumentException("ID must be a valid device ID.", "controllerId");
			}

			lock (cacheLock)
			{
				IDevice controller;
				// Unknown Ids are ignored silently.
				if (!controllerCache.TryGetValue(controllerId, out controller))
				{
					return;
				}

				// In this order the device is detached and, if disposable, disposed before Stop
				// runs on it.
				RemoveController(controller);
				Stop(controller);

				log.InfoFormat("Removed device: '{0}'", controller.Name);
			}
		}

		/// <summary>
		///     Performs application defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			if (disposed)
			{
				return;
			}

			lock (cacheLock)
			{
				log.Info("Shutting down device host");

				// The copy is needed because RemoveController removes entries, and removing while
				// enumerating Values directly would throw.
				foreach (var controller in new List<IDevice>(controllerCache.Values))
				{
					Stop(controller);
					RemoveController(controller);
				}

				controllerCache.Clear();
			}

			disposed = true;
		}

		private void AddChild(IDevice child)
		{
			OnDeviceAdded(child);
		}

		/// <summary>
		/// Dictionary.Add throws on a duplicate Id, so callers check TryGetValue first. The
		/// controller is hooked before its children.
		/// </summary>
		private void AddController(IDevice controller)
		{
			lock (cacheLock)
			{
				controllerCache.Add(controller.Id, controller);
				OnDeviceAdded(controller);

				if (log.IsInfoEnabled)
				{
					var pollables = controller.Children.OfType<IPollable>().ToList();
					// For example, two pollable children with 3 and 2 watches log a total of 5.
					var watchCount = pollables.Count > 0 ? pollables.SelectMany(source => source.Watches)
						.Count() : 0;
					var noun = controller.Children.Count == 1 ? "child" : "children";
					log.InfoFormat("Added controller '{0}' with {1} {2} and a total of {3} watches", controller.Name, controller.Children.Count, noun, watchCount);
				}

				foreach (var child in controller.Children)
					AddChild(child);
			}
		}

		private void RemoveChild(IDevice child)
		{
			OnDeviceDeleted(child);
		}

		/// <summary>
		/// Children are unhooked and disposed before the controller itself.
		/// </summary>
		private void RemoveController(IDevice controller)
		{
			lock (cacheLock)
			{
				controllerCache.Remove(controller.Id);
			}

			foreach (var child in controller.Children)
				RemoveChild(child);

			OnDeviceDeleted(controller);
		}

		/// <summary>
		/// Pause, Resume, Start and Stop act only on IControllable devices and log errors instead
		/// of throwing them.
		/// </summary>
		private static void Pause(IDevice controller)
		{
			var controllable = controller as IControllable;

			try
			{
				if (controllable != null)
				{
					controllable.Pause();
				}
			}
			catch (Exception ex)
			{
				log.ErrorFormat("Error pausing '{0}':\n{1}", controller.Name, ex);
			}
		}

		private static void Resume(IDevice controller)
		{
			var controllable = controller as IControllable;

			try
			{
				if (controllable != null)
				{
					controllable.Resume();
				}
			}
			catch (Exception ex)
			{
				log.ErrorFormat("Error resuming '{0}':\n{1}", controller.Name, ex);
			}
		}

		private static void Start(IDevice controller)
		{
			var controllable = controller as IControllable;

			try
			{
				if (controllable != null)
				{
					controllable.Start();
				}
			}
			catch (Exception ex)
			{
				log.ErrorFormat("Error starting '{0}':\n{1}", controller.Name, ex);
			}
		}

		private static void Stop(IDevice controller)
		{
			var controllable = controller as IControllable;

			try
			{
				if (controllable != null)
				{
					controllable.Stop();
				}
			}
			catch (Exception ex)
			{
				log.ErrorFormat("Error stopping '{0}':\n{1}", controller.Name, ex);
			}
		}

		private void UpdateChildren(DeviceCollection children, IDevice controller)
		{
			lock (cacheLock)
			{
				// Taken before Update changes the collection, so the old instances can still be
				// found by Id and unhooked. ToDictionary throws if two children share an Id.
				var existing = controller.Children.ToDictionary(child => child.Id);

				IEnumerable<IDevice> added, updated, deleted;
				controller.Children.Update(children, out added, out updated, out deleted);

				foreach (var device in deleted)
				{
					IDevice child;
					if (existing.TryGetValue(device.Id, out child))
					{
						RemoveChild(child);
					}
				}

				// The old instance with the same Id is released first, and then the instance from
				// the update is hooked.
				foreach (var device in updated)
				{
					IDevice child;
					if (existing.TryGetValue(device.Id, out child))
					{
						RemoveChild(child);
					}

					AddChild(device);
				}

				foreach (var device in added)
					AddChild(device);
			}
		}

		private void OnDeviceAdded(IDevice device)
		{
			// Every device added is hooked to these handlers, so nested changes reach the host's
			// own events.
			device.DevicesAdded += OnDevicesAdded;
			device.DevicesDeleted += OnDevicesDeleted;
			device.DevicesUpdated += OnDevicesUpdated;

			var controllable = device as IControllable;
			if (controllable != null)
			{
				controllable.ConfigurationRequested += OnConfigurationRequested;
			}

			var sampleSource = device as ISampleSource;
			if (sampleSource != null)
			{
				sampleSource.SamplesCollected += OnSamplesCollected;
			}

			var certificateSetting = device as ICertificateSettings;
			// The same format check guards removal, so a thumbprint is only removed if it could
			// have been added.
			if (certificateSetting != null && CertificateThumbprints.IsFormatValid(certificateSetting.Thumbprint))
			{
				CertificateThumbprints.Add(certificateSetting.Thumbprint);
				log.InfoFormat("Added certificate thumbprint for device: '{0}' {1}", device.Name, certificateSetting.Thumbprint);
			}
		}

		private void OnConfigurationRequested(object sender, EventArgs e)
		{
			// Assumes the sender is an IDevice; any other sender throws InvalidCastException.
			var device = (IDevice) sender;
			log.InfoFormat("\tDevice '{0}' has requested new configuration", device.Name);

			// Copying to a local first keeps a concurrent unsubscribe from nulling the delegate
			// between the check and the call.
			var handler = ConfigurationRequested;
			if (handler != null)
				handler(sender, e);
		}

		private void OnDevicesAdded(object sender, DevicesAddedEventArgs args)
		{
			if (args.Devices.Count == 0)
				return;

			var device = (IDevice) sender;
			log.InfoFormat("\tDevices added to: '{0}'", device.Name);

			foreach (var child in args.Devices)
			{
				// Children added at runtime are hooked here without entering controllerCache.
				OnDeviceAdded(child);
				var source = child as IPollable;
				if (source != null)
				{
					log.InfoFormat("\t\t'{0}' (watch count: {1})", child.Name, source.Watches?.Count ?? 0);
				}
				else
				{
					log.InfoFormat("\t\t'{0}'", child.Name);
				}
			}

			var handler = DevicesAdded;
			// Raised again with the host as sender; the args object is passed through unchanged.
			if (handler != null)
				handler(this, args);
		}

		private void OnDeviceDeleted(IDevice device)
		{
			device.DevicesAdded -= OnDevicesAdded;
			device.DevicesDeleted -= OnDevicesDeleted;
			device.DevicesUpdated -= OnDevicesUpdated;

			var controllable = device as IControllable;
			if (controllable != null)
			{
				controllable.ConfigurationRequested -= OnConfigurationRequested;
			}

			var sampleSource = device as ISampleSource;
			if (sampleSource != null)
			{
				sampleSource.SamplesCollected -= OnSamplesCollected;
			}

			var certificateSetting = device as ICertificateSettings;
			if (certificateSetting != null && CertificateThumbprints.IsFormatValid(certificateSetting.Thumbprint))
			{
				CertificateThumbprints.Remove(certificateSetting.Thumbprint);
				log.InfoFormat("Removed certificate thumbprint for device: '{0}' {1}", device.Name, certificateSetting.Thumbprint);
			}

			// Deletion disposes the device, so a deleted instance cannot be used again. Errors
			// from Dispose are logged and swallowed.
			var disposable = device as IDisposable;
			if (disposable != null)
			{
				try
				{
					disposable.Dispose();
				}
				catch (Exception ex)
				{
					log.ErrorFormat("Error disposing device {0}:\n{1} ", device.Name, ex);
				}
			}
		}

		private void OnDevicesDeleted(object sender, DevicesDeletedEventArgs args)
		{
			if (args.Devices.Count == 0)
				return;

			var device = (IDevice) sender;
			log.InfoFormat("\tDevices deleted from: '{0}'", device.Name);

			foreach (var child in args.Devices)
			{
				// Unhooks the device, removes its thumbprint and disposes it.
				OnDeviceDeleted(child);

				log.InfoFormat("\t\t'{0}'", child.Name);
			}

			var handler = DevicesDeleted;
			if (handler != null)
				handler(this, args);
		}

		private void OnDevicesUpdated(object sender, DevicesUpdatedEventArgs args)
		{
			if (args.Devices.Count == 0)
				return;

			// Log text is built only when info logging is enabled; the event is raised either way.
			if (log.IsInfoEnabled)
			{
				var device = (IDevice) sender;
				log.InfoFormat("\tDevices updated on: '{0}'", device.Name);

				foreach (var child in args.Devices)
					log.InfoFormat("\t\t'{0}'", child.Name);
			}

			var handler = DevicesUpdated;
			if (handler != null)
				handler(this, args);
		}

		private void OnSamplesCollected(object sender, SamplesCollectedEventArgs args)
		{
			// Null or empty sample batches are dropped and not forwarded.
			if (args.Samples == null || args.Samples.Count == 0)
				return;

			var handler = SamplesCollected;
			if (handler != null)
				handler(this, args);
		}

		/// <summary>
		/// One static logger shared by all instances, including the static lifecycle helpers.
		/// </summary>
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger("DeviceHost");
	}
}
