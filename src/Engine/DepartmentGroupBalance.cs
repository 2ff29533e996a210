/*
 * Pairs a department code with a dictionary of balances keyed by string; the setters are private,
 * but the dictionary is kept by reference, so its entries can still change.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Integration.JDE.Engine
{
    public class DepartmentGroupBalance
    {
        public DepartmentGroupBalance(String departmentCode, Dictionary<String,decimal> groupBalance)
        {
            DepartmentCode = departmentCode;
            Balance = groupBalance;
        }
        public String DepartmentCode { get; private set; }
        public Dictionary<String, Decimal> Balance { get; private set; }
    }
}
