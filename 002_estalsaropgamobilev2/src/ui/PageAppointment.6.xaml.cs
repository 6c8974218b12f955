using es.talsaro.pgamobile.v2.dao;
using es.talsaro.pgamobile.v2.service;
using es.talsaro.pgamobile.v2.utils;
using FFImageLoading.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace es.talsaro.pgamobile.v2.ui
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAppointment : ContentPage, IDisposable
    {
        public PageAppointment()
        {
            InitializeComponent();

            // The cards are built once, when the page is constructed. Later changes to the
            // appointment list do not show until a new page is built.
            BindableLayout.SetItemsSource(AppointmentStackView,ItemsForPlanificationView());
            
            
        }

        public List<AppointmentView> ItemsForPlanificationView()
        {

            // A missing mapaState counts the same as no appointments and gives an empty list.
            List<InterventionDao> listInterventions =((App.Current as App).viewModel.mapaState != null) ? (App.Current as App).viewModel.mapaState.AppointmentList : null;
            List<AppointmentView> viewList = new List<AppointmentView>();


            DateTime time;
            string firsttime = String.Empty;
            string lasttime = String.Empty;


            // With no visits there is no first day to start from, so no cards are built, not even
            // empty-day ones.
            if (listInterventions == null || listInterventions.Count == 0)
            {
                return viewList;
            }

            foreach (var i in listInterventions)
            {
                Debug.WriteLine("Intevention date [" + i.InterventionDate + "]");
            }

            // InterventionDate.Value throws when the date is null, so every visit in the list must
            // have a date.
            DateTime timestart = new DateTime(listInterventions[0].InterventionDate.Value.Year,
                                    listInterventions[0].InterventionDate.Value.Month,
                                    listInterventions[0].InterventionDate.Value.Day, 0, 0, 0);

            // Only the date part of time is ever compared, so the 06:00 offset does not move a
            // visit to another day. A first visit on 3 March at 09:15 gives time = 3 March 06:00.
            time = timestart.Date.AddHours(6);
            // The list must be in ascending date order. The cursor time only moves forward, so
            // each visit has to fall on or after the current day.
            foreach (var l in listInterventions)
            {
                Debug.WriteLine("time " + time + "equals interventionDate [" + l.InterventionDate + "]");
                if (l.InterventionDate.Value.Date.ToLongDateString() ==
                    time.Date.ToLongDateString())
                {
                    Debug.WriteLine("times equal");
                    // An empty string means no visit has been seen yet for the current day, so the
                    // first match always sets the range start.
                    if (firsttime == String.Empty)
                    {
                        firsttime = l.InterventionDate.Value.ToShortTimeString();
                    }
                    else if (l.InterventionDate.Value.ToShortTimeString().CompareTo(firsttime) < 0)
                    {
                        firsttime = l.InterventionDate.Value.ToShortTimeString();
                    }

                    if (lasttime == String.Empty)
                    {
                        lasttime = l.InterventionDate.Value.ToShortTimeString();
                    }
                    else if (l.InterventionDate.Value.ToShortTimeString().CompareTo(lasttime) > 0)
                    {
                        lasttime = l.InterventionDate.Value.ToShortTimeString();
                    }
                }
                else
                {
                    Debug.WriteLine("times not equal");
                    // A card for the day being closed is added only after at least one visit time
                    // was recorded for it.
                    if (!String.IsNullOrEmpty(firsttime) && !String.IsNullOrEmpty(lasttime))
                    {
                        viewList.Add(new AppointmentView()
                        {
                            Color = Color.SlateGray,
                            BorderColor = Color.LightGray,
                            MessageString = l.ClientCodeNavigation.ClientName,
                            IconType = "FontAwesome.fa-cog",
                            LabelVisible = time.Date.ToLongDateString() + "\n" + firsttime +"-"+ lasttime,
                            ImageVisible = l.ImageUri
                        });
                    }

                    // This moves the cursor one day at a time until it reaches this visit's day,
                    // adding a "No hay intervenciones" card for each day it passes. This is how
                    // days without visits still get a card.
                    while (l.InterventionDate.Value.Date.ToLongDateString() !=
                        time.Date.ToLongDateString())
                    {
                        viewList.Add(new AppointmentView()
                        {
                            Color = Color.SlateGray,
                            BorderColor = Color.LightGray,
                            MessageString = "No hay intervenciones",
                            IconType = "FontAwesome.fa-cog",
                            LabelVisible = time.Date.ToLongDateString(),
                            ImageVisible = l.ImageUri

                        });
                        // The time is reset to midnight and then 06:00 is added again, so the
                        // cursor stays at 06:00 on each step.
                        time = time.Date.AddDays(1);
                        time = time.AddHours(6);
                    }
                    // This visit opens the range for its day, so first and last both start at its
                    // own time.
                    firsttime = l.InterventionDate.Value.ToShortTimeString();
                    lasttime = l.InterventionDate.Value.ToShortTimeString();

                }
            }

            // The loop adds a day's card only when the day changes, so the last day is never
            // emitted inside it. This card closes that last day with the final visit's client and
            // picture.
            viewList.Add(new AppointmentView()
            {
                Color = Color.SlateGray,
                BorderColor = Color.LightGray,
                MessageString = listInterventions[listInterventions.Count - 1].ClientCodeNavigation.ClientName,
                IconType = "FontAwesome.fa-cog",
                LabelVisible = time.Date.ToLongDateString() + "\n" + firsttime +"-"+ lasttime,
                ImageVisible = listInterventions[listInterventions.Count - 1].ImageUri

            });

            //Invierto los elementos de la lista
            List<AppointmentView> appointments2 = new List<AppointmentView>();

            for (var j = (viewList.Count - 1); j >= 0; j--)
            {
                appointments2.Add(viewList[j]);
            }

            return appointments2;
        }

        private static bool IsMobileOrUwp()
        {
            // iOS is included here as well, so all three phone and tablet platforms get the
            // label-based views.
            return Device.RuntimePlatform == Device.Android
                || Device.RuntimePlatform == Device.UWP
                || Device.RuntimePlatform == Device.iOS;
        }

        private static bool IsWpf()
        {
            return Device.RuntimePlatform == Device.WPF;
        }

        /// <summary>
        /// The page's own resources are checked first, then the application's. Null is returned
        /// when neither has the key, and callers using "as" then get a null style or font.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Each child view depends on the platform and may be null, so it is added only when one
        /// was created. The frame's margin, position, colors and the label text all come from
        /// bindings on the item's properties.
        /// </summary>
        private ViewCell CreateAppointmentCell()
        {
            var frame = new Frame
            {
                Padding = new Thickness(5),
                CornerRadius = 10
            };
            frame.SetBinding(View.MarginProperty, "Margin");
            frame.SetBinding(View.HorizontalOptionsProperty, "Position");
            frame.SetBinding(VisualElement.BackgroundColorProperty, "Color");
            frame.SetBinding(Frame.BorderColorProperty, "BorderColor");

            var headerLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };

            // On platforms other than mobile, UWP and WPF there is no icon, and the header holds
            // only the message label and the image when present.
            View iconView = CreateIconView();
            if (iconView != null)
            {
                headerLayout.Children.Add(iconView);
            }

            var messageLabel = new Label
            {
                TextColor = Color.Gray,
                FontAttributes = FontAttributes.Bold
            };
            messageLabel.SetBinding(VisualElement.IsVisibleProperty, "LabelVisible");
            messageLabel.SetBinding(Label.TextProperty, "MessageString");
            headerLayout.Children.Add(messageLabel);

            View imageView = CreateImageView();
            if (imageView != null)
            {
                headerLayout.Children.Add(imageView);
            }

            var contentLayout = new StackLayout();
            contentLayout.Children.Add(headerLayout);

            View dateView = CreateDateView();
            if (dateView != null)
            {
                contentLayout.Children.Add(dateView);
            }

            frame.Content = contentLayout;

            var cellLayout = new StackLayout();
            cellLayout.Children.Add(frame);

            return new ViewCell
            {
                View = cellLayout
            };
        }

        private View CreateIconView()
        {
            if (IsMobileOrUwp())
            {
                var iconLabel = new Label
                {
                    Margin = new Thickness(0, 1, 0, 0),
                    BackgroundColor = Color.Transparent,
                    MinimumWidthRequest = 35,
                    TextColor = Color.Gray,
                    Style = FindResource("Label_fontawesome") as Style
                };
                iconLabel.SetBinding(Label.TextProperty, "IconType");
                return iconLabel;
            }

            if (IsWpf())
            {
                // WPF draws the icon glyph as a button image, where the other platforms use a
                // styled label.
                var iconSource = new FontImageSource
                {
                    Color = Color.Gray,
                    FontFamily = FindResource("FontForPlaftform") as string
                };
                iconSource.SetBinding(FontImageSource.GlyphProperty, "IconType");

                return new Button
                {
                    Margin = new Thickness(0, 1, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.Transparent,
                    MinimumWidthRequest = 35,
                    Style = FindResource("button_fontawesome_transparent") as Style,
                    ImageSource = iconSource
                };
            }

            return null;
        }

        private View CreateImageView()
        {
            if (IsMobileOrUwp())
            {
                // Downsampling to the requested 150x120 size keeps decoded bitmaps small when many
                // cards are shown.
                var cachedImage = new CachedImage
                {
                    BitmapOptimizations = true,
                    DownsampleToViewSize = true,
                    HeightRequest = 120,
                    WidthRequest = 150,
                    Aspect = Aspect.AspectFill
                };
                cachedImage.SetBinding(VisualElement.IsVisibleProperty, "ImageVisible");
                // The picture source is bound to MessageString, the same property that feeds the
                // label text.
                cachedImage.SetBinding(CachedImage.SourceProperty, "MessageString");
                return cachedImage;
            }

            if (IsWpf())
            {
                var image = new Image
                {
                    HeightRequest = 120,
                    WidthRequest = 150,
                    Aspect = Aspect.AspectFill
                };
                image.SetBinding(VisualElement.IsVisibleProperty, "ImageVisible");
                image.SetBinding(Image.SourceProperty, "MessageString");
                return image;
            }

            return null;
        }

        private View CreateDateView()
        {
            if (IsMobileOrUwp())
            {
                var dateLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    FontAttributes = FontAttributes.Bold,
                    Style = FindResource("Label_fontawesome") as Style
                };
                dateLabel.SetBinding(Label.TextProperty, "FormattedDate");
                return dateLabel;
            }

            if (IsWpf())
            {
                var stateSource = new FontImageSource
                {
                    FontFamily = FindResource("FontForPlaftform") as string
                };
                // The color is applied only when the resource exists and is a Color. Otherwise the
                // default color of FontImageSource is kept.
                if (FindResource("DefaultColor") is Color defaultColor)
                {
                    stateSource.Color = defaultColor;
                }
                stateSource.SetBinding(FontImageSource.GlyphProperty, "IconStateSend");

                var dateButton = new Button
                {
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.End,
                    FontAttributes = FontAttributes.Bold,
                    Style = FindResource("button_fontawesome_transparent") as Style,
                    ImageSource = stateSource
                };
                // On WPF the date text comes from FormattedDateWithoutIcon, because the state icon
                // is shown as the button image.
                dateButton.SetBinding(Button.TextProperty, "FormattedDateWithoutIcon");
                return dateButton;
            }

            return null;
        }
    }
}
