using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace RENBERA.PDFSignerPlus.Classes.Tools
{
    /// <summary>
    /// Dotaz na počet zbývajících časových razítek u PostSignum (přihlášení jménem a heslem k TSA).
    /// Adresa služby je v nastavení aplikace (RuntimeHostConfigurationOption "UrlForPostSignumTSPUsageCount").
    /// </summary>
    public class PostSignumTSPUsageCountReader
    {
        public class CountResult
        {
            public Exception Exception { get; set; }
            public bool Success { get; set; }
            public string Response { get; set; }
            public HttpStatusCode StatusCode { get; set; }
        }

        /// <summary>
        /// Never throws. Network and configuration errors go to Exception with Success false; a
        /// non-success status still fills StatusCode and Response.
        /// </summary>
        public CountResult CheckCount(string login, string pass)
        {
            var result = new CountResult();
            try
            {
                using var client = new HttpClient();
                // A missing setting gives a null URI, and the exception from sending such a
                // request is caught below.
                using var request = new HttpRequestMessage(HttpMethod.Get, AppContext.GetData("UrlForPostSignumTSPUsageCount") as string);
                // Basic authentication: "login:password" as UTF-8 bytes, then Base64.
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + pass)));
                using HttpResponseMessage response = client.Send(request);
                result.StatusCode = response.StatusCode;
                result.Success = response.IsSuccessStatusCode;
                result.Response = response.Content.ReadAsStringAsync().GetAwaiter().GetResult().Trim();
            }
            catch (Exception ex)
            {
                result.Exception = ex;
            }
            return result;
        }
    }
}
