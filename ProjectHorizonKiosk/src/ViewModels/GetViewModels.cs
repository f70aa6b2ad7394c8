namespace ProjectHorizonKiosk.ViewModels
{
    /// <summary>
    /// The one instance of each view model that the pages share.
    /// </summary>
    public static class GetViewModels
    {
        public static VisitorsEntryDetailsViewModel EntryDetailsViewModel { get; } = new VisitorsEntryDetailsViewModel();
        public static SigninPromptViewModel SigninPromptViewModel { get; } = new SigninPromptViewModel();
    }
}
