/*
 * Values are copied from the entry view model as it opens the badge page. The view model's later
 * reset reassigns its fields rather than emptying them, so this model keeps what it was given.
 */
using System.Collections.Generic;

namespace ProjectHorizonKiosk.DataModels
{
    /// <summary>
    /// What the signed-document step hands to the badge page.
    /// </summary>
    public class VisitorEntryTransferableDatamodel
    {
        public string NdaContent { get; set; }
        public string VisitorsName { get; set; }
        public string VisitorsEmail { get; set; }
        public string VisitorsPhone { get; set; }
        public string SignatureBase64Stream { get; set; }
        public List<CustomQuestionAnswers> customQuestionAnswers { get; set; }
        public Employee host { get; set; }
        public Invitation InvitationData { get; set; }
        public string ExpectedSignoutTime { get; set; }
        public bool signout_at_midnight { get; set; }
    }
}
