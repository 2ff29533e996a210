/*
 * Defines the two fixed account kinds, and the private constructor allows no others.
 * JdeRecordCreator.Create puts ExportName into the VNEXA text and Journal into VNDCT.
 */
namespace Brarovo.Integration.JDE.Dtos
{
    public class AccountType
    {
        public static AccountType SalesAccount = new AccountType("SALES","JS");

        public static AccountType StockAccount = new AccountType("Stock on hand live", "JI");

        private AccountType(string exportName, string journal)
        {
            ExportName = exportName;
            Journal = journal;
        }

        public string ExportName { get;private set; }
        public string Journal { get; private set; }

    }
}
