/*
 * FTP server subtype that holds only the properties inherited from Test.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.Tests
{
    public sealed class FtpServerTest : Test
    {
    }
}
