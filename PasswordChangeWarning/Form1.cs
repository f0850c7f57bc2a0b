/*
 * Reads a settings XML file from the application folder, expands its placeholder parameters,
 * copies the known parameters onto the static settings object, and uses the stored password-change
 * date and interval to fill in a warning message. On load, Form1_Load builds the path to an
 * executable next to the program, calls GetSettings, then replaces tokens in the label text with
 * the last-changed date, the computed expiry date and that path. GetSettings makes three passes
 * over the first table of the XML: collect Custom_ rows as placeholders, substitute them into the
 * other rows, then map rows by name onto settings members. The button launches the executable
 * whose path Form1_Load stored.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using ManagedCSharp;

namespace PasswordChangeWarning
{
    public partial class Form1 : Form
    {
         /// <summary>
         /// The label text built here comes from the form's resources and carries the tokens that
         /// Form1_Load replaces.
         /// </summary>
         public Form1()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Static, so the parsed data outlives the form instance; GetSettings replaces both tables
        /// on every call.
        /// </summary>
        private static DataSet dsXML;
        private static DataTable dtsettings;
        /// <summary>
        /// Set in Form1_Load and read by button1_Click, so the click handler depends on load having
        /// run first.
        /// </summary>
        private string MELVOLIXSettingsPath;



        /// <summary>
        /// Returns 1 when every pass completes and 0 on any exception, such as a missing file, a
        /// file with no tables, or rows without the ParameterName, ParameterValue or ParameterType
        /// columns. An exception partway through the last pass leaves the settings members assigned
        /// before it in place.
        /// </summary>
        private static int GetSettings(string SettingsXmlFileName)
        {
            try
            {
                dsXML = new DataSet("MELVOLIX");
                dsXML.ReadXml(SettingsXmlFileName);
                dtsettings = dsXML.Tables[0];

                // Holds one row per Custom_ parameter: the placeholder text to search for and the
                // value to put in its place.
                DataTable dtPlaceholders = new DataTable();
                dtPlaceholders.Columns.Add("ParamName");
                dtPlaceholders.Columns.Add("Value");

                if (dtsettings.Rows.Count > 0)
                {
                    DataRow placeholderRow;
                    string parameterName = "";
                    string parametervalue = "";
                    foreach (DataRow dr in dtsettings.Rows)
                    {
                        parameterName = dr["ParameterName"].ToString();

                        if (parameterName.StartsWith("Custom_"))
                        {
                            placeholderRow = dtPlaceholders.NewRow();
                            // Replace removes every occurrence of "Custom_", not only the prefix;
                            // for example, "Custom_Pwd" becomes the placeholder "%@Pwd".
                            placeholderRow["ParamName"] = @"%@" + parameterName.Replace("Custom_", "");
                            parametervalue = dr["ParameterValue"].ToString();

                            if (dr["ParameterType"].ToString() == "Password")
                            {
                                // Only values whose ParameterType is exactly "Password" are
                                // decoded before use as a replacement; all other values are used
                                // as stored.
                                parametervalue = FromAscciReverse(parametervalue);
                            }

                            placeholderRow["Value"] = parametervalue;
                            dtPlaceholders.Rows.Add(placeholderRow);
                        }
                    }



                    // Placeholders are applied in table order, and matching is by ordinal
                    // substring. A placeholder such as "%@Pwd" therefore also rewrites part of
                    // "%@PwdOld" if it comes first. A value inserted by an earlier placeholder can
                    // itself be replaced by a later one.
                    foreach (DataRow customRow in dtPlaceholders.Rows)
                    {

                        foreach (DataRow dr in dtsettings.Rows)
                        {
                            parameterName = dr["ParameterName"].ToString();
                            // Custom_ rows are never rewritten, so their values stay as stored,
                            // for example the password date and interval read below.
                            if (!parameterName.StartsWith("Custom_"))
                            {
                                if (dr["ParameterValue"].ToString().Contains(customRow["ParamName"].ToString()))
                                {
                                    dr["ParameterValue"] = dr["ParameterValue"].ToString().Replace(customRow["ParamName"].ToString(), customRow["Value"].ToString());
                                }
                            }
                        }

                    }

                    // Names are matched by equality for most parameters but by Contains for the
                    // Token_URL and most IsJobValid_ entries. Because the first matching branch
                    // wins, a name containing one of those fragments is taken by the earlier
                    // Contains test.
                    foreach (DataRow dr in dtsettings.Rows)
                    {
                        parameterName = dr["ParameterName"].ToString();
                        if (parameterName == "Log_SeverityLevel")
                            settings.LogSeverityLevel = dr["ParameterValue"].ToString();
                        else if (parameterName == "Log_FileName")
                            settings.LogFileName = dr["ParameterValue"].ToString();
                        else if (parameterName == "Log_MaxLines")
                        {
                            // A non-integer or out-of-range value falls back to 200 lines.
                            if (IsNumeric(dr["ParameterValue"].ToString()))
                                settings.LogMaxLines = Convert.ToInt32(dr["ParameterValue"].ToString());
                            else
                                settings.LogMaxLines = 200;
                        }
                        else if (parameterName == "Custom_TorronixPasswordLastChangedDate" )
                        {
                            DateTime dtime;
                            // TryParse guards the conversion, and both use the current culture, so
                            // a text that fails to parse yields the current time as the
                            // last-changed date.
                            if (DateTime.TryParse(dr["ParameterValue"].ToString(), out dtime))
                            { settings.PasswordLastChangedDate = Convert.ToDateTime(dr["ParameterValue"].ToString()); }
                            else
                            { settings.PasswordLastChangedDate = DateTime.Now; }
                        }
                        else if (parameterName == "Custom_TorronixPasswordChangeInterval")
                        {
                            // GetInt turns a missing or non-numeric interval into 0 days, which
                            // makes the expiry date equal to the last-changed date.
                            settings.PasswordChangeInterval = GetInt(dr["ParameterValue"].ToString());
                        }
                        else if (parameterName == "Token_Activated")
                        {
                            // Only the exact text "1" activates the token; "true", " 1" or an
                            // empty value all give false.
                            if(dr["ParameterValue"].ToString()=="1")
                            { settings.TokenActivated = true; }
                            else
                            { settings.TokenActivated = false; }
                        }
                        else if (parameterName.Contains("Token_URL"))
                            settings.TokenUrl = dr["ParameterValue"].ToString();
                        else if (parameterName == "Token_Method")
                            settings.TokenMethod = dr["ParameterValue"].ToString();
                        else if (parameterName == "Token_ContentType")
                            settings.Token_ContentType = dr["ParameterValue"].ToString();
                        else if (parameterName == "Token_VariableName")
                            settings.TokenVariableName = dr["ParameterValue"].ToString();
                        else if (parameterName == "Token_Query")
                            settings.TokenQuery = dr["ParameterValue"].ToString();
                        else if (parameterName.Contains("IsJobValid_URL"))
                            settings.IsJobValid_URL = dr["ParameterValue"].ToString();
                        else if (parameterName.Contains("IsJobValid_Method"))
                            settings.IsJobValid_Method = dr["ParameterValue"].ToString();
                        else if (parameterName.Contains("IsJobValid_ContentType"))
                            settings.IsJobValid_ContentType = dr["ParameterValue"].ToString();
                        else if (parameterName.Contains("IsJobValid_Headers"))
                            settings.IsJobValid_Headers = dr["ParameterValue"].ToString();
                        else if (parameterName.Contains("IsJobValid_Body"))
                            settings.IsJobValid_Body = dr["ParameterValue"].ToString();
                        else if (parameterName.Contains("IsJobValid_ResultStatus"))
                            settings.IsJobValid_ResultStatus = dr["ParameterValue"].ToString();
                        else if (parameterName == "IsJobValid_ResultDescription")
                            settings.IsJobValid_ResultDescription = dr["ParameterValue"].ToString();
                        else if (parameterName == "IsJobValid_ValidResult")
                            settings.IsJobValid_ValidResult = dr["ParameterValue"].ToString();
                        else if (parameterName == "IsJobValid_ResultDescriptionList")
                            settings.IsJobValid_ResultDescriptionList = dr["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_URL")
                            settings.ForwardTransaction_URL = dr["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_Method")
                            settings.ForwardTransaction_Method = dr["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_ContentType")
                            settings.ForwardTransaction_ContentType = dr["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_Headers")
                            settings.ForwardTransaction_Headers = dr["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_Body")
                            settings.ForwardTransaction_Body = dr["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_ResultStatus")
                            settings.ForwardTransaction_ResultStatus = dr["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_ResultDescription")
                            settings.ForwardTransaction_ResultDescription = dr["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_SuccessResult")
                            settings.ForwardTransaction_SuccessResult = dr["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_SuccessWithWarning")
                            settings.ForwardTransaction_SuccessWithWarning = dr["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_RetryResult")
                            settings.ForwardTransaction_RetryResult = dr["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_ResultDescriptionList")
                            settings.ForwardTransaction_ResultDescriptionList = dr["ParameterValue"].ToString();
                        else if (parameterName == "ForwardTransaction_BlockOrder")
                            settings.ForwardTransaction_BlockOrder = dr["ParameterValue"].ToString();
                        else if (parameterName == "OCPmail_Activated")
                            settings.OCPmail_Activated = dr["ParameterValue"].ToString();
                        else if (parameterName == "OCPmail_SMTPserver")
                            settings.OCPmail_SMTPserver = dr["ParameterValue"].ToString();
                        else if (parameterName == "OCPmail_SmtpPort")
                            settings.OCPmail_SmtpPort = dr["ParameterValue"].ToString();
                        else if (parameterName == "OCPmail_FromAddress")
                            settings.OCPmail_FromAddress = dr["ParameterValue"].ToString();
                        else if (parameterName == "OCPmail_ToAddress")
                            settings.OCPmail_ToAddress = dr["ParameterValue"].ToString();
                        else if (parameterName == "OCPmail_Subject")
                            settings.OCPmail_Subject = dr["ParameterValue"].ToString();
                        else if (parameterName == "OCPmail_Message")
                            settings.OCPmail_Message = dr["ParameterValue"].ToString();
                        else if (parameterName == "OCPmail_EnableSsl")
                            settings.OCPmail_EnableSsl = dr["ParameterValue"].ToString();
                        else if (parameterName == "OCPmail_DefaultCredentials")
                            settings.OCPmail_DefaultCredentials = dr["ParameterValue"].ToString();
                        else if (parameterName == "OCPmail_User")
                            settings.OCPmail_User = dr["ParameterValue"].ToString();
                        else if (parameterName == "OCPmail_Password")
                            settings.OCPmail_Password = dr["ParameterValue"].ToString();
                    }

                }
                return 1;
            }
            catch (Exception)
            {
                return 0;
            }

        }
        /// <summary>
        /// int.TryParse accepts optional sign and surrounding whitespace but rejects decimals and
        /// values outside the int range, so "2147483648" gives false.
        /// </summary>
        private static bool IsNumeric(string s)
        {
            int temp;
            return int.TryParse(s, out temp);
        }
        /// <summary>
        /// Reverses the whole string, then reads it two characters at a time as hexadecimal
        /// character codes. For example, "1424" reverses to "4241", and 0x42 and 0x41 become "BA".
        /// </summary>
        public static string FromAscciReverse(string hexString)
        {
            try
            {
                hexString = Reverse(hexString);
                string ascii = string.Empty;

                // Steps by two because each character is encoded as two hex digits. An odd length
                // makes the final Substring throw, which ends in the catch block.
                for (int i = 0; i < hexString.Length; i += 2)
                {
                    // convert hex to decimal
                    char cc = Convert.ToChar(Convert.ToUInt32(hexString.Substring(i, 2), 16));
                    // convert the decimal to character
                    ascii += cc;
                }

                return ascii;
            }
            catch (Exception exp)
            {
                // On a non-hex pair or an odd length, only the message is written to the console
                // and an empty string is returned, so the caller receives an empty password value.
                Console.WriteLine(exp.Message);
            }

            return string.Empty;
        }
        /// <summary>
        /// Reverses UTF-16 code units; for the hex digit strings passed in by FromAscciReverse,
        /// that is the same as reversing characters.
        /// </summary>
        public static string Reverse(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }
        /// <summary>
        /// Examples: "90" gives 90, while "abc", "" and "1.5" give 0; the TryParse check keeps
        /// Convert.ToInt32 from throwing.
        /// </summary>
        private static int GetInt(string s)
        {
            if (IsNumeric(s))
            {
                return Convert.ToInt32(s);
            }
            else
            { return 0; }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            try
            {
                // Both paths are relative to the folder of the running executable, not the current
                // working directory.
                MELVOLIXSettingsPath = Path.Combine(Application.StartupPath, "MELVOLIXSettings.exe");
                // The return value is not checked; the date and interval below are read from
                // settings whether or not loading succeeded.
                GetSettings(Path.Combine(Application.StartupPath, "GDS_Rest.xml"));
                string LastChangedDate = settings.PasswordLastChangedDate.ToString("yyyy-MM-dd");
                int changeinterval = settings.PasswordChangeInterval;
                // The expiry date is the last-changed date plus the interval in days; with an
                // interval of 90, it is 90 days after the last change.
                DateTime endDate = settings.PasswordLastChangedDate.AddDays(changeinterval);
                string orgtext = label1.Text;
                // These tokens must match the text of the label1.Text resource exactly, including
                // "@MELVOLIXStettingsPath". Any exception leaves the label's text unchanged.
                orgtext = orgtext.Replace("@LastChanged", LastChangedDate);
                orgtext = orgtext.Replace("@EndDate", endDate.ToString("yyyy-MM-dd"));
                orgtext = orgtext.Replace("@MELVOLIXStettingsPath", MELVOLIXSettingsPath);
                label1.Text = orgtext;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Starts the executable at the path built in Form1_Load; there is no try block here, so a
        /// failure to start it surfaces as an exception from this handler.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            Process.Start(MELVOLIXSettingsPath);
 
        }
    }
}
