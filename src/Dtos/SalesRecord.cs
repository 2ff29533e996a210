/*
 * Sales-account line that counts as a debit unless isDebit is passed false.
 */
namespace Brarovo.Integration.JDE.Dtos
{
    public class SalesRecord : ConfigurationRecord
    {
        public SalesRecord(string account, decimal value, bool isDebit = true) 
            : base(AccountType.SalesAccount, account, value, isDebit)
        {
        }
    }
}
