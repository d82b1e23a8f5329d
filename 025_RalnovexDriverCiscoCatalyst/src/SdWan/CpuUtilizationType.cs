/*
 * Which CPU utilization measure to use; Default is 0.
 */
using System.Diagnostics.CodeAnalysis;

namespace Ralnovex.Driver.CiscoCatalyst.SdWan;

public enum CpuUtilizationType {
    Default,
    User,
    System,
    Total
}
