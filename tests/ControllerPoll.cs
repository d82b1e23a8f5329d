using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using Ralnovex.Driver;
using Ralnovex.Driver.Samples;

namespace Ralnovex.Tests
{
    public static class ControllerPoll
    {
        /// <summary>
        /// One poll item for the controller, due now, one interval after the last, through the
        /// poller the controller creates: the samples until there are count of them, or none
        /// came for 30 s.
        /// </summary>
        public static List<Sample> Poll<T>(T controller, TimeSpan interval, int count) where T : IDevice
        {
            var queue = new BlockingCollection<PollItem<T>>();
            var create = typeof(T).GetMethod("CreatePoller", BindingFlags.Instance | BindingFlags.NonPublic);
            var collected = new BlockingCollection<Sample>();
            using (var poller = (IPoller)create.Invoke(controller, new object[] { queue }))
            {
                ((ISampleSource)poller).SamplesCollected += (sender, e) => e.Samples.ForEach(collected.Add);
                poller.Start();
                var now = DateTime.UtcNow;
                queue.Add(new PollItem<T>(controller.Id, controller, interval, () => DateTime.UtcNow, null, now - interval, TimeSpan.Zero, now));
                var samples = new List<Sample>();
                while (samples.Count < count && collected.TryTake(out var sample, TimeSpan.FromSeconds(30)))
                {
                    samples.Add(sample);
                }

                return samples;
            }
        }
    }
}
