/*
 * Settings the server sends for the kiosk, in three groups. Setting UtilityClass.Configurations
 * hands appearance to the sign-in prompt view model, and signin_flow and notify to the
 * entry-details view model.
 */
using System.Collections.Generic;

namespace ProjectHorizonKiosk.DataModels
{
    public class ConfigurationResponse : ApiResponseResult
    {
        public Configurations configurations { get; set; }
    }

    public class Configurations
    {
        public AppearanceConfiguration appearance { get; set; }
        public SigninFlowConfiguration signin_flow { get; set; }
        public NotifyConfiguration notify { get; set; }
    }

    /// <summary>
    /// Colours are hex codes such as "#1E88E5".
    /// </summary>
    public class AppearanceConfiguration
    {
        public string tagline { get; set; }
        /// <summary>
        /// Color.FromHex turns the two button codes into the prompt's bound colours; the two
        /// toolbar codes go to the page registered with the prompt view model.
        /// </summary>
        public string button_background { get; set; }
        public string button_text_color { get; set; }
        public string toolbar_color { get; set; }
        public string toolbar_text_color { get; set; }
    }

    public class SigninFlowConfiguration
    {
        /// <summary>
        /// The four required flags count as true while no sign-in configuration is set.
        /// </summary>
        public bool is_name_required { get; set; }
        public bool is_email_required { get; set; }
        public bool is_phone_required { get; set; }
        public bool is_host_required { get; set; }
        /// <summary>
        /// Copied unparsed into the model that the badge page receives.
        /// </summary>
        public string expected_signout_time { get; set; }
        public bool signout_at_midnight { get; set; }
        public List<CustomQuestions> customQuestions { get; set; }
    }

    public class CustomQuestions
    {
        public string FieldName { get; set; }
        public bool IsRequired { get; set; }
    }

    public class NotifyConfiguration
    {
        /// <summary>
        /// When notify is null, the entry view model puts a default, all-false instance in its
        /// place.
        /// </summary>
        public bool notify_host_by_mail { get; set; }
    }
}
