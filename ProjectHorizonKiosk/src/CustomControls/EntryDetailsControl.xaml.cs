/*
 * Wraps an entry in a grid with a title label, a required-field symbol and a drop-down list of
 * employee hints, and exposes them as two-way bindable properties. Values set on the bindable
 * properties reach the child views through the OnPropertyChanged override. Typing writes back to
 * Text and, when allowed, runs Command with the typed text. Setting Entryhints then shows the list
 * with a result count. Picking a hint hides and clears the list, raises EmployeeSelected and sets
 * JustChanged, so the next text change skips Command instead of searching again. A self-calling
 * polling method can also hide the list once the entry loses focus.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using ProjectHorizonKiosk.DataModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProjectHorizonKiosk.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntryDetailsControl : Grid
    {
        /// <summary>
        /// Raised for each non-null selection from the hint list, after the list has been hidden
        /// and emptied.
        /// </summary>
        public event EventHandler<EmployeeListSelectedArgs> EmployeeSelected;

        public Boolean AssterSikVisible
        {
            get { return (Boolean)GetValue(AssterSikVisibleProperty); }
            set { SetValue(AssterSikVisibleProperty, value); }
        }
        public String TitleHint
        {
            get { return (String)GetValue(HintTitleProperty); }
            set { SetValue(HintTitleProperty, value); }
        }
        public String Text
        {
            get { return (String)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        public ICommand OnSearchCommand
        {
            get { return (ICommand)GetValue(OnSearchCommandProperty); }
            set { SetValue(OnSearchCommandProperty, value); }
        }
        public ObservableCollection<Employee> Entryhints
        {
            get { return (ObservableCollection<Employee>)GetValue(EntryhintsProperty); }
            set { SetValue(EntryhintsProperty, value); }
        }

        /// <summary>
        /// True from a hint selection until the next text change that reaches the end of
        /// EditableEntry_TextChanged, or until Entryhints is set; while true, a text change does
        /// not run Command.
        /// </summary>
        public Boolean JustChanged
        {
            get; private set;
        }

        public static readonly BindableProperty AssterSikVisibleProperty = BindableProperty.Create("AssterSikVisible", typeof(Boolean), typeof(EntryDetailsControl), false, defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty HintTitleProperty = BindableProperty.Create("TitleHint", typeof(String), typeof(EntryDetailsControl), null, defaultBindingMode: BindingMode.TwoWay);
        /// <summary>
        /// Text flows both ways: the host reads what was typed, and a value the host sets reaches
        /// the entry through OnPropertyChanged.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(String), typeof(EntryDetailsControl), null, defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(Command), typeof(EntryDetailsControl), null, defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty OnSearchCommandProperty = BindableProperty.Create("OnSearchCommand", typeof(Command), typeof(EntryDetailsControl), null, defaultBindingMode: BindingMode.TwoWay);
        public static BindableProperty EntryhintsProperty = BindableProperty.Create("Entryhints", typeof(ObservableCollection<Employee>), typeof(EntryDetailsControl), null, defaultBindingMode: BindingMode.TwoWay);
        
        /// <summary>
        /// Copies the properties' current values into the child views; at this point they still
        /// hold their defaults of false and null, and later values arrive through
        /// OnPropertyChanged.
        /// </summary>
        public EntryDetailsControl()
        {
            InitializeComponent();

            //Validate the current starting state from the properties
            AsstersikSymbol.IsVisible = AssterSikVisible;
            HintLabel.Text = TitleHint;
            EditableEntry.Text = Text;

            try
            {
                //Try and remove an existing handler first, just incase the control is being reused!
                EntryHintListView.ItemSelected -= EntryHintListView_ItemSelected;
            }
            catch { }

            // Removing before adding leaves exactly one subscription, so one selection raises
            // EmployeeSelected once.
            EntryHintListView.ItemSelected += EntryHintListView_ItemSelected;
        }

        /// <summary>
        /// Polls without end: it waits 200 ms while the entry has focus, otherwise hides and
        /// empties the list if it is visible and unfocused and then waits 1000 ms; every pass ends
        /// by calling itself again.
        /// </summary>
        async void HideHintsListViewIfLostFocus()
        {
            if (EditableEntry.IsFocused)
            {
                await System.Threading.Tasks.Task.Run(() => { System.Threading.Thread.Sleep(200); });
            }
            else
            {
                //Validate
                if (EntryHintListView.IsVisible && !EntryHintListView.IsFocused)
                {
                    EntryHintListView.IsVisible = false;
                    EntryHintListView.ItemsSource = null;
                }

                //Not least for performance but also because this method uses recursion.
                //If further delay is needed it's probably a bug. Filthy hack...
                await System.Threading.Tasks.Task.Run(() => { System.Threading.Thread.Sleep(1000); });
            }
            //Recursion
            HideHintsListViewIfLostFocus();
        }

        private void EntryHintListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null below raises this handler again with a null item;
            // returning here keeps that second pass from raising EmployeeSelected.
            if (e.SelectedItem == null)
                return;

            var item = e.SelectedItem as Employee;

            //Empty the list's view
            EntryHintListView.IsVisible = false;
            EntryHintListView.SelectedItem = null;
            EntryHintListView.ItemsSource = null;
            EmployeeSelected?.Invoke(this, new EmployeeListSelectedArgs(item));
            // While this stays true, the next text change skips Command and only moves focus off
            // the entry.
            JustChanged = true;
        }

        /// <summary>
        /// Occurs when the entry's text is changed. This boolean is vital for the onPropertyChanged event below at the very bottom. 
        /// </summary>
        void EditableEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Set the value from the hint to the text in the entry forecefully regardless of if the property has a onwaytoSource binding!
            Text = e.NewTextValue;

            // Null text or no Command skips everything below and leaves JustChanged as it was.
            if (e.NewTextValue != null && Command != null)
            {
                // With text "ab", a Command whose CanExecute accepts it and JustChanged false, the
                // list is hidden and Command runs with "ab"; returning here leaves JustChanged
                // untouched.
                if (Command.CanExecute(e.NewTextValue) && !JustChanged)
                {
                    EntryHintListView.IsVisible = false;
                    Command.Execute(e.NewTextValue);
                    return;
                }
                // Reached after a selection or when Command refuses the text; focusing HintLabel
                // takes focus away from the entry.
                if (EditableEntry.IsFocused)
                {
                    HintLabel.Focus();
                }
                // Cleared here, so only the first text change after a selection is exempt from
                // running Command.
                JustChanged = false;
            }
        }

        /// <summary>
        /// Each incoming name is matched against the bindable properties, so a value set through a
        /// binding is copied into the child view that shows it; a null name returns before reaching
        /// base.
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (propertyName == null)
                return;
            if (propertyName == EntryDetailsControl.TextProperty.PropertyName)
            {
                EditableEntry.Text = Text;
            }
            if (propertyName == EntryDetailsControl.HintTitleProperty.PropertyName)
            {
                HintLabel.Text = TitleHint;
            }
            if (propertyName == EntryDetailsControl.AssterSikVisibleProperty.PropertyName)
            {
                AsstersikSymbol.IsVisible = AssterSikVisible;
            }
            if (propertyName == EntryDetailsControl.EntryhintsProperty.PropertyName)
            {
                if (Entryhints != null)
                {
                    EntryHintListView.IsVisible = true;
                    // Three employees give "3 Results"; an empty collection still shows the list,
                    // with "0 Results".
                    EntryHintsFooterLabel.Text = Entryhints.Count.ToString() + " Results";
                }
                else
                {
                    // Only a null collection hides the list.
                    EntryHintListView.IsVisible = false;
                    EntryHintsFooterLabel.Text = "0 Results";
                }

                EntryHintListView.ItemsSource = Entryhints;
                // A new set of hints ends the post-selection state, so the next typed text can run
                // Command again.
                JustChanged = false;
            }

            base.OnPropertyChanged(propertyName);
        }

        #region classes 
        public class HintHelper
        {
            public String HintValue { get; set; }
        }

        /// <summary>
        /// Used to marry to the XAML event.
        /// </summary>
        public class EmployeeListSelectedArgs : EventArgs
        {
            /// <summary>
            /// The value which was selected from the ListView.
            /// </summary>
            public Employee SelectedHint;

            /// <summary>
            /// Carries the picked Employee, as cast from the list's selected item, to
            /// EmployeeSelected handlers.
            /// </summary>
            public EmployeeListSelectedArgs(Employee selected_hint)
            {
                SelectedHint = selected_hint;
            }
        }
        #endregion
    }
}
