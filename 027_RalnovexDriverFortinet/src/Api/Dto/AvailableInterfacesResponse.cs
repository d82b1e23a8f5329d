namespace Ralnovex.Driver.Fortinet.Api.Dto
{
    /// <summary>
    /// {"id":284,"result":[{"data":{"http_status":200,"paging":{"end":10,"next":null,"page":2,"prev":null,"start":10},
    /// "response_time":0.012,"results":[{"name":"Device_46_(4)","in_bandwidth_limit":0,"ipv4_addresses":[{"ip":"0.0.0.0/0.0.0.0"}],
    /// "is_physical":false,"link":"down","out_bandwidth_limit":0,"real_interface_name":"Device_46_ (4)","speed":10000,"status":"down",
    /// "type":"virtual-wan-link"},{"name":"T_INET_0_0","in_bandwidth_limit":0,"ipv4_addresses":[{"ip":"0.0.0.0/0.0.0.0"}],
    /// "is_physical":false,"link":"up","out_bandwidth_limit":0,"real_interface_name":"T_INET_0_0 (7)","speed":10000,"status":"up",
    /// "type":"virtual-wan-link"},{"name":"T_INET_0_1","in_bandwidth_limit":0,"ipv4_addresses":[{"ip":"0.0.0.0/0.0.0.0"}],
    /// "is_physical":false,"link":"up","out_bandwidth_limit":0,"real_interface_name":"T_INET_0_1 (8)","speed":10000,"status":"up",
    /// "type":"virtual-wan-link"}],"serial_number":"FG5H1ETB20900324","status":"success","vdom":"root"},"status":{"code":0,"message":"OK"}}]}
    /// </summary>
    public sealed class AvailableInterfacesResponse : ProxiedDeviceResponse<AvailableInterface> {
    }
}
