/*
 * Runs the visitor-details step of the kiosk sign-in. On each appearing it hooks into the shared
 * entry-details view model, may animate the buttons and logo, rebuilds the custom-question inputs
 * from the sign-in configuration and empties the invite code boxes. Six one-character entries
 * collect an invite code, and focus moves from box to box as each one fills. Once all six hold
 * text, the code goes to ApiClient, and an unexpired invitation prefills the visitor and host
 * fields. Answers in the generated question controls are copied into the view model's answer list
 * when GetCustomAnswers runs. Hooks made in OnAppearing are undone in OnDisappearing.
 */
using ProjectHorizonKiosk.CustomControls;
using ProjectHorizonKiosk.CustomViews;
using ProjectHorizonKiosk.DataModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using ProjectHorizonKiosk.HelperClasses;
using ProjectHorizonKiosk.ApiClasses;

namespace ProjectHorizonKiosk.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitorsEntryDetailsPage : MyBaseContentPage, IEntryPageInterface
    {
        /// <summary>
        /// The entrance animation runs on appearing only while this is false.
        /// </summary>
        private bool _hasAnimated;

        /// <summary>
        /// Holds the same object read from GetViewModels.EntryDetailsViewModel in the constructor,
        /// so both names in this class reach one view model.
        /// </summary>
        private ViewModels.VisitorsEntryDetailsViewModel viewmodel;

        public VisitorsEntryDetailsPage()
        {
            this.InitializeComponent();
            viewmodel = ViewModels.GetViewModels.EntryDetailsViewModel;
            BindingContext = viewmodel;
            // The entry grid is shown from the moment the page is built.
            viewmodel.IsEntryGridVisible = true;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Registering here and passing null in OnDisappearing keeps the view model pointed at
            // this page only while it is on screen.
            viewmodel.RegisterEntryPageCallback(this);
            // Paired with the -= in OnDisappearing, so repeated appearings do not stack handlers.
            viewmodel.ClearSignaturePad += ClearSignaturePad;
            MessagingCenter.Subscribe<object, Exception>(this, "FileSavingException", ShowExceptions);
            // The date is built as the full month name, a comma and space, then a two-digit day, a
            // hyphen and a four-digit year, with the month name following the current culture.
            viewmodel.DateToday = DateTime.Now.ToString("MMMM") + ", " + DateTime.Now.ToString("dd-yyyy");

            if (!_hasAnimated)
            {
                AnimateViews();
            }

            CompanyImage.Source = ViewModels.GetViewModels.SigninPromptViewModel.LogoUrl;

            // Rebuilds the question controls on every appearing, because SetCustomQuestions clears
            // the layout before adding to it.
            UpdateQuestions(viewmodel.SignInConfig);

            // Returning to the page starts with all six invite code boxes empty.
            ClearInviteCode();
        }
        /// <summary>
        /// The buttons jump far off screen in 100 ms, GoBackButton to the right at +2000 and
        /// NextPageButton to the left at -2000. They then slide back to 0 together, because the
        /// GoBackButton moves are not awaited. The logo pulses to 1.5 times its size and back only
        /// after the NextPageButton slide finishes.
        /// </summary>
        private async void AnimateViews()
        {
            GoBackButton.Opacity = 0;
            GoBackButton.TranslateTo(2000, 0, 100);
            GoBackButton.Opacity = 1;

            NextPageButton.Opacity = 0;
            await NextPageButton.TranslateTo(-2000, 0, 100);
            NextPageButton.Opacity = 1;

            GoBackButton.TranslateTo(0, 0, 600, Easing.BounceIn);
            await NextPageButton.TranslateTo(0, 0, 1000, Easing.SpringOut);

            await CompanyImage.ScaleTo(1.5, 500, Easing.BounceIn);
            await CompanyImage.ScaleTo(1.0, 200, Easing.BounceOut);
        }
        /// <summary>
        /// Handles "FileSavingException" messages sent through MessagingCenter by showing the
        /// exception text in an alert.
        /// </summary>
        private async void ShowExceptions(object arg1, Exception arg2)
        {
            await DisplayAlert("Error", arg2.Message, "OK");
        }
        private void VisitorSignaturePad_Cleared(object sender, EventArgs e)
        {
            // Clearing the pad resets the stroke count and withdraws document acceptance, so a
            // cleared signature cannot count as accepted.
            viewmodel.NumberOfStrokes = 0;
            viewmodel.IsDocumentAccecpted = false;
        }
        private void ClearSignatureButton_Clicked(object sender, EventArgs e)
        {
            ClearSignaturePad();
        }
        private void ClearSignaturePad()
        {
        }
        private async void SaveSignatureButton_Clicked(object sender, EventArgs e)
        {
        }
        private async void VisitorSignaturePad_StrokeCompleted(object sender, EventArgs e)
        {
        }

        protected override void OnDisappearing()
        {
            viewmodel.RegisterEntryPageCallback(null);
            viewmodel.ClearSignaturePad -= ClearSignaturePad;
            MessagingCenter.Unsubscribe<object, Exception>(this, "FileSavingException");
            base.OnDisappearing();
        }

        private void ClearInviteCode()
        {
            try
            {
                // The chained assignment sets all six boxes to null in one statement, and any
                // exception from it is swallowed.
                first_invite_code.Text = second_invite_code.Text = third_invite_code.Text = fourth_invite_code.Text = fifth_invite_code.Text = sixth_invite_code.Text = null;
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// A null configuration or a null question list returns at once and leaves the current
        /// question controls as they are.
        /// </summary>
        public void UpdateQuestions(SigninFlowConfiguration signinFlowConfiguration)
        {
            if (signinFlowConfiguration == null)
                return;

            if (signinFlowConfiguration.customQuestions == null)
                return;

            try
            {
                ShowIndeterminateProgressBar(true);
                SetCustomQuestions(signinFlowConfiguration.customQuestions);
                ShowIndeterminateProgressBar(false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true when there are no question controls. It returns false at the first required
        /// control whose text is blank, and answers stored before that point stay in the list. It
        /// also returns false when a child is not an EntryDetailsControl, because the null cast
        /// throws inside the try. There is no await, so the task finishes synchronously.
        /// </summary>
        public async Task<bool> GetCustomAnswers()
        {
            try
            {
                var Childrens = custom_questionlayout.Children;

                if (Childrens == null) return true;

                if (Childrens.Count < 1) return true;

                foreach (View child in Childrens)
                {
                    var customControl = child as EntryDetailsControl;

                    if (customControl.AssterSikVisible && string.IsNullOrWhiteSpace(customControl.Text))
                    {
                        return false;
                    }
                    Add_Answers_toList(child);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Controls are built inside Task.Run, but each Add is marshalled to the main thread
        /// through BeginInvokeOnMainThread. A required question gets the control's AssterSikVisible
        /// flag, and the field name becomes its TitleHint.
        /// </summary>
        private async void SetCustomQuestions(List<CustomQuestions> customQuestions)
        {
            // The layout is cleared before the null check, so a null list leaves the layout empty.
            custom_questionlayout.Children.Clear();

            if (customQuestions == null) return;

            await Task.Run(() =>
            {
                foreach (var c in customQuestions)
                {
                    var CustomEntry = new EntryDetailsControl();

                    CustomEntry.AssterSikVisible = c.IsRequired;

                    CustomEntry.TitleHint = c.FieldName;

                    CustomEntry.Unfocused += CustomEntry_Unfocused;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        custom_questionlayout.Children.Add(CustomEntry);
                    });
                }
            });
        }

        /// <summary>
        /// Skips a control that still has focus or whose text is blank. An existing answer with the
        /// same field_name is removed first and the new one appended. For example, answering
        /// "Purpose" twice leaves one "Purpose" entry at the end of the list.
        /// </summary>
        private void Add_Answers_toList(View sender)
        {
            var customEntry = sender as EntryDetailsControl;

            if (customEntry == null)
                return;

            if (customEntry.IsFocused)
                return;

            if (string.IsNullOrWhiteSpace(customEntry.Text))
                return;

            // Creates the list on first use so later Any and Add calls have a list to work with.
            if (ViewModels.GetViewModels.EntryDetailsViewModel.CustomQuestionsAnswers == null)
                ViewModels.GetViewModels.EntryDetailsViewModel.CustomQuestionsAnswers = new List<CustomQuestionAnswers>();

            //if it exist then update
            if (ViewModels.GetViewModels.EntryDetailsViewModel.CustomQuestionsAnswers.Any(q => q.field_name == customEntry.TitleHint))
            {
                CustomQuestionAnswers CustomAnswer = ViewModels.GetViewModels.EntryDetailsViewModel.CustomQuestionsAnswers.FirstOrDefault(q => q.field_name == customEntry.TitleHint);
                ViewModels.GetViewModels.EntryDetailsViewModel.CustomQuestionsAnswers.Remove(CustomAnswer);
            }

            ViewModels.GetViewModels.EntryDetailsViewModel.CustomQuestionsAnswers.Add(new CustomQuestionAnswers()
            {
                answer = customEntry.Text,
                field_name = customEntry.TitleHint
            });
        }

        private void CustomEntry_Unfocused(object sender, FocusEventArgs e)
        {
        }

        /// <summary>
        /// The alert is not awaited, so this returns before the user taps OK. The title defaults to
        /// "info".
        /// </summary>
        public void DisplayAlertMessage(string message, string title = "info")
        {
            DisplayAlert(title, message, "OK");
        }

        /// <summary>
        /// Selecting an employee stores the host object and its name, then raises both host flags
        /// on the view model.
        /// </summary>
        private void EntryDetailsControl_EmployeeSelected(object sender, EntryDetailsControl.EmployeeListSelectedArgs e)
        {
            ViewModels.GetViewModels.EntryDetailsViewModel.SelectedHost = e.SelectedHint;
            viewmodel.VisitorHost = e.SelectedHint.name;
            ViewModels.GetViewModels.EntryDetailsViewModel.IsHostSelected = true;
            ViewModels.GetViewModels.EntryDetailsViewModel.IsHostJustSelected = true;
        }

        /// <summary>
        /// Only PageIds.Camera is handled; it pops this page off the navigation stack, and any
        /// other id does nothing.
        /// </summary>
        public void NavigateTo(PageIds page)
        {
            switch (page)
            {
                case PageIds.Camera:
                    Navigation.PopAsync();
                    break;
            }
        }

        /// <summary>
        /// Checks the boxes from first to sixth and moves focus to the first blank one. When all
        /// six hold text they are joined in order: "A","B","C","1","2","3" gives "ABC123", which is
        /// then looked up.
        /// </summary>
        private void Sixth_invite_code_Completed(object sender, EventArgs e)
        {
            sixth_invite_code.Unfocus();

            if (!string.IsNullOrWhiteSpace(first_invite_code.Text))
            {
                if (!string.IsNullOrWhiteSpace(second_invite_code.Text))
                {
                    if (!string.IsNullOrWhiteSpace(third_invite_code.Text))
                    {
                        if (!string.IsNullOrWhiteSpace(fourth_invite_code.Text))
                        {
                            if (!string.IsNullOrWhiteSpace(fifth_invite_code.Text))
                            {
                                if (!string.IsNullOrWhiteSpace(sixth_invite_code.Text))
                                {
                                    var invite_code = first_invite_code.Text + second_invite_code.Text + third_invite_code.Text + fourth_invite_code.Text + fifth_invite_code.Text + sixth_invite_code.Text;
                                    LoadInviteDetails(invite_code);
                                }
                                else
                                {
                                    sixth_invite_code.Focus();
                                }
                            }
                            else
                            {
                                fifth_invite_code.Focus();
                            }
                        }
                        else
                        {
                            fourth_invite_code.Focus();
                        }
                    }
                    else
                    {
                        third_invite_code.Focus();
                    }
                }
                else
                {
                    second_invite_code.Focus();
                }
            }
            else
            {
                first_invite_code.Focus();
            }
        }
        /// <summary>
        /// Without a stored license key it returns silently before any request. The progress bar is
        /// turned on before the API call and off right after it, whatever the response. A null
        /// response, a false success flag or a null invitation each ends the method with no
        /// message.
        /// </summary>
        private async void LoadInviteDetails(string invite_code)
        {
            var licenseKey = (string)UtilityClass.GetPropertyData(UtilityClass.Variablenameclass.LicenseKeyPropertyStorageName);
            if (string.IsNullOrWhiteSpace(licenseKey))
                return;

            ShowIndeterminateProgressBar(true);
            var response = await ApiClient.GetInviteResponseAsync(licenseKey, invite_code);
            ShowProgressBar(false);

            if (response == null)
                return;

            if (response.success)
            {
                var getinvite = response.invitation;

                if (getinvite == null)
                    return;

                if (string.IsNullOrWhiteSpace(getinvite.invite_date))
                {
                    ShowMainMessageFrame("Please Make Sure the Invitation is valid");
                    return;
                }

                DateTime getSelectedDate;

                try
                {
                    // invite_date must match yyyy-MM-dd exactly, and a null provider means the
                    // current culture is used. A string that does not match is caught and reported
                    // to the user.
                    getSelectedDate = DateTime.ParseExact(getinvite.invite_date, "yyyy-MM-dd", null);
                }
                catch (Exception)
                {
                    ShowMainMessageFrame("Date was in invalid format Please try again");
                    return;
                }

                Console.WriteLine(getSelectedDate);
                // Only the date parts are compared against the local clock, so an invitation dated
                // today is still accepted.
                if (getSelectedDate.Date >= DateTime.Now.Date)
                {
                    viewmodel.VisitorName = getinvite.name;
                    viewmodel.SelectedHost = getinvite.employee;
                    viewmodel.VisitorCompany = getinvite.company;
                    viewmodel.VisitorEmail = getinvite.email;
                    // An invitation without an employee leaves the host empty for the visitor to
                    // pick.
                    viewmodel.VisitorHost = getinvite.employee?.name;
                    viewmodel.InvitationData = getinvite;
                    // Raised as in EntryDetailsControl_EmployeeSelected, so the prefilled host is
                    // handled like one picked by hand.
                    viewmodel.IsHostJustSelected = true;
                }
                else
                {
                    ShowMainMessageFrame("Sorry, Invitation has expired");
                }
            }
        }
        /// <summary>
        /// Undoes every field that LoadInviteDetails prefills, so an edited code no longer carries
        /// the last invitation's data.
        /// </summary>
        private void ClearInviteData()
        {
            viewmodel.VisitorName = null;
            viewmodel.SelectedHost = null;
            viewmodel.VisitorCompany = null;
            viewmodel.VisitorEmail = null;
            viewmodel.VisitorHost = null;
            viewmodel.InvitationData = null;
        }
        private void First_invite_code_TextChanged(object sender, TextChangedEventArgs e)
        {
            var Entry = sender as Entry;
            // Any change to a box, including its clearing, drops the invitation loaded earlier.
            ClearInviteData();

            if (Entry == null)
                return;

            //just to check if the there are more than one digit or not
            try
            {
                // A null Text throws here and is ignored. Text longer than one character is cut to
                // its first character, and that assignment raises this handler again with a single
                // character.
                if (Entry.Text.Length > 1)
                {
                    Entry.Text = Entry.Text[0].ToString();
                }
            }
            catch
            {

            }

            // A non-blank box moves focus to the next box, so typing six characters in a row fills
            // all six in turn.
            if (Entry == first_invite_code)
            {
                if (!string.IsNullOrWhiteSpace(Entry.Text))
                {
                    second_invite_code.Focus();
                }
            }
            else if (Entry == second_invite_code)
            {
                if (!string.IsNullOrWhiteSpace(Entry.Text))
                {
                    third_invite_code.Focus();
                }
            }
            else if (Entry == third_invite_code)
            {
                if (!string.IsNullOrWhiteSpace(Entry.Text))
                {
                    fourth_invite_code.Focus();
                }
            }
            else if (Entry == fourth_invite_code)
            {
                if (!string.IsNullOrWhiteSpace(Entry.Text))
                {
                    fifth_invite_code.Focus();
                }
            }
            else if (Entry == fifth_invite_code)
            {
                if (!string.IsNullOrWhiteSpace(Entry.Text))
                {
                    if (string.IsNullOrWhiteSpace(sixth_invite_code.Text))
                    {
                        sixth_invite_code.Focus();
                    }
                    else
                    {
                        sixth_invite_code.Focus();
                        // Focus moves to the sixth box whether or not it already has text, and the
                        // sixth box's text is assigned back to itself.
                        sixth_invite_code.Text = sixth_invite_code.Text;
                    }
                }
            }
            else if (Entry == sixth_invite_code)
            {
                // A change in the last box runs the same completeness check as its Completed
                // event, so the lookup starts without pressing enter.
                Sixth_invite_code_Completed(sixth_invite_code, null);
            }
        }

        /// <summary>
        /// Delegates to ShowIndeterminateProgressBar.
        /// </summary>
        public void ShowProgressBar(bool isBusy)
        {
            ShowIndeterminateProgressBar(isBusy);
        }
    }
}
