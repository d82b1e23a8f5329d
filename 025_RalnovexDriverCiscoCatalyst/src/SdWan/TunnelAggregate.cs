/*
 * Accumulates tunnel octet counters across readings. Each Update adds the change between a last
 * and current reading to the running totals and copies the current link state.
 */
using Ralnovex.Driver.Samples;

namespace Ralnovex.Driver.CiscoCatalyst.SdWan;

internal class TunnelAggregate
{
    public long RxOctets { get; set; }
    public long TxOctets { get; set; }
    public bool IsLinkUp { get; set; }

    public void Update(TunnelAggregate lastValue, TunnelAggregate currentValue)
    {
        var delta = new SampleData<TunnelAggregate>(lastValue, currentValue);

        RxOctets += delta.Delta(p => p.RxOctets, false);
        TxOctets += delta.Delta(p => p.TxOctets, false);
        IsLinkUp = currentValue.IsLinkUp;
    }
}
