/*
 * Holds process-wide configuration as static read-write properties, grouped by prefix into token
 * retrieval, password rotation, logging, job validation, transaction forwarding and mail settings.
 * Nothing here assigns or checks a value, so until other code sets them, strings read as null,
 * ints as 0, the bool as false and the date as DateTime.MinValue. Because the class is static,
 * every reader and writer shares one copy without locking.
 */
namespace ManagedCSharp
{
    public static class settings
    {
        /// <summary>
        /// This token switch is the class's only bool; the mail flags below are held as strings.
        /// </summary>
        public static bool TokenActivated { get; set; }
        public static string TokenUrl { get; set; }
        public static string TokenMethod { get; set; }
        public static string Token_ContentType { get; set; }
        public static string TokenVariableName { get; set; }
        public static string TokenQuery { get; set; }

        /// <summary>
        /// Unset, this reads as DateTime.MinValue; this code fixes no unit for the interval below.
        /// </summary>
        public static System.DateTime PasswordLastChangedDate { get; set; }
        public static int PasswordChangeInterval { get; set; }

        public static string LogSeverityLevel { get; set; }
        public static int LogMaxLines { get; set; }
        public static string LogFileName { get; set; }

        /// <summary>
        /// The IsJobValid_ and ForwardTransaction_ groups each pair request fields (URL, method,
        /// content type, headers, body) with result fields, all held as text.
        /// </summary>
        public static string IsJobValid_RemoveLeadingZeros { get; set; }
        public static string IsJobValid_URL { get; set; }
        public static string IsJobValid_Method { get; set; }
        public static string IsJobValid_ContentType { get; set; }
        public static string IsJobValid_Headers { get; set; }
        public static string IsJobValid_Body { get; set; }
        public static string IsJobValid_ResultStatus { get; set; }
        public static string IsJobValid_ResultDescription { get; set; }
        public static string IsJobValid_ValidResult { get; set; }
        public static string IsJobValid_ResultDescriptionList { get; set; }

        public static string ForwardTransaction_URL { get; set; }
        public static string ForwardTransaction_Method { get; set; }
        public static string ForwardTransaction_ContentType { get; set; }
        public static string ForwardTransaction_Headers { get; set; }
        public static string ForwardTransaction_Body { get; set; }
        public static string ForwardTransaction_ResultStatus { get; set; }
        public static string ForwardTransaction_ResultDescription { get; set; }
        public static string ForwardTransaction_SuccessResult { get; set; }
        public static string ForwardTransaction_SuccessWithWarning { get; set; }
        public static string ForwardTransaction_RetryResult { get; set; }
        public static string ForwardTransaction_ResultDescriptionList { get; set; }
        public static string ForwardTransaction_BlockOrder { get; set; }

        /// <summary>
        /// The mail flags and port are strings, so any boolean or numeric use must parse them, and
        /// int.Parse throws on a port that is still null.
        /// </summary>
        public static string OCPmail_Activated { get; set; }
        public static string OCPmail_SMTPserver { get; set; }
        public static string OCPmail_SmtpPort { get; set; }
        public static string OCPmail_FromAddress { get; set; }
        public static string OCPmail_ToAddress { get; set; }
        public static string OCPmail_Subject { get; set; }
        public static string OCPmail_Message { get; set; }
        public static string OCPmail_EnableSsl { get; set; }
        public static string OCPmail_DefaultCredentials { get; set; }
        public static string OCPmail_User { get; set; }
        public static string OCPmail_Password { get; set; }
    }
}
