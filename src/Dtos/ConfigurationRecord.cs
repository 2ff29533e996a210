/*
 * Base for one account line of a summary. It holds the account kind and the account string, and it
 * keeps Value signed: a debit keeps the amount as given and a credit is negated. IXDERIACode and
 * IXDERIAStoreCode prefix account strings and fill VNCO and VNKCO.
 */
using System;

namespace Brarovo.Integration.JDE.Dtos
{
    public abstract class ConfigurationRecord
    {
        public static string IXDERIACode = "75003";
        public static string IXDERIAStoreCode = "7500";

        protected ConfigurationRecord(AccountType type, string account, decimal value, bool isDebit)
        {
            Type = type;
            Account = account;
            IsDebit = isDebit;
            // IsDebit must be set before this line because the sign is read from the property, so
            // a credit of 50 is stored as -50.
            Value = IsDebit ? value : -value;
        }

        public AccountType Type { get; private set; }

        public bool IsDebit { get; private set; }

        public string Account { get; private set; }

        public decimal Value { get; private set; }

        public override string ToString()
        {
            return string.Format("Account = {0}, Value = {1}", Account, Value);
        }
    }
}
