/*
 * Shows a list of settings rows, each filled from a stored Options value, and enables the Next
 * button only while the checkbox is checked. On Next, each row's switch state is written back into
 * the matching Options property, picked by the row's SwitchName, and then the app's main page is
 * replaced with PageInit. Both reading and writing open their own Options instance inside a using
 * block.
 */
using System.Collections.ObjectModel;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace es.talsaro.pgamobile.v2.ui {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class PageInitialSettings : ContentPage {
        public PageInitialSettings () {
            InitializeComponent ();

            cbRead.CheckedChanged += CbRead_CheckedChanged;
            btNext.Clicked += BtNext_Clicked;
            
            // Text size is the platform's Large label size plus 7, so it scales with the device
            // rather than being a fixed value.
            lbText.FontSize = Device.GetNamedSize (NamedSize.Large, typeof (Label)) + 7;

        }

        private void BtNext_Clicked (object sender, System.EventArgs e) {
            using(Options options = new Options()) {
                // Each element is cast to DTOItem, so the list must hold only DTOItem rows. A
                // SwitchName that matches no case is skipped and leaves its option untouched.
                foreach (DTOItem item in lvSettings.ItemsSource) {
                    switch(item.SwitchName) {
                        case "swNotFetchInForegroundWhenSync":
                            options.NotFetchInForegroundWhenSync = item.SwitchToogled;
                            break;

                        case "swShowTodayWorkOrders":
                            options.ShowTodayWorkordersByDefault = item.SwitchToogled;
                            break;

						case "swCheckSignalQuality":
							options.DisableSignalQualityCheck = item.SwitchToogled;
							break;

						case "swWSTest":
							options.UseTestingLicense = item.SwitchToogled;
							break;
                    }
                }

                // This is set inside the same using block as the switch values, so it is written
                // through the same Options instance before disposal.
                options.PromptInitialSettings = true;
            }

            // A new NavigationPage becomes the root, so this settings page is not left on a back
            // stack.
            Device.BeginInvokeOnMainThread(() => {
                Application.Current.MainPage = new NavigationPage (new PageInit ());
            });
        }

        private void CbRead_CheckedChanged (object sender, CheckedChangedEventArgs e) {
            btNext.IsEnabled = e.Value;
        }

        protected override void OnAppearing () {
            base.OnAppearing ();

            // Runs on every appearance, so the list is rebuilt from the stored Options values and
            // any unsaved toggles are discarded.
            CreateSettings ();
        }

        private void CreateSettings () {
            using(Options options = new Options()) {
                ObservableCollection<DTOItem> items = new ObservableCollection<DTOItem> ();

                items.Add (new DTOItem () {
                    HeadText = "Descarga rápida de partes",
                    DescriptionText = "Activar esta opción es ideal cuando se suele ubicar en zonas de buena cobertura, en caso contrario se recomienda no activarla, de este modo los partes descargarán completamente al sincronizar pero la aplicación necesitará más tiempo para completar la sincronización.",
                    SwitchName = "swNotFetchInForegroundWhenSync",
                    SwitchToogled = options.NotFetchInForegroundWhenSync
                });

                items.Add (new DTOItem () {
                    HeadText = "Mostrar partes de hoy por defecto",
                    DescriptionText = "Por defecto se aplica el filtro de partes para hoy en el listado.",
                    SwitchName = "swShowTodayWorkOrders",
                    SwitchToogled = options.ShowTodayWorkordersByDefault
                });

                // Rows appear in the order they were added.
                lvSettings.ItemsSource = items;
            }
        }
    }
}
