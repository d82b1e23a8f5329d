namespace Ralnovex.Common.ServiceModel.Simplex
{
    /// <summary>
    /// Settings for hosting a one-way (simplex) WCF contract; each module's contract part names
    /// its own.
    /// </summary>
    public class SimplexServiceConfiguration<TContract>
        where TContract : class
    {
        /// <summary>
        /// Whether the binding takes the largest message and buffer sizes, for large replies.
        /// </summary>
        public bool UseMaxMessageSizes { get; set; }
    }
}
