/*
 * Posts a license check to the License6/License6BCheck action and returns the server's
 * License6Result. License6Check routes its License6bTransfer through the matching PostAsync
 * overload. The two overloads differ only in payload type: each builds a short-lived HttpClient
 * with the ApiKey header, posts the item as JSON and reads the result.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Transfer;

namespace DataTransfer6;

/// <summary>
/// Creates a new HttpClient for each check and does not reuse DataExchange.ApiUrl, so the base
/// address must be kept in step by hand; PHOTOLABQC_API_URL, when set, points both at another server.
/// </summary>
public class LicenseRegister
{
    /// <summary>
    /// Read when each instance is constructed, so a changed environment variable affects only
    /// instances created afterwards.
    /// </summary>
    private string ApiUrl = Environment.GetEnvironmentVariable("PHOTOLABQC_API_URL") ?? "https://qc.example/QCApi/api/";

    public async Task<License6Result> License6Check(License6bTransfer licenseTransfer)
    {
        var url = "License6/License6BCheck";
        return await PostAsync(licenseTransfer, url);
    }
    private async Task<License6Result> PostAsync(License6bTransfer item, string urlLocal)
    {
        const string apikey = "YOUR_API_KEY";
        var requestUri = ApiUrl + urlLocal;
        try
        {
            // Disposed at the end of each call, so nothing carries over between checks, and
            // HttpClient's default timeout applies.
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("ApiKey", apikey);
                var response = await httpClient.PostAsJsonAsync(requestUri, item);
                if (!response.IsSuccessStatusCode)
                {
                    // The server's status text is appended when the response carries one.
                    throw new Exception("Not successful: " + response.ReasonPhrase);
                }
                // A body of JSON null yields a null result, which is returned without a check.
                var result = await response.Content.ReadFromJsonAsync<License6Result>();
                return result;
            }
        }
        catch (Exception exception)
        {
            // This also catches the exception thrown above, so a bad status reaches callers as the
            // inner exception of "Server error".
            throw new Exception("Server error", exception);
        }
    }


    private async Task<License6Result> PostAsync(License6aTransfer item, string urlLocal)
    {
        const string apikey = "YOUR_API_KEY";
        var requestUri = ApiUrl + urlLocal;
        try
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("ApiKey", apikey);
                var response = await httpClient.PostAsJsonAsync(requestUri, item);
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Not successful: " + response.ReasonPhrase);
                }
                var result = await response.Content.ReadFromJsonAsync<License6Result>();
                return result;
            }
        }
        catch (Exception exception)
        {
            throw new Exception("Server error", exception);
        }
    }

}
