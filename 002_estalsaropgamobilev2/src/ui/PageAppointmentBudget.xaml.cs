/*
 * A Xamarin.Forms page that builds a priced quote for the appointment held in
 * PageAppointment.Appointment, then renders it to a signed PDF. The user types a code,
 * description, price and quantity; each insert adds a row to the on-screen grid and to
 * ListDTOAppointmentDetailBudgetLine, and adds to a running subtotal from which tax and total are
 * recomputed using the iva percentage chosen in the picker. The text handlers keep the price and
 * quantity entries in the es-ES decimal form that ValidateDecimal accepts. Printing reads the
 * signature pad, writes the PDF from the stored lines and totals, opens it, logs a message on the
 * appointment and leaves the page.
 */
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using iTextSharp.text;
using iTextSharp.text.pdf;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Font = iTextSharp.text.Font;
using Image = iTextSharp.text.Image;
using Element = iTextSharp.text.Element;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAppointmentBudget : ContentPage
    {
        /// <summary>
        /// Running sum of every line Total added so far; tax and grand total are always derived
        /// from it rather than stored per line.
        /// </summary>
        private decimal subtotal;
        private decimal total;
        /// <summary>
        /// Grid row that the next budget line goes into; starts at 1 and grows by one per inserted
        /// line.
        /// </summary>
        private int x;
        /// <summary>
        /// Tax rate as a whole percentage (21, 7 or 3), set by PIVA_SelectedIndexChanged and
        /// divided by 100 when totals are computed.
        /// </summary>
        private int iva;
        private List<DTOAppointmentDetailBudgetLine> ListDTOAppointmentDetailBudgetLine;
        private DTOAppointmentDetailBudget dtoadb;
        private BaseFont baseFont;
        private Font fontTitle;
        private Font fontLine;
        /// <summary>
        /// Spanish culture used to parse entries and build the decimal-separator pattern, so "," is
        /// the decimal mark.
        /// </summary>
        private CultureInfo culture;

        public PageAppointmentBudget()
        {
            InitializeComponent();

            //Inicializamos collecion de lineas de presupuesto
            ListDTOAppointmentDetailBudgetLine = new List<DTOAppointmentDetailBudgetLine>();

            //Creamos fuente para Itextsharp
            baseFont = BaseFont.CreateFont(BaseFont.TIMES_BOLD, BaseFont.CP1252, false);
            // Both fonts share the bold Times base font in the CP1252 encoding, which covers the €
            // sign and the accented Spanish text written into the PDF.
            fontTitle = new Font(baseFont, 12, Font.BOLD);
            fontLine = new Font(baseFont, 10, Font.NORMAL);
            culture = new CultureInfo("es-ES", false);

            //Eventos
            btInsertLine.Clicked += BtInsertLine_Clicked;
            // Handlers are attached before the picker index is set, so setting SelectedIndex to 0
            // below raises PIVA_SelectedIndexChanged and gives iva and the tax label their first
            // values.
            pIVA.SelectedIndexChanged += PIVA_SelectedIndexChanged;
            tiShowPdf.Clicked += PrintButton_Clicked;

            eAmount.TextChanged += EAmount_TextChanged;
            eUnity.TextChanged += EUnity_TextChanged;

            pIVA.SelectedIndex = 0; //Valor del Picker por defecto
            x = 1;

            LoadPageAppointmentBudget();

        }

        /// <summary>
        /// Copies the client name, address and identity document from the shared appointment into a
        /// budget DTO with a fixed ID of 1; if reading the appointment throws, the user sees the
        /// error and the page is popped off the navigation stack.
        /// </summary>
        private async void LoadPageAppointmentBudget()
        {
            try
            {
                dtoadb = new DTOAppointmentDetailBudget()
                {
                    ID = 1,
                    ClientAddressComplete = PageAppointment.Appointment.AddressComplete,
                    ClientName = PageAppointment.Appointment.Name,
                    DocumentIdentity = PageAppointment.Appointment.IdentityDocument,
                };
            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al cargar la página del presupuesto: " + ex.Message, "Cerrar");
                //close child view
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Validates the entry fields, builds one budget line, appends it to both the list used for
        /// the PDF and the visible grid, and refreshes the totals. Description is required; price
        /// and quantity must be non-empty and parse to values of at least 0, otherwise a help alert
        /// is shown and nothing is added.
        /// </summary>
        private void BtInsertLine_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(eDescription.Text))
                {
                    if (!string.IsNullOrEmpty(eAmount.Text) && double.Parse(eAmount.Text) >= 0 && (!string.IsNullOrEmpty(eUnity.Text) && double.Parse(eUnity.Text) >= 0))
                    {
                        // Both values are rounded to two decimals before the line total is
                        // computed, and the line total is rounded again, e.g. price 12,5 and
                        // quantity 3 give 37,50.
                        decimal amount = Decimal.Round(Convert.ToDecimal(eAmount.Text, culture), 2);
                        decimal quantity = Decimal.Round(Convert.ToDecimal(eUnity.Text, culture), 2);

                        DTOAppointmentDetailBudgetLine dtoadbl = new DTOAppointmentDetailBudgetLine()
                        {
                            Code = eCode.Text,
                            Description = eDescription.Text,
                            Amount = amount,
                            Quantity = quantity,
                            Total = Decimal.Round(amount * quantity, 2),
                        };

                        ListDTOAppointmentDetailBudgetLine.Add(dtoadbl);

                        // Each line gets its own fixed 60-unit row; the description label spans
                        // columns 1 and 2, so quantity, price and total sit in columns 3 to 5.
                        gridBudgetLines.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(60) });

                        gridBudgetLines.Children.Add(new Label { Text = dtoadbl.Code }, 0, x);

                        Label des = new Label { Text = dtoadbl.Description };

                        gridBudgetLines.Children.Add(des, 1, x);
                        Grid.SetColumnSpan(des, 2);


                        gridBudgetLines.Children.Add(new Label { Text = dtoadbl.Quantity.ToString() }, 3, x);
                        gridBudgetLines.Children.Add(new Label { Text = dtoadbl.Amount.ToString() }, 4, x);
                        gridBudgetLines.Children.Add(new Label { Text = dtoadbl.Total.ToString() }, 5, x);

                        subtotal += dtoadbl.Total;

                        lbValueSubtotal.Text = subtotal.ToString() + " €";
                        // Tax is subtotal × iva / 100 rounded to two places with the default
                        // banker's rounding, e.g. subtotal 100,50 at 21 gives 21,105, shown as
                        // 21,10; the total rounds 121,605 to 121,60.
                        lbValueIVA.Text = Decimal.Round((subtotal * iva) / 100, 2).ToString() + " €";
                        lbValueTotal.Text = Decimal.Round(subtotal + (subtotal * iva) / 100, 2).ToString() + " €";

                        slLinesBudget.IsVisible = true;
                        slBudgetTotals.IsVisible = true;
                        slfirmAndPDF.IsVisible = true;

                        // Once a line exists the tax rate can no longer be changed, so the shown
                        // totals and the PDF use the rate that was active while the lines were
                        // entered.
                        pIVA.IsEnabled = false;

                        x += 1;

                        // Clearing the fields also raises the two TextChanged handlers, whose
                        // whitespace checks make them ignore the now empty text.
                        Clean();
                    }
                    else
                    {
                        DisplayAlert("Mensaje de ayuda", "La cantidad e importe son obligatorios, deben contener valores correctos y superiores o iguales a 0.", "Aceptar");
                    }

                }
                else
                {
                    DisplayAlert("Mensaje de ayuda", "Es obligatorio escribir una descripción.", "Aceptar");
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Mensaje de error", "Ha ocurrido un error al agregar la línea: " + ex.Message, "Cerrar");
            }
        }

        /// <summary>
        /// Generates the quote PDF from the stored lines and totals, embeds the customer's
        /// signature, opens the file, records a text message on the appointment and closes the
        /// page. While it runs, the page is disabled, the print toolbar item is removed and the
        /// back button is hidden; the finally block restores all three whether generation
        /// succeeded, failed or was refused for lack of a signature.
        /// </summary>
        private async void PrintButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsEnabled = false;

                ToolbarItems.Remove(tiShowPdf);
                NavigationPage.SetHasBackButton(this, false);

                // Signature exported as a 150×150 PNG, black on white; a null stream is taken as
                // "no signature" and stops generation with a help message.
                Stream image = await signatureSample.GetImageStreamAsync(SignatureImageFormat.Png, Color.Black, Color.White, new Size(150, 150), true, true);

                if (image != null)
                {
                    Document document = new Document();

                    DateTime dt = DateTime.Now;
                    // Date and time parts are concatenated without zero padding, so the tick count
                    // appended at the end is what keeps file names distinct between runs.
                    string documentname = dt.Year.ToString() + dt.Month.ToString() + dt.Day.ToString() + "_" + dt.Hour.ToString() + dt.Minute.ToString() + "_" + dt.Ticks.ToString();
                    String namePDFFile = "Presupuesto_" + PageAppointment.Appointment.ClaimInternalCode + "_" + documentname + ".pdf";
                    // The file name is appended directly to BudgetPath, so that path must already
                    // end with a separator.
                    string pdfpath = new dataaccess.Path().BudgetPath + namePDFFile;

                    if (!File.Exists(pdfpath))
                    {
                        // The writer is bound to the document before Open; content added after
                        // Open streams into this file until Close.
                        PdfWriter.GetInstance(document, new FileStream(pdfpath, FileMode.Create));

                    }
                    else
                    {
                        PdfWriter.GetInstance(document, new FileStream(pdfpath, FileMode.OpenOrCreate));
                    }

                    //metadata
                    document.AddAuthor("Talsaro.Sl");
                    document.AddCreationDate();

                    //open document
                    document.Open();

                    // Each two-column table fills the page width; successive tables stack as
                    // header/date, firm vs client details, then claim and policy numbers.
                    PdfPTable headerTable = new PdfPTable(2);
                    headerTable.WidthPercentage = 100;

                    headerTable.AddCell(new Paragraph("Presupuesto", fontTitle));
                    headerTable.AddCell(new Paragraph("Fecha: " + DateTime.Now.ToShortDateString(), fontTitle));


                    //add table to the pdf
                    document.Add(headerTable);

                    PdfPTable table_Client = new PdfPTable(2);
                    table_Client.WidthPercentage = 100;

                    string text = Environment.NewLine + PageAppointment.Appointment.FirmName + Environment.NewLine +
                        PageAppointment.Appointment.FirmIdentityCard + Environment.NewLine +
                        PageAppointment.Appointment.FirmAddress + Environment.NewLine +
                        PageAppointment.Appointment.FirmProvince + ", " + PageAppointment.Appointment.FirmAddress + ", " + PageAppointment.Appointment.FirmPostalCode +
                        Environment.NewLine + Environment.NewLine;

                    string text2 = Environment.NewLine + PageAppointment.Appointment.Name + Environment.NewLine +
                        PageAppointment.Appointment.IdentityDocument + Environment.NewLine + PageAppointment.Appointment.AddressComplete +
                        Environment.NewLine;

                    table_Client.AddCell(new Paragraph(text, fontTitle));
                    table_Client.AddCell(new Paragraph(text2, fontTitle));

                    //add table to the pdf
                    document.Add(table_Client);

                    PdfPTable headerTable2 = new PdfPTable(2);
                    headerTable2.WidthPercentage = 100;

                    headerTable2.AddCell(new Paragraph("Nº Siniestro: " + PageAppointment.Appointment.ClaimCode, fontTitle));
                    headerTable2.AddCell(new Paragraph("Nº Póliza: " + PageAppointment.Appointment.PolicyNumber, fontTitle));


                    //add table to the pdf
                    document.Add(headerTable2);

                    document.Add(new Phrase("\n"));


                    // Relative column widths give the description 40% of the page and the other
                    // four columns 15% each; the five header cells fill the first row, and each
                    // line then adds exactly five cells, one row per line.
                    PdfPTable table1 = new PdfPTable(new float[] { 15f, 40f, 15f, 15f, 15f })
                    {
                        WidthPercentage = 100
                    };

                    //create cells to table
                    table1.AddCell(new Paragraph("Código", fontTitle));
                    table1.AddCell(new Paragraph("Descripción", fontTitle));
                    table1.AddCell(new Paragraph("Cantidad", fontTitle));
                    table1.AddCell(new Paragraph("Precio", fontTitle));
                    table1.AddCell(new Paragraph("Total", fontTitle));

                    foreach (DTOAppointmentDetailBudgetLine item in ListDTOAppointmentDetailBudgetLine)
                    {
                        ////add rows / cells
                        table1.AddCell(new Paragraph(item.Code));
                        table1.AddCell(new Paragraph(item.Description));
                        table1.AddCell(new Paragraph(item.Quantity.ToString()));
                        table1.AddCell(new Paragraph(item.Amount.ToString()));
                        table1.AddCell(new Paragraph(item.Total.ToString()));

                    }


                    //add table to the pdf
                    document.Add(table1);

                    document.Add(new Phrase("\n"));

                    // Totals block takes 30% of the page width and sits at the right margin, one
                    // label/value pair per row, using the same rounding as the on-screen labels.
                    PdfPTable table2 = new PdfPTable(2)
                    {
                        WidthPercentage = 30,
                        HorizontalAlignment = Element.ALIGN_RIGHT
                    };

                    table2.AddCell(new Paragraph("SubtTotal", fontTitle));
                    table2.AddCell(new Paragraph(subtotal.ToString() + " €" ,fontLine));

                    // Reuses the on-screen tax label so the PDF shows whether IVA or IGIC and
                    // which rate was chosen.
                    table2.AddCell(new Paragraph(lbTitleIVA.Text, fontTitle));
                    table2.AddCell(new Paragraph(Decimal.Round((subtotal * iva) / 100, 2).ToString() + " €", fontLine));

                    table2.AddCell(new Paragraph("Total", fontTitle));
                    table2.AddCell(new Paragraph(Decimal.Round(subtotal + (subtotal * iva) / 100, 2).ToString() + " €", fontLine));

                    //add table to the pdf
                    document.Add(table2);

                    document.Add(new Phrase("\n"));


                    Paragraph signatureTitle = new Paragraph("Firma del cliente", fontLine);

                    signatureTitle.Alignment = Element.ALIGN_RIGHT;

                    document.Add(signatureTitle);

                    Image signatureImage = Image.GetInstance(image);

                    signatureImage.Alignment = Image.ALIGN_RIGHT;

                    document.Add(signatureImage);

                    //close document
                    document.Close();
                    document.Dispose();



                    await Launcher.OpenAsync(new OpenFileRequest()
                    {
                        File = new ReadOnlyFile(pdfpath)
                    });


                    // After the file is shown, a text detail naming the PDF is saved against the
                    // appointment and sent in the background, then the page returns to the
                    // previous screen.
                    Appointments appointments = new Appointments();

                    await appointments.grabMessage(PageAppointment.Appointment, new DTOAppointmentDetail()
                    {
                        Direction = EAppointmentDetailDirection.Out,
                        Type = EAppointmentDetailType.Text,
                        ObjectValue = "Se ha creado para el cliente el presupuesto: " + namePDFFile
                    }, EGrabType.SaveAndTrySendInBackground);

                    await Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert("Mensaje de ayuda", "Debe introducir una firma para generar el presupuesto", "Aceptar");
                }

            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", "Ha ocurrido un error al generar el PDF del presupuesto: " + ex.Message, "Cerrar");

            }
            finally
            {
                IsEnabled = true;
                ToolbarItems.Add(tiShowPdf);
                NavigationPage.SetHasBackButton(this, true);

            }
        }


        /// <summary>
        /// Keeps the quantity entry in Spanish decimal form. If both separators are present the
        /// dots are dropped ("1,2." becomes "1,2"); a lone dot is turned into a comma when the
        /// result validates ("3.5" becomes "3,5"), otherwise the previous text is restored; any
        /// other text is kept only if ValidateDecimal accepts it, so typing "1a" reverts to "1".
        /// </summary>
        private void EUnity_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(eUnity.Text))
                {
                    if (eUnity.Text.Contains(",") && eUnity.Text.Contains("."))
                    {
                        // Assigning Text here raises this handler again with the corrected value,
                        // which then takes one of the branches below.
                        eUnity.Text = e.NewTextValue.Replace(".", ""); //We just remove the dot  
                    }
                    else if (!eUnity.Text.Contains(",") && eUnity.Text.Contains("."))
                    {
                        eUnity.Text = ValidateDecimal(e.NewTextValue.Replace(".", ",")) ? e.NewTextValue.Replace(".", ",") : e.OldTextValue; //change .(punto) for ,(coma)
                    }
                    else if (ValidateDecimal(e.NewTextValue))
                    {
                        eUnity.Text = e.NewTextValue;
                    }
                    else
                    {
                        eUnity.Text = e.OldTextValue;
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

            }
        }

        /// <summary>
        /// Same separator normalization as EUnity_TextChanged, applied to the price entry.
        /// </summary>
        private void EAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(eAmount.Text))
                {
                    if (eAmount.Text.Contains(",") && eAmount.Text.Contains("."))
                    {
                        eAmount.Text = e.NewTextValue.Replace(".", ""); //We just remove the dot  
                    }
                    else if (!eAmount.Text.Contains(",") && eAmount.Text.Contains("."))
                    {
                        eAmount.Text = ValidateDecimal(e.NewTextValue.Replace(".", ",")) ? e.NewTextValue.Replace(".", ",") : e.OldTextValue; //change .(punto) for ,(coma)
                    }
                    else if (ValidateDecimal(e.NewTextValue))
                    {
                        eAmount.Text = e.NewTextValue;
                    }
                    else
                    {
                        eAmount.Text = e.OldTextValue;
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

            }
        }


        /// <summary>
        /// Accepts an optional minus sign, at least one digit, an optional single decimal separator
        /// from the culture and any further digits. With es-ES the separator is ",", so "12,5",
        /// "12," and "-3" match while ",5", "1.5" and "1,2,3" do not.
        /// </summary>
        public bool ValidateDecimal(string stringToDecimal)
        {
            try
            {
                //Test for accept decimal with symbol - and the culture's decimal separator
                Regex regex = new Regex("^(-?[0-9]+[" + (culture.NumberFormat.CurrencyDecimalSeparator.Equals(".") ? "\\." : culture.NumberFormat.CurrencyDecimalSeparator) + "]?[0-9]*)$");

                if (regex.IsMatch(stringToDecimal))
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Maps the picker's display text to the tax percentage and the label shown beside the tax
        /// amount; text that matches no case leaves both unchanged, and any exception resets iva to
        /// 0.
        /// </summary>
        private void PIVA_SelectedIndexChanged(object sender, EventArgs e)
        {

            try
            {
                switch (pIVA.SelectedItem as string)
                {
                    case "21% (IVA)":
                        lbTitleIVA.Text = "IVA 21%";
                        iva = 21;
                        break;
                    case "7% (IVA)":
                        lbTitleIVA.Text = "IVA 7%";
                        iva = 7;
                        break;
                    case "7% (IGIC)":
                        lbTitleIVA.Text = "IGIC 7%";
                        iva = 7;
                        break;
                    case "3% (IGIC)":
                        lbTitleIVA.Text = "IGIC 3%";
                        iva = 3;
                        break;
                    default:
                        break;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                iva = 0;

            }

        }

        /// <summary>
        /// Empties the four entry fields after a line is added so the next line starts blank.
        /// </summary>
        private void Clean()
        {
            eCode.Text = "";
            eDescription.Text = "";
            eAmount.Text = "";
            eUnity.Text = "";
        }

    }
}
