/*
 * One page of account groups with its Pages info. Merge sets AccountGroups to Append of this
 * page's groups and the other page's groups.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.Administrative
{
    public sealed class AccountGroupList : IPagedData<AccountGroupList>
    {
        public AccountGroup[] AccountGroups { get; set; }

        public Pages Pages { get; set; }

        public void Merge(AccountGroupList other)
        {
            AccountGroups = AccountGroups.Append(other.AccountGroups);
        }
    }
}
