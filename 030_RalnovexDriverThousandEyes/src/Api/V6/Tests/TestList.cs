/*
 * One page of tests. Merge appends another page's tests but leaves Pages unchanged.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.Tests
{
    public sealed class TestList : IPagedData<TestList>
    {
        public Test[] Test { get; set; }

        public Pages Pages { get; set; }

        public void Merge(TestList other)
        {
            this.Test = DtoExtensions.Append(this.Test, other.Test);
        }
    }
}
