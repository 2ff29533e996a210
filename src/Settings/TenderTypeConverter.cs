/*
 * Shows the payment type list as one line in the property grid by joining each entry's ToString
 * with "; ", so Keys 1 and 5 named "Cash" and "Card" show as "1:Cash; 5:Card". An empty list, a
 * value that is not a List<TenderTypeInfo>, or a target type other than string all show "(none)".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Brarovo.Integration.JDE.Settings
{

    public class TenderTypeConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return typeof(string) == destinationType;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var result = "(none)";
            if (CanConvertTo(context, destinationType))
            {
                var convertedValue = ConvertValue(value);
                if (!String.IsNullOrEmpty(convertedValue))
                    result = convertedValue;
            }
            return result;
        }

        protected string ConvertValue(object value)
        {
            var list = value as List<TenderTypeInfo>;
            if (list == null)
                return string.Empty;

            return String.Join("; ", list);
        }
    }
}
