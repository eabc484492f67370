/*
 * Declares the data-access contract for sites, labs, control strips, aims, reference strips,
 * adjustments, correction factors, equipment, results and backups, with most members asynchronous.
 * Records are addressed by Guid and come back as types from DataValues.Records and
 * DataValues.Observables. Density lists travel as DensitySettingValue or DensityReading lists, the
 * same types CalcResults works on. Several lookups come in sync and async pairs or as overloads
 * keyed by different arguments, and tuple returns pair a flag or id with further data.
 */
using DataValues.Observables;
using DataValues.Records;

namespace DataValues.Interfaces;

public interface IData
{
    Task<Guid?> AddOrUpdateSiteDetailAsync(Guid siteId, string name, string key);
    /// <summary>
    /// Returns a Success flag together with a site id, and takes both the new and the previous
    /// name.
    /// </summary>
    Task<(bool Success, Guid siteId)> AddRegistration(string name, string previousName, string key);
    Task<Guid?> GetSiteId(string userName);
    /// <summary>
    /// Returns bool?, so it has three outcomes to report, unlike RestoreBackup's plain bool.
    /// </summary>
    bool? CopyBackup(string backupFile);
    bool RestoreBackup(string backupFile);
    /// <summary>
    /// Returns a nullable lab id together with an equipment count in one tuple.
    /// </summary>
    Task<(Guid? labId, int equipmentCount)> GetLabCountAsync();
    Task<IList<LabData>> GetLabsAsync(int maxLabs);
    Task<Dictionary<Guid, string>> GetLabsDictAsync(int maxLabs);
    Task<KeyValuePair<Guid, string>> GetLabKeyValueAsync(Guid labId);
    Task<LabData> GetLabAsync(Guid id);
    List<LabData> GetLabsNoDateSent();
    Task<List<string>> GetLabNamesAsync();
    Task<string> GetLabNameAsync(Guid id);
    Task<bool> AddUpdateSiteDetails(Guid siteId, string key, string name);
    Task<Guid?> AddUpdateLabdetailsAsync(Guid id, Guid siteId, string labId, string labName, string contactName, string email, string labAddress);
    Task<bool> UpdateLabGroupsAsync(Dictionary<Guid, Guid?> checkedItemsDictionary);
    Task<bool> DeleteLabAsync(Guid id);
    /// <summary>
    /// Returns an aim id, a name and a date together for one result id.
    /// </summary>
    Task<(Guid aimId, string name, DateTime date)> ControlStripIdFromResultAsync(Guid resultId);
    Guid AimIdFromResult(Guid resultId);
    Task<Guid?> AimAdjustFromResultAsync(Guid resultId);
    Task<string> AdjustNameFromAimAsync(Guid aimId);
    /// <summary>
    /// The outer tuple is nullable, and so is each of its string elements.
    /// </summary>
    Task<(string? name, string? npr)?> ControlStripNameAsync(Guid csId);
    Task<IList<string>> GetLabsUsingAim(Guid aimId);
    Task<List<AimVariant>> GetAimsUsed(Guid controlStripId);
    Task<List<CodeVariant>> GetCodesUsed(Guid controlStripId);
    IList<(string name, string npr)> ControlStripName();
    /// <summary>
    /// Overloads keyed by an int index or by a Guid return the same Guid-to-string shape.
    /// </summary>
    Task<Dictionary<Guid, string>> GetVariantsAsync(int csIndex);
    Task<Dictionary<Guid, string>> GetVariantsAsync(Guid csId);
    Task<Dictionary<Guid, string>> GetAdjustsAsync(Guid csId);
    Task<bool> SaveFactors(Guid id, Guid controlStripId, string name, Guid? variantId, IList<DensitySettingValue> inputValues);
    Task<bool> SaveAdjusts(Guid id, Guid controlStripId, string name, string description, IList<DensitySettingValue> inputValues);
    Task<Dictionary<Guid, string>> GetOffsetsAsync(Guid variantId);
    Task<List<string>> GetAdjustOffsetAimsAsync(Guid id);
    Task<List<string>> GetCorrFactorsAimsAsync(Guid id);
    Task<List<string>> GetReferenceAimsAsync(Guid id);
    Task<bool> DeleteAdjust(Guid id);
    Task<bool> DeleteFactors(Guid id);
    /// <summary>
    /// Takes an optional existing strip id and returns a nullable id.
    /// </summary>
    Task<Guid?> SaveReferenceStrip(Guid controlStripId, Guid? refStripId, string code, IList<DensityReading> referenceStripReading);
    Task<bool> DeleteReferenceStrip(Guid refStripId);
    Task<Dictionary<Guid, string>> GetReferencesAsync(Guid csId);
    Dictionary<Guid, string> GetControlStrips();
    Task<int> SetupDbData(string dataFile);
    Task<List<AimData>> GetAimsAsync(string npr);
    Dictionary<Guid, AimItem> GetAllAims();
    Dictionary<Guid, AimItem> GetAims(Guid csid);
    IList<string> GetAimsUsers(Guid aimId);
    Task<List<AimData>> GetSimilarAimsAsync(Guid aimId);
    Task<List<AimData>> GetCsAimsAsync(Guid csId);
    Task<AimDetails> GetAimAsync(Guid aimId);
    DensityReading[] GetAimResult(Guid aimsId);
    Task<DensityReading[]> GetReferenceStripResultAsync(Guid refsourceId);
    Task<IList<DensitySettingValue>> GetReferenceStripAsync(Guid refstripId);
    Task<DensityReading[]> GetReferenceOffsetResultAsync(Guid offsetsourceId);
    Task<List<ControlResult>> ControlCalcsAsync(Guid csId);
    Task<IList<DensitySettingValue>> ControlValuesAsync(Guid csId);
    /// <summary>
    /// The only member with an out parameter: the comment is the return value and its DateTime?
    /// comes back through dateTime.
    /// </summary>
    string GetComment(Guid resultId, out DateTime? dateTime);
    bool SetComment(Guid resultId, string comment);
    Task<IList<DensitySettingValue>> EditCalcValuesAsync(Guid resultId);
    IList<DensitySettingValue> EditCalcResultValues(Guid resultId);
    /// <summary>
    /// Returns the values with a nullable comment in one tuple.
    /// </summary>
    Task<(IList<DensitySettingValue> values, string? comment)> EditInputValues(Guid resultId);
    Task<ResultData?> GetResultData(Guid resultId);
    Task<bool> DeleteResult(Guid resultId);
    List<LimitData> GetLimits(Guid controlStripId);
    IList<DensitySettingValue> ControlResultsValues(Guid csId);
    Task<EqStatus> GetStatusAsync(Guid equipmentId);
    Task<EquipmentDetails> GetEquipmentDetailsAsync(Guid id);
    Task<string> GetEquipmentNameAsync(Guid id);
    Task<EquipmentDetails> GetEquipmentDetailsFromResultAsync(Guid resultid);
    /// <summary>
    /// Two overloads: this one takes the control strip by Guid and also a type; the other takes it
    /// by name and has no type. Both return ok with a message.
    /// </summary>
    Task<(bool ok, string message)> AddNewEquipmentAsync(Guid labDetailsId, Guid controlstripId, string name, string type, string model, string process);
    Task<(bool ok, string message)> AddNewEquipmentAsync(Guid labDetailsId, string controlstripName, string name, string model, string process);
    Task<bool> DeleteEquipment(Guid equipId);
    Task<(bool ok, string message)> RenameEquipment(Guid equipId, string name);
    Task<bool> AssignEquipmentAimId(Guid equipmentId, Guid aimId);
    Task<IList<EquipmentDetails>> EquipmentListAsync(Guid labId);
    Task<DateTime?> GetLastDateAsync(Guid eqId);
    bool UpdateDateSentResultsSource(Guid id, DateTime dateSent);
    /// <summary>
    /// Takes the result, input and calculation value lists as separate List arguments and reports
    /// the outcome as bool.
    /// </summary>
    bool AddResult(DateTime date, Guid equipmentId, Guid aimssource,
        List<DensitySettingValue> resultValues,
        List<DensitySettingValue> inputValues, List<DensitySettingValue> calculationValues);
    Task<Dictionary<Guid, string>> AdjustmentNamesAsync(Guid csId);
    Task<IList<DensitySettingValue>> AdjustmentValues(Guid adjustId);
    Task<Dictionary<Guid, string>> VariantsAsync(Guid csId);
    Task<Dictionary<Guid, string>> CorrectionFactorsNamesAsync(Guid csId);
    Task<IList<DensitySettingValue>> CorrectionFactorsValues(Guid factorId);
    Task<IList<DensitySettingValue>> CorrectionFactorsVariantValues(Guid variantId);
    /// <summary>
    /// Sync and async forms of the same control-strip list.
    /// </summary>
    IList<ControlStripItem> ControlStrips();
    Task<IList<ControlStripItem>> ControlStripsAsync();
    Task<Dictionary<Guid, string>> ControlStripDict();
    bool UpdateDateSentAimsSource(Guid id, DateTime dateSent);
    Task<Guid?> SaveAdjust(Guid controlStripId, Guid? adjustId, IList<DensityReading> referenceAdjustReading, string name, string description);
    /// <summary>
    /// The refstrip, variant, reference offset and adjust ids are nullable; the aim, reference
    /// strip and reference offset readings are passed as separate lists.
    /// </summary>
    Task<bool> SaveAim(Guid siteId, string aimName, string code, string comment, Guid controlStripId,
        Guid? refstripId, Guid? variantId, Guid? refOffsetId, Guid? adjustId,
        IList<DensityReading> aimDensityReading, IList<DensityReading> referenceStripReading,
        IList<DensityReading> referenceOffsetsReading);
    IList<Guid> GetAimsSourceNoDateSent();
    /// <summary>
    /// resultSourceIdCurrent is nullable, and the result date and the entry date are separate
    /// parameters.
    /// </summary>
    bool SaveHistoryResult(Guid? resultSourceIdCurrent, Guid aimsourceId, Guid equipmentId,
        DateTime datetime, DateTime dateEntered, string comment,
        List<DensityReading> values, List<DensityReading> calculations, List<DensityReading> results);
    Task<IList<OldData>> FindOldResults(DateTime dateTime);
    Task<IList<OldAimData>> FindOldAims();
    Task<bool> DeleteAimAsync(Guid dataId);
    /// <summary>
    /// Batch deletes return a list of Guids rather than a bool.
    /// </summary>
    Task<IList<Guid>> DeleteAimsAsync(IList<Guid> dataIds);
    Task<IList<Guid>> DeleteResultsAsync(IList<Guid> dataIds);
    Task<EquipmentChartInfo> GetEquipmentChartInfo(Guid equipmentId);
    /// <summary>
    /// Returns result sources keyed by int, the same shape that IChartData.GetProcessResults takes.
    /// </summary>
    Task<Dictionary<int, ResultsSourceData>> GetResultsSourcesDictAsync(Guid equipmentId);
}
