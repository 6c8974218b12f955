/*
 * Builds the appointment page's toolbar and the message rows shown in its list. CheckToolbarItem
 * rebuilds the toolbar from the items the page first had, keeping each one according to the
 * platform, whether the appointment is local, and the budget option. CreateAppointmentCell builds
 * a bound ViewCell row. It asks three platform helpers for the icon, image and date parts, which
 * use labels and a cached image on Android, iOS and UWP, and buttons with font glyphs and a plain
 * image on WPF. Every style and font those helpers need comes from FindResource.
 */
using System;
using System.Collections.Generic;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.ui
{
    public partial class PageAppointment : ContentPage, IDisposable
    {
        /// <summary>
        /// Rebuilds the toolbar from the saved item list and keeps only the items whose conditions
        /// hold. Any item whose StyleId is not listed below is dropped.
        /// </summary>
        private void CheckToolbarItem()
        {
            // The snapshot of the page's items is taken once, before the first clearing, so a call
            // after the options are loaded can bring back an item an earlier call left out.
            listToolbarItems ??= new List<ToolbarItem>(ToolbarItems);
            ToolbarItems.Clear();

            foreach(ToolbarItem item in listToolbarItems)
            { 

                switch (item.StyleId)
                {
                    // The phone and insured-data items are shown on every platform, whatever the
                    // appointment.
                    case "tiPhone":
                        ToolbarItems.Add(item);
                        break;
                    case "tiDataInsured":
                        ToolbarItems.Add(item);
                        break;
                    // Delete is offered only for a local appointment, while Reject and Vehicle
                    // below are offered only for one that is not local.
                    case "tiDelete":
                        if (!Appointment.isLocal)
                            break;
                        ToolbarItems.Add(item);
                        break;
                    // Update is kept on UWP in every case, and on WPF only for an appointment that
                    // is not local. For example, WPF with isLocal false makes the second operand
                    // false, so the item is added. Android, iOS and a local WPF appointment all
                    // break out.
                    case "tiUpdate":
                        if (Device.RuntimePlatform != "UWP" && (Device.RuntimePlatform != "WPF" || Appointment.isLocal))
                            break;
                        ToolbarItems.Add(item);
                        break;
                    case "tiShare":
                        if (Device.RuntimePlatform == "WPF")
                            break;
                        ToolbarItems.Add(item);
                        break;
                    case "tiReject":
                        if (Appointment.isLocal)
                            break;
                        ToolbarItems.Add(item);
                        break;
                    case "tiVehicle":
                        if (Appointment.isLocal)
                            break;
                        ToolbarItems.Add(item);
                        break;
                    // Outside WPF the budgets item appears only when option_ActivateBudget is
                    // true, and its Clicked handler is attached to the tiListBudgets field at the
                    // same moment. On WPF the item never reaches the toolbar.
                    case "tiListBudgets":
                        if (Device.RuntimePlatform != "WPF")
                        {
                            if (option_ActivateBudget)
                            {
                                ToolbarItems.Add(item);
                                tiListBudgets.Clicked += TiListBudget_Clicked;
                            }
                        }
                        else
                            ToolbarItems.Remove(item);
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Only sets disposedValue the first time, so later calls do nothing more.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Android, iOS and UWP share one layout path. On any platform that is neither this nor
        /// WPF, the Create*View helpers return null.
        /// </summary>
        private static bool IsMobileOrUwp()
        {
            return Device.RuntimePlatform == Device.Android
                || Device.RuntimePlatform == Device.UWP
                || Device.RuntimePlatform == Device.iOS;
        }

        private static bool IsWpf()
        {
            return Device.RuntimePlatform == Device.WPF;
        }

        /// <summary>
        /// Looks in the page's own resources first, so a page key hides an application key with the
        /// same name. Returns null when neither dictionary has the key. Callers cast with "as", so
        /// a missing key or a value of the wrong type leaves the style or font unset.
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
        /// Builds one list row whose look comes wholly from bindings on the row's item. Margin,
        /// Position (as horizontal options), Color and BorderColor style the rounded frame.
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

            // Parts that return null for the current platform are skipped, so the header may end
            // up holding only the message label.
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
            // MessageString feeds both this label's text and the image source in CreateImageView.
            // Their visibility is bound separately, to LabelVisible and ImageVisible.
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

            // The frame sits inside a StackLayout, so its bound margin and horizontal options are
            // laid out against that container rather than the cell itself.
            var cellLayout = new StackLayout();
            cellLayout.Children.Add(frame);

            return new ViewCell
            {
                View = cellLayout
            };
        }

        /// <summary>
        /// The icon glyph comes from the item's IconType. Mobile and UWP show it as text in a
        /// Label_fontawesome label, and WPF shows it as a FontImageSource glyph on a transparent
        /// button.
        /// </summary>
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
                // The FFImageLoading CachedImage downsamples the bitmap to its 150 by 120 request
                // before filling that area with AspectFill.
                var cachedImage = new CachedImage
                {
                    BitmapOptimizations = true,
                    DownsampleToViewSize = true,
                    HeightRequest = 120,
                    WidthRequest = 150,
                    Aspect = Aspect.AspectFill
                };
                cachedImage.SetBinding(VisualElement.IsVisibleProperty, "ImageVisible");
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

        /// <summary>
        /// Mobile and UWP show the FormattedDate text. WPF splits it into FormattedDateWithoutIcon
        /// as the button text, plus an IconStateSend glyph as its image.
        /// </summary>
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
                // The glyph gets DefaultColor only when that resource exists and is a Color;
                // otherwise the FontImageSource keeps its own default color.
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
                dateButton.SetBinding(Button.TextProperty, "FormattedDateWithoutIcon");
                return dateButton;
            }

            return null;
        }
    }


}
