/*
 * Stock-account line that counts as a credit unless isDebit is passed, so its value is negated.
 */
namespace Brarovo.Integration.JDE.Dtos
{
    public class InventoryRecord : ConfigurationRecord
    {
        public InventoryRecord(string account, decimal value, bool isDebit = false) : base(AccountType.StockAccount, account, value, isDebit)
        {
        }
    }
}
