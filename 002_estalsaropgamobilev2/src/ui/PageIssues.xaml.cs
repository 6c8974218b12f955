/*
 * Lists the issues handed to the page, minus those of type Unknown, and lets the user tap one to
 * either resolve it or ignore it. OnAppearing loads the local user, and the tap handler loads it
 * too if it is still missing; that user's credentials go with every report sent to the manager
 * through the web service. Each outcome is reported to the manager and shown in an alert.
 * Successful issues are removed from the bound collection, and the page closes once none remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Collections.ObjectModel;

using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageIssues : ContentPage
    {

        /// <summary>
        /// Bound as the list view's ItemsSource, so removing an entry here removes its row on
        /// screen.
        /// </summary>
        ObservableCollection<DTOIssue> listDTOIssue;
        Issues issues;

        WebServiceWebManager ws;

        Users users;

        /// <summary>
        /// Stays null until a user load succeeds; while it is null, the error paths skip the
        /// manager report and only show the alert.
        /// </summary>
        DTOUser dtou;

        public PageIssues(List<DTOIssue> lIssues)
        {
            InitializeComponent();

            ws = new WebServiceWebManager();

            users = new Users(null);

            issues = new Issues(null);

            // Only issues whose Type is not Unknown are shown. For example, three issues with one
            // Unknown give two rows.
            listDTOIssue = new ObservableCollection<DTOIssue>(lIssues.Where(reg => reg.Type != EIssueType.Unknown));
            lvIssues.ItemsSource = listDTOIssue;

            lvIssues.ItemTapped += LvIssues_ItemTapped;
        }

        /// <summary>
        /// On a failed user load, the error is reported if possible and alerted, then PopAsync
        /// leaves the page.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                dtou = await users.getUserLocalAsync(true);
            }
            catch (Exception ex)
            {
                if (dtou != null)
                    await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido el siguiente error durante la carga de incidencias: " + ex.Message);
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error durante la carga de incidencias: " + ex.Message, "Cerrar");
                await Navigation.PopAsync();
            }
        }





        private async void LvIssues_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Disabling the page and hiding the back button block further taps and navigation
                // while the awaits run. The finally block restores both, even after an exception.
                this.IsEnabled = false;
                NavigationPage.SetHasBackButton(this, false);

                // Covers a tap that comes before OnAppearing's load has finished or after that
                // load has failed.
                if (dtou == null)
                    dtou = await users.getUserLocalAsync(true);

                DTOIssue dtoi = lvIssues.SelectedItem as DTOIssue;

                // DisplayAlert returns true for "Resolver" and false for "Ignorar", so the else
                // branch is the ignore path.
                if (await DisplayAlert("Mensaje de confirmación", "La incidencia de la cita marcada se intentará resolver de manera automática si pulsa en dicha acción, si por el contrario no le interesa resolverla para que se intenten reenviar lo pendiente puede pulsar en ignorar.", "Resolver", "Ignorar"))
                {
                    if (await issues.resolve(dtoi))
                    {
                        await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Send, "El usuario ha resuelto la incidencia: " + dtoi.Description);
                        await DisplayAlert("Mensaje de ayuda", "La incidencia de la cita marcada se intentará resolver de manera automática en los próximos minutos.", "Aceptar");

                        // The issue is removed only after resolve reports success. Removing the
                        // last one closes the page.
                        listDTOIssue.Remove(dtoi);

                        if (listDTOIssue.Count == 0)
                            await Navigation.PopAsync();
                    }
                    else
                    {
                        await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Send, "No ha sido posible ignorar la incidencia en la cita indicada.");
                        await DisplayAlert("Mensaje de ayuda", "No ha sido posible ignorar la incidencia en la cita indicada.", "Aceptar");
                    }
                }
                else
                {
                    // A null result means no ignore is attempted, and the failure message is
                    // reported instead.
                    if (await issues.checkIfCanBeIgnored(dtoi) != null)
                    {
                        // Response is set to true so the ignore action is recorded as accepted for
                        // this issue.
                        DTOIssueIgnoreAction i = new DTOIssueIgnoreAction()
                        {
                            Issue = dtoi,
                            Response = true
                        };

                        if (await issues.ignoreIssue(dtoi, i))
                        {
                            await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Send, "El usuario ha ignorado la incidencia: " + dtoi.Description);
                            await DisplayAlert("Mensaje de ayuda", "La incidencia de la cita marcada se ignorará.", "Aceptar");

                            listDTOIssue.Remove(dtoi);

                            if (listDTOIssue.Count == 0)
                                await Navigation.PopAsync();
                        }
                        else
                        {
                            await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Send, "No ha sido posible ignorar la incidencia en la cita indicada.");
                            await DisplayAlert("Mensaje de ayuda", "No ha sido posible ignorar la incidencia en la cita indicada.", "Aceptar");
                        }
                    }
                    else
                    {
                        await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Send, "No ha sido posible ignorar la incidencia en la cita indicada.");
                        await DisplayAlert("Mensaje de ayuda", "No ha sido posible ignorar la incidencia en la cita indicada.", "Aceptar");
                    }
                }

            }
            catch (Exception ex)
            {
                // This catches failures from any step, including the manager reports themselves.
                // Unlike OnAppearing's error path, the page stays open here.
                if (dtou != null)
                    await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido un problema durante la reparación del problema en la cita: " + ex.Message);
                await DisplayAlert("Mensaje de error", "Ha ocurrido un problema durante la reparación del problema en la cita: " + ex.Message, "Cerrar");
            }
            finally
            {
                this.IsEnabled = true;
                NavigationPage.SetHasBackButton(this, true);
            }
        }
    }
}
