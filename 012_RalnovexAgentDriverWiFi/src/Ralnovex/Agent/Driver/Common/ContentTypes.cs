/*
 * Holds media type names as public compile-time string constants.
 */
namespace Ralnovex.Agent.Driver.Common;

// https://github.com/dotnet/roslyn/issues/48990
#pragma warning disable CS1591

public static class ContentTypes
{
	public const string ApplicationJson = "application/json";
}
