// https://github.com/dotnet/roslyn/issues/48990
#pragma warning disable CS1591

namespace Ralnovex.Agent.Driver.Common;

/// <summary>
/// Explicit values keep Total at 0 and Delta at 1 if the members are reordered.
/// </summary>
public enum ClientTrafficType
{
	Total = 0,
	Delta = 1
}
