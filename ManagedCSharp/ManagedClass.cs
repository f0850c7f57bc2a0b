/*
 * Validates work orders and forwards transactions to an HTTP/JSON service, driven by a parameter
 * file in XML. IsJobValid and ForwardTransaction each begin by calling GetSettings, which rereads
 * the file and fills the shared settings object. When token use is switched on, they then fetch an
 * access token through GetAccessToken and SendFormDataAsync. Next they build an HttpWebRequest
 * from URL, header and body templates, filling each %@ placeholder from the call arguments.
 * Finally they map a status field from the JSON reply to an integer result. ForwardTransaction can
 * also send a warning mail through SendMail, and all state is held in static fields shared by
 * every call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Net.Mail;
using System.Net;
using System.Text;
using System.Linq;
using System.Threading.Tasks;

namespace ManagedCSharp
{
    /// <summary>
    /// All members are static, so every caller shares dsXML, dtsettings, the HttpClient and the
    /// settings values, and each GetSettings call replaces what the previous call read.
    /// </summary>
    public static class ManagedClass
    {
        /// <summary>
        /// Holds the whole parsed parameter file from the most recent GetSettings call; a new
        /// DataSet is built on every read.
        /// </summary>
        private static DataSet dsXML;
        /// <summary>
        /// The first table of the file, one row per parameter with ParameterName, ParameterValue
        /// and ParameterType columns; placeholder substitution rewrites these rows in memory only,
        /// the file on disk is not changed.
        /// </summary>
        private static DataTable dtsettings;
                
        /// <summary>
        /// Returns 1 after a full read and 0 on any exception, so callers must test for 1 before
        /// trusting settings. It makes three passes over the rows: gather Custom_ rows as
        /// placeholders, substitute them into the other rows, then copy known parameters into
        /// settings.
        /// </summary>
        private static Int32 GetSettings(String SettingsXmlFileName)
        {
            try
            {
                // A missing file, bad XML or a file with no table throws here or at Tables[0] and
                // lands in the catch, which returns 0.
                dsXML = new DataSet("MELVOLIX");
                dsXML.ReadXml(SettingsXmlFileName);
                dtsettings = dsXML.Tables[0];

                // Scratch table that maps each placeholder token, such as %@Host, to its text; it
                // lives only for this call.
                DataTable dtPlaceholders = new DataTable();
                dtPlaceholders.Columns.Add("ParamName");
                dtPlaceholders.Columns.Add("Value");

                // With an empty table nothing is assigned, yet the method still returns 1, so
                // settings keep whatever values an earlier read left in them.
                if (dtsettings.Rows.Count > 0)
                {
                    DataRow placeholderRow;
                    String parameterName;

                    String Value = "";
                    foreach (DataRow r in dtsettings.Rows)
                    {
                        parameterName = r["ParameterName"].ToString();
                        // Only rows whose name begins with Custom_ become placeholders. For
                        // example, a row Custom_Host with value srv1 gives the token %@Host with
                        // text srv1.
                        if (parameterName.StartsWith("Custom_"))
                        {
                            placeholderRow = dtPlaceholders.NewRow();
                            placeholderRow["ParamName"] = "%@" + parameterName.Replace("Custom_", "");
                            Value = r["ParameterValue"].ToString();
                            // Values typed Password are run through FromAscciReverse, so the
                            // placeholder carries the converted text and not the stored form.
                            if (r["ParameterType"].ToString() == "Password")
                                Value = FromAscciReverse(Value);
                            placeholderRow["Value"] = Value;
                            dtPlaceholders.Rows.Add(placeholderRow);
                        }
                    }

                    // For each placeholder, every non-Custom_ row is searched and all occurrences
                    // are replaced. With %@Host set to srv1, a value of %@Host/jobs becomes
                    // srv1/jobs. Custom_ rows are never rewritten, so one placeholder cannot refer
                    // to another.
                    foreach (DataRow r in dtPlaceholders.Rows)
                    {
                        foreach (DataRow r2 in dtsettings.Rows)
                        {
                            parameterName = r2["ParameterName"].ToString();
                            if (!parameterName.StartsWith("Custom_") && r2["ParameterValue"].ToString().Contains(r["ParamName"].ToString()))
                            {
                                r2["ParameterValue"] = r2["ParameterValue"].ToString().Replace(r["ParamName"].ToString(), r["Value"].ToString());
                            }
                        }
                    }

                    // The assignment pass runs after substitution, so settings receive values
                    // whose placeholders are already filled. A parameter absent from the file
                    // leaves its settings member untouched rather than cleared.
                    foreach (DataRow r in dtsettings.Rows)
                    {
                        parameterName = r["ParameterName"].ToString();
                        // Branches mix exact matches and Contains matches, and the first branch
                        // that fits wins. A name that merely contains Token_URL or one of the
                        // IsJobValid_ fragments is taken by that branch.
                        if (parameterName == "Log_SeverityLevel")
                            settings.LogSeverityLevel = r["ParameterValue"].ToString();
                        else if (parameterName == "Log_FileName")
                            settings.LogFileName = r["ParameterValue"].ToString();
                        else if (parameterName == "Log_MaxLines")
                        {
                            // A value that fails Int32 parsing, for example abc or 12.5, falls
                            // back to 200 lines.
                            if (IsNumeric(r["ParameterValue"].ToString()))
                                settings.LogMaxLines = Convert.ToInt32(r["ParameterValue"].ToString());
                            else
                                settings.LogMaxLines = 200;//Default
                        }
                        else if (parameterName == "Custom_TorronixPasswordLastChangedDate")
                        {
                            DateTime testDateTime;
                            // When the value will not parse as a date, the current time is used
                            // instead. The expiry then lies a full interval ahead, so
                            // CheckPasswordExpireDate raises no warning unless the interval is 10
                            // days or less.
                            if (DateTime.TryParse(r["ParameterValue"].ToString(), out testDateTime))
                                settings.PasswordLastChangedDate = Convert.ToDateTime(r["ParameterValue"].ToString());
                            else
                                settings.PasswordLastChangedDate = DateTime.Now;
                        }
                        else if (parameterName == "Custom_TorronixPasswordChangeInterval")
                            settings.PasswordChangeInterval = GetInt(r["ParameterValue"].ToString());
                        else if (parameterName == "Token_Activated")
                        {
                            // Only the exact text 1 switches token use on; any other value,
                            // including true, switches it off.
                            if (r["ParameterValue"].ToString() == "1")
                                settings.TokenActivated = true;
                            else
                                settings.TokenActivated = false;
                        }
                        else if (parameterName.Contains("Token_URL"))
                            settings.TokenUrl = r["ParameterValue"].ToString();
                        else if (parameterName == "Token_Method")
                            settings.TokenMethod = r["ParameterValue"].ToString();
                        else if (parameterName == "Token_ContentType")
                            settings.Token_ContentType = r["ParameterValue"].ToString();
                        else if (parameterName == "Token_VariableName")
                            settings.TokenVariableName = r["ParameterValue"].ToString();
                        else if (parameterName == "Token_Query")
                            settings.TokenQuery = r["ParameterValue"].ToString();
                        else if (parameterName.Contains("IsJobValid_RemoveLeadingZeros"))
                            settings.IsJobValid_RemoveLeadingZeros = r["ParameterValue"].ToString();
                        else if (parameterName.Contains("IsJobValid_URL"))
                            settings.IsJobValid_URL = r["ParameterValue"].ToString();
                        else if (parameterName.Contains("IsJobValid_Method"))
                            settings.IsJobValid_Method = r["ParameterValue"].ToString();
                        else if (parameterName.Contains("IsJobValid_ContentType"))
                            settings.IsJobValid_ContentType = r["ParameterValue"].ToString();
                        else if (parameterName.Contains("IsJobValid_Headers"))
                            settings.IsJobValid_Headers = r["ParameterValue"].ToString();
                        else if (parameterName.Contains("IsJobValid_Body"))
                            settings.IsJobValid_Body = r["ParameterValue"].ToString();
                        else if (parameterName.Contains("IsJobValid_ResultStatus"))
                            settings.IsJobValid_ResultStatus = r["ParameterValue"].ToString();
                        else if (parameterName == "IsJobValid_ResultDescription")
                            settings.IsJobValid_ResultDescription = r["ParameterValue"].ToString();
                        else if (parameterName == "IsJobValid_ValidResult")
                            settings.IsJobValid_ValidResult = r["ParameterValue"].ToString();
                        else if (parameterName == "IsJobValid_ResultDescriptionList")
                            settings.IsJobValid_ResultDescriptionList = r["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_URL")
                            settings.ForwardTransaction_URL = r["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_Method")
                            settings.ForwardTransaction_Method = r["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_ContentType")
                            settings.ForwardTransaction_ContentType = r["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_Headers")
                            settings.ForwardTransaction_Headers = r["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_Body")
                            settings.ForwardTransaction_Body = r["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_ResultStatus")
                            settings.ForwardTransaction_ResultStatus = r["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_ResultDescription")
                            settings.ForwardTransaction_ResultDescription = r["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_SuccessResult")
                            settings.ForwardTransaction_SuccessResult = r["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_SuccessWithWarning")
                            settings.ForwardTransaction_SuccessWithWarning = r["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_RetryResult")
                            settings.ForwardTransaction_RetryResult = r["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_ResultDescriptionList")
                            settings.ForwardTransaction_ResultDescriptionList = r["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_BlockOrder")
                            settings.ForwardTransaction_BlockOrder = r["ParameterValue"].ToString();
                        else if (parameterName == "OCPmail_Activated")
                            settings.OCPmail_Activated = r["ParameterValue"].ToString();
                        else if (parameterName == "OCPmail_SMTPserver")
                            settings.OCPmail_SMTPserver = r["ParameterValue"].ToString();
                        else if (parameterName == "OCPmail_SmtpPort")
                            settings.OCPmail_SmtpPort = r["ParameterValue"].ToString();
                        else if (parameterName == "OCPmail_FromAddress")
                            settings.OCPmail_FromAddress = r["ParameterValue"].ToString();
                        else if (parameterName == "OCPmail_ToAddress")
                            settings.OCPmail_ToAddress = r["ParameterValue"].ToString();
                        else if (parameterName == "OCPmail_Subject")
                            settings.OCPmail_Subject = r["ParameterValue"].ToString();
                        else if (parameterName == "OCPmail_Message")
                            settings.OCPmail_Message = r["ParameterValue"].ToString();
                        else if (parameterName == "OCPmail_EnableSsl")
                            settings.OCPmail_EnableSsl = r["ParameterValue"].ToString();
                        else if (parameterName == "OCPmail_DefaultCredentials")
                            settings.OCPmail_DefaultCredentials = r["ParameterValue"].ToString();
                        else if (parameterName == "OCPmail_User")
                            settings.OCPmail_User = r["ParameterValue"].ToString();
                        else if (parameterName == "OCPmail_Password") 
                            settings.OCPmail_Password = r["ParameterValue"].ToString();
                    }
                }

                // Reached after a successful parse even when no rows exist; this is the only path
                // that returns 1.
                MELVOLIXLog.Main("Read settings from xml file --> SUCCESS", "Info");
                return 1;
            }
            catch (Exception ex)
            {
                // The log call is wrapped on its own so that a failure while logging cannot
                // escape; the method still returns 0.
                try
                {
                    MELVOLIXLog.Main("Error readings xml settings: " + ex.Message, "Error");
                }
                catch { }
                return 0;
            }

        }

        /// <summary>
        /// Starts an external warning program once the password is within 10 days of expiry or past
        /// it. It only logs and never throws, so validation carries on whatever happens here.
        /// </summary>
        private static void CheckPasswordExpireDate()
        {
            try
            {
                // Expiry is the last-changed date plus the interval in days. With an interval of
                // 90, the expiry falls 90 days after the change and the warning window opens on
                // day 80.
                DateTime dt_Expire_Date = settings.PasswordLastChangedDate.AddDays(settings.PasswordChangeInterval);
                MELVOLIXLog.Main("CheckPasswordExpiredDate. Password expires: " + dt_Expire_Date.ToString(), "Debug");

                // The process-name check stops a second copy of the warning program from starting
                // while one is still running.
                if (DateTime.Now > dt_Expire_Date.AddDays(-10) && Process.GetProcessesByName("PasswordChangeWarning").Length == 0)
                {
                    // The executable is looked up next to this assembly, not in the current
                    // working directory.
                    String libraryFolder = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    String filename = System.IO.Path.Combine(libraryFolder, "PasswordChangeWarning.exe");
                    MELVOLIXLog.Main("CheckPasswordExpiredDate. Torronix Password expires: " + dt_Expire_Date.ToString(), "Warning");
                    MELVOLIXLog.Main("CheckPasswordExpiredDate. Trying to start file: " + filename, "Debug");
                    // If the file is missing, Process.Start throws, and the catch below logs the
                    // error instead of letting it spread.
                    Process.Start(filename);
                }
            }
            catch (Exception ex)
            {
                MELVOLIXLog.Main("CheckPasswordExpiredDate. Exception: " + ex.Message, "Error");
            }
        }

        /// <summary>
        /// A single HttpClient is shared by all token requests, so connections are reused across
        /// calls; its default timeout applies because none is set here.
        /// </summary>
        private static readonly System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
        /// <summary>
        /// Posts formDataString as a form-encoded body to url and returns the AccessToken field of
        /// the JSON reply. It returns null on any non-success status or exception, because every
        /// exception is caught and logged, so callers detect failure by testing for null or empty.
        /// </summary>
        public static async Task<string> SendFormDataAsync(string url, string formDataString)
        {
            try
            {
                // ParseFormData runs inside the try, so malformed form text also ends in a logged
                // error and a null result. FormUrlEncodedContent percent-encodes the keys and
                // values it is given.
                var content = new System.Net.Http.FormUrlEncodedContent(ParseFormData(formDataString));
                // Create an HttpRequestMessage with Post method
                var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, url)
                {
                    Content = content
                };

                // Send the request
                var response = await client.SendAsync(request).ConfigureAwait(continueOnCapturedContext: false);

                // Check if the request was successful
                if (response.IsSuccessStatusCode)
                {
                    // Only a 2xx status reaches this branch; the body must be JSON whose shape
                    // matches TokenResponseTemp.
                    var responseBody = await response.Content.ReadAsStringAsync();
                    // A body of just null gives a null result, and the ?. below then returns null
                    // instead of throwing.
                    var result = JsonConvert.DeserializeObject<TokenResponseTemp>(responseBody);
                    MELVOLIXLog.Main("GetAccessToken: Got the token.", "Debug");
                    return result?.AccessToken;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    // A 400 reply gets special handling because its body may name the reason for
                    // the failure.
                    var responseBody = await response.Content.ReadAsStringAsync();

                    try
                    {
                        // Parse the response body as JSON
                        var jsonResponse = JObject.Parse(responseBody);
                        // The error_description field is read if present; the ?. yields null when
                        // the field is absent instead of throwing.
                        var message = jsonResponse["error_description"]?.ToString();

                        if (message != null)
                        {
                            MELVOLIXLog.Main("GetAccessToken: Request failed, message: " + message, "Error");
                        }
                        else
                        {
                            // The message goes both to the console and to the log, so it stays
                            // visible when the log level filters out errors.
                            Console.WriteLine("Error message not found in the response body.");
                            MELVOLIXLog.Main("GetAccessToken: Request failed, Error message not found in the response body.", "Error");
                        }
                    }
                    catch (Exception ex)
                    {
                        // A body that is not JSON, such as an HTML error page, ends here instead
                        // of reaching the outer handlers.
                        Console.WriteLine("Failed to parse the error response body: " + ex.Message);
                        MELVOLIXLog.Main("GetAccessToken: Failed to parse the error response body: " + ex.Message, "Error");
                    }
                }
                else
                {
                    // Any other non-success status is logged with its status code only; the body
                    // is not read.
                    MELVOLIXLog.Main("GetAccessToken: Request failed, code: " + response.StatusCode, "Error");
                }
                // Every handled non-success reply ends here with null, so no partial token is ever
                // returned.
                return null;
            }
            catch (System.Net.Http.HttpRequestException httpEx)
            {
                MELVOLIXLog.Main("GetAccessToken: Request failed: " + httpEx.Message, "Error");
            }
            catch (TaskCanceledException taskEx)
            {
                // TaskCanceledException derives from OperationCanceledException, so it must be
                // caught first. HttpClient reports its own timeout this way.
                MELVOLIXLog.Main("GetAccessToken: Request timed out: " + taskEx.Message, "Error");
            }
            catch (TimeoutException timeEx)
            {
                MELVOLIXLog.Main("GetAccessToken: Request exceeded the timeout: " + timeEx.Message, "Error");
            }
            catch (OperationCanceledException cancelEx)
            {
                MELVOLIXLog.Main("GetAccessToken: Request was canceled: " + cancelEx.Message, "Error");
            }
            catch (Exception ex)
            {
                MELVOLIXLog.Main("GetAccessToken: An unexpected error occurred: " + ex.Message, "Error");
            }

            // Reached only after one of the catch blocks above has logged the error.
            return null;
        }
        /// <summary>
        /// Turns a string of the form a=1&amp;b=2 into a dictionary. Pairs that split into exactly
        /// two parts on = are stored, and a later duplicate key overwrites an earlier one. Pieces
        /// with two or more = signs, such as k=a=b, are dropped.
        /// </summary>
        static Dictionary<string, string> ParseFormData(string formDataString)
        {
            var formData = new Dictionary<string, string>();
            var properties = formDataString.Split('&');
            foreach (var property in properties)
            {
                // Splits on every =, so a value that itself contains = gives more than two parts
                // and is skipped.
                var parts = property.Split('=');
                if (parts.Length == 2)
                {
                    var key = parts[0];
                    var value = parts[1];
                    formData[key] = value;
                }
                else if (parts.Length == 1)
                {
                    // A piece with no = is taken to belong to the password and is appended with &.
                    // For example, password=a&b gives the pieces password=a and b, and the
                    // password ends up as a&b. This line needs a password key stored by an earlier
                    // piece.
                    formData["password"] += "&" + parts[0]; // Both passwords placed in password form!!
                    var pw = formData["password"];
                    // After the append, each amp; left over from an &amp; in the source text is
                    // replaced by &.
                    if (pw.Contains("amp;"))
                    {
                        pw = pw.Replace("amp;", "&");
                        formData["password"] = pw;
                    }
                }
            }

            return formData;
        }



        /// <summary>
        /// Fetches a token with the URL and form text from settings. Because SendFormDataAsync
        /// catches its own errors, a failure usually comes back as null and not as an exception.
        /// Callers block on this task, which is why the awaited call uses ConfigureAwait(false).
        /// </summary>
        private static async Task<string> GetAccessToken()
        {
            string result = "";
            MELVOLIXLog.Main("GetAccessToken: Url: " + settings.TokenUrl, "Debug");
            try
            {
                // ConfigureAwait(false) lets the continuation run without the caller's
                // synchronization context. Without it, the blocking GetAwaiter().GetResult() in
                // the callers could deadlock on a UI or single-threaded context.
                result = await SendFormDataAsync(settings.TokenUrl, settings.TokenQuery).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                MELVOLIXLog.Main("GetAccessToken: Error: " + ex.Message, "Error");
                // Any exception is replaced by a generic one, so callers see only the fixed
                // message; the details are in the log entry above.
                throw new Exception("Could not get AccessToken");
            }

            return result;
        }
        
        /// <summary>
        /// Synchronous token request over HttpWebRequest that uses the configured method and
        /// content type. It returns the token, or an empty string when no response object is
        /// available. It throws when the server answers with an error status.
        /// </summary>
        private static string GetAccessTokenOld()
        {
            string accessToken = "";
            MELVOLIXLog.Main("GetAccessToken: Url: " + settings.TokenUrl, "Debug");
            StringBuilder sbPostData = new StringBuilder();
            // TokenUrl must be an absolute URI, otherwise WebRequest.Create throws. This call and
            // the stream writes below sit outside the try, so their exceptions reach the caller
            // unchanged.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(settings.TokenUrl);
            request.Method = settings.TokenMethod;
            request.ContentType = settings.Token_ContentType;

            String data = settings.TokenQuery;
            MemoryStream memoryStream = new MemoryStream();
            // The query is sent as UTF-8 bytes exactly as stored, with no further encoding.
            byte[] byteArray = Encoding.UTF8.GetBytes(data);
            memoryStream.Write(byteArray, 0, byteArray.Length);
            // The stream is rewound before CopyTo because CopyTo reads from the current position,
            // which sits at the end after Write.
            memoryStream.Position = 0; // Reset position to the beginning of the stream

            using (Stream streamWriter = request.GetRequestStream())
            {
                memoryStream.CopyTo(streamWriter);
            }
            // Rewound a second time so that the reader below sees the bytes again; only their
            // length is logged, not their content.
            memoryStream.Position = 0;
            using (StreamReader reader = new StreamReader(memoryStream)) // Create a stream reader inside the using block
            {
                string bodyFromStream = reader.ReadToEnd();
                MELVOLIXLog.Main("Request Data: " + bodyFromStream.Length + " characters", "Debug");
            }

            TokenResponseTemp tokenResponseTemp = new TokenResponseTemp();
            string response = "";
            try
            {
                // HttpWebRequest throws WebException for a non-success status, so error replies
                // are handled in the catch and not here.
                using (HttpWebResponse resp = request.GetResponse() as HttpWebResponse)
                {
                    if (request.HaveResponse && resp != null)
                    {
                        using (StreamReader s = new StreamReader(resp.GetResponseStream()))
                        {
                            response = s.ReadToEnd();
                            // Deserialization or a missing field leaves AccessToken null, which is
                            // returned as is.
                            tokenResponseTemp = JsonConvert.DeserializeObject<TokenResponseTemp>(response);
                            MELVOLIXLog.Main("GetAccessToken: Got the token.", "Debug");
                            accessToken = tokenResponseTemp.AccessToken;
                        }
                    }
                }
            }
            catch (WebException webEx)
            {
                // Response is null for transport failures such as DNS or connection errors; only
                // server replies have a body to log.
                if (webEx.Response != null)
                {
                    using (HttpWebResponse errResp = (HttpWebResponse)webEx.Response)
                    {
                        using (StreamReader reader = new StreamReader(errResp.GetResponseStream()))
                        {
                            response = reader.ReadToEnd();
                            MELVOLIXLog.Main(string.Format("GetAccessToken: Error get the token:\n{0}", response), "Error");
                        }
                    }
                }
                // Thrown for every WebException, so an HTTP error never returns an empty token
                // from this method.
                throw new Exception("Could not get AccessToken");
            }
            return accessToken;
        }

        /// <summary>
        /// Returns 1 when the service's status equals IsJobValid_ValidResult, 3 when the settings
        /// cannot be read, and 0 otherwise. The 0 case covers HTTP failures and exceptions, which
        /// are logged rather than thrown. WO is the work order and jobno the job number, and jobno
        /// is logged unless it equals NA.
        /// </summary>
        public static Int32 IsJobValid(String SettingsXmlFileName, String WO, String jobno)
        {

            Int32 result = 0;
            String StatusCode = "";
            String description = "";
            try
            {
                // Settings are reread on every call, so changes to the file take effect without a
                // restart.
                if (GetSettings(SettingsXmlFileName) != 1)
                    return 3;//Fail to read xml -> FWT_NEEDS_ATTENTION
                // The expiry check runs only from this method; ForwardTransaction does not call
                // it.
                CheckPasswordExpireDate();

                if (settings.IsJobValid_RemoveLeadingZeros == "1" || settings.IsJobValid_RemoveLeadingZeros.ToUpper() == "TRUE")
                {
                    // Strips every leading zero, so 000123 becomes 123 and 000 becomes an empty
                    // string.
                    while (WO.StartsWith("0"))
                        WO = WO.Substring(1);
                }

                string AT = "";
                if (settings.TokenActivated)
                {
                    // Blocks until the token arrives; an empty or null token throws and is caught
                    // by the outer handler, giving 0.
                    AT = GetAccessToken().GetAwaiter().GetResult();
                    if (string.IsNullOrEmpty(AT))
                        throw new Exception("Could not get AccessToken");
                }

                try
                {
                    // A process-wide setting, so every later HttpWebRequest in the process is
                    // limited to TLS 1.2.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                    string url = settings.IsJobValid_URL;
                    // %@01 takes the work order and %@11 the job number, in both the URL and the
                    // body. These numbers differ from those ForwardTransaction uses.
                    url = url.Replace("%@01", WO); //Workorder, alt 11 changed to 01
                    url = url.Replace("%@11", jobno); //JobNo----------changed to 11

                    MELVOLIXLog.Main(string.Format("IsJobValid: Url: {0}", url), "Debug");

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                    MELVOLIXLog.Main(string.Format("IsJobValid: ContentType: {0}", settings.IsJobValid_ContentType), "Debug");
                    // The content type is set only when configured; blank or whitespace leaves the
                    // header unset.
                    if (settings.IsJobValid_ContentType.Trim() != "")
                        request.ContentType = settings.IsJobValid_ContentType;

                    string sHeaders = "IsJobValid: Headers: \n";
                    // Each header is one line of the form Name,Value. Lines with no comma or with
                    // more than one comma are skipped, so a header value cannot contain a comma.
                    foreach (string s in settings.IsJobValid_Headers.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None))
                    {
                        String[] str_items = s.Split(',');
                        if (str_items.Count() == 2)
                        {
                            string key = str_items[0];
                            string value = str_items[1];
                            string logValue = value;

                            // %@AT is replaced by the access token, while logValue keeps the
                            // template text, so the header log shows %@AT and not the token.
                            if (value.Contains("%@AT"))
                                value = value.Replace("%@AT", AT);

                            request.Headers.Add(key, value);
                            sHeaders = sHeaders + key + "," + logValue + " \n";
                        }
                    }
                    MELVOLIXLog.Main(sHeaders, "Debug");

                    // Method must be set before GetRequestStream, since HttpWebRequest refuses a
                    // request stream for GET or HEAD.
                    request.Method = settings.IsJobValid_Method;
                    String text = settings.IsJobValid_Body;

                    // A body is written only when the template is not blank, which allows GET
                    // requests without a body.
                    if (text.Trim() != "")
                    {
                        using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream()))
                        {
                            text = text.Replace("%@01", WO); //Workorder, alt 11 changed to 01
                            text = text.Replace("%@11", jobno); //JobNo----------changed to 11
                            MELVOLIXLog.Main(string.Format("IsJobValid: JSON body:\n {0}\n", text), "Debug");
                            streamWriter.Write(text);
                            streamWriter.Flush();
                        }
                    }

                    // GetResponse throws WebException for non-success statuses, which the inner
                    // catch turns into a logged error with StatusCode left empty.
                    using (var streamReader = new StreamReader(request.GetResponse().GetResponseStream()))
                    {
                        var responseText = streamReader.ReadToEnd();
                        MELVOLIXLog.Main(string.Format("IsJobValid: Response from API:\n {0}\n", responseText), "Debug");
                        var jsonResponse = JObject.Parse(responseText);

                        // The status is looked up by exact property name at the top level of the
                        // JSON object. If it is missing, node is null, and the ToString call
                        // throws into the outer catch, which returns 0.
                        var node = jsonResponse.GetValue(settings.IsJobValid_ResultStatus);
                        StatusCode = node.ToString();

                        // A description field is read only when it names a field other than the
                        // status; otherwise the mapping list is used.
                        if (settings.IsJobValid_ResultDescription != "" && (settings.IsJobValid_ResultDescription != settings.IsJobValid_ResultStatus))
                        {
                            node = jsonResponse.GetValue(settings.IsJobValid_ResultDescription);
                            if (node != null)
                                description = node.ToString();
                        }
                        else if (settings.IsJobValid_ResultDescriptionList != "")
                        {
                            foreach (string s in settings.IsJobValid_ResultDescriptionList.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None))
                            {
                                String[] str_items = s.Split('=');
                                if (str_items.Count() == 2)
                                {
                                    // Semicolons and surrounding spaces are removed from the code
                                    // only; the text after = is used untrimmed.
                                    string key = str_items[0].Replace(";", "").Trim();
                                    string value = str_items[1];
                                    if (key == StatusCode)
                                    {
                                        description = value;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                }
                catch (WebException ex)
                {
                    // After an HTTP error StatusCode stays empty, so the comparison below succeeds
                    // only if IsJobValid_ValidResult is empty too.
                    MELVOLIXLog.Main(string.Format("IsJobValid: Response from API:\n {0}\n", ex.Message), "Error");
                    result = 0;
                }

                // Exact, case-sensitive string comparison; unlike ForwardTransaction, no
                // comma-separated list of valid codes is accepted here.
                if (StatusCode == settings.IsJobValid_ValidResult)
                {
                    string details = "IsJobValid: WorkOrdernr[" + WO + "]";
                    if (jobno != "NA")
                        details += " JobNO[" + jobno + "]";
                    details += " is Valid. Returned status=[" + StatusCode + "]";
                    if (description != "")
                        details += ", description=[" + description + "]";
                    details += " -> SUCCESS";
                    MELVOLIXLog.Main(details, "Info");
                    result = 1;
                }
                else
                {
                    string details = "IsJobValid: WorkOrdernr[" + WO + "]";
                    if (jobno != "NA")
                        details += " JobNO[" + jobno + "]";
                    details += " is NOT Valid. Returned status=[" + StatusCode + "]";
                    if (description != "")
                        details += ", description=[" + description + "]";
                    details += " -> NOT VALID";
                    MELVOLIXLog.Main(details, "Info");
                    result = 0;
                }


            }
            catch (Exception ex)
            {
                MELVOLIXLog.Main("IsJobValid Error: " + ex.Message, "Error");
            }

            return result;
        }

        /// <summary>
        /// Sends one transaction as a templated body and returns 1 for success, success with a
        /// warning, or a blocked order. It returns 2 when the settings cannot be read and 0 on any
        /// other failure. The date and time parts arrive as separate strings and are inserted
        /// exactly as given.
        /// </summary>
        public static Int32 ForwardTransaction(String SettingsXmlFileName, String TransNo, String WO, String jobno, String UserID, String UserName, String ReelNo, String SphereNo, String TankNo, String FluidName, String FluidPartNo, String Dvolume, String RVolume, String TodayDayNo, String YYYY, String YY, String mm, String DD, String HH, String MM, String SS)
        {
            Int32 result = 0;
            try
            {
                // Unlike IsJobValid, a failed settings read gives 2 here.
                if (GetSettings(SettingsXmlFileName) != 1)
                    return 2;//Failed to read xml -> FWT_NEEDS_ATTENTION

                if (settings.IsJobValid_RemoveLeadingZeros == "1" || settings.IsJobValid_RemoveLeadingZeros.ToUpper() == "TRUE")
                {
                    while (WO.StartsWith("0"))
                        WO = WO.Substring(1);
                }

                // The incoming jobno is always overwritten. For example, WO 12345.3 splits into WO
                // 12345 and job number 3, and a WO without a dot sets the job number to N/A.
                if (WO.Contains("."))
                {
                    String[] woJobNos = WO.Split('.');
                    WO = woJobNos[0];
                    jobno = woJobNos[1];
                }
                else
                    jobno = "N/A";

                //Check if blocked order
                if (settings.ForwardTransaction_BlockOrder != "")
                {
                    // Matches either the bare work order or work order.job number. With the
                    // setting 123, both 123 and 123.4 are blocked, while the setting 123.4 blocks
                    // only job 4.
                    if (WO == settings.ForwardTransaction_BlockOrder || (WO + "." + jobno) == settings.ForwardTransaction_BlockOrder)
                    {
                        MELVOLIXLog.Main("ForwardTransaction: WO[" + WO + "] matched the settings for ForwardTransaction_BlockOrder. No transaction will be sent to connected DMS", "Warning");
                        // A blocked order counts as success, so the caller goes on without
                        // anything being sent.
                        return 1;
                    }
                }

                string AT = "";
                if (settings.TokenActivated)
                {
                    AT = GetAccessToken().GetAwaiter().GetResult();
                    if (string.IsNullOrEmpty(AT))
                        throw new Exception("Could not get AccessToken");
                }

                String ResponseStatusCode = "";
                String ResponseDescription = "";

                try
                {
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                    string prefix = "";
                    // A part number of the form AB.1234 splits into the prefix AB (placeholder
                    // %@pr) and the part number 1234. Any further dot-separated pieces are
                    // dropped.
                    if (FluidPartNo.Contains("."))
                    {
                        String[] prefixPartNo = FluidPartNo.Split('.');
                        prefix = prefixPartNo[0];
                        FluidPartNo = prefixPartNo[1];
                    }

                    string url = settings.ForwardTransaction_URL;

                    MELVOLIXLog.Main(string.Format("ForwardTransaction: Url: {0}", url), "Debug");

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                    MELVOLIXLog.Main(string.Format("ForwardTransaction: ContentType: {0}", settings.ForwardTransaction_ContentType), "Debug");
                    // Unlike IsJobValid, the content type is always assigned, even when the
                    // setting is blank.
                    request.ContentType = settings.ForwardTransaction_ContentType;

                    string sHeaders = "ForwardTransaction: Headers: \n";
                    // Same Name,Value header format and %@AT token handling as in IsJobValid.
                    foreach (string s in settings.ForwardTransaction_Headers.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None))
                    {
                        String[] str_items = s.Split(',');
                        if (str_items.Count() == 2)
                        {
                            string key = str_items[0];
                            string value = str_items[1];
                            string logValue = value;
                            if (value.Contains("%@AT"))
                                value = value.Replace("%@AT", AT);
                            request.Headers.Add(key, value);
                            sHeaders = sHeaders + key + "," + logValue + " \n";
                        }
                    }
                    MELVOLIXLog.Main(sHeaders, "Debug");

                    request.Method = settings.ForwardTransaction_Method;
                    // A request stream is always opened, so ForwardTransaction_Method must allow a
                    // body; GET would throw here.
                    using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream()))
                    {
                        string text = settings.ForwardTransaction_Body;
                        // The job number is handled only when WO contained a dot; otherwise %@17
                        // is left in the body.
                        if (jobno != "N/A")
                        {
                            // Leading zeros are trimmed, so 007 becomes 7 and 000 becomes 0.
                            if (jobno.Contains("0"))
                            {
                                //Reomove Leading Zeroes 
                                jobno = jobno.TrimStart(new Char[] { '0' });
                                jobno = string.IsNullOrEmpty(jobno) ? "0" : jobno;
                            }
                            text = text.Replace("%@17", jobno);
                            // Adds an orderjobno member before the last closing brace. For
                            // example, a body ending in 1} with job 7 gains ,"orderjobno": 7
                            // before the brace. The number is written unquoted, so a non-numeric
                            // job number makes invalid JSON.
                            int lastBrace = text.LastIndexOf('}');
                            if (lastBrace >= 0)
                                text = text.Insert(lastBrace, ",\"orderjobno\": " + jobno + Environment.NewLine);
                        }

                        // Body placeholders have their own numbering: %@01 is the transaction
                        // number here, but the work order in the IsJobValid URL and in mail
                        // templates.
                        text = text.Replace("%@01", TransNo);       //TransactionNumber
                        text = text.Replace("%@02", SphereNo);      //KeyIDNumber
                        text = text.Replace("%@03", UserID);        //OperatorIDNumber
                        text = text.Replace("%@04", UserName);      //UserName
                        text = text.Replace("%@05", ReelNo);        //ReelID
                        text = text.Replace("%@06", TankNo);        //TankNumber
                        text = text.Replace("%@07", WO);            //WorkOrderNumber
                        text = text.Replace("%@08", RVolume);       //Volume ---renamed to requested vol
                        // The scaled and rounded volume forms are filled only when the value
                        // parses in invariant format; otherwise their placeholders stay in the
                        // body.
                        if (IsInvariantNumber(RVolume))
                        {
                            if (text.Contains("%@D8"))
                                text = text.Replace("%@D8", GetDecimalString(RVolume, -1, 10));//Multiply with 10
                            if (text.Contains("%@C8"))
                                text = text.Replace("%@C8", GetDecimalString(RVolume, -1, 100));//Multiply with 100
                            if (text.Contains("%@K8"))
                                text = text.Replace("%@K8", GetDecimalString(RVolume, -1, 1000));//Multiply with 1000
                            if (text.Contains("%@8d"))
                            {
                                // %@8d must be followed by one digit giving the decimal count. For
                                // example, %@8d2 with 12.346 gives 12.35, and only the first such
                                // occurrence is read.
                                String d = text.Substring(text.IndexOf("%@8d"), 5);
                                // A non-digit after %@8d throws a descriptive error; a marker at
                                // the very end of the body makes Substring throw instead. Both
                                // reach the outer catch and return 0.
                                if (!IsNumeric(d.Substring(4, 1)))
                                    throw new Exception("Volume parameter have wrong format [" + d + "] character after %@8d must be numeric, it shows number of decimals to use.");
                                Int32 numOfDec = Convert.ToInt32(d.Substring(4, 1));
                                text = text.Replace(d, GetDecimalString(RVolume, numOfDec, 0));
                            }
                        }

                        if (IsInvariantNumber(Dvolume))
                        {                            
                            // Unlike %@08, %@09 is replaced only when the default volume parses as
                            // a number.
                            text = text.Replace("%@09", Dvolume);//DefaultVolume
                            if (text.Contains("%@D9"))
                                text = text.Replace("%@D9", GetDecimalString(Dvolume, -1, 10));//Multiply with 10
                            if (text.Contains("%@C9"))
                                text = text.Replace("%@C9", GetDecimalString(Dvolume, -1, 100));//Multiply with 100
                            if (text.Contains("%@K9"))
                                text = text.Replace("%@K9", GetDecimalString(Dvolume, -1, 1000));//Multiply with 1000
                            if (text.Contains("%@9d"))
                            {
                                String d = text.Substring(text.IndexOf("%@9d"), 5);
                                if (!IsNumeric(d.Substring(4, 1)))
                                    throw new Exception("Volume parameter have wrong format [" + d + "] character after %@9d must be numeric, it shows number of decimals to use.");
                                Int32 numOfDec = Convert.ToInt32(d.Substring(4, 1));
                                text = text.Replace(d, GetDecimalString(Dvolume, numOfDec, 0));
                            }
                        }

                        // Dates are passed through as given, so callers control zero padding and
                        // the length of the year.
                        text = text.Replace("%@10", YYYY);          //TransationYear
                        text = text.Replace("%@11", YY);            //TransationYearShort
                        text = text.Replace("%@12", mm);            //TransactionMonth
                        text = text.Replace("%@13", DD);            //TransactionDay
                        text = text.Replace("%@14", HH);            //TransactionHour
                        text = text.Replace("%@15", MM);            //TransactionMinute
                        text = text.Replace("%@16", SS);            //TransactionSecond
                        text = text.Replace("%@21", FluidName);     //productName
                        text = text.Replace("%@23", FluidPartNo);   //productCode (FluidPartNo)
                        text = text.Replace("%@pr", prefix);        //prefix
                        text = text.Replace("%@td", TodayDayNo);    //Today dayno 365

                        MELVOLIXLog.Main(string.Format("ForwardTransaction: JSON body:\n {0}\n", text), "Debug");
                        streamWriter.Write(text);
                        streamWriter.Flush();
                    }

                    using (var streamReader = new StreamReader(request.GetResponse().GetResponseStream()))
                    {
                        var responseText = streamReader.ReadToEnd();
                        MELVOLIXLog.Main(string.Format("ForwardTransaction: Response from API:\n {0}\n", responseText), "Debug");
                        var jsonResponse = JObject.Parse(responseText);

                        // Status lookup is by exact top-level property name; a missing field
                        // throws here so that the reply text appears in the log.
                        var node = jsonResponse.GetValue(settings.ForwardTransaction_ResultStatus);
                        if (node == null)
                        {
                            throw new Exception("ForwardTransaction_ResultDescription[" + settings.ForwardTransaction_ResultStatus + "]  was not found in responsetext: \n" + responseText);
                        }
                        ResponseStatusCode = node.ToString();

                        if (settings.ForwardTransaction_ResultDescription != "" && (settings.ForwardTransaction_ResultDescription != settings.ForwardTransaction_ResultStatus))
                        {
                            node = jsonResponse.GetValue(settings.ForwardTransaction_ResultDescription);
                            if (node != null)
                                ResponseDescription = node.ToString();
                        }
                        else if (settings.ForwardTransaction_ResultDescriptionList != "")
                        {
                            foreach (string s in settings.ForwardTransaction_ResultDescriptionList.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None))
                            {
                                String[] str_items = s.Split('=');
                                if (str_items.Count() == 2)
                                {
                                    string key = str_items[0].Replace(";", "").Trim();
                                    string value = str_items[1];
                                    if (key == ResponseStatusCode)
                                    {
                                        ResponseDescription = value;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (WebException ex)
                {
                    // Logs the exception message only; the body of an error reply is not read
                    // here.
                    MELVOLIXLog.Main(string.Format("ForwardTransaction: Response from API:\n {0}\n", ex.Message), "Error");
                    result = 0;
                }

                // The success list is checked before the warning list, so a code listed in both is
                // treated as plain success.
                if (SplitAndCheckStatus(ResponseStatusCode, settings.ForwardTransaction_SuccessResult))
                {
                    string details = "ForwardTransaction: WorkOrdernr[" + WO + "]";
                    if (jobno != "NA")
                        details += " JobNO[" + jobno + "]";
                    details += " Rest API returned status=[" + ResponseStatusCode + "]";
                    if (ResponseDescription != "")
                        details += ", description=[" + ResponseDescription + "]";
                    details += " -> SUCCESS";
                    MELVOLIXLog.Main(details, "Info");
                    result = 1;
                }
                else if (SplitAndCheckStatus(ResponseStatusCode, settings.ForwardTransaction_SuccessWithWarning))
                {
                    String details = "ForwardTransaction: WorkOrdernr[" + WO + "]";
                    if (jobno != "NA")
                        details += " JobNO[" + jobno + "]";
                    details += " Rest API returned status=[" + ResponseStatusCode + "]";
                    if (ResponseDescription != "")
                        details += ", description=[" + ResponseDescription + "]";
                    details += " -> SUCCESS_WITH_WARNING";
                    MELVOLIXLog.Main(details, "Warning");

                    // Mail is sent only when the setting is exactly 1. Mail errors are logged
                    // inside SendMail and do not change the result.
                    if (settings.OCPmail_Activated == "1")
                    {
                        MELVOLIXLog.Main("ForwardTransaction: OCPmail activated sending mail...", "Debug");
                        SendMail(WO, jobno, UserID, UserName, ReelNo, SphereNo, TankNo, FluidName, FluidPartNo, Dvolume, RVolume, TodayDayNo, YYYY, YY, mm, DD, HH, MM, SS, ResponseStatusCode, ResponseDescription);
                    }
                    else MELVOLIXLog.Main("ForwardTransaction: OCPmail not activated.", "Debug");

                    // A warning still returns 1, so the caller treats the transaction as
                    // delivered.
                    result = 1; //Continue show success
                }
                else
                {
                    string details = "ForwardTransaction: WorkOrdernr[" + WO + "]";
                    if (jobno != "NA")
                        details += " JobNO[" + jobno + "]";
                    details += " Rest API returned status=[" + ResponseStatusCode + "]";
                    if (ResponseDescription != "")
                        details += ", description=[" + ResponseDescription + "]";
                    details += " FAILED -> FWT_NEEDS_ATTENTION";
                    // Status codes that match neither list, including the empty code left after an
                    // HTTP error, are logged as failures and give 0.
                    MELVOLIXLog.Main(details, "Warning");
                    result = 0; //Fail
                }
            }
            catch (Exception ex)
            {
                MELVOLIXLog.Main("ForwardTransaction Error: " + ex.Message + " FAILED -> FWT_NEEDS_ATTENTION", "Error");
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Tests whether result is one of the comma-separated codes in OkStatus. For example, 200,
        /// 201 accepts 201, because each entry is trimmed. Without a comma the match is exact and
        /// untrimmed. An empty OkStatus matches only an empty result.
        /// </summary>
        private static bool SplitAndCheckStatus(String result, String OkStatus)
        {
            if (OkStatus.Contains(","))
            {
                foreach (string s in OkStatus.Split(','))
                {
                    if (s.Trim() == result)
                        return true;
                }
            }
            else if (result == OkStatus)
                return true;

            return false;
        }

        /// <summary>
        /// Int32 parse in the current culture; decimals such as 12.5, values beyond the Int32 range
        /// and blanks all give false.
        /// </summary>
        private static Boolean IsNumeric(String s)
        {
            Int32 number;
            return Int32.TryParse(s, out number);
        }

        /// <summary>
        /// Reverses the text, then reads it two hex digits at a time as character codes. For
        /// example, 1424 reverses to 4241, giving 0x42 and 0x41, which is BA. An odd length or a
        /// non-hex pair throws, is caught, and yields an empty string.
        /// </summary>
        public static String FromAscciReverse(String hexString)
        {
            try
            {
                hexString = Reverse(hexString);
                string ascii = string.Empty;

                for (int i = 0; i < hexString.Length; i += 2)
                {
                    string hs = hexString.Substring(i, 2);
                    uint decval = System.Convert.ToUInt32(hs, 16);
                    char character = System.Convert.ToChar(decval);
                    // Builds the result by string concatenation, one character per pair of hex
                    // digits.
                    ascii += character;
                }

                return ascii;
            }
            catch (Exception ex)
            {
                // The error is written only to the console and not to the log, so a failed
                // conversion shows up only as an empty value.
                Console.WriteLine(ex.Message);
            }

            return string.Empty;
        }

        /// <summary>
        /// Reverses by UTF-16 code units, which is enough for the hex text FromAscciReverse passes
        /// in.
        /// </summary>
        public static String Reverse(String s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        /// <summary>
        /// Returns the parsed value, or 0 for any text IsNumeric rejects.
        /// </summary>
        private static Int32 GetInt(String s)
        {
            if (IsNumeric(s))
                return Convert.ToInt32(s);
            else
                return 0;
        }


        /// <summary>
        /// Sends one warning mail using the mail settings. Subject and body templates are filled by
        /// ReplaceMailParams. Every failure, from a bad address to a refused connection, is logged
        /// and swallowed.
        /// </summary>
        private static void SendMail(String WO, String jobno, String UserID, String UserName, String ReelNo, String SphereNo, String TankNo, String FluidName, String FluidPartNo,
                                      String Dvolume, String RVolume, String TodayDayNo, String YYYY, String YY, String mm, String DD, String HH, String MM, String SS, String ResponseStatusCode, String ResponseDescription)
        {
            try
            {
                // The SMTP host comes from settings; the port is set separately below.
                SmtpClient smtp = new SmtpClient(settings.OCPmail_SMTPserver);

                if (settings.OCPmail_EnableSsl.ToString() == "1")
                    smtp.EnableSsl = true;
                else
                    smtp.EnableSsl = false;

                // A port that is not numeric becomes 0 through GetInt.
                smtp.Port = GetInt(settings.OCPmail_SmtpPort);
                smtp.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;

                // Any value other than 1 sends the configured user and password, the password
                // being converted by FromAscciReverse first. A value of exactly 1 uses the
                // process's default credentials.
                if (settings.OCPmail_DefaultCredentials != "1")
                {
                    smtp.UseDefaultCredentials = false;
                    smtp.Credentials = new NetworkCredential(settings.OCPmail_User, FromAscciReverse(settings.OCPmail_Password));
                }
                else
                    smtp.UseDefaultCredentials = true;


                // The timeout is in milliseconds, so a send may block for up to 200 seconds.
                smtp.Timeout = 200000;

                MailMessage oMsg = new MailMessage();
                string message = ReplaceMailParams(settings.OCPmail_Message, WO, jobno, UserID, UserName, ReelNo, SphereNo, TankNo, FluidName, FluidPartNo, Dvolume, RVolume, TodayDayNo, YYYY, YY, mm, DD, HH, MM, SS, ResponseStatusCode, ResponseDescription);

                // Encoding.Default is the system's default encoding, which depends on the
                // framework and machine.
                oMsg.BodyEncoding = System.Text.Encoding.Default;

                // Several recipients are separated by commas, with spaces around each address
                // trimmed; an invalid address throws into the catch.
                if (!settings.OCPmail_ToAddress.Contains(","))
                    oMsg.To.Add(settings.OCPmail_ToAddress);
                else
                {
                    foreach (string s in settings.OCPmail_ToAddress.Split(','))
                    {
                        oMsg.To.Add(s.Trim());
                    }
                }

                MailAddress fromAddress = new MailAddress(settings.OCPmail_FromAddress);

                oMsg.From = fromAddress;
                oMsg.Priority = MailPriority.High;
                oMsg.Subject = ReplaceMailParams(settings.OCPmail_Subject, WO, jobno, UserID, UserName, ReelNo, SphereNo, TankNo, FluidName, FluidPartNo, Dvolume, RVolume, TodayDayNo, YYYY, YY, mm, DD, HH, MM, SS, ResponseStatusCode, ResponseDescription);
                oMsg.Body = message;
                MELVOLIXLog.Main("SendEmail: Body: " + oMsg.Body, "Debug");

                // Both the client and the message are disposed once Send returns or throws.
                using (smtp)
                using (oMsg)
                    smtp.Send(oMsg);
                // Logged only after Send returns without an exception.
                MELVOLIXLog.Main("SendEmail: Warning mail was sucessfully sent to " + settings.OCPmail_ToAddress, "Info");
            }
            catch (Exception ex)
            {
                MELVOLIXLog.Main("SendMail: Error: " + ex.Message, "Error");
            }
        }

        private static String ReplaceMailParams(String text, String WO, String jobno, String UserID, String UserName, String ReelNo, String SphereNo, String TankNo, String FluidName, String FluidPartNo,
                                                  String Dvolume, String RVolume, String TodayDayNo, String YYYY, String YY, String mm, String DD, String HH, String MM, String SS, String ResponseStatusCode, String ResponseDescription)
        {
            text = text.Replace("%@01", WO);            //WorkOrder
            text = text.Replace("%@02", jobno);         //FromWO.11 JobNo
            text = text.Replace("%@03", UserID);        //OperatorIDNumber      
            text = text.Replace("%@04", UserName);      //UserName              
            text = text.Replace("%@05", ReelNo);        //ReelID                
            text = text.Replace("%@06", TankNo);        //TankNumber            
            text = text.Replace("%@07", RVolume);       //Volume                
            text = text.Replace("%@08", Dvolume);       //DefaultVolume         
            text = text.Replace("%@09", YYYY);          //TransationYearLong        
            text = text.Replace("%@10", YY);            //TransationYear            
            text = text.Replace("%@11", mm);            //TransactionMonth          
            text = text.Replace("%@12", DD);            //TransactionDay            
            text = text.Replace("%@13", HH);            //TransactionHour           
            text = text.Replace("%@14", MM);            //TransactionMinute         
            text = text.Replace("%@15", SS);            //TransactionSecond         
            text = text.Replace("%@16", ResponseStatusCode);      //Statuscode            
            text = text.Replace("%@17", ResponseDescription);     //Description          
            text = text.Replace("%@18", FluidPartNo);   //FluidPartNo          
            text = text.Replace("%@19", FluidName);     //FluidName                 

            return text;
        }

        /// <summary>
        /// Parses a volume written with a dot decimal separator, optionally multiplies and rounds
        /// it, and returns it with a dot again. Passing 0 for multiplyWith skips scaling, and -1
        /// for numberOfDecimals skips rounding.
        /// </summary>
        private static string GetDecimalString(String decimalIn, Int32 numberOfDecimals, Int32 multiplyWith)
        {
            // Conversion follows the current culture, so the input is adapted to that culture's
            // separator before Convert.ToDecimal.
            char delimiter = Convert.ToChar(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

            Decimal dDecimalIn;
            // Under a comma-decimal culture, 1.25 becomes 1,25 so that it parses as one and a
            // quarter rather than as 125.
            if (delimiter == ',')
                dDecimalIn = Convert.ToDecimal(decimalIn.Replace(".", ","));
            else
                dDecimalIn = Convert.ToDecimal(decimalIn);

            if (multiplyWith != 0)
                dDecimalIn = dDecimalIn * multiplyWith;

            // Math.Round on a decimal uses banker's rounding, so 12.345 rounded to two places
            // gives 12.34 and 12.355 gives 12.36.
            if (numberOfDecimals > -1)
                dDecimalIn = Math.Round(dDecimalIn, numberOfDecimals);

            // decimal.ToString keeps trailing zeros from the scale, so 1.25 times 10 gives 12.50.
            String result = dDecimalIn.ToString();
            if (delimiter == ',')
                result = result.Replace(",", ".");
            return result;
        }

        /// <summary>
        /// Tests the text against the invariant culture with NumberStyles.Any, which accepts a dot
        /// decimal point together with signs, spaces, thousands separators and exponents.
        /// </summary>
        private static Boolean IsInvariantNumber(String decToCheck)
        {
            double d;
            return double.TryParse(decToCheck, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out d);
        }
    }
}
