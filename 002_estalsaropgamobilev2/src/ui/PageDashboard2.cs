/*
 * Sets up a tabbed dashboard with three appointment lists: it loads the page's markup, stores its
 * named toolbar items, search bars, pickers, progress widgets and lists in fields, and supplies
 * the row cells those lists display. The three template classes hand out cells on demand. Two of
 * them share CreateAppointmentCell, which uses FindStyle so that a style defined on an enclosing
 * element takes precedence over one in the application resources. Markup loading must come first,
 * because the named lookups only succeed once the markup has been parsed into this page. The two
 * enums give fixed integer codes for the list kinds and the fetch modes.
 */
namespace es.talsaro.pgamobile.v2.ui
{
    using Plugin.DeviceInfo;
    using Plugin.Media;
    using SignaturePad.Forms;
    using Xamarin.Forms;

    public partial class PageDashboard2 : TabbedPage
    {
        /// <summary>
        /// Must run before any of the fields assigned below are read, since every lookup depends on
        /// the name scope that LoadFromXaml builds on this page.
        /// </summary>
        private void __InitComponentRuntime()
        {
            // Parses the page's markup and builds its element tree, registering each x:Name so the
            // FindByName calls that follow can resolve it.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::es.talsaro.pgamobile.v2.ui.PageDashboard2));
            this.tiUser = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ToolbarItem>(this, "tiUser");
            this.tiNewAppointment = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ToolbarItem>(this, "tiNewAppointment");
            this.tiHelp = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ToolbarItem>(this, "tiHelp");
            this.tiSettings = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ToolbarItem>(this, "tiSettings");
            this.tiGoodPractice = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ToolbarItem>(this, "tiGoodPractice");
            this.tiAbout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ToolbarItem>(this, "tiAbout");
            // Controls for the first tab: the dated appointment list with its search bar,
            // selection picker, progress label and spinner, refresh and cancel buttons, and panels
            // for sending data and showing changelog text.
            this.cpAppointments = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ContentPage>(this, "cpAppointments");
            this.sbSearchAppointment = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.SearchBar>(this, "sbSearchAppointment");
            this.pkSeePartBySelecction = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Picker>(this, "pkSeePartBySelecction");
            this.lbProgressAppointments = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lbProgressAppointments");
            this.aiProgressAppointments = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ActivityIndicator>(this, "aiProgressAppointments");
            this.lvAppointments = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "lvAppointments");
            this.slBtAppointments = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "slBtAppointments");
            this.btRefreshAppointments = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "btRefreshAppointments");
            this.btCancelRefreshAppointments = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "btCancelRefreshAppointments");
            this.slSendData1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "slSendData1");
            this.pbSendData1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ProgressBar>(this, "pbSendData1");
            this.btSendHidden1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "btSendHidden1");
            this.slChangelog1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "slChangelog1");
            this.lbChangelogText1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lbChangelogText1");
            this.btChangelogHidden1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "btChangelogHidden1");
            // The second tab has the same kinds of controls for appointments without a date, minus
            // the picker and the changelog panel.
            this.cpAppointmentsNoDate = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ContentPage>(this, "cpAppointmentsNoDate");
            this.sbSearchAppointmentNoDate = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.SearchBar>(this, "sbSearchAppointmentNoDate");
            this.lbProgressAppointmentNoDate = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lbProgressAppointmentNoDate");
            this.aiProgressAppointmentNoDate = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ActivityIndicator>(this, "aiProgressAppointmentNoDate");
            this.lvAppointmentsNoDate = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "lvAppointmentsNoDate");
            this.btRefreshAppointmentsNoDate = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "btRefreshAppointmentsNoDate");
            this.btCancelRefreshAppointmentsNoDate = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "btCancelRefreshAppointmentsNoDate");
            this.slSendData2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "slSendData2");
            this.pbSendData2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ProgressBar>(this, "pbSendData2");
            this.btSendHidden2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "btSendHidden2");
            // The third tab is lighter: a search bar, a date picker and the finished list only.
            this.cpAppointmentFinished = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ContentPage>(this, "cpAppointmentFinished");
            this.sbSearchAppointmentFinished = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.SearchBar>(this, "sbSearchAppointmentFinished");
            this.pkSeePartByDateFinished = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Picker>(this, "pkSeePartByDateFinished");
            this.lvAppointmentsFinished = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "lvAppointmentsFinished");
        }

        /// <summary>
        /// Resolves a style by key, searching the given parents in array order and then the
        /// application-wide resources. The first dictionary that holds the key ends the search.
        /// Given parents [A, B] where only B defines the key as a Style, A is skipped and B's style
        /// is returned. If A mapped the key to a Color instead, the method returns null without
        /// checking B.
        /// </summary>
        private static Style FindStyle(object[] parentValues, string key)
        {
            // A null array skips straight to the application lookup.
            if (parentValues != null)
            {
                foreach (object parent in parentValues)
                {
                    // Parents that are not visual elements, or that have no resource dictionary,
                    // are passed over.
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                        return value as Style;
                }
            }
            // Application.Current can be null when no application object exists, so each level is
            // checked before use.
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                return appValue as Style;
            // Callers get null when the key is defined nowhere, and assigning that leaves the
            // control without an explicit style.
            return null;
        }

        /// <summary>
        /// Builds one row: a horizontal header with the address on the left and a 60-unit
        /// notification column on the right, then a gray detail line, all inside a panel with a
        /// margin whose background follows the item's RowColor. New controls are created on each
        /// call because a view can belong to only one cell.
        /// </summary>
        private static ViewCell CreateAppointmentCell(object[] parentValues)
        {
            var lbAddress = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.FromHex("#2196F3")
            };
            // Binding paths are resolved against the list item that the cell receives as its
            // binding context.
            lbAddress.SetBinding(Label.TextProperty, "AddressComplete");

            var lbNotification = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 60d
            };
            lbNotification.SetBinding(Label.TextProperty, "ImageNotification");
            // The style is looked up for each cell built, so the notification text uses whichever
            // definition FindStyle finds first for this parent chain.
            lbNotification.Style = FindStyle(parentValues, "Label_fontawesome");

            var slHeader = new StackLayout { Orientation = StackOrientation.Horizontal };
            slHeader.Children.Add(lbAddress);
            slHeader.Children.Add(lbNotification);

            var lbDetail = new Label { TextColor = Color.Gray };
            lbDetail.SetBinding(Label.TextProperty, "FormatDateAndMoreData");

            var slRow = new StackLayout { Margin = new Thickness(5d) };
            // Binding the outer panel's background colors the whole row rather than only its
            // labels.
            slRow.SetBinding(VisualElement.BackgroundColorProperty, "RowColor");
            slRow.Children.Add(slHeader);
            slRow.Children.Add(lbDetail);

            return new ViewCell { View = slRow };
        }

        /// <summary>
        /// Template source for the dated list. LoadDataTemplate returns a fresh cell each time it
        /// is called.
        /// </summary>
        private sealed class AppointmentsTemplate
        {
            /// <summary>
            /// The parent chain that CreateAppointmentCell passes on to FindStyle.
            /// </summary>
            internal object[] parentValues;
            internal PageDashboard2 root;

            internal object LoadDataTemplate()
            {
                return CreateAppointmentCell(parentValues);
            }
        }

        /// <summary>
        /// Produces the same cell layout as AppointmentsTemplate, so a change to
        /// CreateAppointmentCell affects both lists.
        /// </summary>
        private sealed class AppointmentsNoDateTemplate
        {
            internal object[] parentValues;
            internal PageDashboard2 root;

            internal object LoadDataTemplate()
            {
                return CreateAppointmentCell(parentValues);
            }
        }

        /// <summary>
        /// Uses a stock TextCell with the same address and detail bindings, but without the
        /// notification column or the row color.
        /// </summary>
        private sealed class AppointmentsFinishedTemplate
        {
            internal object[] parentValues;
            internal PageDashboard2 root;

            internal object LoadDataTemplate()
            {
                var cell = new TextCell
                {
                    TextColor = Color.FromHex("#2196F3"),
                    DetailColor = Color.Gray
                };
                cell.SetBinding(TextCell.TextProperty, "AddressComplete");
                cell.SetBinding(TextCell.DetailProperty, "FormatDateAndMoreData");
                return cell;
            }
        }

        /// <summary>
        /// Explicit values keep each member's integer code fixed, even if the members are reordered
        /// or the codes are stored as numbers.
        /// </summary>
        private enum AppointmentType
        {
            AppointmentsInProgress = 0,
            AppointmentsNoAgreeds = 1,
            AppointmentsFinished = 2,
        }

        /// <summary>
        /// Codes are assigned explicitly and do not follow declaration order by meaning. A new
        /// member needs a code that none of the four already uses.
        /// </summary>
        private enum FetchType
        {
            UpgradeFromAPIsAndLoad = 0,
            FromDB = 1,
            All = 2,
            UpgradeFromAPIsAndForceLoad = 3,
        }
    }
}
