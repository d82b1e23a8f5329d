namespace Ralnovex.Agent.Driver.WiFi.ArubaAirwave.Api.v0
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Dto;
    using log4net;
    using Models;
    using Contracts;

    /// <summary>
    ///     WiFi driver for Aruba Airwave
    /// </summary>
    public sealed class ArubaAirwaveWifiDriver : IWiFiDriver
    {
        private readonly IArubaAirwaveApi api;

        private readonly ILog log;

        private readonly SemaphoreSlim refreshSemaphore;

        private List<AirubaAirwaveAccessPoint> model;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ArubaAirwaveWifiDriver" /> class.
        /// </summary>
        /// <param name="api">The Aruba Airwave API.</param>
        /// <param name="log">The log.</param>
        /// <exception cref="System.ArgumentNullException">
        ///     api
        ///     or
        ///     log
        /// </exception>
        public ArubaAirwaveWifiDriver(IArubaAirwaveApi api, ILog log)
        {
            this.api = api ?? throw new ArgumentNullException(nameof(api));
            this.log = log ?? throw new ArgumentNullException(nameof(log));

            // A count of 1 serializes the first load and refreshes, so two callers never query the
            // API at the same time.
            this.refreshSemaphore = new SemaphoreSlim(1, 1);
        }

        /// <summary>
        ///     Gets a list of access points, refreshing the access point model as needed.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public async Task<IEnumerable<IAccessPoint>> GetAccessPointsAsync(CancellationToken cancellationToken)
        {
            await this.refreshSemaphore.WaitAsync(cancellationToken);

            try
            {
                // Once a model has been loaded, it is returned until RefreshAsync replaces it.
                // Callers get the same list instance.
                if (this.model != null)
                {
                    this.log.Info("Returning cached model for Aruba Airwave controller");
                    return this.model;
                }

                // If the query throws, the model stays null, and the next call tries again.
                var result = await this.QueryModelAsync(cancellationToken).ConfigureAwait(false);

                this.model = result.ToList();

                return this.model;
            }
            finally
            {
                this.refreshSemaphore.Release();
            }
        }

        /// <summary>
        ///     Refreshes the access point model.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public async Task RefreshAsync(CancellationToken cancellationToken)
        {
            await this.refreshSemaphore.WaitAsync(cancellationToken);
            try
            {
                var result = await this.QueryModelAsync(cancellationToken).ConfigureAwait(false);
                // The model is only replaced after a successful query. On failure, the previous
                // model is kept.
                this.model = result.ToList();
            }
            finally
            {
                this.refreshSemaphore.Release();
            }
        }

        private async Task<IList<AirubaAirwaveAccessPoint>> QueryModelAsync(CancellationToken cancellationToken)
        {
            // Authentication runs before every query, so each load or refresh logs in again first.
            this.log.Info("Querying access points for Aruba Airwave controller");

            try
            {
                await this.api.AuthenticateAsync(cancellationToken);
            }
            catch (Exception)
            {
                this.log.Debug("Login Failed");
                // A bare throw rethrows with the original stack trace. The failure is only logged
                // at debug level here.
                throw;
            }

            try
            {
                var devicesTask = this.QueryAccessPointsListAsync(cancellationToken);
                await Task.WhenAll(devicesTask);

                var accessPoints = ArubaAirwaveModelBuilder.ToModel(devicesTask.Result);

                return accessPoints;
            }
            catch (Exception ex)
            {
                this.log.Debug($"Could not query Aruba Airwave device: {ex}");
                throw;
            }
        }

        /// <summary>
        ///     Queries the access point list from Aruba Airwave
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        private async Task<IList<AccessPointDto>> QueryAccessPointsListAsync(CancellationToken cancellationToken)
        {
            var devices = await this.api.QueryAccessPointsAsync(cancellationToken);

            // Devices with no LAN MAC are dropped, because the MAC is the access point identifier.
            // Devices whose category is "controller", in any casing, are excluded.
            var accessPoints = devices
            .Where(
                    device =>
                        !string.IsNullOrEmpty(device.LanMac))
              .Where(device => device.DeviceCategory.ToLower() != "controller")
              .ToList();

            this.log.Debug($"Queried access point list. Found {accessPoints.Count()} access points.");

            // Data quality step: Ensure there are definitely no duplicated access point (identifiers)
            // Can occur sometimes due to incorrect configuration of Airwave vm.
            var groupedInventory = accessPoints.GroupBy(ap => ap.LanMac, StringComparer.OrdinalIgnoreCase);

            var duplicateAPs = groupedInventory.Where(ap => ap.Count() > 1).ToList();
            if (duplicateAPs.Count > 0)
            {
                var identifiers = duplicateAPs.Select(p => p.Key).ToList();
                this.log.DebugFormat("Duplicate identifiers found: Number of Duplicates: {0} , Identifiers: {1}", duplicateAPs.Count(), string.Join(",", identifiers));
            }

            // Only the first device of each group is kept. Group keys are already unique, so
            // ToDictionary cannot throw on a duplicate key.
            var uniqueAccessPoints = groupedInventory.ToDictionary(ap => ap.Key, ap => ap.First()).Values.ToList();

            return uniqueAccessPoints;
        }
    }
}
