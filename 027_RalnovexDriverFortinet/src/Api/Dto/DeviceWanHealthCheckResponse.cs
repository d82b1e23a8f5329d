using System.Collections.Generic;

namespace Ralnovex.Driver.Fortinet.Api.Dto {
    /// <summary>
    /// {"result": [{"status": 200, "url": "/api/v2/monitor/virtual-wan/health-check?vdom=root", "data": {"http_status": 200, "paging": {"start": 0, "page": 1, "end": 937, "prev": null, "next": null}, "response_time": 0.005, "results": {"drone-is-lob-inet": {"drone-is-lob-inet": {"latency": 3.582, "sla_targets_met": [], "session": 0, "tx_bandwidth": 0, "rx_bandwidth": 0, "status": "up", "packet_sent": 12, "packet_received": 12, "jitter": 0.16, "packet_loss": 0, "state_changed": 2778297}, "drone-is-lob-mpls": {"latency": 9.646, "sla_targets_met": [], "session": 0, "tx_bandwidth": 0, "rx_bandwidth": 0, "status": "up", "packet_sent": 12, "packet_received": 12, "jitter": 6.194, "packet_loss": 0, "state_changed": 2778297}}, "drone-ca-lob-vpn-inet": {"drone-ca-lob-vpn-inet": {"latency": 0.0, "sla_targets_met": [], "session": 0, "tx_bandwidth": 0, "rx_bandwidth": 0, "status": "up", "packet_sent": 0, "packet_received": 0, "jitter": 0.0, "packet_loss": 0, "state_changed": 0}}}, "status": {"code": 0, "message": "OK"}}]}
    /// https://docs.fortinet.com/document/fortimanager/6.2.0/fortiswan-40-getting-started/264426/monitoring-sd-wan-members-health-checks
    /// </summary>
    public sealed class DeviceWanHealthCheckResponse :
        ProxiedDeviceResponse<Dictionary<string, Dictionary<string, DeviceHealthCheckData>>> {
    }
}
