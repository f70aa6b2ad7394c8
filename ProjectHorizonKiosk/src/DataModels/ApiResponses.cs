/*
 * Shapes of the kiosk API's answers. Each response class adds its own payload to the success flag,
 * message and id that it inherits. The nested classes carry invitations, employees, locations and
 * custom-question answers.
 */
using System.Collections.Generic;
using ProjectHorizonKiosk.ApiClasses;

namespace ProjectHorizonKiosk.DataModels
{
    /// <summary>
    /// Every answer of the kiosk API carries these flags; id is the licence key on activation.
    /// </summary>
    public class ApiResponseResult
    {
        public bool success { get; set; }
        public string message { get; set; }
        public string id { get; set; }
    }

    public class InviteResponse : ApiResponseResult
    {
        public Invitation invitation { get; set; }
    }

    public class Invitation
    {
        public string name { get; set; }
        public string email { get; set; }
        public string company { get; set; }
        /// <summary>
        /// "yyyy-MM-dd".
        /// </summary>
        public string invite_date { get; set; }
        public Employee employee { get; set; }
    }

    public class VisitorsResponse : ApiResponseResult
    {
        public string visitor_id { get; set; }
    }

    public class Lat_Long
    {
        /// <summary>
        /// Filled from the device's location fix and posted on each heartbeat round.
        /// </summary>
        public double latitude { get; set; }
        public double longitude { get; set; }
    }

    public class VisitorNdaResult : ApiResponseResult
    {
        /// <summary>
        /// The sign-in view model treats a null list as empty and joins each document's title and
        /// content into one HTML page.
        /// </summary>
        public List<Document> documents { get; set; }
    }

    public class Employee
    {
        public string name { get; set; }
        public string email { get; set; }
    }

    public class EmployeesResponse : ApiResponseResult
    {
        /// <summary>
        /// When this is null, the host search shows an empty hint list.
        /// </summary>
        public List<Employee> employees { get; set; }
    }

    public class CustomQuestionAnswers
    {
        public string field_name { get; set; }
        public string answer { get; set; }
    }

    namespace RegisterKioskResponseModel
    {
        public class RegisterKioskModel
        {
        }
    }
}
