/*
 * Collects the signatures needed to close an appointment. The employee signs on a signature pad.
 * The client draws on a SkiaSharp canvas and also gives a role, a name and an identity document.
 * On appearing, stored options decide which signatures are asked for; when neither is, the
 * appointment is finalized at once and the app returns to a dashboard. For a client signature, the
 * accept button only sets a flag and forces a repaint, so saving happens inside the paint handler,
 * where the drawn surface is snapshotted with the name and document stamped on it. InsertSign
 * writes resized JPEG files and appends detail entries to the shared current appointment, which is
 * then finalized.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SkiaSharp;
using SkiaSharp.Views.Forms;
using SignaturePad.Forms;
using es.talsaro.utils.validate;

using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.interfaces;
using es.talsaro.pgamobile.v2.core.dto;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using es.talsaro.pgamobile.v2.core.signature;
using dranonix;

namespace es.talsaro.pgamobile.v2.ui
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PageAppointmentSignature : ContentPage
	{

        /// <summary>
        /// Close-appointment data passed to every finalize call together with the current
        /// appointment.
        /// </summary>
        DTOAppointmentDetailCloseAppointment dtoadca;
        ESignType eSignType;
        /// <summary>
        /// Signer roles offered in the picker; built only when client signatures are enabled, and
        /// never includes the operator role.
        /// </summary>
        ObservableCollection<DTOSignType> ocdtot;
        /// <summary>
        /// Strokes still being drawn, keyed by touch id so several fingers can draw at once; each
        /// moves to the finished list on release.
        /// </summary>
        Dictionary<long, SKPath> temporaryPaths;
        /// <summary>
        /// Finished strokes, redrawn on every paint until the clear button empties the list.
        /// </summary>
        List<SKPath> paths;
        SKPaint skpaint;
        /// <summary>
        /// Set at the start of each paint call and used within that call to draw, stamp text and
        /// take the snapshot.
        /// </summary>
        SKCanvas skcanvas;
        SKSurface sksurface;
        /// <summary>
        /// Becomes true during a paint that draws a live stroke; the accept button needs it before
        /// saving a client signature.
        /// </summary>
        bool hasADrawing;
        /// <summary>
        /// Save request flag: set by the accept button, then read and reset by the next paint.
        /// While it is true, touches are ignored so the strokes cannot change before the snapshot.
        /// </summary>
        bool continueProcess;

        es.talsaro.pgamobile.v2.core.Appointments appointments;

        /// <summary>
        /// Loaded from stored options in LoadSignType; the constructor sets the two signature
        /// options to false, so nothing is asked for before the options are read.
        /// </summary>
        private bool option_EnableSignatureEmploy;
        private bool option_EnableSignatureClient;
        private bool option_PageDashboard;

        /// <summary>
        /// Sends finish and error messages to the manager, using the credentials held in dtou.
        /// </summary>
        dataaccess.WebServiceWebManager ws;
        es.talsaro.pgamobile.v2.core.Users users;
        /// <summary>
        /// Local user loaded in OnAppearing; its user and password authenticate every manager
        /// message.
        /// </summary>
        DTOUser dtou;

        public PageAppointmentSignature (DTOAppointmentDetailCloseAppointment dtoadca)
		{
			InitializeComponent ();            

            this.dtoadca = dtoadca;
            appointments = new Appointments();            
            ws = new dataaccess.WebServiceWebManager();
            users = new Users(null);
            option_EnableSignatureEmploy = false;
            option_EnableSignatureClient = false;

            // Eventos
            this.pkType.SelectedIndexChanged += PkType_SelectedIndexChanged;
            // The accept button drives the save; for a client signature it only requests a
            // repaint, and the paint handler does the work.
            this.tiAccept.Clicked += TiAccept_Clicked;
            this.skcvSignClient.PaintSurface += SkcvSignClient_PaintSurface;
            // The touch handler builds the stroke paths and the paint handler renders them; both
            // use the same path collections and the continueProcess flag.
            this.skcvSignClient.Touch += SkcvSignClient_Touch;
            this.btClearSign.Clicked += BtClearSign_Clicked;

            temporaryPaths = new Dictionary<long, SKPath>();
            paths = new List<SKPath>();
            // One paint is shared by every stroke, so live and finished strokes look the same.
            skpaint = new SKPaint
            {
                StrokeWidth = 4,
                Style = SKPaintStyle.Stroke,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round,
                Color = SKColors.Black
            };

            hasADrawing = false;
            continueProcess = false;

        }

        /// <summary>
        /// Loads the local user before the options, because manager messages need its credentials.
        /// Any failure, including a failed finalize when no signature is required, shows the error
        /// and leaves the page.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                dtou = await users.getUserLocalAsync(true);
                await LoadSignType();

                // Popups requested through the messaging center appear as an alert on iOS and as
                // an animated popup page on other platforms, both queued on the main thread.
                // OnDisappearing removes this subscription.
                MessagingCenter.Subscribe<DTOPopUp>(this, "showPopUp", (p) =>
                {
                    DTOPopUp popup = p as DTOPopUp;

                    if (Device.RuntimePlatform.Equals("iOS"))
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await this.DisplayAlert("Información", popup.Text, "Aceptar");
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            PopupAnimationPage page = new PopupAnimationPage(popup);
                            await PopupNavigation.Instance.PushAsync(page, true);
                        });
                    }

                });

            }
            catch (Exception ex)
            {
                await this.DisplayAlert("Mensaje de error", "Ha ocurrido un error al cargar la ventana de la firma: " + ex.Message, "Cerrar");
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Drops the popup subscription so the page no longer shows messages while hidden.
        /// </summary>
        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<DTOPopUp>(this, "showPopUp");
            base.OnDisappearing();
        }

        /// <summary>
        /// Reads the three options over a short-lived database connection, then sets up the page
        /// for the enabled signatures. Errors are rethrown to OnAppearing, which reports them.
        /// </summary>
        private async Task LoadSignType()
        {

            try
            {
                using (var db = appointments.createDataBaseConnection(false))
                { 
                    using (es.talsaro.pgamobile.v2.core.Options options = new es.talsaro.pgamobile.v2.core.Options(db))
                    {
                        option_EnableSignatureEmploy = options.EnableSignatureEmploy;
                        option_EnableSignatureClient = options.EnableSignatureClient;
                        option_PageDashboard = options.OldPageDashboard;
                    }
                }

                // With no signature required there is nothing to collect. The appointment is
                // finalized here and the app jumps to the dashboard chosen by the OldPageDashboard
                // option; a failed finalize throws.
                if (option_EnableSignatureClient == false && option_EnableSignatureEmploy == false)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.slSignClient.IsVisible = false;
                        this.slSignEmploy.IsVisible = false;
                    });

                    bool blFinalize = await appointments.finalize(PageAppointment.Appointment, dtoadca);
                    if (blFinalize)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (option_PageDashboard)
                                App.Current.MainPage = new NavigationPage(new PageDashboard());
                            else
                                App.Current.MainPage = new NavigationPage(new PageDashboard2());
                        });
                    }
                    else
                        throw new Exception("No ha sido posible finalizar el parte.");

                }
                else
                {

                    if (option_EnableSignatureClient)
                    {
                        // Operator is left out of the client roles; the employee signature is
                        // saved with that role in InsertSign. The first remaining role is
                        // preselected and the name is prefilled with the appointment name.
                        ocdtot = new ObservableCollection<DTOSignType>(
                            SignTypes.List
                            .Where(t => t.Type != ESignType.Operator).ToList());

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.pkType.ItemsSource = ocdtot;
                            this.pkType.SelectedIndex = 0;

                            this.eName.Text = PageAppointment.Appointment.Name;
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.slSignClient.IsVisible = false;
                        });
                    }

                    // The employee pad is shown or hidden to match its option.
                    if (option_EnableSignatureEmploy)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.slSignEmploy.IsVisible = true;
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.slSignEmploy.IsVisible = false;
                        });
                    }

                }

                
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Empties both stroke collections and resets the flags, so the accept button again asks
        /// for a client signature. Live and finished strokes are all dropped, and the canvas shows
        /// this on its next repaint.
        /// </summary>
        private void BtClearSign_Clicked(object sender, EventArgs e)
        {
            try
            {
                paths.Clear();
                temporaryPaths.Clear();
                hasADrawing = false;
                this.btClearSign.IsVisible = false;
                this.continueProcess = false;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// The employee pad is checked by asking it for a JPEG stream; a null stream counts as no
        /// employee signature. Errors here are only logged to the console.
        /// </summary>
        private async void TiAccept_Clicked(object sender, EventArgs e)
        {
            try
            {                

                if (option_EnableSignatureEmploy)
                {
                    Stream bitmapEmploy = await this.spvSignEmploy.GetImageStreamAsync(SignatureImageFormat.Jpeg, Color.Black, Color.White);
                    if (bitmapEmploy != null)
                    {
                        if (option_EnableSignatureClient)
                        {
                            if (hasADrawing)
                            {
                                // Setting the flag before InvalidateSurface makes the next paint
                                // validate, stamp, snapshot and save the client signature.
                                this.continueProcess = true;
                                this.skcvSignClient.InvalidateSurface();
                            }
                            else
                                await this.DisplayAlert("Mensaje de ayuda", "Debe introducir la firma de cliente para poder continuar.", "Aceptar");
                        }
                        else
                        {
                            // No client image exists on this path; InsertSign reads the image only
                            // when client signatures are enabled, so passing null is accepted.
                            bool blInsert = await InsertSign(null);
                            if (blInsert)
                            {
                                bool blFinalize = await appointments.finalize(PageAppointment.Appointment, dtoadca);
                                if (blFinalize)
                                {
                                    if (option_PageDashboard)
                                        App.Current.MainPage = new NavigationPage(new PageDashboard());
                                    else
                                        App.Current.MainPage = new NavigationPage(new PageDashboard2());
                                }
                                else
                                    await this.DisplayAlert("Mensaje de ayuda", "No se pudo finalizar el parte, pruebe de nuevo.", "Aceptar");
                            }
                            else
                                await this.DisplayAlert("Mensaje de ayuda", "No se pudo insertar la firma, pruebe de nuevo.", "Aceptar");
                        }
                    }
                    else
                        await this.DisplayAlert("Mensaje de ayuda", "Debe introducir la firma de encargado poder continuar.", "Aceptar");
                }
                else
                {
                    // Only the client signature is enabled here, so the save is deferred to the
                    // paint handler in the same way.
                    if (hasADrawing)
                    {
                        this.continueProcess = true;
                        this.skcvSignClient.InvalidateSurface();
                    }
                    else
                        await this.DisplayAlert("Mensaje de ayuda", "Debe introducir la firma de cliente para poder continuar.", "Aceptar");
                }

                       

            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }
        
        /// <summary>
        /// Prefills the name with the appointment name for the insured and owner roles and clears
        /// it for the others. The identity document is cleared on every change, so it must be typed
        /// again for the chosen signer. A null selection throws on v.Type and is only logged.
        /// </summary>
        private void PkType_SelectedIndexChanged (object sender, EventArgs e)
        {

            try
            {
                var v = this.pkType.SelectedItem as DTOSignType;
                switch (v.Type)
                {
                    case ESignType.Agent:
                        this.eName.Text = "";
                        break;
                    case ESignType.Injured:
                        this.eName.Text = "";
                        break;
                    case ESignType.Insured:
                        this.eName.Text = PageAppointment.Appointment.Name;
                        break;
                    case ESignType.Occupant:
                        this.eName.Text = "";
                        break;
                    case ESignType.Operator:
                        this.eName.Text = "";
                        break;
                    case ESignType.Owner:
                        this.eName.Text = PageAppointment.Appointment.Name;
                        break;
                    default:
                        break;
                }

                this.eDocumentIdentity.Text = "";

            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Saves each enabled signature as a 640x480 JPEG in the image folder and appends matching
        /// detail entries to the current appointment, marked outgoing and pending. Any exception
        /// makes it return false, and files written or details added before the failure stay in
        /// place.
        /// </summary>
        private async Task<bool> InsertSign(SKImage skImage)
        {
            try
            {
                // Guardamos la foto (100%)
                DateTime dt = DateTime.Now;

                // Stamp built from unpadded date and time parts plus the tick count; for example,
                // hour 9 and minute 5 give "95". The employee and client files share the same
                // stamp and time and differ only by their prefix.
                string nameDate = dt.Year.ToString() + dt.Month.ToString() + dt.Day.ToString() + "_" + dt.Hour.ToString() + dt.Minute.ToString() + "_" + dt.Ticks.ToString();

                string nameFileClient = "firma_" + nameDate + ".jpg";
                var filePathClient = (new es.talsaro.pgamobile.v2.dataaccess.Path()).ImagePath + nameFileClient;

                if (option_EnableSignatureEmploy)
                {

                    string nameFileEmploy = "firmaEncargado_" + nameDate + ".jpg";
                    var filePathEmploy = (new es.talsaro.pgamobile.v2.dataaccess.Path()).ImagePath + nameFileEmploy;

                    // The pad is asked for its image again here, separately from the check in the
                    // accept handler.
                    Stream bitmapEmploy = await this.spvSignEmploy.GetImageStreamAsync(SignatureImageFormat.Jpeg, Color.Black, Color.White);
                    if (bitmapEmploy != null)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // Copies the stream into memory in 8 KB chunks, because the resize
                            // helper takes a byte array.
                            bitmapEmploy.Position = 0;
                            byte[] buffer = new byte[8 * 1024];
                            int read;
                            while ((read = bitmapEmploy.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                ms.Write(buffer, 0, read);
                            }

                            System.IO.File.WriteAllBytes(filePathEmploy, await DependencyService.Get<IImageHelper>().ResizeImage(ms.ToArray(), 640, 480, null));

                        }

                        // Employee signature detail: stored with the operator role and with the
                        // identity document taken from the appointment, not from the entry field.
                        PageAppointment.Appointment.Detail.Add(new DTOAppointmentDetail
                        {
                            DeliveryStatus = EDeliveryStatus.PendingToGrab,
                            Direction = EAppointmentDetailDirection.Out,
                            Type = EAppointmentDetailType.Image,
                            ObjectValue = new DTOAppointmentDetailImage
                            {
                                Type = EImageType.Sign,
                                SignType = ESignType.Operator,
                                Name = nameFileEmploy,
                                IndentityDocument = PageAppointment.Appointment.IdentityDocument.Trim(),
                                Description = nameFileEmploy,
                                Date = dt
                            }
                        });
                    }

                }

                if (option_EnableSignatureClient)
                {
                    // skImage must be non-null here; a null image throws, and the method then
                    // returns false. The image is encoded at JPEG quality 100 and then resized.
                    using (var data = skImage.Encode(SKEncodedImageFormat.Jpeg, 100))
                    {
                        var bytes = data.ToArray();
                        bytes = await DependencyService.Get<IImageHelper>().ResizeImage(bytes, 640, 480, null);

                        // OpenOrCreate opens an existing file without truncating it and writes
                        // from its start.
                        using (var fileStream = new System.IO.FileStream(filePathClient, System.IO.FileMode.OpenOrCreate))
                            await fileStream.WriteAsync(bytes, 0, bytes.Length);
                    }

                    var v = this.pkType.SelectedItem as DTOSignType;

                    // A text detail recording the signer's role label is added just before the
                    // client image detail.
                    PageAppointment.Appointment.Detail.Add(new DTOAppointmentDetail
                    {
                        DeliveryStatus = EDeliveryStatus.PendingToGrab,
                        Direction = EAppointmentDetailDirection.Out,
                        Type = EAppointmentDetailType.Text,
                        ObjectValue = "El firmante es el " + v.Text
                    });

                    // The client image carries the role picked in the picker and the identity
                    // document typed by the signer.
                    PageAppointment.Appointment.Detail.Add(new DTOAppointmentDetail
                    {
                        DeliveryStatus = EDeliveryStatus.PendingToGrab,
                        Direction = EAppointmentDetailDirection.Out,
                        Type = EAppointmentDetailType.Image,
                        ObjectValue = new DTOAppointmentDetailImage
                        {
                            Type = EImageType.Sign,
                            SignType = (this.pkType.SelectedItem as DTOSignType).Type,
                            Name = nameFileClient,
                            IndentityDocument = this.eDocumentIdentity.Text.Trim(),
                            Description = nameFileClient,
                            Date = dt
                        }
                    });
                }

                

                return true;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                return false;
            }
            
        }

        /// <summary>
        /// Builds one path per touch id: a press starts it, moves while in contact extend it, a
        /// release moves it to the finished list and a cancel discards it. Touches are ignored
        /// while a save is pending. Only in-contact events mark the event handled and request a
        /// repaint; that repaint draws the live stroke and sets hasADrawing.
        /// </summary>
        void SkcvSignClient_Touch(object sender, SkiaSharp.Views.Forms.SKTouchEventArgs e)
        {
            try
            {
                if (continueProcess == false)
                {
                    switch (e.ActionType)
                    {
                        case SKTouchAction.Pressed:
                            SKPath path = new SKPath();
                            path.MoveTo(e.Location);
                            // The indexer assignment replaces any path still stored under a reused
                            // id.
                            temporaryPaths[e.Id] = path;
                            break;
                        case SKTouchAction.Moved:
                            if (e.InContact && temporaryPaths.TryGetValue(e.Id, out path))
                            {
                                path.LineTo(e.Location);
                            }
                            break;
                        case SKTouchAction.Released:
                            if (temporaryPaths.TryGetValue(e.Id, out path))
                                paths.Add(path);
                            temporaryPaths.Remove(e.Id);
                            break;
                        case SKTouchAction.Cancelled:
                            temporaryPaths.Remove(e.Id);
                            break;
                    }

                    if (e.InContact)
                    {
                        e.Handled = true;
                        ((SKCanvasView)sender).InvalidateSurface();
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Every paint clears the canvas to white, then draws the live strokes and the finished
        /// strokes. When a save was requested, it also validates the fields, stamps them on the
        /// canvas, snapshots the surface, then saves and finalizes. The finally block runs after
        /// every paint, so UnLockItems re-enables the controls even after ordinary repaints.
        /// </summary>
        async void SkcvSignClient_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {

            try
            {
                this.sksurface = e.Surface;
                this.skcanvas = this.sksurface.Canvas;

                this.skcanvas.Clear(SKColors.White);

                foreach (KeyValuePair<long, SKPath> skpath in temporaryPaths)
                {
                    this.skcanvas.DrawPath(skpath.Value, skpaint);
                    // Only live strokes set this flag and show the clear button, so a drawing
                    // counts once a paint has happened while a finger was down.
                    hasADrawing = true;

                    this.btClearSign.IsVisible = true;
                }

                foreach (SKPath skpath in paths)
                {
                    this.skcanvas.DrawPath(skpath, skpaint);
                }

                if (continueProcess)
                {

                    // The flag is reset first, so a later repaint, including one caused by this
                    // save, does not start a second save.
                    continueProcess = false;

                    // The name and identity document must be non-blank and the document must pass
                    // verifyIdentityDocument; otherwise a help alert is shown and nothing is
                    // saved.
                    if(!string.IsNullOrWhiteSpace(eName.Text) && !string.IsNullOrWhiteSpace(eDocumentIdentity.Text) && ValidateData.verifyIdentityDocument(eDocumentIdentity.Text))
                    {
                        await LockItems();

                        SKPaint skpaintError = new SKPaint
                        {
                            Style = SKPaintStyle.StrokeAndFill,
                            Color = SKColors.Black
                        };
                        SKFont skfont = new SKFont { Size = 40f };
                        // Name and document are drawn in upper case at x 50 on baselines 85 and
                        // 170, before the snapshot, so they become part of the saved client image.
                        this.skcanvas.DrawText(this.eName.Text.ToUpper(), 50, 85, skfont, skpaintError);
                        this.skcanvas.DrawText(this.eDocumentIdentity.Text.ToUpper(), 50, 85 + 85f, skfont, skpaintError);

                        // The snapshot captures the strokes and the stamped text as they are on
                        // the surface at this point.
                        bool b = await InsertSign(e.Surface.Snapshot());
                        if (b)
                        {
                            // Finalizes the appointment with the signature details just added by
                            // InsertSign.
                            await appointments.finalize(PageAppointment.Appointment, dtoadca);

                            // StartNew with an async lambda returns an outer task that completes
                            // once the lambda reaches its first await. Awaiting it does not wait
                            // for the message to finish sending, so navigation goes ahead.
                            await Task.Factory.StartNew(async () =>
                            {
                                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Send, "Se ha finalizado el parte de la empresa: " + PageAppointment.Appointment.FirmName + ", en la dirección: " + PageAppointment.Appointment.AddressComplete);
                            });

                            if (option_PageDashboard)
                                App.Current.MainPage = new NavigationPage(new PageDashboard());
                            else
                                App.Current.MainPage = new NavigationPage(new PageDashboard2());

                        }
                        else
                            await this.DisplayAlert("Mensaje de ayuda", "No se pudo insertar la firma, pruebe de nuevo.", "Aceptar");
                    }
                    else
                    {
                        await this.DisplayAlert("Mensaje de ayuda", "Es obligatorio rellenar el nombre y el DNI, CIF o NIE con su formato válido.", "Aceptar");
                    }
                    
                }

                
            }
            catch (Exception ex)
            {
                // The error is first reported to the manager with the user's credentials, then
                // shown to the user.
                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido el siguiente error durante la finalización del parte: " + ex.Message);
                await this.DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error durante la finalización del parte: " + ex.Message, "Cerrar");
            }
            finally
            {
                await UnLockItems();
            }
            
        }

        /// <summary>
        /// Disables the inputs, swaps the signature section for the progress section and hides the
        /// back button. The work is only queued on the main thread, so the returned task completes
        /// before it runs.
        /// </summary>
        async Task LockItems()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                this.tiAccept.IsEnabled = false;
                this.eName.IsEnabled = false;
                this.eDocumentIdentity.IsEnabled = false;
                this.pkType.IsEnabled = false;

                this.slProgressSection.IsVisible = true;
                this.slFirmSection.IsVisible = false;

                NavigationPage.SetHasBackButton(this, false);

            });
        }

        /// <summary>
        /// Reverses LockItems and also re-enables the page itself; it is queued on the main thread
        /// in the same way.
        /// </summary>
        async Task UnLockItems()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                this.tiAccept.IsEnabled = true;
                this.eName.IsEnabled = true;
                this.eDocumentIdentity.IsEnabled = true;
                this.pkType.IsEnabled = true;

                this.slProgressSection.IsVisible = false;
                this.slFirmSection.IsVisible = true;

                NavigationPage.SetHasBackButton(this, true);
                this.IsEnabled = true;
            });
        }

    }
}
