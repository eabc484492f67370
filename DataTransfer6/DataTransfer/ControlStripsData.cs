/*
 * Reads control-strip reference tables from the controlstrips/ routes of the same API as
 * DataExchange, using its static ApiUrl so that both follow one base address. Each public method
 * names one GET action and one element type. The private generic reader deserializes the JSON
 * array into a List of that type and turns a failed status or a null body into an exception. The
 * client carries the ApiKey header but keeps HttpClient's default timeout.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using DataTransfer6;
using Transfer;

namespace DataTransfer;

public class ControlStripsData : IDisposable
{
    /// <summary>
    /// Created once per instance, shared by all reads and released by Dispose.
    /// </summary>
    private readonly HttpClient client;

    public ControlStripsData()
    {
        client = new HttpClient();
        client.DefaultRequestHeaders.Add("ApiKey", "YOUR_API_KEY");
    }


    public async Task<List<ControlStripTransfer>> GetControlStripsData()
    {
        return await GetControlStripsData<ControlStripTransfer>("GetControlStrips");
    }
    public async Task<List<ControlStripVariantTransfer>> GetControlStripsVariantsData()
    {
        return await GetControlStripsData<ControlStripVariantTransfer>("GetControlStripVariants");
    }
    public async Task<List<ControlStripStepTransfer>> GetControlStripsStepData()
    {
        return await GetControlStripsData<ControlStripStepTransfer>("GetControlStripSteps");
    }
    public async Task<List<ControlStripInputTransfer>> GetControlStripsInputData()
    {
        return await GetControlStripsData<ControlStripInputTransfer>("GetControlStripInputs");
    }
    public async Task<List<ControlStripResultTransfer>> GetControlStripsResultData()
    {
        return await GetControlStripsData<ControlStripResultTransfer>("GetControlStripResults");
    }
    public async Task<List<ControlStripLimitTransfer>> GetControlStripsLimitData()
    {
        return await GetControlStripsData<ControlStripLimitTransfer>("GetControlStripLimits");
    }

    private async Task<List<T>> GetControlStripsData<T>(string endpoint)
    {
        // The endpoint argument is appended unescaped to the controlstrips/ route, so it must already
        // be a valid path segment.
        var requestUri = DataExchange.ApiUrl + "controlstrips/" + endpoint;
        using (var result = await client.GetAsync(requestUri))
        {
            if (result.IsSuccessStatusCode)
            {
                var controlStrips = await result.Content.ReadFromJsonAsync<List<T>>();
                // A body of JSON null passes the status check but is rejected here, so callers
                // never receive null; an empty array returns an empty list.
                if (controlStrips is not null)
                {
                    return controlStrips;
                }
            }
            // Reached both for a non-success status and for a null body, and the message does not
            // tell them apart.
            throw new Exception("Not successful");
        }
    }


    private async Task<List<T>> GetControlStripsData<T>(string endpoint, List<Guid> ids)
    {
        var requestUri = DataExchange.ApiUrl + "controlstrips/" + endpoint;
        using (var result = await client.GetAsync(requestUri))
        {
            if (result.IsSuccessStatusCode)
            {
                var controlStrips = await result.Content.ReadFromJsonAsync<List<T>>();
                if (controlStrips is not null)
                {
                    return controlStrips;
                }
            }
            throw new Exception("Not successful");
        }
    }

    public void Dispose()
    {
        if (client is not null) client.Dispose();
    }


}
