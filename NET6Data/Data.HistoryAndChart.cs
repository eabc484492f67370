/*
 * Stores quality-control history results and builds chart data for a piece of equipment, with each
 * operation opening its own context from GetEntity. SaveHistoryResult either creates a results
 * source with its per-step calculations or updates an existing one step by step. It then upserts
 * the per-step readings, scores them against the control strip limits and saves everything in one
 * transaction. The chart path loads an equipment's results sources in date order with their
 * results and calculations, adds neighbouring records as hidden points and numbers the outcome
 * from zero. The delete methods remove records by ID and save once, while the Add and Get helpers
 * only build or fill entities and leave saving to their callers.
 */
#nullable enable

using DataValues.Interfaces;
using DataValues.Observables;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using System.Runtime.CompilerServices;

namespace NET6Data;

public partial class Data : IData
{
	/// <summary>
	/// Static, so one value is shared by every Data instance; it starts as an empty string.
	/// </summary>
	private static string _dataFile = string.Empty;
	
	/// <summary>
	/// Upserts the aim row keyed by aim name plus control strip: a missing row is created with a
	/// new Id and added to the context, and an existing one has every listed field overwritten.
	/// Nothing is saved here, so the caller must call SaveChanges; the returned Id is usable before
	/// that because it is generated client-side.
	/// </summary>
	private static async Task<Guid> AddUpdateAimSource(QCDataEntities qcDataEntities, Guid controlStripId, Guid? refStripSourceID, Guid? adjustmentFactorId, Guid? controlStripVariantId, Guid? refOffsetSourceId, DateTime dateTime, string aimName, string code, string comment, Guid siteId)
	{
		AimsSource? aimsSource = await qcDataEntities.AimsSources.FirstOrDefaultAsync(p => p.Aim == aimName && p.ControlStripId == controlStripId);
		if (aimsSource == null)
		{
			aimsSource = new AimsSource { Id = Guid.NewGuid(), Aim = aimName, ControlStripId = controlStripId };
			qcDataEntities.AimsSources.Add(aimsSource);
		}
		aimsSource.Code = code;
		aimsSource.SiteDetailId = siteId;
		aimsSource.AdjustmentSourceId = adjustmentFactorId;
		aimsSource.Comment = comment;
		aimsSource.ControlStripVariantId = controlStripVariantId;
		aimsSource.RefStripsSourceId = refStripSourceID;
		aimsSource.RefOffsetsSourceId = refOffsetSourceId;
		aimsSource.DateTime = dateTime;
		// Clearing DateSent on every create or update means the row no longer carries a sent date
		// after any change.
		aimsSource.DateSent = null;
		return aimsSource.Id;
	}

	/// <summary>
	/// Only builds the entity with the caller's Id; it is not added to any context here.
	/// </summary>
	private static AdjustmentSource AddAdjustsSource(Guid controlStripId, Guid id, string name, string description, DateTime dateTime)
	{
		return new AdjustmentSource { Id = id, AdjustName = name, ControlStripId = controlStripId, Description = description, DateTime = dateTime };
	}

	/// <summary>
	/// Maps each reading to one new ReferenceOffset row with its own Guid, all tied to the same
	/// source. An empty array gives an empty list, and the rows are not added to a context.
	/// </summary>
	private static List<ReferenceOffset> AddReferenceOffset(Guid refOffsetsSourceId, DensityReading[] densityReading)
	{
		List<ReferenceOffset> values = new();
		foreach (DensityReading dr in densityReading)
		{
			ReferenceOffset referenceOffset = new()
			{
				Id = Guid.NewGuid(),
				RefOffsetsSourceId = refOffsetsSourceId,
				Step = dr.Step,
				Density = dr.DDensityValue,
				Blue = dr.BDensityValue,
				Green = dr.GDensityValue,
				Red = dr.RDensityValue
			};
			values.Add(referenceOffset);
		}
		return values;
	}

	/// <summary>
	/// Same mapping as AddReferenceOffset but into AdjustmentFactor rows. D, B, G and R readings go
	/// to Density, Blue, Green and Red, and nothing is tracked or saved here.
	/// </summary>
	private static List<AdjustmentFactor> AddAdjusts(Guid adjustmentSourceID, DensityReading[] densityReading)
	{
		List<AdjustmentFactor> values = new();
		foreach (DensityReading dr in densityReading)
		{
			AdjustmentFactor adjustmentFactor = new()
			{
				Id = Guid.NewGuid(),
				AdjustmentSourceId = adjustmentSourceID,
				Step = dr.Step,
				Density = dr.DDensityValue,
				Blue =dr.BDensityValue,
				Green = dr.GDensityValue,
				Red = dr.RDensityValue
			};
			values.Add(adjustmentFactor);
		}
		return values;
	}

	/// <summary>
	/// A null or Guid.Empty resultSourceIdCurrent takes the create path, and any other value must
	/// name an existing results source. Returns false, with nothing saved, when that source or any
	/// stored calculation for a listed step is missing. It also returns false when SaveChanges
	/// fails, in which case the transaction is rolled back.
	/// </summary>
	public bool SaveHistoryResult(Guid? resultSourceIdCurrent, Guid aimsourceId, Guid equipmentId, DateTime datetime, DateTime dateEntered, string comment, List<DensityReading> values, List<DensityReading> calculations, List<DensityReading> results)
	{
		Guid resultSourceId;
		IList<Calculation> calculationValues;
		using (QCDataEntities qcDataEntities = GetEntity())
		{
			using (IDbContextTransaction transaction = qcDataEntities.Database.BeginTransaction())
			{
				ResultsSource? resultsource;
				if (resultSourceIdCurrent == null || resultSourceIdCurrent == Guid.Empty)
				{
					resultsource = GetAddResultSource(aimsourceId, equipmentId, datetime, dateEntered, comment);
					qcDataEntities.ResultsSources.Add(resultsource);
					// GetCalculation calls Max on the steps of both lists, so calculations and
					// results must each hold at least one reading on the create path.
					calculationValues = GetCalculation(resultsource.Id, calculations, results);
					qcDataEntities.Calculations.AddRange(calculationValues);
					resultSourceId = resultsource.Id;
				}
				else
				{
					resultSourceId = (Guid)resultSourceIdCurrent;
					resultsource = qcDataEntities.ResultsSources.FirstOrDefault(p => p.Id == resultSourceId);
					if (resultsource == null)
						return false;
					UpdateResultSource(resultsource, aimsourceId, datetime, dateEntered, comment);
					calculationValues = new List<Calculation>();
					// Kept as a query, so each FirstOrDefault below goes to the database. The
					// context's tracking hands back the same entity for a step in both loops, so D
					// and C values land on one row.
					IQueryable<Calculation> storedCalculations = qcDataEntities.Calculations.Where(p=>p.ResultsSourceId == resultSourceId);
					foreach (DensityReading densityReading in calculations)
					{
						Calculation? calculation = storedCalculations.FirstOrDefault(p=>p.Step == densityReading.Step);
						if (calculation == null)
							return false;
						// Calculation readings fill the D columns and result readings fill the C
						// columns, matching the create path's layout.
						GetCalculationCalc(calculation, resultsource.Id, densityReading.BDensityValue, densityReading.GDensityValue, densityReading.RDensityValue, densityReading.DDensityValue);
						calculationValues.Add(calculation);
					}
					foreach (DensityReading densityReading in results)
					{
						Calculation? calculation = storedCalculations.FirstOrDefault(p=>p.Step == densityReading.Step);
						if (calculation == null)
							return false;
						GetCalculationDens(calculation, resultsource.Id, densityReading.BDensityValue, densityReading.GDensityValue, densityReading.RDensityValue, densityReading.DDensityValue);
					}
				}
				// Runs on both paths, so raw readings are upserted whether the source is new or
				// existing.
				AddResult(qcDataEntities, resultSourceId, values);
				AimsSource? aimsSource = qcDataEntities.AimsSources.FirstOrDefault(p=>p.Id == aimsourceId);
				// Status and score are only recalculated when the aim is found. Otherwise the
				// source keeps its previous values, or none if it is new.
				if (aimsSource != null)
				{
					Guid controlstripId = aimsSource.ControlStripId;
					List<ControlStripLimit> controlStripLimit = qcDataEntities.ControlStripLimits.Where(p => p.ControlStripId == controlstripId).ToList();
					(int status, int score) = CalculateStatus(calculationValues, controlStripLimit);
					resultsource.Status = (byte)status;
					resultsource.Score = score;
					resultsource.DateSent = null;
				}
				bool saved = SaveEntity(qcDataEntities, "SaveHistoryResult");
				if (!saved)
				{
					transaction.Rollback();
				}
				else
				{
					transaction.Commit();
				}
				return saved;
			}
		}
	}

	/// <summary>
	/// Loads the source's existing Result rows once, then matches each reading by step. A matching
	/// step is overwritten in place and an unmatched step gets a new row. Readings absent from
	/// values leave their stored rows untouched.
	/// </summary>
	private static void AddResult(QCDataEntities qcDataEntities, Guid resultSourceId, List<DensityReading> values)
	{
		List<Result> results = qcDataEntities.Results.Where(p => p.ResultsSourceId == resultSourceId).ToList();
		foreach (DensityReading densityReading in values)
		{
			Result? result = results.FirstOrDefault(p => p.Step == densityReading.Step);
			if (result == null)
			{
				result = new Result { Id = Guid.NewGuid(), ResultsSourceId = resultSourceId };
				qcDataEntities.Results.Add(result);
			}
			GetResult(result, resultSourceId, densityReading.Step, densityReading.BDensityValue, densityReading.GDensityValue, densityReading.RDensityValue, densityReading.DDensityValue);
		}
	}

	/// <summary>
	/// Walks steps 1 to the highest step in either list, so steps below 1 are ignored. Result
	/// readings fill the C columns and calculation readings fill the D columns. For example,
	/// results at steps {1,3} and calculations at {2,3} give step 1 with C only, step 2 with D
	/// only, and step 3 with both.
	/// </summary>
	private static IList<Calculation> GetCalculation(Guid resultSourceId, List<DensityReading> calculations, List<DensityReading> results)
	{
		List<Calculation> calculationList = new();
		int maxStep = Math.Max(results.Select(p => p.Step).Max(), calculations.Select(p => p.Step).Max());
		for (int i = 1; i <= maxStep; ++i)
		{
			DensityReading? result = results.FirstOrDefault(p=>p.Step == i);
			DensityReading? calculation = calculations.FirstOrDefault(p=>p.Step == i);
			// Steps present in neither list produce no row.
			if ((result!= null) || (calculation != null))
			{
				Calculation calculationValues;
				if ((result != null) && (calculation != null))
				{
					calculationValues = GetCalculation(resultSourceId, (short)i, result.BDensityValue, result.GDensityValue, result.RDensityValue, result.DDensityValue, calculation.BDensityValue, calculation.GDensityValue, calculation.RDensityValue, calculation.DDensityValue);
				}
				else
				{
					if ((result == null) && (calculation != null))
					{
						calculationValues = GetCalculation(resultSourceId, (short)i, null, null, null, null, calculation.BDensityValue, calculation.GDensityValue, calculation.RDensityValue, calculation.DDensityValue);
					}
					else
					{
						if ((calculation != null) || (result == null))
							continue;
						calculationValues = GetCalculation(resultSourceId, (short)i, result.BDensityValue, result.GDensityValue, result.RDensityValue, result.DDensityValue, null, null, null, null);
					}
				}
				calculationList.Add(calculationValues);
			}
		}
		return calculationList;
	}

	/// <summary>
	/// Builds one Calculation with a new Id. C arguments come first and D arguments second, and
	/// null leaves that side empty.
	/// </summary>
	private static Calculation GetCalculation(Guid resultssourceId, short step, decimal? cblue, decimal? cgreen, decimal? cred, decimal? cdensity, decimal? dblue, decimal? dgreen, decimal? dred, decimal? ddensity)
	{
		return new Calculation { Id = Guid.NewGuid(), Step = step, CBlue = cblue, CGreen = cgreen, CRed = cred, CDensity = cdensity, DBlue = dblue, DGreen = dgreen, DRed = dred, DDensity = ddensity, ResultsSourceId = resultssourceId };
	}

	/// <summary>
	/// Writes the D columns from the calculation values, the D side used by GetCalculation.
	/// </summary>
	private static void GetCalculationCalc(Calculation calculation, Guid resultssourceId, decimal? dblue, decimal? dgreen, decimal? dred, decimal? ddensity)
	{
		calculation.DBlue = dblue;
		calculation.DGreen = dgreen;
		calculation.DRed = dred;
		calculation.DDensity = ddensity;
		calculation.ResultsSourceId = resultssourceId;
	}

	/// <summary>
	/// Mirror of GetCalculationCalc for the C columns. SaveHistoryResult feeds it the result
	/// readings.
	/// </summary>
	private static void GetCalculationDens(Calculation calculation, Guid resultssourceId, decimal? cblue, decimal? cgreen, decimal? cred, decimal? cdensity)
	{
		calculation.CBlue = cblue;
		calculation.CGreen = cgreen;
		calculation.CRed = cred;
		calculation.CDensity = cdensity;
		calculation.ResultsSourceId = resultssourceId;
	}

	/// <summary>
	/// Builds a new Result from double readings, converting each to decimal?, with a fresh Id.
	/// </summary>
	private static Result GetResult(Guid resultssourceId, short step, double? dblue, double? dgreen, double? dred, double? ddensity)
	{
		return new Result
		{
			RBlue = (decimal?)dblue,
			RGreen = (decimal?)dgreen,
			RRed = (decimal?)dred,
			ResultsSourceId = resultssourceId,
			Step = step,
			RDensity = (decimal?)ddensity,
			Id = Guid.NewGuid()
		};
	}

	/// <summary>
	/// Overwrites all reading columns plus step and source on an existing or newly added Result.
	/// The Id is left as it is.
	/// </summary>
	private static void GetResult(Result result, Guid resultssourceId, short step, decimal? rblue, decimal? rgreen, decimal? rred, decimal? density)
	{
		result.RBlue = rblue;
		result.RGreen = rgreen;
		result.RRed = rred;
		result.ResultsSourceId = resultssourceId;
		result.Step = step;
		result.RDensity = density;
	}

	/// <summary>
	/// The comment is only assigned when non-null, so a null leaves the entity default. DateSent is
	/// not set here.
	/// </summary>
	private static ResultsSource GetAddResultSource(Guid aimsSourceId, Guid equipmentId, DateTime dateTime, DateTime? dateEntered, string? comment)
	{
		ResultsSource resultSource = new()
		{
			Id = Guid.NewGuid(),
			AimsSourceId = aimsSourceId,
			DateTime = dateTime,
		};
		if (comment != null)
		{
			resultSource.Comment = comment;
		}
		resultSource.DateEntered = dateEntered;
		resultSource.EquipmentId = equipmentId;
		return resultSource;
	}
	/// <summary>
	/// Unlike GetAddResultSource, this writes the comment even when null and clears DateSent.
	/// EquipmentId is left unchanged.
	/// </summary>
	private static void UpdateResultSource(ResultsSource resultSource, Guid aimsSourceId, DateTime dateTime, DateTime? dateEntered, string? comment)
	{
		resultSource.AimsSourceId = aimsSourceId;
		resultSource.DateTime = dateTime;
		resultSource.Comment = comment;
		resultSource.DateEntered = dateEntered;
		resultSource.DateSent = null;
	}

	public Task<IList<OldData>> FindOldResults(DateTime dateTime) => GetOldResultsAsync(dateTime);

	public Task<IList<OldAimData>> FindOldAims() => GetOldAimsAsync();

	/// <summary>
	/// Returns false when no aim has the ID or when the save fails; the failure is logged by
	/// SaveEntityAsync.
	/// </summary>
	public async Task<bool> DeleteAimAsync(Guid dataId)
	{
		await using var qcDataEntities = GetEntity();
		AimsSource? aimsSource = await qcDataEntities.AimsSources.FirstOrDefaultAsync(p => p.Id == dataId);
		if (aimsSource == null)
		{
			_logger.LogError("Failed to find aim with ID: {AimId}", dataId);
			return false;
		}

		_logger.LogInformation("Deleting aim: {name}", aimsSource.Aim);
		qcDataEntities.AimsSources.Remove(aimsSource);
		return await SaveEntityAsync(qcDataEntities);
	}

	/// <summary>
	/// All removals go through one SaveChanges. When it fails, null is returned and none of the IDs
	/// count as removed. Unknown IDs are logged and skipped, so the returned list can be shorter
	/// than dataIds.
	/// </summary>
	public async Task<IList<Guid>?> DeleteAimsAsync(IList<Guid> dataIds)
	{
		IList<Guid> removedIds = new List<Guid>();
		await using var qcDataEntities = GetEntity();
		foreach (Guid oldDataId in dataIds)
		{
			AimsSource? aimsSource = await qcDataEntities.AimsSources.FirstOrDefaultAsync(p => p.Id == oldDataId);
			if (aimsSource != null)
			{
				_logger.LogInformation("Deleting aim: {name}", aimsSource.Aim);
				qcDataEntities.AimsSources.Remove(aimsSource);
				removedIds.Add(oldDataId);
			}
			else
			{
				_logger.LogError("Failed to find aim with ID: {AimId}", oldDataId);
			}
		}

		bool saved = await SaveEntityAsync(qcDataEntities);
		if (saved)
			return removedIds;
		else
			return null;
	}

	/// <summary>
	/// Same pattern as DeleteAimsAsync, applied to results sources.
	/// </summary>
	public async Task<IList<Guid>?> DeleteResultsAsync(IList<Guid> dataIds)
	{
		IList<Guid> removedIds = new List<Guid>();
		await using var qcDataEntities = GetEntity();
		foreach (Guid oldDataId in dataIds)
		{
			ResultsSource? resultsSource = await qcDataEntities.ResultsSources.FirstOrDefaultAsync(p => p.Id == oldDataId);
			if (resultsSource != null)
			{
				_logger.LogInformation("Deleting result: {id}", resultsSource.Id);
				qcDataEntities.ResultsSources.Remove(resultsSource);
				removedIds.Add(oldDataId);
			}
			else
			{
				_logger.LogError("Failed to find result with ID: {ResultId}", oldDataId);
			}
		}

		bool saved = await SaveEntityAsync(qcDataEntities);
		if (saved)
			return removedIds;
		else
			return null;
	}
	/// <summary>
	/// The equipment name comes from a second context and is null when no equipment matches.
	/// </summary>
	public async Task<EquipmentChartInfo> GetEquipmentChartInfo(Guid equipmentId)
	{
		Dictionary<int, ResultsSourceData> resultsSourcesDict = await GetResultsSourcesDictAsync(equipmentId);
		using var qcDataEntities = GetEntity();
		string? name = (await qcDataEntities.Equipments.FirstOrDefaultAsync(p=>p.Id == equipmentId))?.Name;
		return new EquipmentChartInfo { Records = resultsSourcesDict, EquipmentID = equipmentId, EquipmentName = name}; 
	}

	/// <summary>
	/// Keys are 0..n-1 in list order, so three records become keys 0, 1 and 2. Any hidden
	/// neighbours added by GetHiddenResults take the first and last keys.
	/// </summary>
	public async Task<Dictionary<int, ResultsSourceData>?> GetResultsSourcesDictAsync(Guid equipmentId)
	{
		Dictionary<int, ResultsSourceData> resultsSourcesDict = new();
		List<ResultsSourceData> valueSource = await GetResultsSourcesAsync(equipmentId);
		int count = 0;
		foreach (ResultsSourceData values in valueSource)
		{
			resultsSourcesDict.Add(count, values);
			++count;
		}

		return resultsSourcesDict;
	}
	
	/// <summary>
	/// Records are ordered by DateTime, and the control strip is taken from the latest one. An
	/// empty result gives an empty list and Guid.Empty.
	/// </summary>
	private static List<ResultsSource> GetResultsSources(Guid equipmentId, out Guid controlStripId)
	{
		using (QCDataEntities qcDataEntities = GetEntity())
		{
			List<ResultsSource> resultsSources = qcDataEntities.ResultsSources.Include(p => p.AimsSource).Where(p => p.EquipmentId == equipmentId).OrderBy(p => p.DateTime).ToList();
			if (!resultsSources.Any())
			{
				controlStripId = new Guid();
				return new List<ResultsSource>();
			}

			controlStripId = resultsSources.Select(p => p.AimsSource.ControlStripId).Last();
			return resultsSources;
		}
	}

	private static async Task<List<ResultsSourceData>> GetResultsSourcesAsync(Guid equipmentId)
	{
		using QCDataEntities qcDataEntities = GetEntity();
		// Eager-loads the aim, results and calculations so the loops below read them from memory.
		List<ResultsSource> resultsSources = await qcDataEntities.ResultsSources.Include(p => p.AimsSource).Include(p => p.Results).Include(p => p.Calculations).Where(p=>p.EquipmentId == equipmentId).OrderBy(p=>p.DateTime).ToListAsync();
		if (!resultsSources.Any())
			return new List<ResultsSourceData>();
		
		List<ResultsSourceData> resultsSourcesData = new();

		string? siteName = await qcDataEntities.Equipments.Where(p => p.Id == equipmentId).Select(p => p.LabDetail!.SiteDetail!.Name).FirstOrDefaultAsync();
		// The latest record's control strip is used for the whole chart, including names and
		// hidden neighbours.
		Guid controlStripId = resultsSources.Select(p => p.AimsSource.ControlStripId).Last();
		(string controlStripName, string equipmentName, string npr) = GetChartData(equipmentId, controlStripId);
		// May insert one record at the front and one at the end of resultsSources, so this must
		// run before the loop builds the chart data.
		GetHiddenResults(qcDataEntities, resultsSources, controlStripId);
		
		foreach (ResultsSource resultsSource in resultsSources)
		{
			ParameterData parameterData = new()
			{ 
				Error = 0
			};
			foreach (Result? result in resultsSource.Results)
			{
				parameterData.Results.Add(result.Step, new DensityReading(result.RBlue, result.RGreen, result.RRed, result.RDensity));
				parameterData.Results.Last().Step = result.Step;
			}
			Calculation[] calculations = resultsSource.Calculations.ToArray();
			foreach (Calculation? calculation in calculations)
			{
				// The chart value is the stored result (C: calculation minus aim) for each channel.
				parameterData.Calculations.Add(calculation.Step, new DensityReading(calculation.CBlue, calculation.CGreen, calculation.CRed, calculation.CDensity));
				parameterData.Calculations.Last().Step = calculation.Step;
			}
			// Records flagged Hidden, including the neighbours added by GetHiddenResults, stay in
			// the chart data as hidden points.
			ResultsSourceData resultsSourceData = new()
			{ 
				EquipmentID = equipmentId,
				ControlStatus = (ControlStatus) (resultsSource.Status ?? 0),
				DataID = resultsSource.AimsSource.Id,
				Date = resultsSource.DateTime,
				Hidden = resultsSource.Hidden == 1,
				Parameters = parameterData,
				ControlStripID = controlStripId, 
				ResultSourceId = resultsSource.Id,
				ControlStripName = controlStripName,
				EquipmentName = equipmentName,
				NPR = npr,
				SiteName = siteName,
			};
			resultsSourcesData.Add(resultsSourceData);
		}
		return resultsSourcesData;
	}
	
	/// <summary>
	/// Each lookup uses the context opened here. A missing control strip or equipment yields empty
	/// strings instead of nulls.
	/// </summary>
	private static (string, string, string) GetChartData(Guid equipmentId, Guid controlStripId)
	{
		using QCDataEntities qcDataEntities = GetEntity();
		string? controlStripName = qcDataEntities.ControlStrips.FirstOrDefault(p => p.Id == controlStripId)?.Name;
		string? equipmentName = qcDataEntities.Equipments.FirstOrDefault(p => p.Id == equipmentId)?.Name;
		string? npr = qcDataEntities.Equipments.FirstOrDefault(p => p.Id == equipmentId)?.NPR;
		controlStripName ??= string.Empty;
		equipmentName ??= string.Empty;
		npr ??= string.Empty;
		return (controlStripName, equipmentName, npr);
	}

	/// <summary>
	/// Copies only the non-null limits for this strip and step into DataLimits, converting them to
	/// double. Null limits and a missing limit row leave the existing values unchanged.
	/// </summary>
	internal static void GetLimits(QCDataEntities qcDataEntities, ParameterData parameterData, Guid controlstripId, short step)
	{
		ControlStripLimit? controlStripLimit = qcDataEntities.ControlStripLimits.FirstOrDefault(p=> p.ControlStripId == controlstripId && p.Step == step);
		if (controlStripLimit != null)
		{
			if (controlStripLimit.LAction != null)
			{
				parameterData.DataLimits.LowerAction = (double)controlStripLimit.LAction;
			}
			if (controlStripLimit.UAction != null)
			{
				parameterData.DataLimits.UpperAction = (double)controlStripLimit.UAction;
			}
			if (controlStripLimit.LControl != null)
			{
				parameterData.DataLimits.LowerControl = (double)controlStripLimit.LControl;
			}
			if (controlStripLimit.UControl != null)
			{
				parameterData.DataLimits.UpperControl = (double)controlStripLimit.UControl;
			}
		}
	}

	/// <summary>
	/// Throws on an empty list; GetResultsSourcesAsync only calls it after checking for records.
	/// </summary>
	private static void GetHiddenResults(QCDataEntities qcDataEntities, List<ResultsSource> resultsources, Guid controlstripId)
	{
		ResultsSource? first = resultsources.FirstOrDefault();
		ResultsSource? last = resultsources.LastOrDefault();
		if (first == null || last == null)
		{
			throw new Exception("Invalid data");
		}
		Guid equipmentId = first.EquipmentId;
		// Looks for a record of the same equipment and control strip dated before the first one.
		// The query has no ordering, so which matching record comes back is left to the database.
		ResultsSource? resultsSourceFirst = qcDataEntities.ResultsSources.FirstOrDefault(p => p.EquipmentId == equipmentId && p.AimsSource.ControlStripId == controlstripId && p.DateTime < first.DateTime);
		if (resultsSourceFirst != null)
		{
			// Sets Hidden only on the tracked entity; nothing in the chart path saves the context,
			// so the flag is not written back.
			resultsSourceFirst.Hidden = 1;
			resultsources.Insert(0, resultsSourceFirst);
		}

		equipmentId = last.EquipmentId;
		// Same search as above, but for a record dated after the last one; a match is appended to
		// the end.
		ResultsSource? resultsSourceLast = qcDataEntities.ResultsSources.FirstOrDefault(p => p.EquipmentId == equipmentId && p.AimsSource.ControlStripId == controlstripId && p.DateTime > last.DateTime);
		if (resultsSourceLast != null)
		{
			resultsSourceLast.Hidden = 1;
			resultsources.Add(resultsSourceLast);
		}
	}

#pragma warning disable CA1822 // Mark members as static
	/// <summary>
	/// Any exception from SaveChanges is logged with the caller's name and turned into false,
	/// leaving the context's pending changes in place. CallerMemberName fills the caller's name
	/// when it is not passed.
	/// </summary>
	private bool SaveEntity(QCDataEntities qcDataEntities, [CallerMemberName] string? caller = null)
	{
		try
		{
			qcDataEntities.SaveChanges();
			return true;
		}
#pragma warning disable 168
		catch (Exception e)
#pragma warning restore 168
		{
			_logger.LogError(e, "Error saving entity {caller}", caller);
			return false;
		}
	}
	
	/// <summary>
	/// Async counterpart of SaveEntity, with the same logging and the same false-on-failure result.
	/// </summary>
	private async Task<bool> SaveEntityAsync(QCDataEntities qcDataEntities, [CallerMemberName] string? caller = null)
	{
		try
		{
			await qcDataEntities.SaveChangesAsync();
			return true;
		}
#pragma warning disable 168
		catch (Exception e)
#pragma warning restore 168
		{
			_logger.LogError(e, "Error saving entity {caller}", caller);
			return false;
		}
	}
#pragma warning restore CA1822
}
