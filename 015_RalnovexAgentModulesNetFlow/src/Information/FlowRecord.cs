/*
 * Holds one exporter address and interface pair with its sighting and send times, and decides when
 * the pair must be reported or expired. The comparer treats address and interface as the identity
 * and ignores the times, so a set built with it keeps one record per pair.
 */
using System;
using System.Collections.Generic;
using System.Net;
using TorteTro;
using Ralnovex.NetFlow.Contracts.Data;
using FieldType = TorteTro.FieldType;

namespace Ralnovex.Agent.Modules.NetFlow.Information
{
    internal sealed class FlowRecord
    {
        private static readonly TimeSpan updateInterval = TimeSpan.FromHours(6);
        private static readonly TimeSpan expiredInterval = TimeSpan.FromDays(1);

        public IPAddress Address { get; set; }
        public int Interface { get; set; }
        public DateTime FirstSeen { get; set; }
        public DateTime LastSeen { get; set; }
        public DateTime? LastSent { get; set; }

        public SeenFlow ToDto()
        {
            return new SeenFlow
            {
                Address = Address,
                Interface = Interface,
                LastSeen = LastSeen
            };
        }

        public bool IsExpired(DateTime currentTime)
        {
            // A record is expired once a full day has passed since LastSeen, and exactly one day
            // counts as expired.
            return (currentTime - LastSeen) >= expiredInterval;
        }

        public bool IsSendRequired(DateTime currentTime)
        {
            // For example, suppose a record was sent at 00:00 and seen again at 01:00. At 03:00
            // only three hours have passed since the send, so nothing is sent. At 06:00 the record
            // is sent again.
            return IsNew || (IsUpdated && IsUpdateDue(currentTime));
        }

        private bool IsNew => !LastSent.HasValue;

        private bool IsUpdated => LastSent.HasValue && LastSeen > LastSent;

        private bool IsUpdateDue(DateTime currentTime)
        {
            // Only reached when LastSent has a value, because IsUpdated is checked first.
            return (currentTime - LastSent) >= updateInterval;
        }
    }

    internal sealed class FlowRecordEqualityComparer : IEqualityComparer<FlowRecord>
    {
        public bool Equals(FlowRecord x, FlowRecord y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(x, null)) return false;
            if (ReferenceEquals(y, null)) return false;
            if (x.GetType() != y.GetType()) return false;
            return Equals(x.Address, y.Address) && x.Interface == y.Interface;
        }

        public int GetHashCode(FlowRecord obj)
        {
            unchecked
            {
                return ((obj.Address != null ? obj.Address.GetHashCode() : 0) * 397) ^ obj.Interface.GetHashCode();
            }
        }
    }
}
