/*
 * Data shapes exchanged with the API as JSON. VisitorModel is serialized as the body of the
 * new-visitor POST, and Newtonsoft includes both its public fields and its auto-properties, keyed
 * by member name. KioskRegistrationResponse pairs registration data with the usual success and
 * message flags.
 */
using ProjectHorizonKiosk.DataModels;
using System.Collections.Generic;

namespace ProjectHorizonKiosk.ApiClasses
{
    public class KioskRegistrationResponse
    {  
        public DataModels.RegisterKioskResponseModel.RegisterKioskModel RegisterKioskData { get; set; }
        public bool success { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// Mixes plain fields and properties, and Newtonsoft treats both the same, so renaming any
    /// member changes the JSON key the server receives.
    /// </summary>
    public class VisitorModel
    {

        public string id;
        public string name;
        public string email;
        public string phone;
        public string host_name;
        public string host_email;
        public string host_phone;
        public string kiosk;
        public string account;
        public bool notify_byemail;
        public List<CustomQuestionAnswers> entries { get; set; }
        public List<Document> documents { get; set; }
        public string signed_out_by { get; set; }
        /// <summary>
        /// Entry and exit times are carried as strings, so their format is set by whoever fills
        /// them in.
        /// </summary>
        public string local_entry_date_time { get; set; }
        public string local_exit_date_time { get; set; }
        public string signed_nda { get; set; }
        public Employee host { get; set; }
        public Invitation invitation { get; set; }

        public string expected_signout_time { get; set; }
        public string local_utc_midnight { get; set; }
        public bool auto_signout_midnight { get; set; }
    }

    /// <summary>
    /// Holds one document, with its signature and signed content as strings.
    /// </summary>
    public class Document
    {
        public string id { get; set; }
        public string title { get; set; }
        public string content { get; set; }
        public string signature { get; set; }
        public string signed_content { get; set; }
    }
}
