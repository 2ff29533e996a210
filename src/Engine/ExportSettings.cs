/*
 * Carries the values an export run needs: two connection strings, three department code lists, the
 * forecast server address and credentials, and a map from type to a list of group names. All are
 * set once in the constructor and have private setters. The lists and the dictionary are kept by
 * reference, so changes made through them after construction show up here.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Integration.JDE.Engine
{
    public class ExportSettings
    {
        public ExportSettings(String jdeConnectionString, String wbConnectionString, IList<string> jdeDepartments, IList<string> wbDepartments, IList<string> userDepartments, String forecastUrl, String forecastLogin, String forecastPass, Dictionary<String,List<String>>  typeGroupsMap)
        {
            JdeDepartments = jdeDepartments;
            JdeConnectionString = jdeConnectionString;
            WbConnectionString = wbConnectionString;
            WbDepartments = wbDepartments;
            UserDepartments = userDepartments;
            ForecastUrl = forecastUrl;
            ForecastLogin = forecastLogin;
            ForecastPass = forecastPass;
            TypeGroupsMap = typeGroupsMap;
        }

        public String JdeConnectionString { get; private set; }
        public String WbConnectionString { get; private set; }
        public IList<String> JdeDepartments { get; private set; }
        public IList<String> WbDepartments { get; private set; }
        public IList<String> UserDepartments { get; private set; }
        public String ForecastUrl { get; private set; }
        public String ForecastLogin { get; private set; }
        public String ForecastPass { get; private set; }
        public Dictionary<String, List<String>> TypeGroupsMap { get; private set; }
    }
}
