/*
 * Declares one call turning int-keyed result sources into a ParameterData list.
 */
using DataValues.Records;

namespace DataValues.Interfaces;

public interface IChartData
{
    List<ParameterData> GetProcessResults(Dictionary<int, ResultsSourceData> resultsSources, int last, int count);
}
