/*
 * Wraps one shared HttpClient, which carries an ApiKey header and a five-minute timeout, to
 * exchange QC data with the web API. Two GET calls read results and aims for a lab or site. The
 * Post methods send lab details, aims, reference data and results as JSON. Each Post method only
 * builds a route under ApiUrl and passes its payload to a PostAsync overload or to PostAsyncIds,
 * which posts, checks the status and reads back an int or a list of Guids. Non-success responses
 * become exceptions, and Dispose releases the client, so an instance is unusable afterwards.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Transfer;

namespace DataTransfer6;


public class DataExchange : IDisposable
{
    /// <summary>
    /// One client per instance, reused for every request, so the header and timeout set in the
    /// constructor apply to all calls.
    /// </summary>
    private readonly HttpClient client;

    /// <summary>
    /// Static and mutable: ControlStripsData also reads this value, so changing it redirects both
    /// classes. The environment variable PHOTOLABQC_API_URL, when set, points it at another server.
    /// </summary>
    internal static string ApiUrl = Environment.GetEnvironmentVariable("PHOTOLABQC_API_URL") ?? "https://qc.example/QCApi/api/";

    /// <summary>
    /// Route prefixes end in a slash because they are joined directly after ApiUrl and before the
    /// action name.
    /// </summary>
    private const string LabDetailsurl = "LabDetails/";
    private const string Aimsurl = "Aims/";
    private const string Resultsurl = "Results/";

    public DataExchange()
    {
        client = new HttpClient();
        client.DefaultRequestHeaders.Add("ApiKey", "YOUR_API_KEY");
        client.Timeout = TimeSpan.FromMinutes(5);
    }

    public async Task<ResultsDataTransfer> GetResultsData(Guid labId)
    {
        // The Guid is written in its default hyphenated form, giving ApiUrl +
        // Results/GetResultsData?labId=<guid>.
        var requestUri = $"{ApiUrl}{Resultsurl}GetResultsData?labId={labId}";
        using (var result = await client.GetAsync(requestUri))
        {
            if (result.IsSuccessStatusCode)
            {
                // Unlike ControlStripsData, a body of JSON null is returned here as null rather
                // than raising.
                return await result.Content.ReadFromJsonAsync<ResultsDataTransfer>();
            }
            throw new Exception("Not successful");
        }
    }
    public async Task<AimsDataTransfer> GetAimsData(Guid siteId)
    {
        // Aims data is fetched through the Results/ route, with the site id as the query
        // parameter.
        var requestUri = $"{ApiUrl}{Resultsurl}GetAimsData?siteId={siteId}";
        using (var result = await client.GetAsync(requestUri))
        {
            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadFromJsonAsync<AimsDataTransfer>();
            }
            throw new Exception("Not successful");
        }
    }

    public async Task<int> PostLabDetail(LabDetailTransfer labDetail)
    {
        // Routes built with nameof follow the method name, so renaming one of these methods
        // changes the URL it posts to.
        const string url = LabDetailsurl + nameof(PostLabDetail);
        return await PostAsync(labDetail, url);
    }

    public async Task<int> PostEquipments(List<EquipmentTransfer> equipmentTransfers)
    {
        const string url = LabDetailsurl + nameof(PostEquipments);
        return await PostAsync(equipmentTransfers, url);
    }

    public async Task<int> PostRefStripsSources(List<RefStripsSourceTransfer> refSources)
    {
        // Written out because the server action is singular while this method's name is plural.
        const string url = Aimsurl + "PostRefStripsSource";
        return await PostAsync(refSources, url);
    }

    public async Task<int> PostReferenceStrips(List<ReferenceStripTransfer> refStrips)
    {
        const string url = Aimsurl + nameof(PostReferenceStrips);
        return await PostAsync(refStrips, url);
    }

    public async Task<int> PostAimsSources(List<AimsSourceTransfer> aimsSources)
    {
        const string url = Aimsurl + nameof(PostAimsSources);
        return await PostAsync(aimsSources, url);
    }

    /// <summary>
    /// The argument is an IList, not a List, so this binds to the private PostAsync&lt;T&gt;(T)
    /// overload, whose inner message omits the route and status code.
    /// </summary>
    public async Task<int> PostAims(IList<AimTransfer> aims)
    {
        const string url = Aimsurl + nameof(PostAims);
        return await PostAsync(aims, url);
    }

    public async Task<int> PostRefOffsetsSources(List<RefOffsetsSourceTransfer> refOffsetsSources)
    {
        const string url = Aimsurl + "PostOffsetsSources";
        return await PostAsync(refOffsetsSources, url);
    }

    public async Task<int> PostRefOffsets(List<ReferenceOffsetTransfer> refOffsets)
    {
        const string url = Aimsurl + "PostReferenceOffsets";
        return await PostAsync(refOffsets, url);
    }

    public async Task<int> PostAdjustmentSources(List<AdjustmentSourceTransfer> adjustmentSources)
    {
        const string url = Aimsurl + nameof(PostAdjustmentSources);
        return await PostAsync(adjustmentSources, url);
    }

    public async Task<int> PostAdjustmentFactors(List<AdjustmentFactorTransfer> adjustmentFactors)
    {
        const string url = Aimsurl + nameof(PostAdjustmentFactors);
        return await PostAsync(adjustmentFactors, url);
    }

    /// <summary>
    /// Unlike the other posts, failures here are not wrapped: PostAsyncIds throws directly, and the
    /// exception is written to the console and rethrown with its stack intact.
    /// </summary>
    public async Task<IList<Guid>> PostResultsSources(IList<ResultsSourceTransfer> results)
    {
        try
        {
            const string url = Resultsurl + nameof(PostResultsSources);
            return await PostAsyncIds(results, url);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }

    public async Task<int> PostResults(IList<ResultTransfer> results)
    {
        const string url = Resultsurl + nameof(PostResults);
        return await PostAsync(results, url);
    }

    public async Task<int> PostCalculations(IList<CalculationTransfer> calculations)
    {
        const string url = Resultsurl + nameof(PostCalculations);
        return await PostAsync(calculations, url);
    }

    /// <summary>
    /// Overload resolution picks this over PostAsync&lt;T&gt;(T) whenever the argument is a
    /// List&lt;T&gt;, because List&lt;T&gt; is the more specific parameter; PostEquipments, for
    /// example, binds here with T = EquipmentTransfer. The status exception thrown inside the try
    /// is caught below too, so callers always get "Server error" with the detail as the inner
    /// exception.
    /// </summary>
    public async Task<int> PostAsync<T>(List<T> item, string urlLocal)
    {
        var requestUri = ApiUrl + urlLocal;
        try
        {
            using (var result = await client.PostAsJsonAsync(requestUri, item))
            {
                if (result.IsSuccessStatusCode)
                {
                    // The reply body must be a bare JSON number; anything else fails
                    // deserialization and is wrapped as a server error.
                    return await result.Content.ReadFromJsonAsync<int>();
                }
                throw new Exception($"Not successful {urlLocal} status returned {result.StatusCode}");
            }
        }
        catch (Exception exception)
        {
            throw new Exception("Server error", exception);
        }
    }

    private async Task<IList<Guid>> PostAsyncIds<T>(IList<T> item, string urlLocal)
    {
        var requestUri = ApiUrl + urlLocal;
        using (var result = await client.PostAsJsonAsync(requestUri, item))
        {
            if (result.IsSuccessStatusCode)
            {
                // Expects a JSON array of Guids; there is no try block, so HTTP and parsing errors
                // reach the caller unwrapped.
                return await result.Content.ReadFromJsonAsync<IList<Guid>>();
            }
            throw new Exception($"Not successful {result.StatusCode}");
        }
    }

    /// <summary>
    /// Serves single objects such as LabDetailTransfer and IList arguments, which cannot match the
    /// List&lt;T&gt; overload.
    /// </summary>
    private async Task<int> PostAsync<T>(T item, string urlLocal)
    {
        var requestUri = ApiUrl + urlLocal;
        try
        {
            using (var result = await client.PostAsJsonAsync(requestUri, item))
            {
                if (result.IsSuccessStatusCode)
                {
                    return await result.Content.ReadFromJsonAsync<int>();
                }
                throw new Exception("Not successful");
            }
        }
        catch (Exception exception)
        {
            throw new Exception("Server error", exception);
        }
    }

    public void Dispose()
    {
        // Null-conditional dispose of the client created in the constructor.
        client?.Dispose();
    }
}
