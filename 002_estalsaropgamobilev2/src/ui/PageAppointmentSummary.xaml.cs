/*
 * Shows a summary of the current appointment, read from PageAppointment.Appointment, and lets the
 * user choose how to close it. On first appearance it reads a dashboard option and fills the
 * completion-type picker according to the appointment's provider. It then loads the summary groups
 * into the image grid, the scales list and the work-done list, and fetches the in-progress
 * appointments. The accept toolbar item builds a close-appointment DTO from the form. Depending on
 * the platform and the completion type, it either finalizes directly, pushes a signature page or
 * shows a message. Tapping an image or a list row opens the image page or an alert with that row's
 * text.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAppointmentSummary : ContentPage
    {
        /// <summary>
        /// Bullet text built in FillSummary from summary group 3, with one "* value" line per item,
        /// and sent as WorkDoneSummary. The constructor starts it at "" so the += appends work.
        /// </summary>
        private string workDoneSummary;
        private DTOUser dtou;
        private Providers providers;
        /// <summary>
        /// Set only in LoadCompletionTypes, and only when the appointment has a UIDProvider.
        /// FillSummary and BtSign_Clicked read it, so LoadCompletionTypes must run first.
        /// </summary>
        private DTOProvider dtoProvider;
        /// <summary>
        /// When true, the picker offers only Rejected and the PGA-WebCol prompt is skipped. A
        /// missing provider or a group-collaborators provider overrides this in
        /// LoadCompletionTypes.
        /// </summary>
        private bool _only_reject;
        private ObservableCollection<DTOAppointmentDetailImage> ocdtodi;
        private Appointments appointments;
        /// <summary>
        /// Chooses the root page after a successful finalize: true gives PageDashboard, false gives
        /// PageDashboard2.
        /// </summary>
        private bool option_PageDashboard;
        /// <summary>
        /// In-progress appointments, used to refuse a new-appointment slot whose start time is
        /// already taken.
        /// </summary>
        private List<DTOAppointment> listAppointments;
        /// <summary>
        /// OnAppearing fires again when returning from pushed pages such as the signature or image
        /// page. This flag keeps the loading to one run, so images are not re-added and
        /// workDoneSummary is not appended twice.
        /// </summary>
        private bool isFirstBoot;

        public PageAppointmentSummary(bool only_reject = false)
        {
            InitializeComponent();
            _only_reject = only_reject;
            tiAccept.Clicked += BtSign_Clicked;
            this.workDoneSummary = "";
            this.listAppointments = new List<DTOAppointment>();
            this.appointments = new Appointments();
            this.lvWorkdone.ItemTapped += LstSummaryWorkdone_ItemTapped;
            this.lvScales.ItemTapped += LstSumaryScales_ItemTapped;
            this.pkCompletionType.SelectedIndexChanged += PkCompletionType_SelectedIndexChanged;
            this.providers = new Providers();
            this.ocdtodi = new ObservableCollection<DTOAppointmentDetailImage>();
            this.flvImages.FlowItemTapped += FlvImages_FlowItemTapped;
            // The new appointment defaults to tomorrow, with the time picker at 08:00.
            this.dpNewAppointment.Date = DateTime.Now.AddDays(1);
            this.tpNewAppointment.Time = new TimeSpan(8, 0, 0);

            this.option_PageDashboard = false;
            this.isFirstBoot = true;
        }

        protected async override void OnAppearing()
        {
            try
            {
                if (this.isFirstBoot)
                {
                    // The Options instance is disposed as soon as the flag has been read.
                    using (var o = new Options())
                        this.option_PageDashboard = o.OldPageDashboard;
                    // Order matters: LoadCompletionTypes sets dtoProvider and the picker source,
                    // which FillSummary then reads and may change.
                    await this.LoadCompletionTypes();
                    await this.FillSummary();
                    // Cleared only after both loads succeed. On any error the alert is shown and
                    // the page is popped.
                    this.isFirstBoot = false;
                }
            }
            catch (Exception ex)
            {
                await this.DisplayAlert("Mensaje de error", "Ha ocurrido un error al cargar el resumen del parte: " + ex.Message, "Cerrar");
                await this.Navigation.PopAsync();
            }
        }

        private async System.Threading.Tasks.Task LoadCompletionTypes()
        {
            try
            {

                // Without a provider, only Normal completion types are offered, whatever
                // _only_reject says.
                if (String.IsNullOrWhiteSpace(PageAppointment.Appointment.UIDProvider))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The array is held as a non-generic IList before being assigned as
                        // ItemsSource.
                        System.Collections.IList aux = CompletionTypes.List.Where(reg => reg.Type == ECompletionType.Normal).ToArray();
                        this.pkCompletionType.ItemsSource = aux;
                    });
                }
                else
                {
                    dtoProvider = await this.providers.getByUID(PageAppointment.Appointment.UIDProvider);
                    
                    // A group-collaborators provider gets only FinalizeInPGAWebCol, even when
                    // _only_reject is set.
                    if (dtoProvider.IsGroupCollaborators)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.pkCompletionType.ItemsSource = CompletionTypes.List.Where(reg => reg.Type == ECompletionType.FinalizeInPGAWebCol).ToArray();
                        });
                    }
                    else if (dtoProvider.isEnabledPGAWebCol && !_only_reject)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.pkCompletionType.ItemsSource = CompletionTypes.List.Where(reg => reg.Type != ECompletionType.Rejected).ToArray();
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Reached when PGA-WebCol is disabled or _only_reject is set. It
                            // offers either every type except Rejected and FinalizeInPGAWebCol, or
                            // Rejected alone.
                            if (!_only_reject)
                                this.pkCompletionType.ItemsSource = CompletionTypes.List.Where(reg =>
                                    reg.Type != ECompletionType.Rejected
                                    && reg.Type != ECompletionType.FinalizeInPGAWebCol).ToArray();
                            else
                                this.pkCompletionType.ItemsSource = CompletionTypes.List.Where(reg =>
                                    reg.Type == ECompletionType.Rejected).ToArray();
                        });
                    }
                }

                // Queued after the ItemsSource assignment, so the first item of the new list is
                // selected. That raises SelectedIndexChanged, which sets the new-appointment
                // panel's visibility.
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.pkCompletionType.SelectedIndex = 0;
                });
            }
            catch (Exception)
            {
                // Rethrown so that OnAppearing shows the error and pops the page.
                throw;
            }
        }

        private async System.Threading.Tasks.Task FillSummary()
        {
            try
            {
                // Each array index is a group: 0 and 1 hold image details, 2 holds scale details
                // and 3 holds work-done text. Any higher index is ignored by the loop.
                List<DTOAppointmentDetail>[] summaryGroups = await this.appointments.getSummary(PageAppointment.Appointment);
                
                Path p = new Path();
                for (int i = 0; i < summaryGroups.Length; i++)
                {
                    if (i == 0 || i == 1)
                    {
                        if (summaryGroups[i].Count > 0)
                        {
                            foreach (DTOAppointmentDetail dtoad in summaryGroups[i])
                            {
                                DTOAppointmentDetailImage dtoadi = dtoad.ObjectValue as DTOAppointmentDetailImage;
                                // The local path is the image folder path concatenated directly
                                // with the image name.
                                dtoadi.LocalPath = p.ImagePath + dtoadi.Name;
                                this.ocdtodi.Add(dtoadi);
                            }
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                this.flvImages.FlowItemsSource = this.ocdtodi;
                                this.slPhotosAndSketchTitle.IsVisible = true;
                            });
                        }
                    }
                    else if (i == 2)
                    {
                        if (summaryGroups[i].Count > 0)
                        {
                            ObservableCollection<DTOMasterDetailLine> olddtomdl =
                                new ObservableCollection<DTOMasterDetailLine>();
                            foreach (DTOAppointmentDetail dtoad in summaryGroups[i])
                            {
                                // Flattens every scale detail's ListDTOScales into one list for
                                // lvScales.
                                foreach (DTOMasterDetailLine dtomdl in ((DTOAppointmentDetailScale)dtoad.ObjectValue).ListDTOScales)
                                {
                                    olddtomdl.Add(dtomdl);
                                }
                            }
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                this.lvScales.ItemsSource = olddtomdl;
                                this.slScales.IsVisible = true;
                            });
                        }
                    }
                    else if (i == 3)
                    {
                        if (summaryGroups[i].Count > 0)
                        {
                            ObservableCollection<DTOAppointmentDetail> olddtomdl =
                                 new ObservableCollection<DTOAppointmentDetail>();
                            
                            foreach (DTOAppointmentDetail dtom in summaryGroups[i])
                            {
                                olddtomdl.Add(dtom);
                                // Example: items "A" and "B" give "* A" + NewLine + "* B" +
                                // NewLine.
                                workDoneSummary += "* " + dtom.ValueString + Environment.NewLine;
                            }
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                lvWorkdone.ItemsSource = olddtomdl;
                                this.slWorkdone.IsVisible = true;
                            });
                        }
                    }
                }


                // The prompt appears only when there is a provider, it has PGA-WebCol enabled, and
                // the page is not reject-only.
                if (
                    (!String.IsNullOrWhiteSpace(PageAppointment.Appointment.UIDProvider))
                    && this.dtoProvider.isEnabledPGAWebCol
                    && !_only_reject)
                {
                    if (await DisplayAlert("Mensaje de confirmación", "¿Desea valorar este parte en PGA-WebCol?", "Si", "No"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Selects the fourth entry of the picker list built in
                            // LoadCompletionTypes. This raises SelectedIndexChanged in turn.
                            this.pkCompletionType.SelectedIndex = 3;
                        });
                    }
                }


                // Loaded last. It is used only by the WithNewAppointment check in BtSign_Clicked.
                this.listAppointments = await this.appointments.getOpenAppointments(EAppointmentState.InProgress);
                
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The new-appointment panel is shown for every type except Normal, Rejected and
        /// FinalizeInPGAWebCol. A null SelectedItem throws on .Type, and the empty catch swallows
        /// it.
        /// </summary>
        private void PkCompletionType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                this.slNewAppointment.IsVisible =
                    ((DTOCompletionType)this.pkCompletionType.SelectedItem).Type == ECompletionType.Normal
                    || ((DTOCompletionType)this.pkCompletionType.SelectedItem).Type == ECompletionType.Rejected
                    || ((DTOCompletionType)this.pkCompletionType.SelectedItem).Type == ECompletionType.FinalizeInPGAWebCol
                    ? false : true;
            }
            catch (Exception)
            {

            }
        }

        private async void BtSign_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The back button is hidden, the page disabled and the accept item removed so it
                // cannot be tapped again during the async work. The finally block restores all
                // three, even after a page has been pushed.
                NavigationPage.SetHasBackButton(this, false);
                this.IsEnabled = false;
                this.ToolbarItems.Remove(this.tiAccept);

                // The new date is built from the date picker's value plus the picker's hours and
                // minutes. For example, 9:30 gives that date at 09:30, with the seconds dropped.
                DTOAppointmentDetailCloseAppointment dtoadca = new DTOAppointmentDetailCloseAppointment()
                {
                    ObservationsByInsured = this.eDescription.Text,
                    CompletionType = ((DTOCompletionType)this.pkCompletionType.SelectedItem).Type,
                    NewAppointmentDate = this.dpNewAppointment.Date.AddHours((double)this.tpNewAppointment.Time.Hours).AddMinutes((double)this.tpNewAppointment.Time.Minutes),
                    WorkDoneSummary = this.workDoneSummary
                };

                // On WPF the appointment is finalized directly, whatever the completion type,
                // without a signature page.
                if (Device.RuntimePlatform == "WPF")
                {
                    // On success, MainPage is replaced with a new NavigationPage rooted at the
                    // dashboard, which discards the current navigation stack.
                    if (await this.appointments.finalize(PageAppointment.Appointment, dtoadca))
                        if (option_PageDashboard)
                            Application.Current.MainPage = new NavigationPage(new PageDashboard());
                        else
                            Application.Current.MainPage = new NavigationPage(new PageDashboard2());
                    else
                    {
                        await this.DisplayAlert("Mensaje de error", "Ha ocurrido un error al finalizar el parte con el tipo rechazado, inténtelo de nuevo pasados unos minutos.", "Cerrar");
                    }
                }
                else if (((DTOCompletionType)this.pkCompletionType.SelectedItem).Type == ECompletionType.FinalizeInPGAWebCol)
                {
                    // The signature page is pushed only if the provider has PGA-WebCol or is a
                    // group of collaborators. Otherwise a help message is shown.
                    if(dtoProvider.isEnabledPGAWebCol || dtoProvider.IsGroupCollaborators)
                        await this.Navigation.PushAsync(new PageAppointmentSignature(dtoadca));
                    else
                        await this.DisplayAlert("Mensaje de ayuda", "El tipo de cierre escogido no está habilitado para este proveedor, por favor, seleccione otro tipo y pruebe de nuevo.", "Aceptar");
                }
                else if (((DTOCompletionType)this.pkCompletionType.SelectedItem).Type == ECompletionType.Rejected)
                {
                    try
                    {
                        // A rejection first records an outgoing text message on the appointment,
                        // then finalizes it.
                        DTOAppointmentDetail dtoad = new DTOAppointmentDetail()
                        {
                            Direction = EAppointmentDetailDirection.Out,
                            Type = EAppointmentDetailType.Text,
                            ObjectValue = "El parte ha sido rechazado por el empleado."
                        };
                        // With internet access the message is saved and a background send is
                        // attempted. Otherwise it is only saved.
                        EGrabType egt = core.Utils.doIHaveInternet() ? EGrabType.SaveAndTrySendInBackground : EGrabType.JustSave;
                        await this.appointments.grabMessage(PageAppointment.Appointment, dtoad, egt);

                        if (await this.appointments.finalize(PageAppointment.Appointment, dtoadca))
                            if (option_PageDashboard)
                                Application.Current.MainPage = new NavigationPage(new PageDashboard());
                            else
                                Application.Current.MainPage = new NavigationPage(new PageDashboard2());
                        else
                            await this.DisplayAlert("Mensaje de error", "Ha ocurrido un error al finalizar el parte con el tipo rechazado, inténtelo de nuevo pasados unos minutos.", "Cerrar");
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                else if (((DTOCompletionType)this.pkCompletionType.SelectedItem).Type == ECompletionType.WithNewAppointment)
                {
                    // A slot is blocked only when an in-progress appointment's FromDateTime is
                    // exactly equal to the chosen date, hour and minute. Otherwise the signature
                    // page is pushed.
                    if (this.listAppointments.Where(reg => reg.FromDateTime == (this.dpNewAppointment.Date.AddHours((double)this.tpNewAppointment.Time.Hours).AddMinutes((double)this.tpNewAppointment.Time.Minutes))).Count() > 0)
                        await this.DisplayAlert("Mensaje de ayuda", "No es posible finalizar el parte con nueva cita, ya que, la fecha y hora escogidas están en otro parte.", "Aceptar");
                    else
                        await this.Navigation.PushAsync(new PageAppointmentSignature(dtoadca));
                }
                else
                    await this.Navigation.PushAsync(new PageAppointmentSignature(dtoadca));
            }
            catch (Exception ee)
            {
                // Any failure, including the rethrow from the rejection branch, ends up in this
                // alert.
                await this.DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error: " + ee.Message, "Cerrar");
            }
            finally
            {
                NavigationPage.SetHasBackButton(this, true);
                this.IsEnabled = true;
                this.ToolbarItems.Add(this.tiAccept);
            }
        }

        private async void FlvImages_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // A tapped item that is not an image detail becomes null here and is passed on to
                // PageImage as is.
                DTOAppointmentDetailImage dtoadi = e.Item as DTOAppointmentDetailImage;
                await this.Navigation.PushAsync(new PageImage(dtoadi));
            }
            catch (Exception eee)
            {
                await this.DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al abrir la foto: " + eee.Message, "Cerrar");
            }
        }

        private void LstSumaryScales_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                DTOMasterDetailLine dtomdl = e.Item as DTOMasterDetailLine;
                // The alert task is not awaited, so the handler returns at once. A null item
                // throws on TypeStr and is caught and written to the console.
                this.DisplayAlert(dtomdl.TypeStr, dtomdl.QuantityAndCodeAndDescription, "Cerrar");
            }
            catch (Exception eee)
            {
                Console.WriteLine(eee.Message);
            }
        }

        private void LstSummaryWorkdone_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                DTOAppointmentDetail dtoad = e.Item as DTOAppointmentDetail;
                // A tapped row shows its full ValueString in an alert, and the task is not
                // awaited.
                this.DisplayAlert("Descripción del trabajo realizado", dtoad.ValueString, "Cerrar");
            }
            catch (Exception eee)
            {
                Console.WriteLine(eee.Message);
            }
        }
    }
}
