/*
 * Paged result contract: Pages carries paging info, and Merge folds another page into this one.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6
{
    public interface IPagedData<in TDto>
    {
        Pages Pages { get; set; }

        void Merge(TDto other);
    }
}
