/*
 * Lets the user view and edit the scale lines of the current appointment for one kind of work
 * chosen at construction (labour, materials or waste), and hand them to Appointments for saving
 * and background sending. On appearing, a finished appointment or the Null kind makes the page
 * read-only and lists the summary's scale lines. Otherwise it loads the selectable articles into a
 * picker, picks or creates the working appointment detail that new lines go into, and lists the
 * matching lines of every scale detail. Each add, edit or delete changes both the working detail's
 * line list and the bound ObservableCollection, so the two stay in step. All appointment data is
 * read from the static PageAppointment.Appointment, which must be set before this page appears.
 */
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAppointmentScale : ContentPage
    {
        /// <summary>
        /// Copied onto a new scales detail only when LoadLinesForAppointment has to create one, so
        /// it must be set before the page appears; a reused detail keeps its own value.
        /// </summary>
        public bool RequiresAttention { get; set; }

        /// <summary>
        /// Articles the picker offers, loaded by LoadPageTypeScale for the current kind; the search
        /// filter narrows the picker against this full list and puts it back when the text is
        /// cleared.
        /// </summary>
        private List<IDTOArticle> listIDTOArticle;

        /// <summary>
        /// Lines shown in lstTypeScales. FillListViewScale and ShowAllScales rebuild it from the
        /// appointment, and the add, modify and delete paths change it together with the working
        /// detail's ListDTOScales.
        /// </summary>
        private ObservableCollection<DTOMasterDetailLine> ocdtomdl;

        /// <summary>
        /// Working detail that new lines are added to and that the upload hands over. The instance
        /// made in the constructor is replaced by LoadLinesForAppointment with a matching or new
        /// detail of the appointment before the add handlers are used.
        /// </summary>
        private DTOAppointmentDetail dtoad;

        /// <summary>
        /// Kind of scale this page handles; it selects the title and article source, the IDType of
        /// new lines, the filter in FillListViewScale and the LineType of the working detail.
        /// </summary>
        private ETypeActionScale eTypeActionScale;

        /// <summary>
        /// es-ES culture used to parse the quantity and amount entries and to format amounts back,
        /// so a comma is the decimal separator.
        /// </summary>
        private CultureInfo culture;

        /// <summary>
        /// Used by the upload handler to mark and grab the working detail.
        /// </summary>
        private Appointments appointments;

        public PageAppointmentScale(ETypeActionScale etas)
        {
            // InitializeComponent must run first, since every wiring below uses controls it
            // creates.
            InitializeComponent();

            btReset.Clicked += BtReset_Clicked;

            // The same handler is hooked to both events, but it only acts on TextChangedEventArgs,
            // so the filter follows each keystroke and the search button itself changes nothing.
            sbSearchCodeScale.SearchButtonPressed += SbSearchAppointment_SearchButtonPressed;
            sbSearchCodeScale.TextChanged += SbSearchAppointment_SearchButtonPressed;

            lstTypeScales.ItemTapped += LstScales_ItemTapped;

            btAdd.Clicked += BtAdd_Clicked;

            btAddScaleProvider.Clicked += BtAddScaleProvider_Clicked;

            tiUploadCloud.Clicked += TiUploadCloud_Clicked;

            eUnity.TextChanged += Utils.DecimalEntry_TextChanged;

            eUnityScaleProvider.TextChanged += Utils.DecimalEntry_TextChanged;

            eAmount.TextChanged += Utils.DecimalEntry_TextChanged;

            // Pressing Done moves focus through the manual-line fields in order: code,
            // description, quantity, then amount.
            eCodeScale.Completed += (s, e) =>
            {
                eWriteScale.Focus();
            };

            eWriteScale.Completed += (s, e) =>
            {
                eUnity.Focus();
            };

            eUnity.Completed += (s, e) =>
            {
                eAmount.Focus();
            };

            dtoad = new DTOAppointmentDetail();

            eTypeActionScale = etas;

            appointments = new Appointments();

            ocdtomdl = new ObservableCollection<DTOMasterDetailLine>();
            // Binding once here lets later Add, Remove and Clear calls update the list view
            // without reassigning ItemsSource.
            lstTypeScales.ItemsSource = ocdtomdl;

            // Passing false turns off user overrides, so parsing and formatting follow the stock
            // es-ES rules whatever the device settings are.
            culture = new CultureInfo("es-ES", false);
        }


        /// <summary>
        /// The back button and the whole page stay disabled while data loads and are restored in
        /// finally whatever the outcome; a load error is shown and the page is popped.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                NavigationPage.SetHasBackButton(this, false);
                IsEnabled = false;
                // Read-only mode hides both entry sections and the upload item, which also makes
                // LstScales_ItemTapped only show line details.
                if (PageAppointment.Appointment.LocalStatus.Equals(EAppointmentState.Finished) || eTypeActionScale.Equals(ETypeActionScale.Null))
                {
                    slScaleProvider.IsVisible = false;
                    slScaleEmploy.IsVisible = false;
                    ToolbarItems.Remove(tiUploadCloud);
                    await ShowAllScales();
                }
                else
                {
                    // LoadPageTypeScale fills the picker first, then LoadLinesForAppointment sets
                    // the working detail that the add and upload handlers write to, and only then
                    // is the list filled.
                    await LoadPageTypeScale();
                    await LoadLinesForAppointment();
                    await FillListViewScale();
                }

            }
            catch (Exception e)
            {
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al cargar la página de baremos: " + e.Message, "Cerrar");
                await Navigation.PopAsync();
            }
            finally
            {
                NavigationPage.SetHasBackButton(this, true);
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Sets the title and fills listIDTOArticle from Scales for the current kind, then enables
        /// the picker with the full list or disables the provider section when nothing was found.
        /// </summary>
        private async Task LoadPageTypeScale()
        {
            try
            {
                Scales scales = new Scales(null);
                switch (eTypeActionScale)
                {
                    case ETypeActionScale.LabourtCost:
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Title = "Baremos (Mano de obra)";
                        });
                        listIDTOArticle = await scales.getFromAppointmentAsync(PageAppointment.Appointment, new ScalesType { LabourCost = true });
                        break;
                    case ETypeActionScale.Material:
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Title = "Baremos (Materiales)";
                        });
                        // The appointment's materials are appended after the material scales, so
                        // both show in one picker.
                        listIDTOArticle = await scales.getFromAppointmentAsync(PageAppointment.Appointment, new ScalesType { Material = true });
                        Materials materials = new Materials();
                        listIDTOArticle.AddRange(await materials.getFromAppointmentAsync(PageAppointment.Appointment));
                        break;
                    case ETypeActionScale.Waste:
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Title = "Baremos (Residuos)";
                        });
                        listIDTOArticle = await scales.getFromAppointmentAsync(PageAppointment.Appointment, new ScalesType { Waste = true });
                        break;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // With no articles the provider section, search, picker, quantity entry and add
                // button are disabled, so no provider line can be added; otherwise the picker
                // shows the full list.
                if(listIDTOArticle.Count == 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        slScaleProvider.IsEnabled = false;
                        sbSearchCodeScale.IsEnabled = false;
                        pkScales.IsEnabled = false;
                        eUnityScaleProvider.IsEnabled = false;
                        btAddScaleProvider.IsEnabled = false;
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        pkScales.ItemsSource = listIDTOArticle;
                    });
                }
            }
        }

        /// <summary>
        /// Adds a provider line from the picker selection. For input 2.346 the dot becomes a comma,
        /// es-ES parses 2.346, rounding to two decimals gives 2.35, and QuantityStr ends up 2,35
        /// whichever separator ToString produced. Provider lines carry TotalAmount 0 and the
        /// article's IDRemote as IDScale.
        /// </summary>
        private void BtAddScaleProvider_Clicked(object sender, EventArgs e)
        {
            try
            {
                NavigationPage.SetHasBackButton(this, false);
                IsEnabled = false;
                if(pkScales.SelectedItem != null)
                {
                    // The emptiness and greater-than-zero check and the stored value both parse
                    // with es-ES, after a dot is taken as the decimal separator.
                    if(!System.String.IsNullOrWhiteSpace(eUnityScaleProvider.Text) && Convert.ToDecimal(eUnityScaleProvider.Text.Replace(".", ","), culture) > 0m)
                    {
                        IDTOArticle article = pkScales.SelectedItem as IDTOArticle;
                        // The page kind is written onto the selected article before its fields are
                        // copied into the line.
                        article.IDType = (int)eTypeActionScale;
                        string value = decimal.Round(Convert.ToDecimal(eUnityScaleProvider.Text.Replace(".", ","), culture), 2).ToString().Replace(culture.NumberFormat.CurrencyDecimalSeparator, ",");
                        DTOMasterDetailLine dtoLine = new DTOMasterDetailLine()
                        {
                            Code = article.Code,
                            Description = article.Description,
                            IDScale = article.IDRemote,
                            IDType = article.IDType,
                            TotalAmount = 0.00m,
                            QuantityStr = value.Replace(".", ","),
                            Locked = false
                        };
                        // The upload checks ListDTOScales, not the view, for pending lines, so the
                        // line must go into both.
                        dtoad.ValueDetailScale.ListDTOScales.Add(dtoLine);
                        ocdtomdl.Add(dtoLine);
                        // Clears the form and makes the list visible now that it holds a line.
                        RestoreComponents();
                    }
                    else
                    {
                        DisplayAlert("Mensaje de ayuda", "El campo cantidad debe tener un valor y ser superior a 0, modifíquelo y pruebe de nuevo.",
                        "Aceptar");
                    }

                }
                else
                {
                    DisplayAlert("Mensaje de ayuda", "Debe seleccionar un baremo de proveedor desde el desplegable.",
                        "Aceptar");
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Mensaje de error", "Ha ocurrido un error al añadir una nueva línea de baremo de proveedor: " + ex.Message,
                    "Cerrar");
            }
            finally
            {
                NavigationPage.SetHasBackButton(this, true);
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Adds a hand-typed line. Checks run in the order quantity, description, amount, and only
        /// the first failing one is reported. Unlike the provider path, the quantity text is parsed
        /// with es-ES as typed, without turning dots into commas.
        /// </summary>
        private void BtAdd_Clicked(object sender, EventArgs e)
        {
            try
            {
                NavigationPage.SetHasBackButton(this, false);
                IsEnabled = false;
                if (!System.String.IsNullOrWhiteSpace(eUnity.Text) && Convert.ToDecimal(eUnity.Text, culture) > 0m)
                {
                    if (!System.String.IsNullOrWhiteSpace(eWriteScale.Text))
                    {
                        
                        if (!System.String.IsNullOrWhiteSpace(eAmount.Text) && Convert.ToDecimal(eAmount.Text, culture) > 0m)
                        {
                            // Code is optional: a blank entry gives an empty code, otherwise the
                            // text is trimmed.
                            string code = "";
                            if (!System.String.IsNullOrWhiteSpace(eCodeScale.Text))
                            {
                                code = eCodeScale.Text.Trim();
                            }

                            // IDRemote -1 marks a hand-typed line; LstScales_ItemTapped uses it to
                            // decide which fields to refill on Modify.
                            IDTOArticle article = new DTOScale
                            {
                                Code = code,
                                Description = eWriteScale.Text,
                                IDRemote = -1,
                                IDType = (int)eTypeActionScale
                            };
                            // A quantity of 3,456 parses to 3.456, rounds to 3.46 and is stored as
                            // 3,46; the amount is rounded to two decimals the same way but kept as
                            // a decimal.
                            string value = decimal.Round(Convert.ToDecimal(eUnity.Text, culture), 2).ToString().Replace(culture.NumberFormat.CurrencyDecimalSeparator, ",");
                            DTOMasterDetailLine dtoLine = new DTOMasterDetailLine()
                            {
                                Code = article.Code,
                                Description = article.Description,
                                IDScale = article.IDRemote,
                                IDType = article.IDType,
                                TotalAmount = decimal.Round(Convert.ToDecimal(eAmount.Text, culture), 2),
                                QuantityStr = value.Replace(".", ","),
                                Locked = false
                            };
                            dtoad.ValueDetailScale.ListDTOScales.Add(dtoLine);
                            ocdtomdl.Add(dtoLine);
                            RestoreComponents();
                        }
                        else
                        {
                            DisplayAlert("Mensaje de ayuda", "El campo Importe total debe tener valor superior a 0, modifíquelo y pruebe de nuevo.",
                        "Cerrar");
                        }
                    }
                    else
                    {
                        DisplayAlert("Mensaje de ayuda", "Debe rellenar el campo descripción.",
                        "Cerrar");
                    }

                }
                else
                {
                    DisplayAlert("Mensaje de ayuda", "El campo cantidad debe tener valor superior a 0, modifíquelo y pruebe de nuevo.",
                        "Cerrar");
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Mensaje de error", "Ha ocurrido un error al añadir una nueva línea de baremo: " + ex.Message,
                    "Cerrar");
            }
            finally
            {
                NavigationPage.SetHasBackButton(this, true);
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Hands the working detail over after confirmation. A PendingToGrab detail is first marked
        /// with markMessageToSend, a detail in the default status is grabbed directly, and any
        /// other status matches no case, yet the lists are still rebuilt.
        /// </summary>
        private async void TiUploadCloud_Clicked(object sender, EventArgs e)
        {
            try
            {
                NavigationPage.SetHasBackButton(this, false);
                IsEnabled = false;
                // Only lines in the working detail count; locked lines from other details shown in
                // the list do not.
                if(dtoad.ValueDetailScale.ListDTOScales.Count > 0)
                {
                    if (await DisplayAlert("Mensaje de confirmación", "¿Desea subir los baremos a su proveedor?", "Aceptar", "Cancelar"))
                    {
                        switch (dtoad.DeliveryStatus)
                        {
                            case EDeliveryStatus.PendingToGrab:
                                await appointments.markMessageToSend(dtoad);
                                await appointments.grabMessage(PageAppointment.Appointment, dtoad, EGrabType.SaveAndTrySendInBackground);
                                break;
                            case default(EDeliveryStatus):
                                await appointments.grabMessage(PageAppointment.Appointment, dtoad, EGrabType.SaveAndTrySendInBackground);
                                break;
                        }
                        // LoadLinesForAppointment picks up the working detail again, or creates a
                        // new one if it no longer has a default or PendingToGrab status, and the
                        // list is refilled with lock flags recomputed.
                        await LoadLinesForAppointment();
                        await FillListViewScale();
                    }
                }
                else
                {
                    await DisplayAlert("Mensaje de ayuda", "No tiene líneas pendientes de subir al proveedor de la cita.",
                        "Aceptar");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error: " + ex.Message, "Cerrar");
            }
            finally
            {
                NavigationPage.SetHasBackButton(this, true);
                IsEnabled = true;
            }
            
        }

        /// <summary>
        /// Offers Modify or Delete only when the page is editable and the line is not locked;
        /// otherwise it just shows the line's details. Both actions drop the line from the working
        /// detail and the view and set the detail back to PendingToGrab, so the next upload marks
        /// it before grabbing.
        /// </summary>
        private async void LstScales_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                if (e.Item is DTOMasterDetailLine lineScale)
                {
                    if (slScaleProvider.IsVisible && slScaleEmploy.IsVisible)
                    {
                        if (!lineScale.Locked)
                        {
                            switch (await DisplayActionSheet("Opciones disponibles", "Cerrar", null, new string[] { "Modificar", "Eliminar" }))
                            {
                                case "Modificar":
                                    // Modify works as remove-then-refill: the line leaves both
                                    // lists, its values go back into the form, and it only returns
                                    // when the user adds it again.
                                    dtoad.ValueDetailScale.ListDTOScales.Remove(lineScale);
                                    ocdtomdl.Remove(lineScale);
                                    dtoad.DeliveryStatus = EDeliveryStatus.PendingToGrab;
                                    // Lines with a real IDScale are provider lines and refill the
                                    // picker and its quantity; -1 lines refill the manual fields.
                                    if (lineScale.IDScale != -1)
                                    {
                                        // Counts the picker position; if no entry matches, the
                                        // selection and quantity stay unchanged.
                                        int result = 0;
                                        // This matches picker entries by their display text
                                        // containing the description. When several match, the
                                        // first match is selected.
                                        foreach (string name in pkScales.Items)
                                        {
                                            if (name.Contains(lineScale.Description))
                                            {
                                                pkScales.SelectedIndex = result;
                                                eUnityScaleProvider.Text = lineScale.QuantityStr;
                                                break;
                                            }
                                            else
                                            {
                                                result++;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        eCodeScale.Text = lineScale.Code;
                                        eWriteScale.Text = lineScale.Description;
                                        // The amount is formatted with es-ES here, the same way
                                        // it is parsed back.
                                        eAmount.Text = lineScale.TotalAmount.ToString(culture);
                                        eUnity.Text = lineScale.QuantityStr;
                                    }
                                    break;
                                case "Eliminar":
                                    dtoad.ValueDetailScale.ListDTOScales.Remove(lineScale);
                                    ocdtomdl.Remove(lineScale);
                                    dtoad.DeliveryStatus = EDeliveryStatus.PendingToGrab;
                                    break;
                            }
                            // Hides the list once the last line is gone; choosing Close also
                            // reaches this check.
                            if (ocdtomdl.Count().Equals(0))
                            {
                                slScalesList.IsVisible = false;
                            }

                        }
                        else
                        {
                            // Locked lines belong to a Sent or Outbox detail and can only be
                            // viewed.
                            await DisplayAlert(lineScale.TypeStr, lineScale.QuantityAndCodeAndDescription, "Cerrar");
                        }
                    }
                    else
                    {
                        await DisplayAlert(lineScale.TypeStr, lineScale.QuantityAndCodeAndDescription, "Cerrar");
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error: " + ex.Message, "Cerrar");
            }
        }

        /// <summary>
        /// Filters the picker by a case-insensitive substring of CodeAndDescription, comparing both
        /// sides upper-cased, so typing cab keeps any article whose text contains CAB. Blank text
        /// restores the full list. Errors are only written to the console.
        /// </summary>
        private void SbSearchAppointment_SearchButtonPressed(object sender, EventArgs e)
        {
            try
            {
                if (e is TextChangedEventArgs search)
                {
                    if (!string.IsNullOrWhiteSpace(search.NewTextValue))
                    {
                        pkScales.ItemsSource = (from r in listIDTOArticle
                                                  where r.CodeAndDescription.ToUpper().Contains(search.NewTextValue.ToUpper())
                                                  select r).ToList();
                    }
                    else
                    {
                        pkScales.ItemsSource = listIDTOArticle;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Read-only listing: only group index 2 of the appointment summary is used, and each of
        /// its lines is locked when its detail is Sent or Outbox. The list is made visible only
        /// when at least one line was added.
        /// </summary>
        private async Task ShowAllScales()
        {
            try
            {
                List<DTOAppointmentDetail>[] scalesGroups = null;
                Appointments newAppointment = new Appointments();
                scalesGroups = await newAppointment.getSummary(PageAppointment.Appointment);
                for (int scaletype = 0; scaletype < scalesGroups.Length; scaletype++)
                {
                    if (scaletype == 2 && scalesGroups[scaletype].Count > 0)
                    {
                        foreach (DTOAppointmentDetail scales in scalesGroups[scaletype])
                        {
                            foreach (DTOMasterDetailLine scaleLine in scales.ValueDetailScale.ListDTOScales)
                            {
                                if (scales.DeliveryStatus == EDeliveryStatus.Sent || scales.DeliveryStatus == EDeliveryStatus.Outbox)
                                {
                                    scaleLine.Locked = true;
                                }
                                else
                                {
                                    scaleLine.Locked = false;
                                }
                                ocdtomdl.Add(scaleLine);
                            }
                        }
                    }
                }

                if (ocdtomdl.Count() > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        slScalesList.IsVisible = true;
                    });
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Rebuilds the view from every scales detail of the appointment, not only the working one,
        /// keeping lines whose IDType matches the page kind. Lines of Sent or Outbox details are
        /// locked so taps only show them. The list is made visible when lines exist but is not
        /// hidden here when there are none.
        /// </summary>
        public async Task FillListViewScale()
        {
            try
            {
                ocdtomdl.Clear();
                // Maps kind to IDType: LabourtCost gives 1, Material gives 2, and any other kind,
                // Waste included, gives 5.
                int type_scale = eTypeActionScale == ETypeActionScale.LabourtCost ? 1 :
                                    eTypeActionScale == ETypeActionScale.Material ? 2 :
                                    5;
                IEnumerable<DTOAppointmentDetail> scaleRegisters = from reg in PageAppointment.Appointment.Detail where reg.Type == EAppointmentDetailType.Scales select reg;
                foreach (DTOAppointmentDetail scale in scaleRegisters)
                {
                    IEnumerable<DTOMasterDetailLine> scaleLines = from reg in scale.ValueDetailScale.ListDTOScales where reg.IDType == type_scale select reg;
                    foreach (DTOMasterDetailLine line in scaleLines)
                    {
                        if (scale.DeliveryStatus == EDeliveryStatus.Sent || scale.DeliveryStatus == EDeliveryStatus.Outbox)
                        {
                            line.Locked = true;
                        }
                        else
                        {
                            line.Locked = false;
                        }
                        ocdtomdl.Add(line);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if(ocdtomdl.Count() > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        slScalesList.IsVisible = true;
                    });
                }
            }
   
        }

        /// <summary>
        /// Sets dtoad to the working detail for this kind, adding a new one to the appointment when
        /// none qualifies, so repeated visits keep writing to the same unsent detail.
        /// </summary>
        public async Task LoadLinesForAppointment()
        {
            try
            {
                // A detail in the default or PendingToGrab DeliveryStatus is reused. A new detail
                // is created only when no such detail exists.
                dtoad = PageAppointment.Appointment.Detail
                             .Where(delegate (DTOAppointmentDetail reg) { return ((reg.DeliveryStatus == default(EDeliveryStatus) || reg.DeliveryStatus == EDeliveryStatus.PendingToGrab) && (reg.Type == EAppointmentDetailType.Scales)); })
                             .Where(delegate (DTOAppointmentDetail reg) { return reg.ValueDetailScale.LineType == eTypeActionScale; })
                             .FirstOrDefault();

                if (dtoad == null)
                {
                    // A new detail starts PendingToGrab, outgoing and local, with an empty line
                    // list whose LineType ties it to this page's kind; adding it to Detail makes
                    // later lookups find it.
                    dtoad = new DTOAppointmentDetail
                    {
                        Type = EAppointmentDetailType.Scales,
                        LocalCopy = true,
                        DeliveryStatus = EDeliveryStatus.PendingToGrab,
                        Direction = EAppointmentDetailDirection.Out,
                        RequiresAttention = RequiresAttention,
                        ObjectValue = new DTOAppointmentDetailScale()
                        {
                            ListDTOScales = new List<DTOMasterDetailLine>(),
                            LineType = eTypeActionScale
                        }
                    };

                    PageAppointment.Appointment.Detail.Add(dtoad);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Clears the search, picker selection and all entry fields, and shows or hides the list by
        /// its count. Clearing a non-empty search fires TextChanged, which puts the full article
        /// list back in the picker.
        /// </summary>
        private void RestoreComponents()
        {
            try
            {
                if (ocdtomdl.Count() > 0)
                {
                    slScalesList.IsVisible = true;
                }
                else
                {
                    slScalesList.IsVisible = false;
                }
                sbSearchCodeScale.Text = "";
                pkScales.SelectedItem = null;
                eUnityScaleProvider.Text = "";
                eCodeScale.Text = "";
                eWriteScale.Text = "";
                eUnity.Text = "";
                eAmount.Text = "";
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Reset only clears the form; lines already added stay.
        /// </summary>
        private void BtReset_Clicked(object sender, EventArgs e)
        {
            RestoreComponents();
        }

    }
}
