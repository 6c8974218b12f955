/*
 * Collects the details of a new appointment on a form, checks them, and stores the appointment
 * locally before replacing the app's main page with a dashboard. Each time the page appears it
 * reads the dashboard option and the local user. The first time, it also fills the provider picker
 * with a placeholder entry followed by the active providers. Completion and selection events move
 * focus from one field to the next, and the provider and guild pickers toggle the free-text guild
 * entry. The add toolbar item runs a chain of checks, then builds the record from the entries,
 * pickers, date and time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using Xamarin.Forms.Xaml;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using static es.talsaro.pgamobile.v2.core.dto.DTOProvider;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageNewAppointment : ContentPage
    {
        /// <summary>
        /// Becomes true after the first LoadProviders call, even if that call only logged an error,
        /// so later appearances keep the existing provider list and selection.
        /// </summary>
        bool loaded_providers;

        /// <summary>
        /// Used only to report unexpected errors from BtCreate_Clicked to the manager service.
        /// </summary>
        private WebServiceWebManager ws;
        private Users users;
        /// <summary>
        /// Local user loaded in OnAppearing; its credentials go with the error reports sent through
        /// ws.
        /// </summary>
        private DTOUser dtou;

        /// <summary>
        /// Copied from Options.OldPageDashboard on each appearance; true leads to PageDashboard
        /// after saving, false to PageDashboard2.
        /// </summary>
        private bool option_PageDashboard;
        public PageNewAppointment()
        {
            InitializeComponent();

            // Index 0 is the placeholder "no provider" entry added by LoadProviders; a new guild
            // can be typed only while it is selected, and any real provider clears and locks
            // eNewGuild.
            pProvider.SelectedIndexChanged += (s, e) => { eNameSurnames.Focus();
                if (pProvider.SelectedIndex != 0) { eNewGuild.Text = ""; eNewGuild.IsEnabled = false; } else { eNewGuild.IsEnabled = true; }
            };
            // Each Completed or picker change moves focus down the form in entry order, ending at
            // eDescription.
            eNameSurnames.Completed += (s, e) => { ePhone.Focus(); };
            ePhone.Completed += (s, e) => { eAddress.Focus(); };
            eAddress.Completed += (s, e) => { eCP.Focus(); };
            eCP.Completed += (s, e) => { pkProvince.Focus(); };
            pkProvince.SelectedIndexChanged += (s, e) => { ePoblation.Focus(); };
            ePoblation.Completed += (s, e) => { eCompanySinister.Focus(); };
            eCompanySinister.Completed += (s, e) => { eNumberSinister.Focus(); };
            eNumberSinister.Completed += (s, e) => { pGuild.Focus(); };
            pGuild.SelectedIndexChanged += (s, e) => { eDescription.Focus(); };
            eNewGuild.Completed += (s, e) => { eDescription.Focus(); };

            loaded_providers = false;
            // A second handler on pGuild, which runs alongside the focus handler above.
            pGuild.SelectedIndexChanged += PGuild_SelectedIndexChanged;
            tiAddNewAppointment.Clicked += BtCreate_Clicked;

            var timeNow = DateTime.Now;

            // The time picker starts at the current time of day, but BtCreate_Clicked later uses
            // only its hours and minutes.
            TimeSpan ts = timeNow.TimeOfDay;

            tpTime.Time = ts;

            ws = new WebServiceWebManager();
            users = new Users(null);
            option_PageDashboard = false;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Options is disposed at once; only the dashboard flag is kept.
                using (Options o = new Options())
                {
                    option_PageDashboard = o.OldPageDashboard;
                }
                dtou = await users.getUserLocalAsync(true);
                if (this.loaded_providers == false)
                {
                    await this.LoadProviders();
                    this.loaded_providers = true;
                }
            }
            catch (Exception ex)
            {
                await utils.debug.Log.WriteAsync(utils.debug.ETypeLog.Error, "PageNewAppointment", "Ha ocurrido un error en PageNewAppointment.OnAppearing: " + ex.Message, true);
            }
        }

        private void PGuild_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Once a guild is chosen, the free-text entry is hidden, and nothing in this page
            // shows it again.
            if (pGuild.SelectedItem != null)
            {
                eNewGuild.IsVisible = false;
            }
        }

        private async Task LoadProviders()
        {
            try
            {
                // The placeholder has ID -1 and an empty Uid, so an appointment saved with it gets
                // an empty UIDProvider.
                List<DTOProvider> lproviders = new List<DTOProvider>() { new DTOProvider() { ID = -1, Name = "Sin proveedor asignado", Uid = "" } };
               

                Providers providers = new Providers();
                lproviders.AddRange(await providers.getActiveEndpointsLocal());

                pProvider.ItemsSource = lproviders;
                // Selecting index 0 raises SelectedIndexChanged, which enables eNewGuild and
                // focuses the name entry.
                pProvider.SelectedIndex = 0;

            }
            catch (Exception ex)
            {
                await utils.debug.Log.WriteAsync(utils.debug.ETypeLog.Error, "PageNewAppointment", "Ha ocurrido un error en PageNewAppointment.LoadProviders: " + ex.Message, true);
            }
        }

        private async void loadGuilds()
        {
            // Keeps only the guilds whose UIDProvider equals the selected provider's Uid; with the
            // placeholder selected, these are the guilds with an empty UIDProvider, such as those
            // created from eNewGuild in BtCreate_Clicked.
            string uid = (pProvider.SelectedItem as DTOProvider).Uid;
            using (Guilds g = new Guilds())
            {
                List<DTOGuild> guilds = new List<DTOGuild>();
                guilds.AddRange((await g.getTableAsync()).Where(r => r.UIDProvider.Equals(uid)).ToList());
                pGuild.ItemsSource = guilds;
            }
        }

        /// <summary>
        /// Returns false on the first null or empty string; whitespace-only text still passes, e.g.
        /// ("x", "") gives false but ("x", " ") gives true.
        /// </summary>
        private bool VerifyText(params string[] list)
        {
            for (int i = 0; i < list.Count(); i++)
            {
                if (String.IsNullOrEmpty(list[i]))
                { return false; }
            }
            return true;
        }

        private async void BtCreate_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The form stays locked while the checks and the save run; the finally block
                // unlocks it on every path.
                slPageNewAppointment.IsEnabled = false;
                // Checks run in the order province, guild, required text, phone; the first failure
                // shows its own help message and stops.
                if (pkProvince.SelectedItem != null)
                {
                    if (pGuild.SelectedItem != null)
                    {
                         // Required fields are name, address, town, phone and description; postal
                         // code and the claim fields are optional.
                         if (VerifyText(eNameSurnames.Text,eAddress.Text ,ePoblation.Text, ePhone.Text, eDescription.Text))
                        {
                            if (verifyPhoneNumber())
                            {
                                Appointments appointments = new Appointments();
                                try
                                {

                                    DTOGuild selectedGuild = null;
                                    // Typed guild text takes precedence over the picker selection;
                                    // the new guild is saved with an empty UIDProvider before the
                                    // appointment is inserted.
                                    if(!string.IsNullOrWhiteSpace(eNewGuild.Text))
                                    {
                                        selectedGuild = new DTOGuild { Value = "", Key = eNewGuild.Text, UIDProvider = "" };
                                        using (Guilds gtable = new Guilds())
                                        {
                                            await gtable.modifyAsync(selectedGuild);
                                        }
                                    }
                                    else
                                    selectedGuild = pGuild.SelectedItem as DTOGuild;

                                   // Empty optional entries are filled with "-" in the form
                                   // itself, so the user sees the dash if the save fails and the
                                   // page stays open.
                                   if( string.IsNullOrEmpty(eCP.Text))
                                   {
                                        eCP.Text = "-";
                                   }
                                   if(string.IsNullOrEmpty(eCompanySinister.Text) )
                                   {
                                        eCompanySinister.Text = "-";
                                   }
                                    if (string.IsNullOrEmpty(eNumberSinister.Text))
                                    {
                                        eNumberSinister.Text = "-";
                                    }

                                  

                                    // Only hours and minutes are added to the picked date: a time
                                    // of 09:45:30 gives 09:45 on that day, and ToDateTime is one
                                    // hour later, 10:45.
                                    var fdate = dpDate.Date;
                                    fdate = fdate.AddHours(tpTime.Time.Hours);
                                    fdate = fdate.AddMinutes(tpTime.Time.Minutes);

                                    // Built from ticks, so the resulting DateTime has Kind
                                    // Unspecified.
                                    DateTime fromDateTime = new DateTime(fdate.Ticks);

                                    

                                    // Text fields are stored in upper case, while the phone is
                                    // kept as typed, spaces included.
                                    DTOAppointment newAppointment = new DTOAppointment
                                    {
                                        UIDProvider = (pProvider.SelectedItem as DTOProvider).Uid,
                                        Address = eAddress.Text.ToUpper(),
                                        Description = eDescription.Text.ToUpper(),
                                        Name = eNameSurnames.Text.ToUpper(),
                                        Population = ePoblation.Text.ToUpper(),
                                        PostalCode = eCP.Text.ToUpper(),
                                        Province = pkProvince.SelectedItem.ToString().ToUpper(),
                                        ClaimCode = eNumberSinister.Text.ToUpper(),
                                        GuildDescription = (selectedGuild ?? pGuild.SelectedItem).ToString().ToUpper(),
                                        FromDateTime = fromDateTime,
                                        ToDateTime =  fromDateTime.AddHours(1),
                                        ProviderName = eCompanySinister.Text.ToUpper(),
                                        WorkOrderCode = "",
                                        Phones = new List<DTOPhone>() { new DTOPhone() { Number = ePhone.Text} },
                                        Detail = new List<DTOAppointmentDetail>() 
                                    };

                                    // The inner else belongs to the dashboard check, and the outer
                                    // else runs only when the local insert returns false. On
                                    // success the main page is replaced rather than pushed, so
                                    // this page leaves the navigation stack.
                                    if (await appointments.insertLocalAsync(newAppointment))
                                        if (option_PageDashboard) { Application.Current.MainPage = new NavigationPage(new PageDashboard()); }
                                        else { Application.Current.MainPage = new NavigationPage(new PageDashboard2()); }

                                   
                                    else
                                        await DisplayAlert("Mensaje de error", "No se ha podido generar la cita, inténtelo de nuevo.", "Cerrar");
                                }
                                catch (Exception ex)
                                {
                                    await DisplayAlert("Mensaje de error", "Hqa ocurrido el siguiente error: " + ex.Message, "Cerrar");
                                }
                            }
                            else
                            {
                                await DisplayAlert("Mensaje de Ayuda", "No ha introducido un número de teléfono válido. Escríbalo como este ejemplo: 666000666", "Aceptar");
                            }
                        }
                        else 
                        {
                            await DisplayAlert("Mensaje de Ayuda", "Debe rellenar los campos obligatorios (*), por favor revise el formulario nuevamente.", "Aceptar");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Mensaje de Ayuda", "Debe seleccionar un gremio, por favor revise el formulario nuevamente.", "Aceptar");
                    }
                }
                else
                {
                    await DisplayAlert("Mensaje de Ayuda", "Debe seleccionar una provincia, por favor revise el formulario nuevamente.", "Aceptar");
                }
            
            }
            catch (Exception ex)
            {
                // Errors from the save are caught by the inner try; this catch handles anything
                // else, showing it to the user and sending it, with dtou's credentials, to the
                // manager service.
                await DisplayAlert("Mensaje de error", ex.Message, "Cerrar");
                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, ex.Message);
            }
            finally
            {
                slPageNewAppointment.IsEnabled = true;
            }
        }

        private bool verifyPhoneNumber()
        {
            // Spaces are removed only for this check, and ePhone.Text itself is unchanged;
            // VerifyText has already ensured it is not empty.
            string phonenumber = ePhone.Text.Replace(" ", "");
            // Accepts an optional leading + or -, digits, and an optional dot followed by digits:
            // "666 000 666" and "+34666000666" pass, while "666-000-666" fails.
            Regex regex = new Regex(@"^[+-]?\d+(\.\d+)?$");
            if (regex.Match(phonenumber).Success)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
