/*
 * Test driver whose assembly carries the Driver attribute, so DriverLoader can find TestController
 * beside the tests. Discovery answers with a copy of the controller holding one child, edge-1; the
 * scheduler queues polls every second, and the poller turns each poll into one up device status
 * sample for each watch of the polled controller. ControllerPoll finds CreatePoller by its name
 * through reflection, so renaming that method breaks the helper.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Driver;
using Ralnovex.Driver.Discovery;
using Ralnovex.Driver.Samples;

[assembly: Ralnovex.Driver.Attributes.Driver]

namespace Ralnovex.Agent.Modules.Device.Tests
{
    /// <summary>
    /// A driver for the tests: its controller discovers one edge and polls itself every second,
    /// giving a device status sample for each of its watches.
    /// </summary>
    public sealed class TestController : PollableController<TestController>
    {
        public TestController(string id) : base(id)
        {
        }

        public override DeviceGrouping ChildGrouping => DeviceGrouping.Controller;

        public override TimeSpan GetPollInterval() => TimeSpan.FromSeconds(1);

        protected override IDiscovery CreateDiscovery() => new TestDiscovery(this);

        protected override IPoller CreatePoller(BlockingCollection<PollItem<TestController>> queue) => new TestPoller(queue);

        /// <summary>
        /// Scheduled under the controller's name, at the 1 s interval from GetPollInterval, with
        /// UtcNow as its clock.
        /// </summary>
        protected override IScheduler<TestController> CreateScheduler(BlockingCollection<PollItem<TestController>> queue) =>
            new Scheduler<TestController>(Name, GetPollInterval(), queue, () => DateTime.UtcNow, spreadPollingEnabled: false);

        protected override bool UpdateThis(IDevice model) => false;

        private sealed class TestDiscovery : Driver.Discovery.Discovery
        {
            private readonly TestController controller;

            public TestDiscovery(TestController controller) : base(controller.Name)
            {
                this.controller = controller;
            }

            protected override Task<IDevice> DiscoverAsync(CancellationToken cancellationToken)
            {
                // A fresh model rather than this controller, carrying the same id, name and
                // enabled flag; the token is not used and the result is ready at once.
                var model = new TestController(controller.Id) { Name = controller.Name, Enabled = controller.Enabled };
                model.Children.Add(new Driver.Device("edge-1") { Name = "Edge 1", Enabled = true });
                return Task.FromResult<IDevice>(model);
            }
        }

        private sealed class TestPoller : Poller<TestController>
        {
            public TestPoller(BlockingCollection<PollItem<TestController>> queue) : base("test", 1, queue)
            {
            }

            protected override Task OnPollAsync(PollItem<TestController> item, CancellationToken cancellationToken)
            {
                // Each sample is dated with the item's SampleDate; a controller with no watches
                // raises an empty set.
                OnSamplesCollected(item.Target.Watches.Select(watch => (Sample)SampleBuilder.ForDeviceStatus(item.SampleDate, watch.Id).WhenDeviceIsUp().Create()));
                return Task.CompletedTask;
            }

            /// <summary>
            /// Missed and timed-out polls post nothing.
            /// </summary>
            protected override Task OnPollMissedAsync(PollItem<TestController> item, CancellationToken cancellationToken) => Task.CompletedTask;

            protected override Task OnPollTimeoutAsync(PollItem<TestController> item, CancellationToken cancellationToken) => Task.CompletedTask;
        }
    }
}
