using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace es.talsaro.pgamobile.v2.ui
{
    public partial class PageDashboard : TabbedPage, IDisposable
    {
        private ToolbarItem tiUser;
        private ToolbarItem tiIssues;
        private ToolbarItem tiNewAppointment;
        private ToolbarItem tiHelp;
        private ToolbarItem tiSettings;
        private ToolbarItem tiAbout;
        private ContentPage cpAppointments;
        private SearchBar sbSearchAppointment;
        private Picker pkSeePartBySelecction;
        private Button btRefreshAppointments;
        private ActivityIndicator aiProgressUWP;
        private ListView lstAppointments;
        private Button btGoAppointmentsFinish;
        private ContentPage cpAppointmentsNoDate;
        private SearchBar sbSearchAppointmentNoDate;
        private Picker pkSeePartBySelecctionNoDate;
        private Button btRefreshAppointmentsNoDate;
        private ActivityIndicator aiProgressNoDateUWP;
        private ListView lstAppointmentsNoDate;
        private ContentPage cpLocation;
        private Xamarin.Forms.Maps.Map mapLocations;

        private void InitializeComponent()
        {
            var resources = Application.Current.Resources;
            Color defaultColor = (Color)resources["DefaultColor"];
            string iconFont = (OnPlatform<string>)resources["FontForPlaftform"];
            bool isIOS = Device.RuntimePlatform == Device.iOS;
            Color tabIconColor = Device.RuntimePlatform == Device.Android ? Color.White : defaultColor;
            bool showFilterIcon = Device.RuntimePlatform != Device.UWP;

            Title = "PGA Mobile";

            tiUser = new ToolbarItem { Order = ToolbarItemOrder.Primary, Text = isIOS ? "" : "Perfil" };
            var userIcon = new FontImageSource { Glyph = "\uF2BD", FontFamily = iconFont };
            if (Device.RuntimePlatform == Device.WPF) userIcon.Color = defaultColor;
            tiUser.IconImageSource = userIcon;
            ToolbarItems.Add(tiUser);

            tiIssues = new ToolbarItem { Order = ToolbarItemOrder.Primary, Text = isIOS ? "" : "Incidencias" };
            tiIssues.IconImageSource = new FontImageSource { Color = defaultColor, FontFamily = iconFont, Glyph = "\uF848" };
            ToolbarItems.Add(tiIssues);

            tiNewAppointment = new ToolbarItem { Order = ToolbarItemOrder.Secondary, Text = isIOS ? "" : "Nueva Cita" };
            tiNewAppointment.IconImageSource = new FontImageSource { Color = defaultColor, FontFamily = iconFont, Glyph = "\uF271" };
            ToolbarItems.Add(tiNewAppointment);

            tiHelp = new ToolbarItem { Order = ToolbarItemOrder.Secondary, Text = isIOS ? "" : "Manual" };
            tiHelp.IconImageSource = new FontImageSource { Color = defaultColor, FontFamily = iconFont, Glyph = "\uF059" };
            ToolbarItems.Add(tiHelp);

            tiSettings = new ToolbarItem { Order = ToolbarItemOrder.Secondary, Text = isIOS ? "" : "Ajustes" };
            tiSettings.IconImageSource = new FontImageSource { Color = defaultColor, FontFamily = iconFont, Glyph = "\uF085" };
            ToolbarItems.Add(tiSettings);

            tiAbout = new ToolbarItem { Order = ToolbarItemOrder.Secondary, Text = isIOS ? "" : "Version" };
            tiAbout.IconImageSource = new FontImageSource { Color = defaultColor, FontFamily = iconFont, Glyph = "\uF05A" };
            ToolbarItems.Add(tiAbout);

            // Tab with the scheduled appointments
            cpAppointments = new ContentPage { Title = "En curso" };
            cpAppointments.IconImageSource = new FontImageSource { Glyph = "\uF07C", FontFamily = iconFont, Color = tabIconColor };

            var appointmentsLayout = new StackLayout { Margin = new Thickness(5) };

            sbSearchAppointment = new SearchBar { Style = (Style)resources["SearchBar"] };
            appointmentsLayout.Children.Add(sbSearchAppointment);

            var appointmentsFilterLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            appointmentsFilterLayout.Children.Add(new Label
            {
                Text = "\uF073",
                Margin = new Thickness(5, 0, 0, 0),
                TextColor = Color.Gray,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)resources["Label_fontawesome"],
                IsVisible = showFilterIcon
            });

            pkSeePartBySelecction = new Picker
            {
                TextColor = Color.Gray,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            pkSeePartBySelecction.Items.Add("Partes para hoy");
            pkSeePartBySelecction.Items.Add("Partes de los próximos 7 días");
            pkSeePartBySelecction.Items.Add("Partes de los próximos 30 días");
            pkSeePartBySelecction.Items.Add("Mostrar todos los partes");
            appointmentsFilterLayout.Children.Add(pkSeePartBySelecction);

            btRefreshAppointments = new Button
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                WidthRequest = 50,
                Text = "\uF2F1",
                Style = (Style)resources["button_fontawesome_transparent"]
            };
            appointmentsFilterLayout.Children.Add(btRefreshAppointments);
            appointmentsLayout.Children.Add(appointmentsFilterLayout);

            aiProgressUWP = new ActivityIndicator { Margin = new Thickness(5), Style = (Style)resources["ActivityIndicator"] };
            appointmentsLayout.Children.Add(aiProgressUWP);

            lstAppointments = new ListView(ListViewCachingStrategy.RetainElement)
            {
                IsRefreshing = false,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Color.Gray,
                Footer = "",
                IsPullToRefreshEnabled = false
            };
            appointmentsLayout.Children.Add(lstAppointments);

            var appointmentsFooterLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center };
            appointmentsFooterLayout.Children.Add(new Label
            {
                Text = "\uF274",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Gray,
                Style = (Style)resources["Label_fontawesome"],
                VerticalOptions = LayoutOptions.Center
            });

            btGoAppointmentsFinish = new Button
            {
                Text = "Partes finalizados",
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                TextColor = Color.Gray,
                Style = (Style)resources["button_image"]
            };
            btGoAppointmentsFinish.Clicked += GoToAppointmentsTerminate;
            appointmentsFooterLayout.Children.Add(btGoAppointmentsFinish);
            appointmentsLayout.Children.Add(appointmentsFooterLayout);

            cpAppointments.Content = appointmentsLayout;
            Children.Add(cpAppointments);

            // Tab with the appointments without date
            cpAppointmentsNoDate = new ContentPage { Title = "Sin citar" };
            cpAppointmentsNoDate.IconImageSource = new FontImageSource { Glyph = "\uF333", FontFamily = iconFont, Color = tabIconColor };

            var appointmentsNoDateLayout = new StackLayout { Margin = new Thickness(5) };

            sbSearchAppointmentNoDate = new SearchBar { Style = (Style)resources["SearchBar"] };
            appointmentsNoDateLayout.Children.Add(sbSearchAppointmentNoDate);

            var appointmentsNoDateFilterLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            appointmentsNoDateFilterLayout.Children.Add(new Label
            {
                Text = "\uF073",
                Margin = new Thickness(5, 0, 0, 0),
                TextColor = Color.Gray,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)resources["Label_fontawesome"],
                IsVisible = showFilterIcon
            });

            pkSeePartBySelecctionNoDate = new Picker
            {
                TextColor = Color.Gray,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            pkSeePartBySelecctionNoDate.Items.Add("Partes para hoy");
            pkSeePartBySelecctionNoDate.Items.Add("Partes de los próximos 7 días");
            pkSeePartBySelecctionNoDate.Items.Add("Partes de los próximos 30 días");
            pkSeePartBySelecctionNoDate.Items.Add("Mostrar todos los partes");
            appointmentsNoDateFilterLayout.Children.Add(pkSeePartBySelecctionNoDate);

            btRefreshAppointmentsNoDate = new Button
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                WidthRequest = 50,
                Text = "\uF2F1",
                Style = (Style)resources["button_fontawesome_transparent"]
            };
            appointmentsNoDateFilterLayout.Children.Add(btRefreshAppointmentsNoDate);
            appointmentsNoDateLayout.Children.Add(appointmentsNoDateFilterLayout);

            aiProgressNoDateUWP = new ActivityIndicator { Margin = new Thickness(5), Style = (Style)resources["ActivityIndicator"] };
            appointmentsNoDateLayout.Children.Add(aiProgressNoDateUWP);

            lstAppointmentsNoDate = new ListView(ListViewCachingStrategy.RetainElement)
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Color.Gray,
                Footer = ""
            };
            appointmentsNoDateLayout.Children.Add(lstAppointmentsNoDate);

            var appointmentsNoDateFooterLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center };
            appointmentsNoDateFooterLayout.Children.Add(new Label
            {
                Text = "\uF274",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Gray,
                Style = (Style)resources["Label_fontawesome"],
                VerticalOptions = LayoutOptions.Center
            });

            var btGoAppointmentsFinishNoDate = new Button
            {
                Text = "Partes finalizados",
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                TextColor = Color.Gray,
                Style = (Style)resources["button_image"]
            };
            btGoAppointmentsFinishNoDate.Clicked += GoToAppointmentsTerminate;
            appointmentsNoDateFooterLayout.Children.Add(btGoAppointmentsFinishNoDate);
            appointmentsNoDateLayout.Children.Add(appointmentsNoDateFooterLayout);

            cpAppointmentsNoDate.Content = appointmentsNoDateLayout;
            Children.Add(cpAppointmentsNoDate);

            // Tab with the map
            cpLocation = new ContentPage { Title = "Ubicación" };
            cpLocation.IconImageSource = new FontImageSource { Glyph = "\uF3C5", FontFamily = iconFont, Color = tabIconColor };

            mapLocations = new Xamarin.Forms.Maps.Map
            {
                HeightRequest = 1,
                WidthRequest = 1,
                IsShowingUser = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasZoomEnabled = true,
                MapType = MapType.Street
            };

            cpLocation.Content = mapLocations;
            Children.Add(cpLocation);
            SetListTemplates();
        }

        private void SetListTemplates()
        {
            lstAppointments.ItemTemplate = new DataTemplate(() =>
            {
                Label lbl = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.FromHex("#2196F3")
                };
                lbl.SetBinding(Label.TextProperty, "AddressComplete");

                Label imgBadge = new Label
                {
                    MinimumWidthRequest = 50,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Style = (Style)Application.Current.Resources["Label_fontawesome"]
                };
                imgBadge.SetBinding(Label.TextProperty, "ImageNotification");

                Label lblNormal = new Label
                {
                    TextColor = Color.Gray
                };
                lblNormal.SetBinding(Label.TextProperty, "FormatDateAndMoreData");

                var sl = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { lbl, imgBadge }
                };

                var sl2 = new StackLayout
                {
                    Margin = new Thickness(5),
                    Children = { sl, lblNormal }
                };

                return new ViewCell { View = sl2 };
            });

            lstAppointmentsNoDate.ItemTemplate = new DataTemplate(() =>
            {
                Label lbl = new Label
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.FromHex("#2196F3")
                };
                lbl.SetBinding(Label.TextProperty, "AddressComplete");

                Label imgBadge = new Label
                {
                    MinimumWidthRequest = 50,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Style = (Style)Application.Current.Resources["Label_fontawesome"]
                };
                imgBadge.SetBinding(Label.TextProperty, "ImageNotification");

                Label lblNormal = new Label
                {
                    Margin = new Thickness(10, 1),
                    TextColor = Color.Gray
                };
                lblNormal.SetBinding(Label.TextProperty, "FormatDateAndMoreData");

                var sl = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { lbl, imgBadge }
                };

                var sl2 = new StackLayout
                {
                    Margin = new Thickness(5),
                    Children = { sl, lblNormal }
                };

                return new ViewCell { View = sl2 };
            });
        }
    }
}
