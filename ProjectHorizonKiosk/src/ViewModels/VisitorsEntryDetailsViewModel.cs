/*
 * Holds one visitor's entries for binding and drives the sign-in from the field checks, through
 * the documents, to the badge page. The page registered with RegisterEntryPageCallback receives
 * alerts, progress, custom questions and navigation, and NextPage picks its step from that page's
 * type. NumberOfStrokes, SignatureBase64Stream and IsDocumentAccecpted are set from outside this
 * class and read here. SignInConfig decides which fields are required, and ClearEveryThing resets
 * everything between visitors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ProjectHorizonKiosk.ApiClasses;
using ProjectHorizonKiosk.DataModels;
using ProjectHorizonKiosk.HelperClasses;
using ProjectHorizonKiosk.Views;
using Xamarin.Forms;

namespace ProjectHorizonKiosk.ViewModels
{
    /// <summary>
    /// One visitor's sign-in, shared by the entry page and the document page.
    /// </summary>
    public class VisitorsEntryDetailsViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised by ClearEveryThing so that a handler, such as a signature view, can wipe its own
        /// drawing; with no handler attached, nothing happens.
        /// </summary>
        public event Action ClearSignaturePad;

        /// <summary>
        /// Holds the last page registered; the step logic, the alerts and the navigation all go
        /// through it, so registering another page changes what NextPage does.
        /// </summary>
        private IEntryPageInterface entryPage;

        private bool isEntryGridVisible = true;
        public bool IsEntryGridVisible { get { return isEntryGridVisible; } set { Set(ref isEntryGridVisible, value); } }
        private bool isDocumentAcknowledgeGridVisible;
        public bool IsDocumentAcknowledgeGridVisible { get { return isDocumentAcknowledgeGridVisible; } set { Set(ref isDocumentAcknowledgeGridVisible, value); } }
        private HtmlWebViewSource htmlBrowserSource;
        public HtmlWebViewSource HtmlBrowserSource { get { return htmlBrowserSource; } set { Set(ref htmlBrowserSource, value); } }
        private string visitorName;
        public string VisitorName { get { return visitorName; } set { Set(ref visitorName, value); } }
        private string visitorEmail;
        public string VisitorEmail { get { return visitorEmail; } set { Set(ref visitorEmail, value); } }
        private string visitorPhone;
        public string VisitorPhone { get { return visitorPhone; } set { Set(ref visitorPhone, value); } }
        private string visitorHost;
        public string VisitorHost { get { return visitorHost; } set { Set(ref visitorHost, value); } }
        private string visitorCompany;
        public string VisitorCompany { get { return visitorCompany; } set { Set(ref visitorCompany, value); } }
        private string dateToday;
        public string DateToday { get { return dateToday; } set { Set(ref dateToday, value); } }
        private ObservableCollection<Employee> entryHints;
        public ObservableCollection<Employee> EntryHints { get { return entryHints; } set { Set(ref entryHints, value); } }

        /// <summary>
        /// Every field is asked for until a configuration says otherwise.
        /// </summary>
        public bool IsNameRequired { get { return SignInConfig?.is_name_required ?? true; } }
        public bool IsEmailRequired { get { return SignInConfig?.is_email_required ?? true; } }
        public bool IsPhoneRequired { get { return SignInConfig?.is_phone_required ?? true; } }
        public bool IsHostRequired { get { return SignInConfig?.is_host_required ?? true; } }

        private SigninFlowConfiguration signInConfig;
        /// <summary>
        /// Also hands the configuration to the registered page, which lays out its questions.
        /// </summary>
        public SigninFlowConfiguration SignInConfig
        {
            get { return signInConfig; }
            set
            {
                signInConfig = value;
                // The four Is*Required getters have no fields of their own and read SignInConfig,
                // so their bindings are notified here.
                OnPropertyChanged(nameof(IsNameRequired));
                OnPropertyChanged(nameof(IsEmailRequired));
                OnPropertyChanged(nameof(IsPhoneRequired));
                OnPropertyChanged(nameof(IsHostRequired));
                // A page registered after this setter ran gets no questions from it.
                entryPage?.UpdateQuestions(value);
            }
        }

        private NotifyConfiguration notifyConfig = new NotifyConfiguration();
        /// <summary>
        /// A null assignment becomes an all-false default, and the initializer does the same, so
        /// NotifyConfig is never null.
        /// </summary>
        public NotifyConfiguration NotifyConfig { get { return notifyConfig; } set { notifyConfig = value ?? new NotifyConfiguration(); } }

        public Employee SelectedHost { get; set; }
        public bool IsHostSelected { get; set; }
        public bool IsHostJustSelected { get; set; }
        public Invitation InvitationData { get; set; }
        public List<CustomQuestionAnswers> CustomQuestionsAnswers { get; set; }
        /// <summary>
        /// NextPage requires at least one stroke and a non-blank SignatureBase64Stream before it
        /// opens the badge page.
        /// </summary>
        public int NumberOfStrokes { get; set; }
        public bool IsDocumentAccecpted { get; set; }
        public string SignatureBase64Stream { get; set; }
        /// <summary>
        /// Built from the loaded documents and carried into the badge-page model.
        /// </summary>
        private string NdaContent;

        public ICommand VisitorHostSearchCommand { get; }
        public ICommand NextPageCommand { get; }
        public ICommand GoBackCommand { get; }
        public ICommand ClearAllDataCommand { get; }

        public VisitorsEntryDetailsViewModel()
        {
            // A blank text and the name of the host already selected start no search.
            VisitorHostSearchCommand = new Command<string>(SearchHost, text => !string.IsNullOrWhiteSpace(text) && text != SelectedHost?.name);
            NextPageCommand = new Command(NextPage);
            GoBackCommand = new Command(() => entryPage?.NavigateTo(PageIds.Camera));
            ClearAllDataCommand = new Command(ClearEveryThing);
        }

        public void RegisterEntryPageCallback(IEntryPageInterface page)
        {
            entryPage = page;
        }

        /// <summary>
        /// Null until activation stores a key; the API calls receive it as it is.
        /// </summary>
        private static string LicenseKey
        {
            get { return (string)UtilityClass.GetPropertyData(UtilityClass.Variablenameclass.LicenseKeyPropertyStorageName); }
        }

        private async void SearchHost(string text)
        {
            // Each answer replaces the hint list rather than adding to it.
            EmployeesResponse response = await ApiClient.SearchEmployeeByName(LicenseKey, text);
            if (response.success)
                EntryHints = new ObservableCollection<Employee>(response.employees ?? new List<Employee>());
            else
                entryPage?.DisplayAlertMessage(response.message);
        }

        /// <summary>
        /// From the entry page: checks the fields, loads the documents and opens the document page.
        /// From the document page: with the documents accepted and signed, opens the badge page.
        /// </summary>
        private async void NextPage()
        {
            // The step is the page on screen, so a visitor sent back from the document page
            // starts again at the entry step.
            if (entryPage is DocumentVerificationPage)
            {
                // All three conditions must hold. If any one fails, the method returns without an
                // alert and the visitor stays on the document page.
                if (!IsDocumentAccecpted || NumberOfStrokes < 1 || string.IsNullOrWhiteSpace(SignatureBase64Stream))
                    return;
                // signout_at_midnight falls back to false, and ExpectedSignoutTime to null, while
                // no sign-in configuration is set.
                var model = new VisitorEntryTransferableDatamodel
                {
                    NdaContent = NdaContent,
                    VisitorsName = VisitorName,
                    VisitorsEmail = VisitorEmail,
                    VisitorsPhone = VisitorPhone,
                    SignatureBase64Stream = SignatureBase64Stream,
                    customQuestionAnswers = CustomQuestionsAnswers,
                    host = SelectedHost,
                    InvitationData = InvitationData,
                    ExpectedSignoutTime = SignInConfig?.expected_signout_time,
                    signout_at_midnight = SignInConfig?.signout_at_midnight ?? false
                };
                await Application.Current.MainPage.Navigation.PushAsync(new VisitorsBadgePrintPage(model));
                return;
            }
            // Nothing is checked or loaded until a page has registered.
            if (entryPage == null)
                return;
            // Only the first missing field is named, in this order: with name and email both
            // required and blank, the alert reads "Please fill in Full Name". The host counts only
            // once SelectedHost is set, whatever text VisitorHost holds.
            string missing = IsNameRequired && string.IsNullOrWhiteSpace(VisitorName) ? "Full Name"
                : IsEmailRequired && string.IsNullOrWhiteSpace(VisitorEmail) ? "Email Address"
                : IsPhoneRequired && string.IsNullOrWhiteSpace(VisitorPhone) ? "Phone"
                : IsHostRequired && SelectedHost == null ? "Host" : null;
            if (missing != null)
            {
                entryPage.DisplayAlertMessage("Please fill in " + missing, "Required");
                return;
            }
            // A false answer from the page stops the step here, before any call to the server.
            if (!await entryPage.GetCustomAnswers())
            {
                entryPage.DisplayAlertMessage("Please answer the required questions", "Required");
                return;
            }
            entryPage.ShowProgressBar(true);
            VisitorNdaResult nda = await ApiClient.GetNdaTextAsync(LicenseKey);
            // The progress bar is hidden before the result is checked, so it does not stay up
            // after a failure.
            entryPage?.ShowProgressBar(false);
            if (!nda.success)
            {
                entryPage?.DisplayAlertMessage(nda.message);
                return;
            }
            // For two documents titled A and B, this gives "<h3>A</h3>", then A's content, then
            // "<h3>B</h3>" and B's content; a null list gives an empty string.
            NdaContent = string.Concat((nda.documents ?? new List<Document>()).Select(d => "<h3>" + d.title + "</h3>" + d.content));
            HtmlBrowserSource = new HtmlWebViewSource { Html = "<html><body>" + NdaContent + "</body></html>" };
            IsDocumentAcknowledgeGridVisible = true;
            // A new document page is pushed each time the entry step passes.
            await Application.Current.MainPage.Navigation.PushAsync(new DocumentVerificationPage());
        }

        /// <summary>
        /// Forgets the visitor and shows the entry grid again.
        /// </summary>
        public void ClearEveryThing()
        {
            // Each Set raises its own change, so the bound entries empty one at a time.
            VisitorName = VisitorEmail = VisitorPhone = VisitorHost = VisitorCompany = null;
            SelectedHost = null;
            IsHostSelected = IsHostJustSelected = false;
            InvitationData = null;
            CustomQuestionsAnswers = null;
            EntryHints = null;
            SignatureBase64Stream = NdaContent = null;
            HtmlBrowserSource = null;
            NumberOfStrokes = 0;
            IsDocumentAccecpted = false;
            // The handlers run before the grids switch back.
            ClearSignaturePad?.Invoke();
            IsEntryGridVisible = true;
            IsDocumentAcknowledgeGridVisible = false;
        }

        /// <summary>
        /// Assigns and notifies without comparing, so even an equal value raises PropertyChanged.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Takes no CallerMemberName, so callers such as the SignInConfig setter pass the name of a
        /// computed property.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
