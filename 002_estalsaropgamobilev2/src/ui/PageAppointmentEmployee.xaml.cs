/*
 * Lets the user build the list of workers for the shared current appointment
 * (PageAppointment.Appointment). Each construction appends a pending outgoing employee detail to
 * that appointment. Workers chosen from a downloaded list, or typed by name, are added both to
 * that detail and to the on-screen list. On appearing, the page downloads the selectable workers,
 * then reloads the workers of every outgoing employee detail, and reads an option that decides
 * whether travel times are asked for and checked. Dialog answers are passed back from the main
 * thread through TaskCompletionSource, so the async methods can wait for the user.
 */
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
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
    public partial class PageAppointmentEmployee : ContentPage
    {
        /// <summary>
        /// Workers downloaded for the appointment. It stays null until DownloadEmployee finishes
        /// and is the unfiltered source that the search box filters.
        /// </summary>
        private List<DTOEmploy> _employees;

        /// <summary>
        /// Scratch object used only by calcDiff to get the total hours for the current picker
        /// values; it is never added to any list.
        /// </summary>
        private DTOEmployExtend _aux;

        /// <summary>
        /// Payload of the detail this page instance appends to the appointment; every worker added
        /// here goes into its Employees list as the same instance shown on screen.
        /// </summary>
        private DTOAppointmentDetailEmployee _detail_employees;

        /// <summary>
        /// Workers shown in lstEmployee: those reloaded from the appointment's employee details
        /// plus those added in this session.
        /// </summary>
        private ObservableCollection<DTOEmployExtend> _selected_employees;

        /// <summary>
        /// Set from options in loadEmployees; when true, the hours section is shown and checkTimes
        /// validates the three times before adding.
        /// </summary>
        private bool _add_employ_extend;

        public PageAppointmentEmployee()
        {
            InitializeComponent();
            _employees = null;
            _aux = new DTOEmployExtend();
            _add_employ_extend = false;
            // The Accept toolbar item adds a worker, using the picker or the typed name depending
            // on which section is visible.
            sbSearchEmploy.TextChanged += SbSearchEmploy_TextChanged;
            tiAccept.Clicked += BtAdd_Clicked;
            // Leaving each time picker recomputes the total, then seeds the next picker in the
            // sequence with this time, so the user starts from the previous step's time.
            tpTimeExitWarehouseClient.Unfocused += (s, e) =>
            {
                calcDiff();
                tpTimeArrivalClient.Time = tpTimeExitWarehouseClient.Time;
            };
            tpTimeArrivalClient.Unfocused += (s, e) =>
            {
                calcDiff();
                tpTimeExitClient.Time = tpTimeArrivalClient.Time;
            };
            tpTimeExitClient.Unfocused += (s, e) =>
            {
                calcDiff();
            };

            lstEmployee.ItemTapped += async (s, e) =>
            {
                await deleteEmploy();
            };
            // The detail starts with an empty Employees list so addEmploy and addEmployManual can
            // append to it directly.
            _detail_employees = new DTOAppointmentDetailEmployee() { Employees = new List<DTOEmployExtend>() };
            // Each new page instance appends another pending outgoing employee detail to the
            // shared appointment.
            PageAppointment.Appointment.Detail.Add(new DTOAppointmentDetail() { DeliveryStatus = EDeliveryStatus.PendingToGrab, Direction = EAppointmentDetailDirection.Out, ObjectValue = _detail_employees, Type = EAppointmentDetailType.Employee });
            _selected_employees = new ObservableCollection<DTOEmployExtend>();
            lstEmployee.ItemsSource = _selected_employees;
            clearTimePickers();
            // When the appointment's local status is not zero, the manual name entry is hidden.
            if (PageAppointment.Appointment.LocalStatus != 0)
            {
                slEmployEntry.IsVisible = false;
            }
        }

        /// <summary>
        /// Copies the three picker times into _aux and shows its TotalHours rounded to two
        /// decimals; how TotalHours is derived belongs to DTOEmployExtend.
        /// </summary>
        private void calcDiff()
        {
            _aux.PreviusDepartureTime = tpTimeExitWarehouseClient.Time;
            _aux.ArrivalTime = tpTimeArrivalClient.Time;
            _aux.DepartureTime = tpTimeExitClient.Time;
            eHourTotal.Text = Math.Round(_aux.TotalHours, 2).ToString();
        }

        /// <summary>
        /// Resets all three times to 00:00 and empties the return duration, which the add methods
        /// then read as 0 minutes.
        /// </summary>
        private void clearTimePickers()
        {
            tpTimeExitWarehouseClient.Time = new TimeSpan(0, 0, 0);
            tpTimeArrivalClient.Time = new TimeSpan(0, 0, 0);
            tpTimeExitClient.Time = new TimeSpan(0, 0, 0);
            edurationReturn.Text = "";
        }

        private async Task deleteEmploy()
        {
            // The tapped item is read from SelectedItem; with no selection nothing is removed and
            // only the list visibility is refreshed.
            var e = lstEmployee.SelectedItem as DTOEmployExtend;
            // Delete a new employ
            try
            {
                if (e != null)
                {
                    // In this case, don't delete the employ because the employ is sent.
                    if (e.Locked)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert("Mensaje de ayuda", "El operario ya ha sido enviado a la cita, por lo tanto, ya no es posible quitarlo del listado.", "Aceptar");
                        });
                        return;
                    }
                    // DisplayAlert runs on the main thread, so its answer is passed back through
                    // this TaskCompletionSource and awaited below.
                    var tcs = new TaskCompletionSource<bool>();
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        tcs.SetResult(await DisplayAlert("Mensaje de confirmación", "¿Desea quitar al operario " + e.Name + "?", "Aceptar", "Cancelar"));
                    });
                    // The result will be available when a user abswers the dialog
                    var result = await tcs.Task;

                    if (result)
                    {
                        // The same instance is shared by the on-screen list and the detail lists,
                        // so reference removal works in all of them.
                        _selected_employees.Remove(e);
                        // Remove matches by reference. A worker loaded from an earlier detail is
                        // not in _detail_employees, so it is also removed from the detail holding it.
                        _detail_employees.Employees.Remove(e);
                        foreach (var item in PageAppointment.Appointment.Detail.Where(reg => reg.Type == EAppointmentDetailType.Employee && reg.Direction == EAppointmentDetailDirection.Out))
                        {
                            item.ValueDetailEmployee?.Employees?.Remove(e);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error: " + ex.Message, "Cerrar");
                });
            }
            finally
            {
                // Hides the list if the removal left it empty, whatever happened above.
                CheckIfExistsEmployInList();
            }
        }

        /// <summary>
        /// Returns true without checking when extended entry is off. Otherwise the arrival must be
        /// strictly later than the warehouse/client departure, and the client departure strictly
        /// later than the arrival. For example, 08:00, 09:00, 09:00 fails the second test.
        /// </summary>
        private async Task<bool> checkTimes()
        {
            var allRight = true;
            try
            {
                // In this case is not neccesary to check the diferences between times, only in case of add employ extended
                var tcs = new TaskCompletionSource<bool>();
                if (_add_employ_extend)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // We don't check if the hours are empty because if are empty, the values are setted in 0.
                        if (tpTimeArrivalClient.Time.Ticks <= tpTimeExitWarehouseClient.Time.Ticks)
                        {
                            await DisplayAlert("Mensaje de ayuda", "La hora de salida en almacen/cliente debe ser menor que la hora de llegada al cliente.", "Aceptar");
                            // The result is set only after the alert is dismissed, so the caller
                            // waits for the user before going on.
                            tcs.SetResult(false);
                        }
                        else
                        if (tpTimeArrivalClient.Time.Ticks >= tpTimeExitClient.Time.Ticks)
                        {
                            await DisplayAlert("Mensaje de ayuda", "La hora de llegada al cliente debe ser menor que la hora de salida cliente.", "Aceptar");
                            tcs.SetResult(false);
                        }
                        else
                        {
                            tcs.SetResult(true);
                        }
                    });

                    allRight = await tcs.Task;
                }
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error: " + ex.Message, "Cerrar");
                });
                allRight = false;
            }
            return allRight;
        }

        /// <summary>
        /// Uses the picker when its section is visible and the typed name otherwise, then updates
        /// the list visibility.
        /// </summary>
        private async void BtAdd_Clicked(object sender, EventArgs e)
        {
            if (slEmployPicker.IsVisible)
            {
                await addEmploy();
            }
            else
            {
                await addEmployManual();
            }
            CheckIfExistsEmployInList();
        }

        private void CheckIfExistsEmployInList()
        {
            if (_selected_employees.Count > 0)
            {
                lstEmployee.IsVisible = true;
            }
            else
            {
                lstEmployee.IsVisible = false;
            }
        }

        /// <summary>
        /// Case-insensitive substring filter on Name: typing "ana" keeps "MARIANA". Empty or
        /// whitespace text restores the full downloaded list.
        /// </summary>
        private void SbSearchEmploy_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(e.NewTextValue))
            {
                pkEmployee.ItemsSource = _employees;
            }
            else
            {
                pkEmployee.ItemsSource = _employees.Where(reg => reg.Name.ToUpper().Contains(e.NewTextValue.ToUpper())).ToList();
            }
        }

        /// <summary>
        /// For a finished appointment all entry sections are hidden. The download runs before the
        /// load so the picker is filled before the saved workers are listed.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (PageAppointment.Appointment.LocalStatus == EAppointmentState.Finished)
            {
                slEmployEntry.IsVisible = false;
                slEmployPicker.IsVisible = false;
                slHours.IsVisible = false;
            }
            await DownloadEmployee();
            await loadEmployees();
        }

        protected override void OnDisappearing()
        {
            // Cleared so that the next OnAppearing, which reloads every employee detail including
            // this page's own, does not list workers twice.
            _selected_employees.Clear();
            base.OnDisappearing();
        }

        /// <summary>
        /// A worker already listed with the same IDRemote is refused. Otherwise the times are
        /// checked and a DTOEmployExtend is built from the picked worker and the three times.
        /// </summary>
        private async Task addEmploy()
        {
            var e = pkEmployee.SelectedItem as DTOEmploy;
            // Add a new employ
            try
            {
                if (e != null)
                {
                    // We check if the employ exists in the list
                    if (_selected_employees.Where(reg => reg.IDRemote == e.IDRemote).Count() == 0)
                    {
                        // Check if begin time is great or equals to end time
                        var allRight = await checkTimes();
                        if (allRight)
                        {
                            int duration;
                            try
                            {
                                // The return duration is typed in minutes; text that does not
                                // convert, such as an empty field, counts as 0.
                                duration = Convert.ToInt32(edurationReturn.Text);
                            }
                            catch
                            {
                                duration = 0;
                            }
                            // Minutes become hours rounded to two decimals: 90 gives 1.5, 100
                            // gives 1.67.
                            var new_employ_extend = new DTOEmployExtend() { IDRemote = e.IDRemote, Name = e.Name, UIDProvider = e.UIDProvider, PreviusDepartureTime = tpTimeExitWarehouseClient.Time, ArrivalTime = tpTimeArrivalClient.Time, DepartureTime = tpTimeExitClient.Time, TotalArrivalTime = Math.Round((double)duration / 60.0, 2) };
                            _selected_employees.Add(new_employ_extend);
                            _detail_employees.Employees.Add(new_employ_extend);
                            clearTimePickers();

                            // Resets the search, name and selection so the next worker starts from
                            // a blank form.
                            sbSearchEmploy.Text = "";
                            eEmployeeName.Text = "";
                            pkEmployee.SelectedItem = null;
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert("Mensaje de ayuda", "El operario que ha escogido ya esta agregado en el listado de operarios de esta cita.", "Aceptar");
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert("Mensaje de ayuda", "No ha seleccionado ningún operario. Por favor, escoja un operario y pulse en añadir operario de nuevo.", "Aceptar");
                    });
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error: " + ex.Message, "Cerrar");
            }
        }

        /// <summary>
        /// Adds a worker typed by name. Duplicates are detected by case-insensitive name against
        /// every listed worker, including ones added from the picker.
        /// </summary>
        private async Task addEmployManual()
        {
            // Add a new employ
            try
            {
                if (!String.IsNullOrEmpty(eEmployeeName.Text))
                {
                    // We check if the employ exists in the list
                    if (_selected_employees.Where(reg => reg.Name.ToUpper().Equals(eEmployeeName.Text.ToUpper())).Count() == 0)
                    {
                        // Check if begin time is great or equals to end time
                        var allRight = await checkTimes();
                        if (allRight)
                        {
                            int duration;
                            try
                            {
                                duration = Convert.ToInt32(edurationReturn.Text);
                            }
                            catch
                            {
                                duration = 0;
                            }
                            // Manual workers have no remote record, so IDRemote is -1 and
                            // UIDProvider null; the name is stored in upper case.
                            var new_employ_extend = new DTOEmployExtend() { IDRemote = -1, Name = eEmployeeName.Text.ToUpper(), UIDProvider = null, PreviusDepartureTime = tpTimeExitWarehouseClient.Time, ArrivalTime = tpTimeArrivalClient.Time, DepartureTime = tpTimeExitClient.Time, TotalArrivalTime = Math.Round((double)duration / 60.0, 2) };
                            _selected_employees.Add(new_employ_extend);
                            _detail_employees.Employees.Add(new_employ_extend);
                            clearTimePickers();
                            eEmployeeName.Text = "";                            
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert("Mensaje de ayuda", "El operario que ha escrito ya esta seleccionado en el listado.", "Aceptar");
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert("Mensaje de ayuda", "No ha escrito ningún empleado.", "Aceptar");
                    });
                }
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error: " + ex.Message, "Cerrar");
                });
            }
        }


        private async Task DownloadEmployee()
        {
            try
            {
                // Fetches the selectable workers for this appointment; on failure _employees keeps
                // its previous value and an error is shown.
                _employees = await new Employees(null).getFromAppointmentAsync(PageAppointment.Appointment);
                Device.BeginInvokeOnMainThread(() =>
                {
                    pkEmployee.ItemsSource = _employees;
                    // This runs on the main thread after the picker's source is set, so it counts
                    // the items of the new list.
                    CheckExistsEmployees();
                });
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error: " + ex.Message, "Cerrar");
                });
            }
        }

        /// <summary>
        /// Lists the workers of every outgoing employee detail, then reads the extended-entry
        /// option.
        /// </summary>
        private async Task loadEmployees()
        {
            try
            {
                // Load data of table emply_appointment of database
                foreach (var item in PageAppointment.Appointment.Detail.Where(reg => reg.Type == EAppointmentDetailType.Employee && reg.Direction == EAppointmentDetailDirection.Out))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Workers from a detail that is sent or in the outbox are marked Locked,
                        // so deleteEmploy refuses to remove them.
                        foreach (var employ in item.ValueDetailEmployee.Employees)
                        {
                            employ.Locked = item.DeliveryStatus == EDeliveryStatus.Sent || item.DeliveryStatus == EDeliveryStatus.Outbox;
                            _selected_employees.Add(employ);
                        }
                    });

                }

                using (var o = new Options())
                {
                    // Without a provider UID the general option is used; otherwise a per-provider
                    // option whose key is the option name, "_" and the provider UID.
                    if (String.IsNullOrWhiteSpace(PageAppointment.Appointment.UIDProvider))
                    {
                        _add_employ_extend = o.EnableAddEmployExtend;
                    }
                    else
                    {
                        _add_employ_extend = (await o.getOptionAsync(Options.ENABLE_ADDEMPLOY_EXTEND + "_" + PageAppointment.Appointment.UIDProvider, "")).ValueBool;
                    }
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Finished appointments keep the hours section hidden, as set in OnAppearing.
                    if (PageAppointment.Appointment.LocalStatus != EAppointmentState.Finished)
                    {
                        slHours.IsVisible = _add_employ_extend;
                    }
                });
                
            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error: " + ex.Message, "Cerrar");
            }
            finally
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    CheckIfExistsEmployInList();
                });
            }
        }

        /// <summary>
        /// Desactiva el picker si no se han descargado datos.
        /// </summary>
        public void CheckExistsEmployees()
        {
            try
            {
                // Counts the items of the picker's current source. When it is empty, search and
                // picker are disabled and the title explains why; nothing here re-enables them.
                if (pkEmployee.Items.Count == 0)
                {
                    sbSearchEmploy.IsEnabled = false;
                    pkEmployee.IsEnabled = false;
                    pkEmployee.Title = "No hay empleados disponibles";
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error: " + ex.Message, "Cerrar");
            }
        }
    }
}
