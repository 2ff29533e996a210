/*
 * Carries a manual export request from the UI. ExportData reads the JDE, WeeklyBanking and
 * Optimize entries of IntegrationTypesMap, so all three must be present.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Integration.JDE
{
    [Serializable]
	public class ManualSettingsDto
	{
        public ManualSettingsDto()
        {
            IntegrationTypesMap = new Dictionary<IntegrationTypes, bool>();
        }

        public bool IsManual { get; set; }

        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }

        public bool IgnoreNotClosedSessions { get; set; }

        public Dictionary<IntegrationTypes, bool> IntegrationTypesMap { get; set; }
	}
}
