using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace es.talsaro.pgamobile.v2.ui
{
    /// <summary>
    /// Freehand drawing saved as a sketch image of the open work order (PageAppointment.Appointment).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAppointmentSketch : ContentPage
    {
        Dictionary<long, SKPath> temporaryPaths = new Dictionary<long, SKPath>();
        List<SKPath> paths = new List<SKPath>();
        SKPaint skpaint = new SKPaint { StrokeWidth = 4, Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round, Color = SKColors.Black };
        bool saving;

        public bool RequiresAttention { get; set; }

        public PageAppointmentSketch()
        {
            InitializeComponent();
            skcvSketch.Touch += SkcvSketch_Touch;
            skcvSketch.PaintSurface += SkcvSketch_PaintSurface;
            btClear.Clicked += (s, e) => { paths.Clear(); skcvSketch.InvalidateSurface(); };
            tiAccept.Clicked += TiAccept_Clicked;
        }

        void SkcvSketch_Touch(object sender, SKTouchEventArgs e)
        {
            SKPath path;
            switch (e.ActionType)
            {
                case SKTouchAction.Pressed:
                    path = new SKPath();
                    path.MoveTo(e.Location);
                    temporaryPaths[e.Id] = path;
                    break;
                case SKTouchAction.Moved:
                    if (e.InContact && temporaryPaths.TryGetValue(e.Id, out path))
                        path.LineTo(e.Location);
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
            e.Handled = true;
            skcvSketch.InvalidateSurface();
        }

        /// <summary>
        /// Redraws every stroke; after Send, the repainted surface is what gets saved.
        /// </summary>
        async void SkcvSketch_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKCanvas canvas = e.Surface.Canvas;
            canvas.Clear(SKColors.White);
            foreach (SKPath path in paths)
                canvas.DrawPath(path, skpaint);
            foreach (SKPath path in temporaryPaths.Values)
                canvas.DrawPath(path, skpaint);
            if (saving)
            {
                saving = false;
                await Save(e.Surface.Snapshot());
            }
        }

        async void TiAccept_Clicked(object sender, EventArgs e)
        {
            if (paths.Count == 0)
            {
                await DisplayAlert("Mensaje de ayuda", "Realice un dibujo antes de enviarlo.", "Aceptar");
                return;
            }
            saving = true;
            skcvSketch.InvalidateSurface();
        }

        async Task Save(SKImage image)
        {
            try
            {
                DateTime today = DateTime.Now;
                string nameFile = "sketch_" + PageAppointment.Appointment.ClaimInternalCode + "_" + today.Year + today.Month + today.Day + "_" + today.Hour + today.Minute + "_" + today.Ticks + ".jpg";
                using (SKData data = image.Encode(SKEncodedImageFormat.Jpeg, 100))
                    File.WriteAllBytes(new dataaccess.Path().ImagePath + nameFile, data.ToArray());
                DTOAppointmentDetailImage img = new DTOAppointmentDetailImage() { Type = EImageType.Sketch, Name = nameFile, Base64 = null, Date = today, Description = nameFile };
                DTOAppointmentDetail dtoad = new DTOAppointmentDetail() { Type = EAppointmentDetailType.Image, RequiresAttention = RequiresAttention, ObjectValue = img };
                if (!await new Appointments().grabMessage(PageAppointment.Appointment, dtoad, EGrabType.SaveAndTrySendInBackground))
                    throw new Exception("No ha sido posible guardar el dibujo en la base de datos.");
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", "Ha ocurrido un error al guardar el dibujo: " + ex.Message, "Cerrar");
            }
        }
    }
}
