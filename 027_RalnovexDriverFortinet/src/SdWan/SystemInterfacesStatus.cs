/*
 * Pairs one SystemInterfaces reading with the time it was collected.
 */
using System;
using Ralnovex.Driver.Fortinet.Api.Dto;

namespace Ralnovex.Driver.Fortinet.SdWan {
    internal class SystemInterfacesStatus {
        public DateTime DateCollected { get; set; }
        public SystemInterfaces DataMember { get; set; }
    }
}
