/*
 * HTTP server error codes, with Display names for the acronyms. Unknown is pinned to 255, so it
 * lies far from the others.
 */
using System.ComponentModel.DataAnnotations;

namespace Ralnovex.Driver.Samples
{
    public enum HttpServerErrorCode
    {
        None,
        [Display(Name = "DNS")] Dns,
        Connect,
        [Display(Name = "TLS")] Tls,
        Send,
        Receive,
        [Display(Name = "HTTP")] Http,
        Content,
        Unknown = 255
    }
}
