namespace Ralnovex.Driver.Fortinet.Api.Dto {
    /// <summary>
    /// {"id":1,"result":[{"data":null,"status":{"code":0,"message":"OK"}}]}
    /// </summary>
    public sealed class LogoutResponse : Response<object> {
    }
}
