/*
 * Reads and edits quality-control records: reference offsets, control strip inputs, results,
 * limits, result comments and equipment. Each method opens its own context from GetEntity and
 * disposes it before returning, so no tracked entities or other state are shared between calls and
 * none needs to be called before another. Reads copy entity columns into DensityReading,
 * DensitySettingValue, LimitData, ResultData, EqStatus or EquipmentDetails objects. Writes look up
 * the target row first, answer false or an error message when it is missing or clashes, and
 * otherwise return the outcome of SaveEntity or SaveEntityAsync.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DataValues.Interfaces;
using DataValues.Observables;
using DataValues.Records;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace NET6Data;

public partial class Data : IData
{
	/// <summary>
	/// Resolves the offset source first and then reads its offsets, so an unknown id or a source
	/// without offsets gives an empty array rather than null.
	/// </summary>
	public async Task<DensityReading[]> GetReferenceOffsetResultAsync(Guid offsetsourceId)
	{
        List<DensityReading> densityResults = new();
        using (QCDataEntities entities = GetEntity())
        {
            RefOffsetsSource? offsetsSource = await entities.RefOffsetsSources.FirstOrDefaultAsync(p => p.Id == offsetsourceId);
            // Get the reference offset results
            if (offsetsSource != null)
	        {
		        // The query is enumerated while the context is still open, and ordering by Step
		        // makes the array index follow step order.
		        foreach (ReferenceOffset referenceOffset in entities.ReferenceOffsets.Where(p => p.RefOffsetsSourceId == offsetsSource.Id).OrderBy(s => s.Step))
		        {
			        densityResults.Add(new DensityReading()
			        {
				        Step = referenceOffset.Step,
				        BDensityValue = referenceOffset.Blue,
				        GDensityValue = referenceOffset.Green,
				        RDensityValue = referenceOffset.Red,
				        DDensityValue = referenceOffset.Density
			        });
		        }
	        }
        }
		return densityResults.ToArray();
	}

	/// <summary>
	/// Forwards to GetControlResultsAsync, so both names return the same list.
	/// </summary>
	public Task<List<ControlResult>> ControlCalcsAsync(Guid csId) => GetControlResultsAsync(csId);

	public async Task<IList<DensitySettingValue>> ControlValuesAsync(Guid csId)
	{
		// Retrieve the control strip setting for display
		using (QCDataEntities entities = GetEntity())
		{
			
			// Filtering goes through the ControlStrip navigation; ordering by DisplayOrder fixes
			// the display sequence, and an unknown id gives an empty list.
			ControlStripInput[] controlStripInputs = await entities.ControlStripInputs.Where(p => p.ControlStrip.Id == csId).OrderBy(o => o.DisplayOrder).ToArrayAsync();
			List<DensitySettingValue> densitySettingValues = new();
			foreach (ControlStripInput controlStripInput in controlStripInputs)
			{
				DensitySettingValue densityInput = new DensitySettingValue(controlStripInput.Step, controlStripInput.StepName,
					controlStripInput.Red, controlStripInput.Green, controlStripInput.Blue, controlStripInput.Density);
				densitySettingValues.Add(densityInput);
			}

			return densitySettingValues;
		}
	}


	/// <summary>
	/// Returns null both when no row has this id and when the row has no comment; dateTime is null
	/// in the first case and the row's DateTime otherwise, so callers can tell the two apart by it.
	/// </summary>
	public string? GetComment(Guid resultId, out DateTime? dateTime)
	{
		// Get the comment from the result with this id
		using (QCDataEntities entities = GetEntity())
		{
			ResultsSource? resultsSource = entities.ResultsSources.FirstOrDefault(p => p.Id == resultId);

			if (resultsSource == null)
			{
				dateTime = null;
				return null;
			} 

			string? comment = resultsSource.Comment;
			dateTime = resultsSource.DateTime;
			return comment;
		}
	}

	/// <summary>
	/// Returns false without saving when no row matches; otherwise returns the outcome of
	/// SaveEntity.
	/// </summary>
	public bool SetComment(Guid resultId, string? comment)
	{
		// Set the comment to the result with this id
		using (QCDataEntities entities = GetEntity())
		{
			ResultsSource? resultsSource = entities.ResultsSources.FirstOrDefault(p => p.Id == resultId);

			if (resultsSource == null)
			{
				return false;
			}

			resultsSource.Comment = comment;
			// Set the dateSend to null to force the email reader to send an updated result
			resultsSource.DateSent = null;
			return SaveEntity(entities, nameof(SetComment));
		}
	}

	/// <summary>
	/// The calculations of a result, from the D columns where SaveHistoryResult stores them.
	/// </summary>
	public Task<IList<DensitySettingValue>> EditCalcValuesAsync(Guid resultId) => GetDensitySettingValuesAsync(resultId);

	/// <summary>
	/// Reads the C columns and uses the constructor without a step name; with no OrderBy, rows come
	/// in whatever order the database returns them. The array is returned as IList, so callers
	/// cannot add to it.
	/// </summary>
	public IList<DensitySettingValue> EditCalcResultValues(Guid resultId)
	{
		// Get the values from the calculations table of the row with this id
		List<DensitySettingValue> densitySettingValues = new();
		using (QCDataEntities entities = GetEntity())
		{
			foreach (Calculation calculation in entities.Calculations.Where(p => p.ResultsSourceId == resultId))
			{
				DensitySettingValue densitySettingValue = new DensitySettingValue(calculation.Step, calculation.CRed, calculation.CGreen,
					calculation.CBlue, calculation.CDensity);
				densitySettingValues.Add(densitySettingValue);
			}
		}
		return densitySettingValues.ToArray();
	}

	/// <summary>
	/// The comment is null when no source row exists, yet the Results rows are still queried by the
	/// same id, so values can come back without a comment. Rows are not ordered.
	/// </summary>
	public async Task<(IList<DensitySettingValue> values, string? comment)> EditInputValues(Guid resultId)
	{
		// Get the values from the results table of the row with this id
		List<DensitySettingValue> densitySettingValues = new();
		string? comment;
		using (QCDataEntities entities = GetEntity())
		{
			ResultsSource? resultsSource = await entities.ResultsSources.FirstOrDefaultAsync(p => p.Id == resultId);
			comment = resultsSource?.Comment;
			List<Result> results = await entities.Results.Where(p => p.ResultsSourceId == resultId).ToListAsync();
			foreach (Result result in results)
			{
				DensitySettingValue densitySettingValue = new DensitySettingValue(result.Step, result.RRed, result.RGreen,
					result.RBlue, result.RDensity);
				densitySettingValues.Add(densitySettingValue);
			}

			return (densitySettingValues, comment);
		}
	}

	public async Task<ResultData?> GetResultData(Guid resultId)
	{
		using (QCDataEntities entities = GetEntity())
		{
			// Equipment and its LabDetail are loaded eagerly in the same query so that
			// Equipment.Name and LabDetail.LabName can be read below.
			ResultsSource? resultsSource = await entities.ResultsSources.Include(p => p.Equipment).ThenInclude(p => p.LabDetail).FirstOrDefaultAsync(p => p.Id == resultId);
			if (resultsSource != null)
			{
				return new ResultData()
				{
					ProcessedDateTime = resultsSource.DateTime,
					SavedDateTime = resultsSource.DateEntered,
					Comment = resultsSource.Comment,
					EquipmentId = resultsSource.EquipmentId,
					EquipmentName = resultsSource.Equipment.Name,
					LabName = resultsSource.Equipment.LabDetail.LabName
				};
			}
			else
			{
				return null;
			}
		}
	}

	/// <summary>
	/// Returns false when no row has this id; otherwise returns the outcome of SaveEntityAsync
	/// after the removal.
	/// </summary>
	public async Task<bool> DeleteResult(Guid resultId)
	{
		using (QCDataEntities entities = GetEntity())
		{
			var result = await entities.ResultsSources.FirstOrDefaultAsync(p => p.Id == resultId);
			if (result == null)
			{
				return false;
			}
			entities.ResultsSources.Remove(result);
			return await SaveEntityAsync(entities, nameof(DeleteResult));
		}
	}

	/// <summary>
	/// Rows are not ordered by step; one LimitData is produced per limit row of the strip.
	/// </summary>
	public List<LimitData> GetLimits(Guid controlStripId)
	{
		// Retrieve the control strip setting for display
		List<LimitData> limitData = new();
		using (QCDataEntities entities = GetEntity())
		{
			// We will need the id of the control strip for this equipment Id
			ControlStripLimit[] controlStripLimits = entities.ControlStripLimits.Where(p => p.ControlStripId == controlStripId).ToArray();

			foreach (ControlStripLimit controlStripLimit in controlStripLimits)
			{
				LimitData limit = new(controlStripLimit.Step);

				// Control limit
				if (controlStripLimit.UControl != 0)
				{
					limit.UControl= (double?) controlStripLimit.UControl;
				}

				// Upper action limit
				if (controlStripLimit.UAction != 0)
				{
					limit.UAction = (double?) controlStripLimit.UAction;
				}

				// Lower control limit
				if (controlStripLimit.LControl != 0)
				{
					limit.LControl = (double?) controlStripLimit.LControl;
				}

				// Lower action limit
				if (controlStripLimit.LAction != 0)
				{
					limit.LAction = (double?) controlStripLimit.LAction;
				}
				
				limitData.Add(limit);
			}

			return limitData;
		}
	}

	public IList<DensitySettingValue> ControlResultsValues(Guid csId)
	{
		using (QCDataEntities entities = GetEntity())
		{
			// The query runs when the loop enumerates it, inside the open context.
			IOrderedQueryable<ControlStripResult> controlStripsQ = from c in entities.ControlStripResults
				where c.ControlStrip.Id == csId
				orderby c.DisplayOrder
				select c;

			List<DensitySettingValue> densitySettingValues = new();
			// Get the control strip definitions from the last control strip results
			foreach (ControlStripResult controlStripResult in controlStripsQ)
			{
				// Parameter is passed in the step-name position of the six-argument constructor.
				DensitySettingValue densitySettingValue = new DensitySettingValue(controlStripResult.Step,
					controlStripResult.Parameter, controlStripResult.Red, controlStripResult.Green,
					controlStripResult.Blue, controlStripResult.Density);
				densitySettingValues.Add(densitySettingValue);
			}
			return densitySettingValues;
		}
	}

	public async Task<EqStatus> GetStatusAsync(Guid equipmentId)
	{
		using (QCDataEntities entities = GetEntity())
		{
			// Counts all results of the equipment, and a second query fetches the newest one by
			// DateTime. With no results, count is 0 and status and date stay null.
			var count = await entities.ResultsSources.Where(p => p.EquipmentId == equipmentId).CountAsync();
			ResultsSource? last = await entities.ResultsSources.Where(p => p.EquipmentId == equipmentId).OrderByDescending(p => p.DateTime).FirstOrDefaultAsync();
			byte? statusByte = null;
			DateTime? date = null;
			if (last != null)
			{
				statusByte = last.Status;
				date = last.DateTime;
			}

			// The placeholder replaces the aim when the equipment is missing, has no aim source,
			// or its aim is empty or whitespace.
			var aim = (await entities.Equipments.Include(p => p.AimsSource).FirstOrDefaultAsync(p => p.Id == equipmentId))?.AimsSource?.Aim;
			if (string.IsNullOrWhiteSpace(aim))
			{
				aim = "(set aim)";
			}
			return new EqStatus() {count = count, lastDate = date, status = statusByte, aim = aim};
		}

	}

	public async Task<EquipmentDetails?> GetEquipmentDetailsAsync(Guid id)
	{
		using (QCDataEntities entities = GetEntity())
		{
			// The aim's ControlStrip and the LabDetail are loaded eagerly so the names below can
			// be read without further queries.
			var equipment =
				await entities.Equipments.Include(p => p.AimsSource).ThenInclude(p => p!.ControlStrip).Include(p => p.LabDetail).Where(p => p.Id == id).FirstOrDefaultAsync();
			if (equipment == null) return null;

			EquipmentDetails equipmentDetails;
			// Without an aim source the aim id is null and the strip name is empty; with one, the
			// strip name comes from the aim's strip while the id passed is still the equipment's
			// own ControlStripId.
			if (equipment.AimsSource == null)
			{
				equipmentDetails =
					new EquipmentDetails(equipment.Id, equipment.ControlStripId, null)
					{
						Type = equipment.NPR,
						Name = equipment.Name,
						LabName = equipment.LabDetail.LabName,
						ControlStripName = string.Empty
					};
			}
			else
			{
				equipmentDetails =
					new EquipmentDetails(equipment.Id, equipment.ControlStripId, equipment.AimsSourceId)
					{
						Type = equipment.NPR,
						Name = equipment.Name,
						LabName = equipment.LabDetail.LabName,
						Aim = equipment.AimsSource.Aim,
						ControlStripName = equipment.AimsSource.ControlStrip.Name
					};
			}
			

			return equipmentDetails;
		}

	}

	public async Task<string?> GetEquipmentNameAsync(Guid id)
	{
		using (QCDataEntities entities = GetEntity())
		{
			// Projects only the name; null when no equipment has this id.
			return await (from d in entities.Equipments
				where d.Id == id
				select d.Name).FirstOrDefaultAsync();
		}
	}

	public async Task<EquipmentDetails?> GetEquipmentDetailsFromResultAsync(Guid resultid)
	{
		using (QCDataEntities entities = GetEntity())
		{
			// Inner joins: a result whose equipment lacks a matching lab or control strip yields
			// no row.
			var details = from d in entities.ResultsSources
				join a in entities.Equipments on d.EquipmentId equals a.Id
				join c in entities.LabDetails on a.LabDetailId equals c.Id
				join cs in entities.ControlStrips on a.ControlStripId equals cs.Id
				where resultid == d.Id
				select new
				{
					a.Name,
					LabName = c.LabName,
					type = a.NPR,
					id = a.Id,
					cntrlId = a.ControlStripId,
					controlstripName = cs.Name
				};

			// FirstAsync throws InvalidOperationException when nothing matches, so this method
			// either returns details or throws, never null. The aim id is always passed as null
			// here.
			var equipmentDetailsInner = await details.FirstAsync();
			return new EquipmentDetails(equipmentDetailsInner.id, equipmentDetailsInner.cntrlId, null)
			{
				Type=equipmentDetailsInner.type, Name=equipmentDetailsInner.Name,
				LabName=equipmentDetailsInner.LabName, ControlStripName = equipmentDetailsInner.controlstripName
			};
		}
	}
	/// <summary>
	/// Names must be unique only within one lab; the same name in another lab is accepted.
	/// </summary>
	public async Task<(bool ok, string message)> AddNewEquipmentAsync(Guid labDetailsId, Guid controlstripId, string name, string type, string model, string process)
	{
		_logger.LogInformation("Adding new equipment: {name}", name);
		// Created outside a using block; the finally disposes it on every return path.
		QCDataEntities entities = GetEntity();
		try
		{
			if (entities.Equipments.Any(p => p.Name == name && p.LabDetailId == labDetailsId))
			{
				return (false, "This processor is already defined");
			}

			Equipment equipment = new Equipment();
			equipment.Name = name;
			equipment.NPR = type;
			equipment.Model = model;
			equipment.Process = process;
			equipment.LabDetailId= labDetailsId;
			equipment.ControlStripId = controlstripId;
			// The id is generated here before the insert.
			equipment.Id = Guid.NewGuid();
			entities.Equipments.Add(equipment);
			if (await SaveEntityAsync(entities, nameof(AddNewEquipmentAsync)))
			{
				return (true, string.Empty);
			}
			return (false, "Could not save, data error");
		}
		finally
		{
			if (entities != null) await entities.DisposeAsync();
		}
	}

	/// <summary>
	/// Takes the type from the control strip found by name instead of from a parameter; if several
	/// strips share the name, the first one returned is used.
	/// </summary>
	public async Task<(bool ok, string message)> AddNewEquipmentAsync(Guid labDetailsId, string controlstripName, string name, string model, string process)
	{
		_logger.LogInformation("Adding new equipment: {name}", name);
		QCDataEntities entities = GetEntity();
		try
		{
			var controlStrip = await entities.ControlStrips.Where(p => p.Name == controlstripName).FirstOrDefaultAsync();
			if (controlStrip == null)
			{
				_logger.LogWarning("Control strip not found: {ControlstripName}", controlstripName);
				return (false, "Control strip not found");
			}
			Guid controlstripId = controlStrip.Id;
			string type = controlStrip.NPR;
			// Same per-lab name rule as the other overload, checked only after the strip is found.
			if (entities.Equipments.Any(p => p.Name == name && p.LabDetailId == labDetailsId))
			{
				_logger.LogWarning("This processor is already defined: {name}", name);
				return (false, "This processor is already defined");
			}

			Equipment equipment = new Equipment();
			equipment.Name = name;
			equipment.NPR = type;
			equipment.Model = model;
			equipment.Process = process;
			equipment.LabDetailId= labDetailsId;
			equipment.ControlStripId = controlstripId;
			equipment.Id = Guid.NewGuid();
			entities.Equipments.Add(equipment);
			if (await SaveEntityAsync(entities, nameof(AddNewEquipmentAsync)))
			{
				_logger.LogInformation("New equipment added: {name}", name);
				return (true, string.Empty);
			}
			_logger.LogError("Could not save new equipment: {name}", name);
			return (false, "Could not save, data error");
		}
		finally
		{
			if (entities != null) await entities.DisposeAsync();
		}
	}

	/// <summary>
	/// Returns false when no equipment has this id; otherwise returns the outcome of
	/// SaveEntityAsync.
	/// </summary>
	public async Task<bool> DeleteEquipment(Guid equipId)
	{
		using (QCDataEntities entities = GetEntity())
		{
			var equipment = await entities.Equipments.FirstOrDefaultAsync(p => p.Id == equipId);
			if (equipment == null)
			{
				return false;
			}
			entities.Equipments.Remove(equipment);
			return await SaveEntityAsync(entities, nameof(DeleteEquipment));
		}
	}
	public async Task<(bool ok, string message)> RenameEquipment(Guid equipId, string name)
	{
		using (QCDataEntities entities = GetEntity())
		{
			var equipment = await entities.Equipments.FirstOrDefaultAsync(p => p.Id == equipId);
			if (equipment == null)
			{
				return (false, "Not found");
			}
			// The equipment itself takes part in this check, so renaming it to its current name is
			// refused as a clash.
			if (await entities.Equipments.AnyAsync(p => p.Name == name && p.LabDetailId == equipment.LabDetailId))
			{
				return (false, "There is equipment with that name");
			}

			equipment.Name = name;
			if (await SaveEntityAsync(entities, nameof(RenameEquipment)))
			{
				return (true, string.Empty);
			}
			return (false, "Data error");
		}
	}

	public async Task<bool> AssignEquipmentAimId(Guid equipmentId, Guid aimId)
	{
		// Assign the aim and its control strip to the equipment with this guid
		using (QCDataEntities entities = GetEntity())
		{
			// Looking up Guid.Empty normally finds no row, which leads to the clearing path below.
			AimsSource? aimSource = await entities.AimsSources.FirstOrDefaultAsync(p => p.Id == aimId);
			// Guid.Empty clears the equipment's aim; any other unknown id is refused.
			if (aimSource == null && aimId != Guid.Empty)
			{
				return false;
			}
			// An unknown equipment id returns false even when the aim is valid.
			Equipment? equip = await entities.Equipments.FirstOrDefaultAsync(p => p.Id == equipmentId);

			if (equip != null)
			{
				// With aimId of Guid.Empty, aimSource is null and AimsSourceId becomes null, which
				// clears the aim.
				equip.AimsSourceId = aimSource?.Id;
				// The equipment's control strip is replaced by the aim's own strip so that aim and
				// strip always belong together; a cleared aim keeps the strip.
				equip.ControlStripId = aimSource?.ControlStripId ?? equip.ControlStripId;
				return SaveEntity(entities, nameof(AssignEquipmentAimId));
			}

			return false;
		}
	}
}
