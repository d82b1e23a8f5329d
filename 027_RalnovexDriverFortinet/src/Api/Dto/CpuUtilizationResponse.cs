namespace Ralnovex.Driver.Fortinet.Api.Dto
{
    /// <summary>
    /// {"id":2,"result":[{"data":{"http_status":200,"paging":{"end":1,"next":null,"page":1,"prev":null,"start":0},"response_time":0.014,
    /// "results":{"cpu":3,"disk":true,"firewall-policy":{"current_usage":55,"effective_max":2500,"guaranteed_minimum":500},
    /// "ipsec-phase1":{"current_usage":2,"effective_max":50,"guaranteed_minimum":2},"ipsec-phase2":{"current_usage":6,
    /// "effective_max":100,"guaranteed_minimum":4},"log-disk-since-last-day":0,"log-disk-since-last-hour":0,"log-disk-since-last-min":0,
    /// "log-disk-since-last-week":0,"log-disk-used":null,"mem":52,"serial_number":"FG5H1ETB20900294","session-setup-rate":0,"session-tcp":1009,"session-udp":640,"sessions":1793,"setuprate":3,"setuprate-ip6":0,"setuprate6":0,
    /// "status":"success","vdom":"root"},
    /// "status":{"code":0,"message":"OK"}}]}
    /// https://fndn.fortinet.net/index.php?/topic/100859-get-all-sd-wan-members/
    /// </summary>
    public sealed class CpuUtilizationResponse : ProxiedDeviceResponse<CpuUtilization> {
    }
}
