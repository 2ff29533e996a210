/*
 * Turns one account amount into a JdeRecord. SetPeriod must succeed first to supply the period
 * codes. Create then splits the account string into parts and fills the constant, date and amount
 * columns.
 */
using Brarovo.Integration.JDE.Dtos;
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Brarovo.Integration.JDE
{
    //Класс создания JDE записи
    public class JdeRecordCreator
    {
        public const string VneDtnPrefix = "BRARATRO_";

        private string fullCode;
        private string code;


        /// <summary>
        /// Produces a literal 1 and then two-digit day, month and year, padded with spaces to 15
        /// characters. The 1 is copied as is because it is not a format specifier.
        /// </summary>
        public static string CreateVneDbt(DateTime dt)
        {
            return dt.ToString("1ddMMyy").PadRight(15);
        }

        public void SetPeriod(string jdeFullCode, string jdeCode)
        {
            ValidateCodes(jdeFullCode, jdeCode);

            fullCode = jdeFullCode;
            code = jdeCode;
        }

        public JdeRecord Create(int lineNum, DateTime date, string businessUnit, AccountType type, decimal amount, int amendmentValue = 0, bool useWeek = true)
        {
            // Throws ArgumentNullException unless SetPeriod has been called successfully.
            ValidateCodes(fullCode, code);

            // Splits on runs of non-digits, so "75000012.210160.140" gives "75000012", "210160"
            // and "140" for VNMCU, VNOBJ and VNSUB. A missing part becomes empty, or null for
            // VNOBJ.
            var codeParts = Regex.Split(businessUnit, @"\D+").ToList();
            var firstPart = codeParts.ElementAtOrDefault(0) ?? string.Empty;
            var thirdPart = codeParts.ElementAtOrDefault(2) ?? string.Empty;
            var engCulture = new CultureInfo("en-GB");
            // With useWeek, the detail is fullCode plus the date written as day, English month
            // abbreviation and two-digit year. It is upper-cased and placed after ExportName in
            // VNEXA.
            var exportDetail = useWeek ? $"{fullCode} {date.Date.ToString("ddMMMyy", engCulture)}" : code;
            var vNEDTN = $"{VneDtnPrefix}Y{fullCode}";
            // Amendment 2 appends "-2" to VNEDTN. Any nonzero amendment switches VNEXR to the
            // amended text, but only positive values add a suffix.
            if (amendmentValue > 0)
            {
                vNEDTN = $"{vNEDTN}-{amendmentValue}";
            }

            // The year is split into its last two digits for VNDGY and its leading digits for
            // VNDG, and the amount is stored unchanged in VNAA.
            return new JdeRecord
            {
                VNEDUS = "GP GL",
                VNEDTN = vNEDTN,
                VNEDBT = CreateVneDbt(date),
                VNEDLN = lineNum,
                VNEDSP = "0",
                VNEDTC = "A",
                VNEDTR = "J",

                VNANI = null,
                VNAM = "5",
                VNAID = null,

                VNCRCD = "GBP",
                VNU = Decimal.Zero,
                VNEXR = amendmentValue == 0 ? "Normal Entry" : "This is an amended record",
                VNEXA = $"{type.ExportName} {exportDetail.ToUpper()}",
                VNMCU = firstPart,
                VNOBJ = codeParts.ElementAtOrDefault(1),
                VNSUB = thirdPart,
                VNCO = ConfigurationRecord.IXDERIACode,
                VNKCO = ConfigurationRecord.IXDERIACode,
                VNDCT = type.Journal,
                VNDGJ = date.Date,
                VNDGD = date.Day,
                VNDGM = date.Month,
                VNDGY = date.Year % 100,
                VNDG = date.Year / 100,
                VNAA = amount,
            };
        }

        private void ValidateCodes(string jdeFullCode, string jdeCode)
        {
            if (string.IsNullOrEmpty(jdeFullCode))
            {
                throw new ArgumentNullException("fullCode");
            }

            if (string.IsNullOrEmpty(jdeCode))
            {
                throw new ArgumentNullException("code");
            }
        }
    }
}
