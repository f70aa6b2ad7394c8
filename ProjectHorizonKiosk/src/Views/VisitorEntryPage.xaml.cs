/*
 * Declares the page identifiers used for navigation, along with the contract a visitor entry page
 * exposes: updating questions from a sign-in flow configuration, collecting custom answers
 * asynchronously, showing alerts, navigating and showing busy state.
 */
using ProjectHorizonKiosk.DataModels;
using Xamarin.Forms;

namespace ProjectHorizonKiosk.Views
{
    //this will enable us to navigate to a particular part
    public enum PageIds
    {
        SigninPrompt,
        VisitorEntryPage,
        BadgePrintPage,
        ActivationPage,
        Camera
    }
     public interface IEntryPageInterface
    {

        void UpdateQuestions(SigninFlowConfiguration signinFlowConfiguration);
        System.Threading.Tasks.Task<bool> GetCustomAnswers();
        void DisplayAlertMessage(string message, string title = "info");
      void  NavigateTo(PageIds page);
        void ShowProgressBar(bool isBusy);
    }
}
