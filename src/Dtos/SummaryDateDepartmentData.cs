/*
 * Base for summaries of one department and date; subclasses build account strings through Format
 * before they create their records.
 */
using System;

namespace Brarovo.Integration.JDE.Dtos
{
    public abstract class SummaryDateDepartmentData
    {
        protected SummaryDateDepartmentData(string departmentCode, DateTime date)
        {
            Date = date;
            DepartmentCode = departmentCode;
        }

        public DateTime Date { get; private set; }

        public string DepartmentCode { get; private set; }

        /// <summary>
        /// With no code the result is IXDERIACode, a dot, then the account. With code "12" and
        /// account "411500.200" the result is "75000012.411500.200", because the code is
        /// left-padded with zeros to four characters.
        /// </summary>
        protected string Format(string account, string code = "")
        {
            if (string.IsNullOrEmpty(code))
            {
                return string.Format("{0}.{1}", ConfigurationRecord.IXDERIACode, account);
            }
            return string.Format("{0}{1}.{2}", ConfigurationRecord.IXDERIAStoreCode, code.PadLeft(4, '0'), account);
        }
    }
}
