/*
 * Shows a list of appointments that can be searched by address and filtered through a picker, and
 * opens the tapped one in its own page. LoadAppointments fetches all appointments once into
 * listFinishOffline, and every later view is derived from that cache. searchFinal narrows the
 * cache by address text, and fillList filters it by picker option, sorts it newest first and
 * refills the collection bound to the list view. Loading happens on the first appearance and
 * whenever the refresh button is pressed.
 */
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageFinishedAppointment : ContentPage
    {
        /// <summary>
        /// Source of the appointment data; only GetAllAppointments is used, with the flags (false,
        /// false, true).
        /// </summary>
        private core.Appointments appointments;

        /// <summary>
        /// Bound once as the list view's ItemsSource; it is cleared and refilled, never replaced,
        /// so the binding stays valid.
        /// </summary>
        private ObservableCollection<IDTOAppointment> ocIDTOAppointmentsFinished { get; set; }

        /// <summary>
        /// Cache from the last load; search and picker changes filter this list without fetching
        /// again.
        /// </summary>
        private List<core.dto.DTOAppointment> listFinishOffline;

        /// <summary>
        /// Makes OnAppearing load only once, so returning from a pushed PageAppointment does not
        /// reload.
        /// </summary>
        private bool isFirtsBoot;

        public PageFinishedAppointment()
        {
            InitializeComponent();
            appointments = new core.Appointments();
            ocIDTOAppointmentsFinished = new ObservableCollection<IDTOAppointment>();
            listFinishOffline = new List<core.dto.DTOAppointment>();

            sbSearchAppointment.SearchButtonPressed += SbSearchAppointment_SearchButtonPressed;
            // Both events share one handler, which acts only on TextChangedEventArgs.
            sbSearchAppointment.TextChanged += SbSearchAppointment_SearchButtonPressed;
            lstAppointments.ItemTapped += LstAppointments_ItemTapped;
            lstAppointments.ItemsSource = ocIDTOAppointmentsFinished;
            // Set before the handler is attached, so setting the default index does not trigger
            // fillList before any data exists.
            pkSeePartByDate.SelectedIndex = 0;
            pkSeePartByDate.SelectedIndexChanged += PkSeePartByDate_SelectedIndexChanged;
            btRefreshAppointments.Clicked += BtRefreshAppointments_Clicked;

            isFirtsBoot = true;
        }

        protected override async void OnAppearing()
        {
            try
            {
                if (isFirtsBoot)
                {
                    await LoadAppointments();
                    // Cleared only after a successful load; if the load throws, the next
                    // appearance tries again.
                    isFirtsBoot = false;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", "Ha ocurrido un error al obtener las citas finalizadas: " + ex.Message, "Cerrar");
            }
        }

        private async void BtRefreshAppointments_Clicked(object sender, EventArgs e)
        {
            try
            {
                await LoadAppointments();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", "Ha ocurrido un error al obtener las citas finalizadas: " + ex.Message, "Cerrar");
            }
        }

        private async Task LoadAppointments()
        {
            try
            {
                // The page and its back button are disabled while loading, and the finally block
                // restores both even when the fetch throws.
                NavigationPage.SetHasBackButton(this, false);
                IsEnabled = false;
                listFinishOffline = await appointments.GetAllAppointments(false, false, true);
                // Reapplies the current search text, so a refresh keeps the user's filter.
                searchFinal(sbSearchAppointment.Text);
                return;
            }
            catch (Exception)
            {
                // Rethrown so that the caller shows the error alert.
                throw;
            }
            finally
            {
                IsEnabled = true;
                NavigationPage.SetHasBackButton(this, true);
            }
        }

        private void PkSeePartByDate_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Refills from the whole cache.
            fillList(listFinishOffline);
        }

        private async void LstAppointments_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // The item is cast with as, so an item of another type passes null to
                // PageAppointment; PushAsync is not awaited.
                PageAppointment page = new PageAppointment(e.Item as core.dto.DTOAppointment);
                Navigation.PushAsync(page);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", "Ha ocurrido un error al entrar en el parte finalizado: " + ex.Message, "Cerrar");
                return;
            }
        }

        /// <summary>
        /// Works on the picker's label text, so renaming a picker item makes its option fall
        /// through to the final branch, which shows every item. Example: at 12:00 on the 10th the
        /// 7-day cutoff is 12:00 on the 3rd, so a finished appointment at 11:00 on the 3rd is left
        /// out. A null SelectedItem throws here and is reported through the alert.
        /// </summary>
        private async void fillList(IEnumerable<IDTOAppointment> list)
        {
            try
            {
                ocIDTOAppointmentsFinished.Clear();

                if (pkSeePartByDate.SelectedItem.ToString() == "Partes de los últimos 7 días")
                {
                    DateTime nowMinusSevenDays = DateTime.Now.AddDays(-7);
                    foreach (var item in list.OrderByDescending(i => i.FromDateTime).ToList().Where(i => i.FromDateTime >= nowMinusSevenDays && i.LocalStatus == EAppointmentState.Finished))
                    {
                        ocIDTOAppointmentsFinished.Add(item);
                    }
                }
                else if (pkSeePartByDate.SelectedItem.ToString() == "Partes de los últimos 30 días")
                {
                    DateTime nowMinusThirtyDays = DateTime.Now.AddDays(-30);
                    foreach (var item in list.OrderByDescending(i => i.FromDateTime).ToList().Where(i => i.FromDateTime >= nowMinusThirtyDays && i.LocalStatus == EAppointmentState.Finished))
                    {
                        ocIDTOAppointmentsFinished.Add(item);
                    }
                }
                else if (pkSeePartByDate.SelectedItem.ToString() == "Partes pendientes de envío")
                {
                    foreach (var item in list.OrderByDescending(i => i.FromDateTime).ToList().Where(i => i.LocalStatus == EAppointmentState.PendingCompletion))
                    {
                        ocIDTOAppointmentsFinished.Add(item);
                    }
                }
                else if (pkSeePartByDate.SelectedItem.ToString() == "Partes desasignados")
                {
                    foreach (var item in list.OrderByDescending(i => i.FromDateTime).ToList().Where(i => i.LocalStatus == EAppointmentState.Unassigned))
                    {
                        ocIDTOAppointmentsFinished.Add(item);
                    }
                }
                else if (pkSeePartByDate.SelectedItem.ToString() == "Partes finalizados")
                {
                    foreach (var item in list.OrderByDescending(i => i.FromDateTime).ToList().Where(i => i.LocalStatus == EAppointmentState.Finished))
                    {
                        ocIDTOAppointmentsFinished.Add(item);
                    }
                }
                else
                {
                    // Fallback: all items, newest first, with no status filter.
                    foreach (var item in list.OrderByDescending(i => i.FromDateTime).ToList())
                    {
                        ocIDTOAppointmentsFinished.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", ex.Message, "Cerrar");
            }
        }

        /// <summary>
        /// Empty or whitespace text shows the whole cache; other text keeps items whose
        /// AddressComplete contains it, compared in upper case.
        /// </summary>
        private void searchFinal(string SearchText)
        {
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                fillList(listFinishOffline);
            }
            else
            {
                // Deferred query, enumerated inside fillList's try, so a null AddressComplete
                // surfaces as that method's alert. Example: "mayor" matches "Calle Mayor 3".
                var filtered = listFinishOffline.Where(r => r.AddressComplete.ToUpper().Contains(SearchText.ToUpper()));
                fillList(filtered);
            }
        }

        private void SbSearchAppointment_SearchButtonPressed(object sender, EventArgs e)
        {
            // Args of any other type are ignored, so pressing the search button by itself does
            // nothing.
            if (e is TextChangedEventArgs args)
            {
                searchFinal(args.NewTextValue);
            }
        }
    }
}
