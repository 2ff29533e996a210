/*
 * Holds the integration's settings as shown in a property grid and stores them as attributes of
 * the "ph" child of the host's settings node; Load and Save both require that node to exist. Load
 * fills every property, falling back to empty strings, 0 or today's date for missing attributes,
 * and Save writes them all back. Multi-valued settings travel as ';'-separated strings: department
 * codes as they are, payment types as "name|key" entries, and each attribute of a "ji" child as a
 * name mapped to a list of groups in InvAccountToGroups. The department list properties split
 * their raw strings on every read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using Brarovo.Framework.Common;
using Brarovo.Framework.Xml;
using Brarovo.Integration.JDE.Dtos;
using Brarovo.IntegrationPlugin;

namespace Brarovo.Integration.JDE.Settings
{
    [Serializable]
    public class JdeIntegrationSettings : IntegrationSettings
    {
        /// <summary>
        /// Separates items in department codes, payment type entries and group lists; an item
        /// containing ';' comes back as two items after Save and Load.
        /// </summary>
        private const char ComplexDataSeparator = ';';
        /// <summary>
        /// Separates name and key within one payment type entry, as in "Cash|1"; a name containing
        /// '|' makes Load reject the entry.
        /// </summary>
        private const char KeyValueSeparator = '|';

        //nodes
        private const string PHSettings = "ph";
        /// <summary>
        /// Name of the child node whose attributes are loaded into InvAccountToGroups.
        /// </summary>
        private const string ChildJISettings = "ji";

        //attributes
        private const string OnlyManualAttr = "OnlyManual";
        private const string IgnoreClosedSessionsAttr = "IgnoreClosedSessions";
        private const string TNSFileNameAttr = "TNSFileName";
        private const string JDEOracleDataSourceAttr = "JDEOracleDataSource";
        private const string JDEOracleUserIdAttr = "JDEOracleUserId";
        private const string JDEOraclePassAttr = "JDEOraclePass";
        private const string JDEDepartmentsAttr = "JDEDepartments";
        private const string ForecastServerAttr = "ForecastServer";
        private const string ForecastServerLoginAttr = "ForecastServerLogin";
        private const string ForecastServerPassAttr = "ForecastServerPass";
        private const string WBOracleDataSourceAttr = "WBOracleDataSource";
        private const string WBOracleUserIdAttr = "WBOracleUserId";
        private const string WBOraclePassAttr = "WBOraclePass";
        private const string WBPaymentTypesAttr = "WBPaymentTypes";
        private const string WBDepartmentsAttr = "WBDepartments";
        private const string UserDepartmentsAttr = "UserDepartments";
        private const string LastUserRevisionAttr = "LastUserRevision";
        private const string NextJdeDateAttr = "NextJdeDate";
        private const string LastWbDateAttr = "LastWbDate";

        //ui
        private const string CategoryName = "Export settings";
        private const string JDECategoryName = "JDE export settings";
        private const string WBCategoryName = "Weekly banking export settings";
        private const string UserCategoryName = "Employees export settings";
        
        /// <summary>
        /// Null until Load finds a non-empty attribute; Save writes null as False, so it reads back
        /// as false.
        /// </summary>
        [Category(CategoryName)]
        [DisplayName("Only manual")]
        [Description("Cancel automatically import")]
        public Boolean? OnlyManual { get; set; }
        [Category(CategoryName)]
        [DisplayName("Ignore not closed cash register shifts")]
        [Description("If false, export will canceled if there is a not closed cash register shift.")]
        public Boolean? IgnoreClosedSessions { get; set; }
        [Category(CategoryName)]
        [DisplayName("TNS file name")]
        [Description("File name or full path to file.")]
        public String TNSFileName { get; set; }

        /// <summary>
        /// Maps each attribute name of the "ji" node to its ';'-separated values; Load clears and
        /// refills this one instance rather than replacing it, and Save writes it back.
        /// </summary>
        [Browsable(false)]
        public Dictionary<String, List<String>> InvAccountToGroups = new Dictionary<String, List<string>>();

        #region JDE Export Settings
            [Category(JDECategoryName)]
            [DisplayName("Oracle data source")]
            [Description("Value from tnsnames.ora.")]
            [TypeConverter(typeof(OracleDataSourceTypeConverter))]
            public String JDEOracleDataSource { get; set; }
            [Category(JDECategoryName)]
            [DisplayName("Oracle User Id")]
            [Description("User name.")]
            public String JDEOracleUserId { get; set; }
            [Category(JDECategoryName)]
            [DisplayName("Oracle password")]
            [Description("Password for user id.")]
            [PasswordPropertyText(true)]
            public String JDEOraclePass { get; set; }
            /// <summary>
            /// Load sets today's date when the attribute is missing or empty.
            /// </summary>
            [Category(JDECategoryName)]
            [Editor(typeof(DateTimePickerEditor), typeof(System.Drawing.Design.UITypeEditor))]
            [DisplayName("Next export date")]
            [Description("After this date will be next an attempt to export.")]
            public DateTime NextJdeDate { get; set; }
            [Category(JDECategoryName)]
            [DisplayName("Forecast server")]
            [Description("Additional server settings.")]
            public String ForecastServer { get; set; }
            [Category(JDECategoryName)]
            [DisplayName("Forecast server login")]
            [Description("Forecast user name.")]
            public String ForecastServerLogin { get; set; }
            [Category(JDECategoryName)]
            [DisplayName("Forecast server password")]
            [Description("Forecast password.")]
            [PasswordPropertyText(true)]
            public String ForecastServerPassword { get; set; }
            [Category(JDECategoryName)]
            [DisplayName("Department codes")]
            [Description("braratro department codes")]
            public String JDEDepartments { get; set; }
            [Browsable(false)]
            public List<string> JDEDepartmentList
            {
                get
                {
                    // Builds a new list on every read and expects a non-null string, which Load
                    // and InitData provide. "A;B" gives ["A","B"], and an empty string gives one
                    // empty item because empty entries are kept.
                    return JDEDepartments.Split(ComplexDataSeparator).ToList();
                }
            }

        #endregion

        #region Weekly banking Export Settings

            [Category(WBCategoryName)]
            [DisplayName("Oracle data source")]
            [Description("Value from tnsnames.ora.")]
            [TypeConverter(typeof(OracleDataSourceTypeConverter))]
            public String WBOracleDataSource { get; set; }
            [Category(WBCategoryName)]
            [DisplayName("Oracle User Id")]
            [Description("User name.")]
            public String WBOracleUserId { get; set; }
            [Category(WBCategoryName)]
            [DisplayName("Oracle password")]
            [Description("Password for user id.")]
            [PasswordPropertyText(true)]
            public String WBOraclePass { get; set; }
            [Category(WBCategoryName)]
            [Editor(typeof(DateTimePickerEditor), typeof(System.Drawing.Design.UITypeEditor))]
            [DisplayName("Last export date")]
            [Description("The last successfull export date.")]
            public DateTime LastWbDate { get; set; }
            /// <summary>
            /// Loaded from and saved to the WBPaymentTypes attribute; edited through
            /// TenderTypesEditor and shown as one line by TenderTypeConverter.
            /// </summary>
            [Category(WBCategoryName)]
            [DisplayName("Payment types")]
            [Description("Name - RMS payment name, Id - WB key")]
            [Editor(typeof(TenderTypesEditor), typeof(System.Drawing.Design.UITypeEditor))]
            [TypeConverter(typeof(TenderTypeConverter))]
            public List<TenderTypeInfo> TenderTypes { get; set; }
            [Category(WBCategoryName)]
            [DisplayName("Department codes")]
            [Description("braratro department codes")]
            public String WBDepartments { get; set; }
            [Browsable(false)]
            public List<string> WBDepartmentList
            {
                get
                {
                    return WBDepartments.Split(ComplexDataSeparator).ToList();
                }
            }

        #endregion
        #region user settings

            [Category(UserCategoryName)]
            [DisplayName("Last revision")]
            [Description("The last successfull export revision.")]
            public Int32 LastUserRevision { get; set; }
            [Category(UserCategoryName)]
            [DisplayName("Department codes")]
            [Description("braratro department codes")]
            public String UserDepartments { get; set; }
            [Browsable(false)]
            public List<string> UserDepartmentList
            {
                // Splits the same way as JDEDepartmentList, including one empty item for an empty
                // string.
                get { return UserDepartments.Split(ComplexDataSeparator).ToList(); }
            }

          #endregion  

        #region Public methods

        /// <summary>
        /// Gives the values Load gives a missing attribute to those still unset, so settings the
        /// host never stored can be exported and saved.
        /// </summary>
        public void InitData()
        {
            TenderTypes = TenderTypes ?? new List<TenderTypeInfo>();
            JDEDepartments = JDEDepartments ?? String.Empty;
            WBDepartments = WBDepartments ?? String.Empty;
            UserDepartments = UserDepartments ?? String.Empty;
        }

        public override void Load(XmlNode settingsNode)
        {
            // The base settings are read before the "ph" node is looked up, so a missing node
            // fails after the base part is already loaded.
            base.Load(settingsNode);
            
            var settings = settingsNode.SelectSingleNode(PHSettings);
            if (settings == null)
                throw new BrarovoException(String.Format("'{0}' must be defined for {1}", PHSettings, GetType()));

            // A missing attribute gives an empty string for this and the string settings that
            // follow.
            TNSFileName = XmlHelper.GetAttrValue(settings, TNSFileNameAttr, String.Empty);
            var str = XmlHelper.GetAttrValue(settings, IgnoreClosedSessionsAttr, String.Empty);
            // An empty or missing value leaves the property as it was; text that Convert.ToBoolean
            // rejects throws a FormatException.
            if (!String.IsNullOrEmpty(str))
                IgnoreClosedSessions = Convert.ToBoolean(str);
            JDEDepartments = XmlHelper.GetAttrValue(settings, JDEDepartmentsAttr, String.Empty);
            JDEOracleDataSource = XmlHelper.GetAttrValue(settings, JDEOracleDataSourceAttr, String.Empty);
            JDEOracleUserId = XmlHelper.GetAttrValue(settings, JDEOracleUserIdAttr, String.Empty);
            JDEOraclePass = XmlHelper.GetAttrValue(settings, JDEOraclePassAttr, String.Empty);
            ForecastServer = XmlHelper.GetAttrValue(settings, ForecastServerAttr, String.Empty);
            ForecastServerLogin = XmlHelper.GetAttrValue(settings, ForecastServerLoginAttr, String.Empty);
            ForecastServerPassword = XmlHelper.GetAttrValue(settings, ForecastServerPassAttr, String.Empty);
            WBDepartments = XmlHelper.GetAttrValue(settings, WBDepartmentsAttr, String.Empty);
            WBOracleDataSource = XmlHelper.GetAttrValue(settings, WBOracleDataSourceAttr, String.Empty);
            WBOracleUserId = XmlHelper.GetAttrValue(settings, WBOracleUserIdAttr, String.Empty);
            WBOraclePass = XmlHelper.GetAttrValue(settings, WBOraclePassAttr, String.Empty);
            // A malformed payment entry throws here, after the properties above are already
            // assigned and before the ones below.
            TenderTypes = GetTenderTypes(XmlHelper.GetAttrValue(settings, WBPaymentTypesAttr, String.Empty));
            UserDepartments = XmlHelper.GetAttrValue(settings, UserDepartmentsAttr, String.Empty);
            // 0 is passed as the fallback for a missing revision.
            LastUserRevision = XmlHelper.GetAttrValue(settings, LastUserRevisionAttr,0);
            
            // A missing or empty attribute yields today's date; text that cannot be parsed throws.
            var date = GetDateTime(settings, NextJdeDateAttr);
            NextJdeDate = date ?? DateTime.Today;
            date = GetDateTime(settings, LastWbDateAttr);
            LastWbDate = date ?? DateTime.Today;

            str = XmlHelper.GetAttrValue(settings, OnlyManualAttr, String.Empty);
            if (!String.IsNullOrEmpty(str))
                OnlyManual = Convert.ToBoolean(str);

            // Cleared first so a repeated Load neither keeps stale entries nor hits
            // Dictionary.Add's duplicate-key exception on keys it already holds. Two "ji" nodes
            // that share an attribute name still make Add throw.
            InvAccountToGroups.Clear();
            foreach (XmlNode n in settings.ChildNodes)
            {
                // Non-element children such as text or comments have null Attributes and are
                // skipped, as are elements with any other name.
                if (n.Attributes == null || n.Name != ChildJISettings)
                    continue;
                foreach (XmlAttribute a in n.Attributes)
                {
                    // An attribute with an empty value is skipped, so a key saved with an empty
                    // group list is gone after the next Load.
                    if (String.IsNullOrEmpty(a.Value))
                        continue;

                    InvAccountToGroups.Add(a.Name, a.Value.Split(ComplexDataSeparator).ToList());
                }
            }
        }

        public override void Save(XmlNode settingsNode)
        {
            // As in Load, the base settings go first and the "ph" node must already exist; Save
            // only sets attributes and never creates that node.
            base.Save(settingsNode);
            var settings = settingsNode.SelectSingleNode(PHSettings);
            if (settings == null)
                throw new BrarovoException(String.Format("'{0}' must be defined for {1}", PHSettings, GetType()));

            XmlHelper.SetAttribute(settings, TNSFileNameAttr, TNSFileName);
            // A null flag is written as False, so it reloads as false rather than null.
            XmlHelper.SetAttribute(settings, IgnoreClosedSessionsAttr, IgnoreClosedSessions.GetValueOrDefault(false).ToString());
            XmlHelper.SetAttribute(settings, JDEDepartmentsAttr, JDEDepartments);
            XmlHelper.SetAttribute(settings, JDEOracleDataSourceAttr, JDEOracleDataSource);
            XmlHelper.SetAttribute(settings, JDEOracleUserIdAttr, JDEOracleUserId);
            XmlHelper.SetAttribute(settings, JDEOraclePassAttr, JDEOraclePass);
            XmlHelper.SetAttribute(settings, ForecastServerAttr, ForecastServer);
            XmlHelper.SetAttribute(settings, ForecastServerLoginAttr, ForecastServerLogin);
            XmlHelper.SetAttribute(settings, ForecastServerPassAttr, ForecastServerPassword);
            XmlHelper.SetAttribute(settings, WBDepartmentsAttr, WBDepartments);
            XmlHelper.SetAttribute(settings, WBOracleDataSourceAttr, WBOracleDataSource);
            XmlHelper.SetAttribute(settings, WBOracleUserIdAttr, WBOracleUserId);
            XmlHelper.SetAttribute(settings, WBOraclePassAttr, WBOraclePass);
            // Example: entries with Name "Cash", Key 1 and Name "Card", Key 5 are written as
            // "Cash|1;Card|5", which GetTenderTypes parses back. TenderTypes must not be null
            // here; Load and InitData ensure that.
            XmlHelper.SetAttribute(settings, WBPaymentTypesAttr, String.Join(ComplexDataSeparator.ToString(), 
                TenderTypes.Select(type => String.Format("{0}{1}{2}",type.Name, KeyValueSeparator,type.Key))));
            XmlHelper.SetAttribute(settings, UserDepartmentsAttr, UserDepartments);
            XmlHelper.SetAttribute(settings, LastUserRevisionAttr,LastUserRevision.ToString());
            // Written with the invariant culture so GetDateTime, which parses with the same
            // culture, reads it back whatever the machine's locale.
            XmlHelper.SetAttribute(settings, NextJdeDateAttr, NextJdeDate.ToString(CultureInfo.InvariantCulture));
            XmlHelper.SetAttribute(settings, LastWbDateAttr, LastWbDate.ToString(CultureInfo.InvariantCulture));
            XmlHelper.SetAttribute(settings, OnlyManualAttr, OnlyManual.GetValueOrDefault(false).ToString());

            // Only the first "ji" child is looked up and rewritten.
            var ji = settings.ChildNodes.Cast<XmlNode>().FirstOrDefault(n => n.Name == ChildJISettings);
            // Each entry becomes its key plus its values joined with ';'; this array is used only
            // when no "ji" node exists yet.
            var data = InvAccountToGroups.Select(kvp => new[] { kvp.Key, kvp.Value.Join(ComplexDataSeparator.ToString()) }).ToArray();
            // An existing "ji" node is cleared first, so keys removed from the dictionary do not
            // come back on reload.
            if (ji != null)
            {
                ji.Attributes.RemoveAll();
                foreach (var item in InvAccountToGroups)
                {
                    XmlHelper.SetAttribute(ji, item.Key, item.Value.Join(ComplexDataSeparator.ToString()));
                }
            }
            else
            {
                // Creates the "ji" child from the key/value pairs in data.
                XmlHelper.AddChildNode(settings, ChildJISettings, data);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns today's date for a missing or empty attribute and the parsed value otherwise, so
        /// it never returns null. Parsing uses the invariant culture with no styles, matching how
        /// Save formats dates; a failure throws a BrarovoException quoting the raw text.
        /// </summary>
        private DateTime? GetDateTime(XmlNode node, string attr)
        {
            DateTime? result = DateTime.Today;
            var str = XmlHelper.GetAttrValue(node, attr, "");
            if (!str.IsNullOrEmpty())
            {
                DateTime date;
                if (!DateTime.TryParse(str, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    throw new BrarovoException("failed parse date: "+str);
                result = date;
            }
            return result;
        }

        private List<TenderTypeInfo> GetTenderTypes(string value)
        {
            var result = new List<TenderTypeInfo>();
            // Empty entries are dropped, so an empty attribute gives an empty list and a trailing
            // ';' is tolerated.
            var tenders = value.Split(new[] { ComplexDataSeparator }, StringSplitOptions.RemoveEmptyEntries).ToList();
            foreach (var tender in tenders)
            {
                var pair = tender.Split(KeyValueSeparator).ToList();
                Int32 key;
                // Each entry must split into exactly two parts with an integer second part:
                // "Cash|1" gives Key 1 and Name "Cash", while "Cash", "Cash|x" or "A|B|1" throws,
                // quoting the parts joined by " - ".
                if (pair.Count == 2 && Int32.TryParse(pair[1], out key))
                    result.Add(new TenderTypeInfo(key, pair[0]));
                else
                    throw new BrarovoException("Incorrect payment key or value: " + pair.Join(" - "));
            }
            return result;
        }

        #endregion
    }
}
