/*
 * Pairs one VirtualWanMember reading with the time it was collected.
 */
using System;
using Ralnovex.Driver.Fortinet.Api.Dto;

namespace Ralnovex.Driver.Fortinet.SdWan
{
    internal class VirtualWanMemberStatus
    {
        public DateTime DateCollected { get; set; }
        public VirtualWanMember DataMember { get; set; }
    }
}
