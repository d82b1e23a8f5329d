using System;

namespace Ralnovex.Driver.Samples
{
    public interface ICellularBuilderDate
    {
        /// <summary>
        /// Builder step that sets the sample date.
        /// </summary>
        ICellularBuilderState On(DateTime date);
    }

    public interface ICellularBuilderFinal
    {
        CellularSample Create();
    }
}
