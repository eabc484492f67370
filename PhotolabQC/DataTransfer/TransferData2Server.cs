/*
 * Pushes locally stored QC data for one site to a server and reports progress as text through
 * TransferStatusEvent. SendData builds one ExportData for local reads and one DataExchange for
 * server calls, and passes both through every step. Aims go first: the local aims source ids are
 * compared with the server's, and the missing ones are sent through an eight-step chain of
 * reference data. The resulting aims ids then gate the results pass. That pass walks every lab,
 * sends lab details and missing equipment when needed, posts only result sources whose aims source
 * is in that list, and stamps local sent dates once the server returns accepted ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DataTransfer6;
using NET6Data;
using Transfer;

namespace PhotoLabQc.DataTransfer;

using SendData = System.Threading.Tasks.Task<bool>;

public sealed class TransferData2Server
{

    public event TransferStatus? TransferStatusEvent;
   
    public async Task SendData(bool allData, Guid siteId)
    {
        OnTransferStatusEvent("Preparing...");

        var exportData = new ExportData();
        // Disposed when SendData finishes, after both passes complete or one of them throws.
        using var dataExchange = new DataExchange();
        // Aims run first because the ids they return decide which result sources the results pass
        // may send.
        var missingAimsIds = await SendAims(exportData,  dataExchange,allData,siteId);
        await SendResults(exportData,dataExchange,allData, missingAimsIds);
    }

    /// <summary>
    /// Returns false only when no local lab detail exists for labId; once a record is found, the
    /// result is true whatever PostLabDetail reported.
    /// </summary>
    private async SendData SendLabDetails(ExportData exportData, DataExchange dataExchange, Guid labId)
    {
        var labTransfer = await exportData.GetLabDetail(labId);
        if (labTransfer == null)
        {
            OnTransferStatusEvent("No items to send");
            return false;
        }

        OnTransferStatusEvent("Sending " + labTransfer.LabName);
        var success = await dataExchange.PostLabDetail(labTransfer);

        OnTransferStatusEvent($"Updated {success} labs");
        return true;
    }

    /// <summary>
    /// Always returns true; a zero count from PostEquipments only changes the status text.
    /// </summary>
    private async SendData SendEquipment(ExportData exportData, DataExchange dataExchange,
        List<EquipmentTransfer> equipmentsTransfer)
    {
        OnTransferStatusEvent("Sending equipment data...");
       
        var equipsUpdated = await dataExchange.PostEquipments(equipmentsTransfer);

        if (equipsUpdated == 0)
        {
            OnTransferStatusEvent("No items to send");
        }
        else OnTransferStatusEvent($"Updated {equipsUpdated} equipments");
        
       
        
        return true;
    }

    /// <summary>
    /// Returns the ids covered by the eight steps, or null after announcing the failure when any
    /// step reported a negative count.
    /// </summary>
    private async Task<IList<Guid>?> SendAims(ExportData exportData, DataExchange dataExchange, List<Guid> missingAimsIds)
    {
     
        var success = await SendAimsSteps(exportData, dataExchange, missingAimsIds);
        
        if (success == null)
        {
           OnTransferStatusEvent("Aims: Failure sending all data");
        }
        
        return success;
    }

    /// <summary>
    /// The steps run in this fixed order and stop at the first negative count. Steps 1 to 7 send
    /// full reference sets, and only the aims sources and aims are limited to missingAimsIds.
    /// </summary>
    private async Task<IList<Guid>?> SendAimsSteps(ExportData exportData, DataExchange dataExchange, List<Guid> missingAimsIds)
    {
        
        OnTransferStatusEvent($"Sending {missingAimsIds.Count} Aims: Step 1/8..");
        //refstripsources
        var refStripsSourceTransfers = await exportData.GetRefStripsSourceTransfers();
       
       
        var success = await dataExchange.PostRefStripsSources(refStripsSourceTransfers);
        
        // The next step's label is raised before this step's count is checked, so a failure at
        // step 1 still leaves "Step 2/8" as the last status.
        OnTransferStatusEvent($"Aims: Step 2/8..");
        // Zero counts pass; only a negative count aborts, and no earlier post is reversed here.
        if (success < 0)
        {
            return null;
        }
        //referencestrips
        var referenceStripTransfers = await exportData.GetReferenceStripTransfers();
        success = await dataExchange.PostReferenceStrips(referenceStripTransfers);
        OnTransferStatusEvent($"Aims: Step 3/8..");
        if (success < 0)
        {
            return null;
        }
        //refoffsetsources
        var refOffsetsSourceTransfers = await exportData.GetRefOffsetsSourceTransfers();
        success = await dataExchange.PostRefOffsetsSources(refOffsetsSourceTransfers);
        OnTransferStatusEvent($"Aims: Step 4/8..");
        if (success < 0)
        {
            return null;
        }
        //referenceoffsets
        var referenceOffsetTransfers = await exportData.GetReferenceOffsetTransfers();
        success =
            await dataExchange.PostRefOffsets(referenceOffsetTransfers);
        OnTransferStatusEvent($"Aims: Step 5/8..");
        if (success < 0)
        {
            return null;
        }
        //adjustmentsources
        var adjustmentSourceTransfers = await exportData.GetAdjustmentSourceTransfers();
        success =
            await dataExchange.PostAdjustmentSources(adjustmentSourceTransfers);
        OnTransferStatusEvent($"Aims: Step 6/8..");
        if (success < 0)
        {
            return null;
        }
        //adjustmentfactors
        var adjustmentFactorTransfers = await exportData.GetAdjustmentFactorTransfers();
        success = await dataExchange.PostAdjustmentFactors(adjustmentFactorTransfers);
        OnTransferStatusEvent($"Aims: Step 7/8..");
        if (success < 0)
        {
            return null;
        }
        //aimssources
        var aimsSourceTransfers = await exportData.GetAimsSourceTransfers(missingAimsIds);
        success = await dataExchange.PostAimsSources(aimsSourceTransfers);
        OnTransferStatusEvent($"Aims: Step 8/8..");
        if (success < 0)
        {
            return null;
        }
        var aimTransfers = await exportData.GetAimsTransfers(missingAimsIds);
        success =
            await dataExchange.PostAims(aimTransfers);
        // The ids are stamped as sent only when PostAims did not report a negative count.
        if (success < 0)
        {
            return null;
        }
        await exportData.SetAimsDateSent(missingAimsIds, DateTime.Now);
        OnTransferStatusEvent($"{success} Aims: Complete");
        // The caller appends this same list to the ids already online.
        return missingAimsIds;
    }

    /// <summary>
    /// Posts result sources, then the results and calculations for the ids the server returned,
    /// then stamps those ids as sent. Returns false, with nothing stamped, when PostResultsSources
    /// returns null or no ids exist; otherwise it returns true.
    /// </summary>
    private async SendData SendResults(ExportData exportData,
        DataExchange dataExchange, IList<ResultsSourceTransfer> resultsSources)
    {

        if (resultsSources.Any())
        {
            var resultSourceIds = resultsSources.Select(p => p.Id).ToList();
            OnTransferStatusEvent($" {resultSourceIds.Count} Results: step 1/4");

            if (!resultSourceIds.Any())
            {
                OnTransferStatusEvent(" No control strip data ");
                return false;
            }
            var successList = await dataExchange.PostResultsSources(resultsSources);
            
            if (successList == null)
                return false;
            OnTransferStatusEvent($" {successList.Count} Results: step 2/4 ");
            IList<ResultTransfer> resultsTransfers = new List<ResultTransfer>();
            // An empty accepted list skips the results fetch, so nothing is posted in step 2.
            if (successList.Any())
                resultsTransfers = await exportData.GetResultsTransfer(successList);

            if (resultsTransfers.Any())
                await dataExchange.PostResults(resultsTransfers);
                

            OnTransferStatusEvent("  Results: step 3/4");
            var calculationTransfers = await exportData.GetCalculationsTransfer(successList);
            if(calculationTransfers.Any())
                await dataExchange.PostCalculations(calculationTransfers);
            OnTransferStatusEvent("  Results: step 4/4");
            // The outcomes of PostResults and PostCalculations are not checked, so every id in
            // successList is stamped here either way.
            await exportData.SetResultsDateSent( successList, DateTime.Now);
        }
        else
        {
            OnTransferStatusEvent(" No new data ");
        }

        return true;
    }

    /// <summary>
    /// Runs SendResult for each lab from GetLabDetailsIdSiteIds. Each lab has its own try, so an
    /// exception shows a message box and the next lab still runs. Always returns true.
    /// </summary>
    private async SendData SendResults(ExportData exportData,
        DataExchange dataExchange, bool allData, IList<Guid> aimsourceIds)
    {
        var labsSiteIds = await exportData.GetLabDetailsIdSiteIds(null);

       
        foreach (var labId in labsSiteIds)
        {
            try
            {
                await SendResult(exportData, dataExchange, allData, labId,aimsourceIds);
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
            
        }

        OnTransferStatusEvent("Complete ");

        return true;
    }
    
    /// <summary>
    /// Returns the aims source ids already online plus any sent now. When the server returns no
    /// aims data the list stays empty, so no result source passes the aims filter in SendResult.
    /// </summary>
    private async Task<IList<Guid>?> SendAims(ExportData exportData,
        DataExchange dataExchange, bool allData, Guid siteId)
    {
        List<Guid> updatedAims = new List<Guid>();
        
        //local
        AimsDataTransfer localdataTransfer = await exportData.GetAimsTransfer(siteId);
        NewResults localnewresults=await exportData.GetNewAims(siteId);

        //online
        var onlinedataTransfer = await dataExchange.GetAimsData(siteId);
        if (onlinedataTransfer != null )
        {
            // This is the online list object itself, not a copy, so the AddRange below grows it.
            updatedAims = onlinedataTransfer.AimsSourceIds;
            // Missing ids are the local ids absent online, plus each new local aim id not already
            // listed. Example: local {A,B,C}, online {A} and new {C,D} give [B,C,D].
            var missingaimsIds = localdataTransfer.AimsSourceIds.Select(aimsSourceId =>
                new
                {
                    aimsSourceId,
                    aimonline = onlinedataTransfer.AimsSourceIds.Any(p => p == aimsSourceId)
                }).Where(a => a.aimonline == false).Select(a => a.aimsSourceId).ToList();

            if (localnewresults.AimIds.Any())
                foreach (var newid in localnewresults.AimIds)
                {
                    if(!missingaimsIds.Contains(newid))
                        missingaimsIds.Add(newid);
                }
                
            if (missingaimsIds.Any())
            {
                OnTransferStatusEvent("Updating  aims");
                var success = await SendAims(exportData, dataExchange, missingaimsIds);
                // A null result means a step failed, so none of the attempted ids are added.
                if (success != null)
                    updatedAims.AddRange(success);
            }
        }
        
        return updatedAims;
    }

    /// <summary>
    /// Syncs one lab, using labId.Key as the lab id for both local and online lookups. Returns
    /// false only when the server gives no results data, either before or after lab details are
    /// re-sent.
    /// </summary>
    private async SendData SendResult(ExportData exportData,
        DataExchange dataExchange, bool allData, KeyValuePair<Guid, Guid> labId,IList<Guid> aimsourceIds)
    {
        //local
        ResultsDataTransfer localdataTransfer = await exportData.GetResultsTransfer(labId.Key);
      
        OnTransferStatusEvent("Looking for " + localdataTransfer.LabName + " updates");
      
        var localnewresults=await exportData.GetNewResults(labId);
        // The local source ids are replaced by the new-result ids, so the comparison below looks
        // only at new results.
        localdataTransfer.ResultsSourceIds = localnewresults.ResultIds;
        //online
        var onlinedataTransfer = await dataExchange.GetResultsData(labId.Key);

        if (onlinedataTransfer == null)
        {
            return false;
        }

        var labOnline = onlinedataTransfer.LabId.HasValue;
        var labSent = localdataTransfer.DateSent.HasValue;
       
        // A lab that is missing online, or was never stamped as sent locally, has its details sent
        // first. Its online data is then fetched again so the comparisons below see the updated
        // lab.
        if (!labOnline || !labSent)
        {
            OnTransferStatusEvent("Updating " + localdataTransfer.LabName);
            var success=await SendLabDetails(exportData, dataExchange, labId.Key);
            if(!success)
                System.Windows.MessageBox.Show(localdataTransfer.LabName + " could not be added");
            else
                await exportData.UpdateLabDetailsDateSent(DateTime.Now);
            
            onlinedataTransfer = await dataExchange.GetResultsData(labId.Key);

            if (onlinedataTransfer == null)
            {
                return false;
            }
        }

        List<Guid> missingequipmentids;
        List<Guid> missingResultsIds;

        try
        {
          
            missingequipmentids = localdataTransfer.EquipmentIds.Select(equipmentId =>
                new
                {
                    equipmentId,
                    eqonline = onlinedataTransfer.EquipmentIds.Any(p => p == equipmentId)
                }).Where(a => a.eqonline == false).Select(a => a.equipmentId).ToList();


            missingResultsIds = localdataTransfer.ResultsSourceIds.Select(resultSourceId =>
                new
                {
                    resultSourceId,
                    resonline = onlinedataTransfer.ResultsSourceIds.Any(p => p == resultSourceId)
                }).Where(a => a.resonline == false).Select(a => a.resultSourceId).ToList();
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            // Rethrown after logging, so the per-lab catch in the caller shows the message and
            // moves on to the next lab.
            throw;
        }
        
           
//only send missing ones
        if (localnewresults.ResultIds.Any())
        {
            // Adds back new ids the server already holds, so every new result id is sent. Example:
            // new {R1,R2} with online {R2} gives [R1] above, then [R1,R2] here.
            foreach (var newid in localnewresults.ResultIds)
            {
                if(!missingResultsIds.Contains(newid))
                    missingResultsIds.Add(newid);
            }
        }
           
          
        
        
        
        // Equipment is sent before results, and its outcome does not stop the results step.
        if (missingequipmentids.Any())
        {
            var equipmentTransfers = await exportData.GetEquipmentsTransfers(missingequipmentids);
            OnTransferStatusEvent("Updating " + localdataTransfer.LabName + " equipment");
            await SendEquipment(exportData, dataExchange, equipmentTransfers);
        }
//send new results
        if (missingResultsIds.Any())
        {
            IList<ResultsSourceTransfer> resultsList = new List<ResultsSourceTransfer>();
            var missingResultsList = await exportData.GetResultsSourceTransfer(missingResultsIds);
            OnTransferStatusEvent("Updating " + localdataTransfer.LabName + " results");
            foreach (var resultsSourceTransfer in missingResultsList)
            {
                // Result sources whose aims source is not in aimsourceIds stay unsent and
                // unstamped in this pass.
                if (aimsourceIds.Contains(resultsSourceTransfer.AimsSourceId))
                    resultsList.Add(resultsSourceTransfer);
            }

            if (resultsList.Any())
            {
                var success = await SendResults(exportData, dataExchange, resultsList);
                if (success)
                    OnTransferStatusEvent("Updated " + localdataTransfer.LabName + " results");
            }
        }

      
        // Returns true even when no result source passed the filter or SendResults returned false.
        return true;
    }

    /// <summary>
    /// Every call in this class passes only a message, so Success is always true in raised events;
    /// handlers run synchronously on the calling thread.
    /// </summary>
    private void OnTransferStatusEvent(string message, bool success = true)
    {
        TransferStatusEvent?.Invoke(this, new()
        {
            Message = message, Success = success
        });
    }
}
