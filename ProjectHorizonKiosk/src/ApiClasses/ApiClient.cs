/*
 * Wraps the kiosk's REST calls behind static async methods that all follow one pattern: build a
 * URL by appending path segments to BaseUrl, send a GET or POST through a single shared
 * HttpClient, and on a 2xx status deserialize the JSON body into a result object with success and
 * message. Non-2xx statuses and exceptions are turned into a failure result built locally rather
 * than thrown, so callers inspect success and message instead of catching. The POST methods read
 * the kiosk id from UtilityClass property storage, while the GET methods take ids from the caller.
 * The session token header lives in the shared client's default headers, so once MangeHttpHeaders
 * adds it, every later request carries it.
 */
using Newtonsoft.Json;
using ProjectHorizonKiosk.DataModels;
using ProjectHorizonKiosk.HelperClasses;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace ProjectHorizonKiosk.ApiClasses
{
    public static class ApiClient
    {
        /// <summary>
        /// One client instance is shared by every call, so default headers added to it persist and
        /// are sent on all later requests, including those from methods that never call
        /// MangeHttpHeaders.
        /// </summary>
        public static HttpClient httpClient = new HttpClient();
        /// <summary>
        /// Paths are concatenated directly onto this value, so an override in HORIZON_API_URL needs
        /// a trailing slash; a base without one, joined with "licences/abc", would run the last
        /// host or path part into the new segment.
        /// </summary>
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("HORIZON_API_URL") ?? "https://horizon-api.example/";

        /// <summary>
        /// HttpHeaders.Add on a name that already exists appends another value rather than
        /// replacing it, so the Contains check keeps repeated calls from stacking duplicate session
        /// token values.
        /// </summary>
        private static void MangeHttpHeaders()
        {
            if(!httpClient.DefaultRequestHeaders.Contains("X-Session-Token"))
            httpClient.DefaultRequestHeaders.Add("X-Session-Token", "YOUR_SESSION_TOKEN");
        }

        /// <summary>
        /// The activation value is placed as a path segment under licences/; the result carries the
        /// server's JSON on a 2xx status, otherwise a failure built here.
        /// </summary>
        public static async Task<ApiResponseResult> RegisterKioskAsync(string ActivationUrl)
        {
            string RegisterKioskUrl = BaseUrl + "licences/" + ActivationUrl;
           
            try
            {
                MangeHttpHeaders();
                HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(RegisterKioskUrl);
                if(httpResponseMessage.IsSuccessStatusCode)
                {
                    string response = await httpResponseMessage.Content.ReadAsStringAsync();
                    // The raw body is written to the console before deserializing, on every
                    // successful registration.
                    Console.WriteLine(response);
                    // A body that is not valid JSON for this type throws from Newtonsoft, and the
                    // general catch below turns that into a failure result.
                    return JsonConvert.DeserializeObject<ApiResponseResult>(response);
                }
                else
                {
                    // StatusCode prints as its enum name, so a 404 yields a message ending in
                    // "NotFound".
                    return new ApiResponseResult() { success = false, message = "Unexpected Response from server " + httpResponseMessage.StatusCode };
                }
            }
            catch (HttpRequestException httpex)
            {
                // This handler must come before the general catch so that network failures get the
                // connection hint; the broader handler only sees everything else.
                return new ApiResponseResult() { success = false, message = "There was a problem sending the request." +
                    "Is Your Connection Alive?\n" + httpex.Message };
            }
            catch (Exception ex)
            {
                return new ApiResponseResult() { success = false, message = "There was a problem " + ex.Message };
            }
        }


        /// <summary>
        /// The kiosk and invite ids come from the caller here, unlike the POST methods, which read
        /// the stored licence key.
        /// </summary>
        public static async Task<InviteResponse> GetInviteResponseAsync(string kiosk_id , string invite_id)
        {
            try {

                MangeHttpHeaders();

                string invite_url = BaseUrl + "kiosk/" + kiosk_id + "/invite/" + invite_id;
                HttpResponseMessage response = await httpClient.GetAsync(invite_url);
                if (response.IsSuccessStatusCode)
                {
                    var returned_data = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<InviteResponse>(returned_data);
                }
                else
                {
                    return new InviteResponse() { success = false, message = "The server sent invalid response " + response.StatusCode };
                }

            }
            catch (HttpRequestException)
            {
                 return new InviteResponse() { success = false, message = "There was a problem sending request" } ;
            }
            catch (Exception ex)
            {
                return new InviteResponse() { success = false, message = "The Following problem occured " + ex.Message };
            }
        }

        /// <summary>
        /// Posts the location as JSON to kiosk/{id}/sync; the result is built as VisitorsResponse
        /// and returned through the ApiResponseResult return type. No header call is made here, so
        /// the session token is present only if an earlier GET already added it.
        /// </summary>
        public static async Task<ApiResponseResult> HeartSyncAsync(Lat_Long lat_long_obj)
        {
            try {

                // The stored licence key serves as the kiosk id; a null value concatenates as
                // empty, giving a path like kiosk//sync, while a non-string value throws
                // InvalidCastException into the general catch.
                string kiosk_id = (string)UtilityClass.GetPropertyData(
                    UtilityClass.Variablenameclass.LicenseKeyPropertyStorageName);
                string sync_url = BaseUrl + "kiosk/" + kiosk_id + "/sync";

                //lets make the post request
                StringContent lat_long = new StringContent(
                    JsonConvert.SerializeObject(lat_long_obj),
                    System.Text.Encoding.UTF8,
                    "application/json");

                HttpResponseMessage httpResponse = await httpClient.PostAsync(sync_url,lat_long);
                if (httpResponse.IsSuccessStatusCode)
                {
                    var returned_data  = await httpResponse.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<VisitorsResponse>(returned_data);

                }
                else
                {
                    return new VisitorsResponse() { success = false,
                        message = "Server sent invalid code " +httpResponse.StatusCode};
                }
            }
            catch (HttpRequestException)
            {
                return new VisitorsResponse() { success = false, message = "Pleas Check your Internet connection" } ;
            }
            catch (Exception ex)
            {
                return new VisitorsResponse() { success = false, message = "Following acception occured " + ex.Message } ;
            }

        }

        /// <summary>
        /// Serializes the whole VisitorModel, public fields and properties alike, and posts it to
        /// kiosk/{id}/visitors; any failure, network or otherwise, lands in the one general catch.
        /// </summary>
        public static async Task<VisitorsResponse> AddNewVisitor(VisitorModel visitorData)
        {
            try
            {
                string kiosk_id = (string)UtilityClass.GetPropertyData(UtilityClass.Variablenameclass.LicenseKeyPropertyStorageName);
                string visitors_url = BaseUrl + "kiosk/" + kiosk_id + "/visitors";

                StringContent content = new StringContent(JsonConvert.SerializeObject(visitorData),
                    System.Text.Encoding.UTF8,
                    "application/json");
                HttpResponseMessage response = await httpClient.PostAsync(visitors_url, content);
                if(response.IsSuccessStatusCode)
                {
                    var json_string = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<VisitorsResponse>(json_string);
                }
                else
                {
                    return new VisitorsResponse() { success = false, message = "Server sent invalid code " + response.StatusCode };
                }
            }catch(Exception ex)
            {
                return new VisitorsResponse() { success = false, message = "Following acception occured " + ex.Message };
            }
        }

        /// <summary>
        /// Sends the image bytes as multipart form data under the field "visitor" with the file
        /// name visitor.png. The bytes go unchanged, with no content type set on the part, and the
        /// non-2xx failure message carries no status code.
        /// </summary>
        public static async Task<ApiResponseResult> UploadVisitorImage(byte[]image_array,string visitor_id)
        {
            try {
                string kiosk_id = (string)UtilityClass.GetPropertyData(UtilityClass.Variablenameclass.LicenseKeyPropertyStorageName);
                string upload_img_url = BaseUrl + "kiosk/" + kiosk_id + "/visitors/" + visitor_id + "/image";
                MultipartFormDataContent formdata = new MultipartFormDataContent();
                formdata.Add(new ByteArrayContent(image_array), "visitor", "visitor.png");
                HttpResponseMessage response = await httpClient.PostAsync(upload_img_url, formdata);
                if(response.IsSuccessStatusCode)
                {
                    string return_json = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<ApiResponseResult>(return_json);
                }
                else
                {
                    return new ApiResponseResult() { success = false, message = "Server sent invalid response" };
                }

            }catch(Exception ex)
            {

                return new ApiResponseResult() { message = "Following Exception occured " + ex.Message, success = false };
            }
        }


        /// <summary>
        /// Follows the same flow as UploadVisitorImage, but names the part "signature" and posts to
        /// the visitor's /signature path.
        /// </summary>
        public static async Task<ApiResponseResult> UploadVisitorSignature(byte[] image_array, string visitor_id)
        {
            try
            {
                string kiosk_id = (string)UtilityClass.GetPropertyData(UtilityClass.Variablenameclass.LicenseKeyPropertyStorageName);
                string upload_img_url = BaseUrl + "kiosk/" + kiosk_id + "/visitors/" + visitor_id + "/signature";
                MultipartFormDataContent formdata = new MultipartFormDataContent();
                formdata.Add(new ByteArrayContent(image_array), "signature", "signature.png");
                HttpResponseMessage response = await httpClient.PostAsync(upload_img_url, formdata);
                if (response.IsSuccessStatusCode)
                {
                    string return_json = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<ApiResponseResult>(return_json);
                }
                else
                {
                    return new ApiResponseResult() { success = false, message = "Server sent invalid response" };
                }

            }
            catch (Exception ex)
            {

                return new ApiResponseResult() { message = "Following Exception occured " + ex.Message, success = false };
            }
        }


        /// <summary>
        /// Fetches the NDA document for a licence from docs/{licence_id}, with the same status and
        /// exception handling as the other GET calls.
        /// </summary>
        public static async Task<VisitorNdaResult> GetNdaTextAsync(string licence_id)
        {
            try
            {
                MangeHttpHeaders();
                string nda_url = BaseUrl + "docs/" + licence_id;
                HttpResponseMessage response = await httpClient.GetAsync(nda_url);
                if(response.IsSuccessStatusCode)
                {
                  var string_return = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<VisitorNdaResult>(string_return);
                }
                else
                {
                    return new VisitorNdaResult() { success = false, message = "Server sent an invalid code" + response.StatusCode };
                }
            }catch(HttpRequestException)
            {
                return new VisitorNdaResult() { success = false, message = "Please check your internet connection " };
            }catch(Exception ex)
            {
                return new VisitorNdaResult() { success = false, message ="Following problem occured " + ex.Message };
            }
        }


        /// <summary>
        /// Loads the configuration for a licence from config/{licence_id}; non-2xx codes return a
        /// failure with the status name appended.
        /// </summary>
        public static async Task<ConfigurationResponse>GetConfigurationsAsync(string licence_id)
        {

            try
            {
              MangeHttpHeaders();
              string configUrl = BaseUrl + "config/" + licence_id;
                HttpResponseMessage response = await httpClient.GetAsync(configUrl);
                if(response.IsSuccessStatusCode)
                {
                    var ConfigJson = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<ConfigurationResponse>(ConfigJson);
                }else
                 return new ConfigurationResponse() { success = false, message = "Server returned an invalide response code: "+response.StatusCode + " Sit tight we will look into this ASAP!" };
            }catch(HttpRequestException)
            {
                return new ConfigurationResponse() { success = false, message = "A problem occured while sending request is your internet working?" };
            }
            catch(Exception ex)
            {
                return new ConfigurationResponse() { success = false, message = "A problem occured " + ex.Message };
            }

        }

        /// <summary>
        /// The URL is built before the try, with the name appended as a path segment exactly as
        /// given; no header call is made here.
        /// </summary>
        public static async Task<EmployeesResponse>SearchEmployeeByName(string kiosk_id,string name)
        {
            string search_url = BaseUrl + "search/" + kiosk_id + "/employee/name/" + name;
            try
            {
                HttpResponseMessage response = await httpClient.GetAsync(search_url);
                if(response.IsSuccessStatusCode)
                {
                   var returned_data =  await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<EmployeesResponse>(returned_data);
                }
                else
                {
                    return new EmployeesResponse() { success = false, message = "Server sent invalid response " + response.StatusCode };
                }
            }
            catch(HttpRequestException)
            {
                return new EmployeesResponse() { success = false, message = "There was a problem with your internet connection" };
            }
            catch(Exception ex)
            {
                return new EmployeesResponse() { success= false, message = "There was a problem while sending request " +ex.Message };
            }

        }

        /// <summary>
        /// Takes a full URL rather than a path under BaseUrl, and returns null on a non-2xx status
        /// or on any exception, so callers must check for null before reading the stream.
        /// </summary>
        public static async Task<System.IO.Stream> DownloadImageStream(string url)
        {
            try {
                var response = await httpClient.GetAsync(url);

                if(response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStreamAsync();
                }
                else
                    return null;
            }catch(Exception)
            {
                return null;
            }
        }
    }
}
