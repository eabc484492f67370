/*
 * Plain data holder for one chart: four text fields and a parameter list, each starting empty, not
 * null.
 */
using System.Collections.Generic;
using DataValues.Interfaces;

namespace QcChart6
{
    public class ChartData
    {
        public string LabName = string.Empty;
        public string Title = string.Empty;
        public string EqName = string.Empty;
        public string CsName = string.Empty;
        /// <summary>
        /// Starts as a List, so callers can add parameters directly.
        /// </summary>
        public IList<ParameterData> ParameterDatas = new List<ParameterData>();
    }
}
