/*
 * Offers the data source names found in the TNS file named by the edited settings object as
 * drop-down choices in the property grid. GetStandardValuesExclusive is not overridden, so it
 * stays false. ConvertFrom passes strings through unchanged, so a name typed by hand is kept as it
 * is.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Brarovo.Integration.JDE.Settings
{
    public class OracleDataSourceTypeConverter:TypeConverter
    {
        /// <summary>
        /// Keeps the last loaded list, which is offered again when the edited object is not a
        /// JdeIntegrationSettings.
        /// </summary>
        private List<String> values = new List<string>();

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var settings = context.Instance as JdeIntegrationSettings;
            if (settings != null)
            {
                values = OracleManager.LoadTNSNames(settings.TNSFileName);
            }
            return new StandardValuesCollection(values);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof (string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
                return value;
            return base.ConvertFrom(context, culture, value);
        }
    }
}
