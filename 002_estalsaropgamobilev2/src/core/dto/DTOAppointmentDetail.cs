/*
 * Holds one entry of an appointment's detail history, mapped both to the appointments_detail table
 * and to a JSON data contract, and shaped for display as a left- or right-aligned entry. Value
 * links the stored or transmitted string to the typed payload kept in ObjectValue. Its setter
 * picks the payload class from Type, undoes Base64 when EncodeType asks for it, and parses. Its
 * getter reverses those steps. The ValueDetail accessors, MessageString and IconType read that
 * payload by casting it according to Type. Alignment, colors, date text and delivery icons come
 * from Direction, DeliveryStatus, TemporaryMark and RequiresAttention.
 */
using es.talsaro.utils.dataaccess;
using es.talsaro.utils.serialize;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// RefAppointment and TemporaryMark are both flagged as primary key, so together they identify
    /// one row of appointments_detail.
    /// </summary>
    [DBTable(Name = "appointments_detail")]
    [DataContract()]
    public class DTOAppointmentDetail : ISynchronizableRow, INotifyPropertyChanged
    {
        internal const String TAG = "DTOAppointmentDetail";

        /// <summary>
        /// The DBFilter on RefAppointment uses this constant as its name, so the attribute and any
        /// lookup by that filter share one string.
        /// </summary>
        internal const String FilterRefAppointment = "DTOAppointmentDetailRefAppointment";

        /// <summary>
        /// Campos pertenecientes la RefAppointment que sirve de relacion entre los registros de citas y el detalle de citas.
        /// </summary>
        [DBFilter(Name = DTOAppointmentDetail.FilterRefAppointment)]
        [DBField(FieldName = "ref_appointment", IsPrimaryKey = true, Type = ParamType.INT)]
        [DBForeignKey(Name = "appointments_detail_ref_appointment_to_appoinments")]
        [DBIndex(Name = "ref_appointment")]
        public int RefAppointment { set; get; }

        /// <summary>
        /// IdRemote is read from the JSON member idappointment but has no DBField, so it is not one
        /// of the mapped table columns.
        /// </summary>
        [DataMember(Name = "idappointment")]
        internal int IdRemote { set; get; }

        /// <summary>
        /// Campo de relevancia para asignar el orden a la hora de presentar la información al cliente.
        /// </summary>
        [DataMember(Name = "temporary_mark")]
        [DBField(FieldName = "temporary_mark", IsPrimaryKey = true, DefaultValue = 0, Type = ParamType.LONG)]
        internal long TemporaryMark { set; get; }

        /// <summary>
        /// Campo que detalla el  tipo de registro a guardar.
        /// 0->Text
        /// 1->Observations
        /// 2->Image
        /// 3->Location
        /// 4->Vehicle
        /// 5->Injured
        /// 6->Scales
        /// 7->CloseAppointment
        /// 8->Employee
        /// 9->WorkDone
        /// 10->Header
        /// 11->AppointmentChange
        /// </summary>
        [DataMember(Name = "type")]
        [DBField(FieldName = "type", DefaultValue = 0, Type = ParamType.INT)]
        public EAppointmentDetailType Type { set; get; }

        /// <summary>
        /// Campo que detalla el codificacion del contenido del campo value.
        /// 0->JSON plano
        /// 1->Codificado en Base64
        /// 
        /// </summary>
        [DataMember(Name = "encode_type", IsRequired = false)]
        [DBField(FieldName = "encode_type", DefaultValue = 0, Type = ParamType.INT)]
        public Int32 EncodeType { set; get; }

        /// <summary>
        /// Campo que indica si requiere revision del operario
        /// </summary>
        [DataMember(Name = "requiresAttention", IsRequired = false)]
        [DBField(FieldName = "requires_attention", DefaultValue = false, Type = ParamType.BOOLEAN)]
        public Boolean RequiresAttention { set; get; }

        /// <summary>
        /// Campo que contiene la información del detalle almacenada en sim.
        /// </summary>
        [DataMember(Name = "value")]
        [DBField(FieldName = "value", DefaultValue = "", Type = ParamType.STRING, IsSyncrhonizable = false)]
        public String Value
        {
            // Builds the string form of ObjectValue. It serializes the payload class that matches
            // Type to JSON, returns the text types unchanged, and then Base64-encodes the result
            // when EncodeType asks for it. A value read back therefore carries the same encoding
            // it was set with. Example: a Location payload with EncodeType Base64string64 comes
            // back as the Base64 text of its JSON.
            get
            {
                // A null payload gives null for every Type, so no encoding is attempted either.
                if (ObjectValue == null)
                    return null;


                String Valor;

                if (Type == EAppointmentDetailType.Image)
                {
                    Valor = JSon.serializeJSON<DTOAppointmentDetailImage>((DTOAppointmentDetailImage)ObjectValue);
                }
                else if (Type == EAppointmentDetailType.Location)
                {
                    Valor = JSon.serializeJSON<DTOAppointmentDetailLocation>((DTOAppointmentDetailLocation)ObjectValue);
                }
                else if (Type == EAppointmentDetailType.Vehicle)
                {
                    Valor = JSon.serializeJSON<DTOAppointmentDetailVehicle>((DTOAppointmentDetailVehicle)ObjectValue);
                }
                else if (Type == EAppointmentDetailType.Injured)
                {
                    Valor = JSon.serializeJSON<DTOAppointmentDetailInjured>((DTOAppointmentDetailInjured)ObjectValue);
                }
                else if (Type == EAppointmentDetailType.Scales)
                {
                    Valor = JSon.serializeJSON<DTOAppointmentDetailScale>((DTOAppointmentDetailScale)ObjectValue);
                }
                else if (Type == EAppointmentDetailType.CloseAppointment)
                {
                    Valor = JSon.serializeJSON<DTOAppointmentDetailCloseAppointment>((DTOAppointmentDetailCloseAppointment)ObjectValue);
                }
                else if (Type == EAppointmentDetailType.Employee)
                {
                    Valor = JSon.serializeJSON<DTOAppointmentDetailEmployee>((DTOAppointmentDetailEmployee)ObjectValue);
                }
                else if (Type == EAppointmentDetailType.AppointmentChange)
                {
                    Valor = JSon.serializeJSON<DTOAppointmentDetailAppointmentChange>((DTOAppointmentDetailAppointmentChange)ObjectValue);
                }
                else if (Type == EAppointmentDetailType.Error)
                {
                    Valor = JSon.serializeJSON<DTOAppointmentDetailError>((DTOAppointmentDetailError)ObjectValue);
                }
                else if ((Type == EAppointmentDetailType.Text) || (Type == EAppointmentDetailType.WorkDone)
                    || (Type == EAppointmentDetailType.RequestToUnassignAppointment))
                {
                    // Text, WorkDone and RequestToUnassignAppointment keep a plain string in
                    // ObjectValue, so any other object there would throw InvalidCastException at
                    // this cast.
                    Valor = (String)ObjectValue;
                }
                else if (Type == EAppointmentDetailType.CheckIn)
                {
                    Valor = JSon.serializeJSON<DTOAppointmentDetailCheckin>((DTOAppointmentDetailCheckin)ObjectValue);
                }
                else if (Type == EAppointmentDetailType.SendReceivedStatus)
                {
                    Valor = JSon.serializeJSON<DTOAppointmentDetailSendReceivedStatus>((DTOAppointmentDetailSendReceivedStatus)ObjectValue);
                }
                else if (Type == EAppointmentDetailType.EvralioMilestone)
                {
                    Valor = JSon.serializeJSON<DTOAppointmentDetailEvralioMilestone>((DTOAppointmentDetailEvralioMilestone)ObjectValue);
                }
                else if (Type == EAppointmentDetailType.Header)
                {
                    // Header keeps the raw input exactly as the setter stored it.
                    return (String)ObjectValue;
                }
                else
                {
                    // Types with no serializer here, such as Observations, give null
                    // even when ObjectValue is set.
                    return null;
                }

                if (Valor != null)
                {
                    // Only Base64string64 changes the text; any other EncodeType returns the JSON
                    // or plain text as built above.
                    if (EncodeType == EEncodeType.Base64string64)
                    {
                        Valor = es.talsaro.utils.crypt.Base64.Encode(Valor);
                    }
                }

                return Valor;
            }
            // The setter reads Type and EncodeType, so both must already hold their final values
            // when Value is assigned. Otherwise the wrong payload class is chosen, or Base64 text
            // is parsed as JSON. Only the parsed payload is kept, in ObjectValue, and the getter
            // rebuilds the string from it.
            set
            {

                String valueString;

                // Blank input becomes an empty string for Text and RequestToUnassignAppointment
                // and "{}" for every other type, so JSON types parse into an object with default
                // fields instead of failing on empty text. WorkDone is not in the first pair, so a
                // blank WorkDone value ends up stored as the text {}.
                if (String.IsNullOrWhiteSpace(value))
                {
                    if ((Type == EAppointmentDetailType.Text) || (Type == EAppointmentDetailType.RequestToUnassignAppointment))
                        valueString = "";
                    else
                        valueString = "{}";
                }
                else
                    valueString = value;

                // Decoding has to happen before the type dispatch, because every branch below
                // expects plain JSON or plain text.
                if (EncodeType == EEncodeType.Base64string64)
                {
                    valueString = es.talsaro.utils.crypt.Base64.Decode(valueString);
                }

                if (Type == EAppointmentDetailType.Image)
                {
                    // Image JSON containing "category" followed by null, with any whitespace after
                    // the colon, is rewritten to a 0 before parsing, because Category is an enum
                    // and cannot take null. Example: {"name":"a.jpg","category":null} becomes
                    // {"name":"a.jpg","category": 0}. Replace swaps every occurrence identical to
                    // the first matched text.
                    var regex = new Regex("(\"category\":\\s*null)");
                    var match = regex.Match(valueString);
                    if (match.Success)
                    {
                        var nonull = 0.ToString();
                        valueString = valueString.Replace(match.Groups[0].Value, "\"category\": " + nonull);
                    }
                    ObjectValue = JSon.deserializeJSON<DTOAppointmentDetailImage>(valueString);
                }


                else if (Type == EAppointmentDetailType.Location)
                {
                    ObjectValue = JSon.deserializeJSON<DTOAppointmentDetailLocation>(valueString);
                }
                else if (Type == EAppointmentDetailType.Vehicle)
                {
                    ObjectValue = JSon.deserializeJSON<DTOAppointmentDetailVehicle>(valueString);
                }
                else if (Type == EAppointmentDetailType.Injured)
                {
                    ObjectValue = JSon.deserializeJSON<DTOAppointmentDetailInjured>(valueString);
                }
                else if (Type == EAppointmentDetailType.Scales)
                {
                    ObjectValue = JSon.deserializeJSON<DTOAppointmentDetailScale>(valueString);
                }
                else if (Type == EAppointmentDetailType.CloseAppointment)
                {
                    ObjectValue = JSon.deserializeJSON<DTOAppointmentDetailCloseAppointment>(valueString);
                }
                else if (Type == EAppointmentDetailType.Employee)
                {
                    ObjectValue = JSon.deserializeJSON<DTOAppointmentDetailEmployee>(valueString);
                }
                else if (Type == EAppointmentDetailType.AppointmentChange)
                {
                    ObjectValue = JSon.deserializeJSON<DTOAppointmentDetailAppointmentChange>(valueString);
                }
                else if (Type == EAppointmentDetailType.Error)
                {
                    ObjectValue = JSon.deserializeJSON<DTOAppointmentDetailError>(valueString);
                }
                else if (Type == EAppointmentDetailType.SendReceivedStatus)
                {
                    ObjectValue = JSon.deserializeJSON<DTOAppointmentDetailSendReceivedStatus>(valueString);
                }
                else if ((Type == EAppointmentDetailType.Text) || (Type == EAppointmentDetailType.WorkDone)
                    || (Type == EAppointmentDetailType.RequestToUnassignAppointment))
                {
                    // The text types store the decoded string, including the blank-input default
                    // chosen above.
                    ObjectValue = valueString;
                }
                else if (Type == EAppointmentDetailType.CheckIn)
                {
                    ObjectValue = JSon.deserializeJSON<DTOAppointmentDetailCheckin>(valueString);
                }
                else if (Type == EAppointmentDetailType.EvralioMilestone)
                {
                    ObjectValue = JSon.deserializeJSON<DTOAppointmentDetailEvralioMilestone>(valueString);
                }
                else
                {
                    // Every other type, Header and Observations among them, stores the original
                    // argument rather than valueString. For those types both the blank default and
                    // Base64 decoding are dropped.
                    ObjectValue = value;
                    return;
                }

            }
        }

        /// <summary>
        /// 
        /// Estado del elemento en el viaje de ida al backend. 
        /// 0 -> Enviado
        /// 1 -> Pendiente
        /// 2 -> Error en el envio o procesamiento.
        /// </summary>
        [DBField(FieldName = "delivery_status", DefaultValue = 0, Type = ParamType.INT, NullValueForInt = int.MinValue)]
        internal EDeliveryStatus DeliveryStatus
        {
            // FormattedDate's trailing glyph depends on DeliveryStatus, so this setter raises
            // PropertyChanged for FormattedDate to make bound views redraw that text. No event is
            // raised under DeliveryStatus's own name.
            set
            {
                _delivery_status = value;
                NotifyPropertyChanged("FormattedDate");
            }
            get
            {
                return _delivery_status;
            }
        }
        EDeliveryStatus _delivery_status;

        /// <summary>
        /// Campo que detalla el sentido del mensaje.
        /// 0-> In
        /// 1-> Out
        /// </summary>
        [DataMember(Name = "direction")]
        [DBField(FieldName = "direction", DefaultValue = 1, Type = ParamType.INT, NullValueForInt = int.MinValue)]
        public EAppointmentDetailDirection Direction { set; get; }


        /// <summary>
        /// true= Existe una copia local del registro de cita antes de sobreescrirlo con información procedente del backend. 
        /// </summary>
        [DBField(FieldName = "local_copy", Type = ParamType.BOOLEAN, DefaultValue = false, IsSyncrhonizable = false)]
        internal Boolean LocalCopy { set; get; }


        /// <summary>
        /// Only the tick count is stored. The default 0 reads back through ScheduledDelivery as new
        /// DateTime(0), midnight of 1 January of year 1, and the DateTime Kind always comes back as
        /// Unspecified.
        /// </summary>
        [DBField(FieldName = "scheduled_delivery", Type = ParamType.LONG, DefaultValue = 0)]
        internal long ScheduledDeliveryTicks { set; get; }

        /// <summary>
        /// Marca fecha y hora que deberá ser utilizada cuando se quiera enviar el registro mediante el mecanismo de reintentos.
        /// </summary>
        /// 
        internal DateTime ScheduledDelivery
        {
            set
            {
                ScheduledDeliveryTicks = value.Ticks;
            }
            get
            {
                return new DateTime(ScheduledDeliveryTicks);
            }
        }



        /// <summary>
        /// Elemento en el que se registraran los errores detectados durante el procesamiento en el backend o incluso durante el envio.
        /// </summary>
        [DBField(FieldName = "error_description", Type = ParamType.STRING)]
        internal String ErrorDescription { set; get; }


        /// <summary>
        /// Elemento que indica cuantas veces se ha intentado enviar el registro
        /// </summary>
        [DBField(FieldName = "attempt_to_send", Type = ParamType.INT, DefaultValue = 0)]
        internal int AttemptToSend { set; get; }


        /// <summary>
        /// UpdateState carries neither DataMember nor DBField, so it is not part of the JSON
        /// contract or of the mapped columns.
        /// </summary>
        public String UpdateState { set; get; }

        /// <summary>
        /// Two details are equal when RefAppointment, TemporaryMark, Type, Direction and the string
        /// form of Value match. Value is rebuilt on each call, so payloads compare by their
        /// serialized text, not by reference. The same payload with a different EncodeType
        /// therefore compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            // The is test returns false for null and for any other class before the cast is
            // attempted.
            if (!(obj is DTOAppointmentDetail)) return false;
            var other = (DTOAppointmentDetail)obj;

            return (RefAppointment == other.RefAppointment &&
              TemporaryMark == other.TemporaryMark &&
              Type == other.Type &&
              String.Equals(this.Value, other.Value) &&
              Direction == other.Direction);
        }

        #region Atributos adicionales para facilitar la presentación a traves del dispositivo.
        /// <summary>
        /// Typed payload behind Value. Its runtime class has to match Type, because the Value
        /// getter and the accessors below cast it without checking.
        /// </summary>
        internal Object ObjectValue { set; get; }


        /// <summary>
        /// Each ValueDetail accessor casts ObjectValue directly: a null payload gives null, and a
        /// payload of another class throws InvalidCastException.
        /// </summary>
        internal DTOAppointmentDetailScale ValueDetailScale
        {
            get
            {
                return (DTOAppointmentDetailScale)ObjectValue;
            }
        }

        internal DTOAppointmentDetailEmployee ValueDetailEmployee
        {
            get
            {
                return (DTOAppointmentDetailEmployee)ObjectValue;
            }
        }

        internal DTOAppointmentDetailInjured ValueDetailInjured
        {
            get
            {
                return (DTOAppointmentDetailInjured)ObjectValue;
            }
        }

        internal DTOAppointmentDetailImage ValueDetailImage
        {
            get
            {
                return (DTOAppointmentDetailImage)ObjectValue;
            }
        }

        internal DTOAppointmentDetailLocation ValueDetailLocation
        {
            get
            {
                return (DTOAppointmentDetailLocation)ObjectValue;
            }
        }

        internal DTOAppointmentDetailVehicle ValueDetailVehicle
        {
            get
            {
                return (DTOAppointmentDetailVehicle)ObjectValue;
            }
        }

        internal DTOAppointmentDetailCloseAppointment ValueDetailCloseAppointment
        {
            get
            {
                return (DTOAppointmentDetailCloseAppointment)ObjectValue;
            }
        }


        internal DTOAppointmentDetailAppointmentChange ValueDetailAppointmentchange
        {
            get
            {
                return (DTOAppointmentDetailAppointmentChange)ObjectValue;
            }
        }

        internal DTOAppointmentDetailError ValueDetailAppointmentError
        {
            get
            {
                return (DTOAppointmentDetailError)ObjectValue;
            }
        }

        internal DTOAppointmentDetailCheckin ValueDetailAppointmentCheckin
        {
            get
            {
                return (DTOAppointmentDetailCheckin)ObjectValue;
            }
        }

        internal DTOAppointmentDetailSendReceivedStatus ValueDetailAppointmentSendReceivedStatus
        {
            get
            {
                return (DTOAppointmentDetailSendReceivedStatus)ObjectValue;
            }
        }

        internal DTOAppointmentDetailEvralioMilestone ValueDetailAppointmentEvralioMilestone
        {
            get
            {
                return (DTOAppointmentDetailEvralioMilestone)ObjectValue;
            }
        }




        /// <summary>
        /// Same direct cast to String, used for the text types.
        /// </summary>
        public String ValueString
        {
            get
            {
                return (String)ObjectValue;
            }
        }



        /// <summary>
        /// Entries with Direction In align to the start; every other direction aligns to the end.
        /// </summary>
        public LayoutOptions Position
        {
            get
            {
                if (Direction == EAppointmentDetailDirection.In)
                    return LayoutOptions.StartAndExpand;
                else
                    return LayoutOptions.EndAndExpand;
            }
        }

        /// <summary>
        /// Thickness takes left, top, right, bottom. In entries get 50 on the right and Out entries
        /// 50 on the left, which pushes each entry away from the opposite side.
        /// </summary>
        public Thickness Margin
        {
            get
            {
                if (Direction == EAppointmentDetailDirection.In)
                    return new Thickness(5, 5, 50, 5);
                else
                    return new Thickness(50, 5, 5, 5);
            }
        }

        /// <summary>
        /// In entries get a white background; all others get one fixed hex color.
        /// </summary>
        public Color Color
        {
            get
            {
                if (this.Direction == EAppointmentDetailDirection.In)
                    return Color.White;
                else
                    return Color.FromHex("#bffabe");
            }
        }

        /// <summary>
        /// The border equals the background unless RequiresAttention is true, so it only shows up
        /// when it turns red.
        /// </summary>
        public Color BorderColor
        {
            get
            {
                if (this.RequiresAttention == true)
                    return Color.Red;
                else
                    return this.Color;
            }
        }

        /// <summary>
        /// Date text from TemporaryMark, read as DateTime ticks. Outgoing entries add one glyph per
        /// delivery state, in three groups: Sent; Error or LockedByError; and every other state.
        /// Incoming entries get no glyph.
        /// </summary>
        public String FormattedDate
        {
            get
            {
                if (this.Direction == EAppointmentDetailDirection.Out)
                {
                    if (this.DeliveryStatus == EDeliveryStatus.Sent)
                        return BuildDate(new DateTime(this.TemporaryMark)) + " \U0000f560";
                    else if ((this.DeliveryStatus == EDeliveryStatus.Error) || (this.DeliveryStatus == EDeliveryStatus.LockedByError))
                        return BuildDate(new DateTime(this.TemporaryMark)) + " \U0000f071";
                    else
                        return BuildDate(new DateTime(this.TemporaryMark)) + " \U0000f00c";
                }
                else
                    return BuildDate(new DateTime(this.TemporaryMark));

            }
        }

        /// <summary>
        /// Same date text as FormattedDate but with no glyph, for both directions.
        /// </summary>
        public String FormattedDateWithoutIcon
        {
            get
            {
                return BuildDate(new DateTime(this.TemporaryMark));
            }
        }

        /// <summary>
        /// Returns only the glyph part for outgoing entries. Unlike FormattedDate, LockedByError is
        /// not grouped with Error here, so it falls into the last branch.
        /// </summary>
        public String IconStateSend
        {
            get
            {
                if (this.Direction == EAppointmentDetailDirection.Out)
                {
                    if (this.DeliveryStatus == EDeliveryStatus.Sent)
                        return " \U0000f560";
                    else if (this.DeliveryStatus == EDeliveryStatus.Error)
                        return " \U0000f071";
                    else
                        return " \U0000f00c";
                }
                else
                    return "";
            }
        }


        /// <summary>
        /// Prefixes "Hoy, " for today, "Ayer, " for the previous calendar day and the current
        /// culture's short date otherwise. It then adds hour:minute, with minutes padded to two
        /// digits and hours unpadded. Example: yesterday at 09:05 gives "Ayer, 9:05", and today at
        /// 14:30 gives "Hoy, 14:30".
        /// </summary>
        String BuildDate(DateTime date)
        {

            String sMinute, sTime;
            DateTime now = DateTime.Now;
            String sDate;

            if ((date.Year == now.Year) && (date.Month == now.Month) && (date.Day == now.Day))
            {
                sDate = "Hoy, ";
            }
            else if (date.Date.AddDays(1) == now.Date)
            {
                sDate = "Ayer, ";
            }
            else
            {
                sDate = date.ToShortDateString() + ", ";
            }

            if (date.Minute < 10)
            {
                sMinute = "0" + date.Minute;
                sTime = date.Hour + ":" + sMinute;
            }
            else
            {
                sTime = date.Hour + ":" + date.Minute;
            }



            return sDate + sTime;
        }


        /// <summary>
        /// One glyph per Type. Image picks among Sketch, Sign and any other subtype, so it needs
        /// ObjectValue to hold an image payload. Types not listed, such as Observations, give an
        /// empty string.
        /// </summary>
        public String IconType
        {
            get
            {
                if (this.Type == EAppointmentDetailType.Image)
                {
                    if (this.ValueDetailImage.Type == EImageType.Sketch)
                        return "\uF618";
                    else if (this.ValueDetailImage.Type == EImageType.Sign)
                        return "\uF573";
                    else
                        return "\uF03E";
                }
                if (this.Type == EAppointmentDetailType.Location)
                    return "\uF3C5";
                if (this.Type == EAppointmentDetailType.Vehicle)
                    return "\uF1B9";
                if (this.Type == EAppointmentDetailType.Injured)
                    return "\uF728";
                if (this.Type == EAppointmentDetailType.Scales)
                    return "\uF0AE";
                if (this.Type == EAppointmentDetailType.Employee)
                    return "\uF82C";
                if (this.Type == EAppointmentDetailType.AppointmentChange)
                    return "\uF017";
                if (this.Type == EAppointmentDetailType.CheckIn)
                    return "\uF252";
                if (this.Type == EAppointmentDetailType.Error)
                    return "\uF071";
                if ((this.Type == EAppointmentDetailType.Text) || (this.Type == EAppointmentDetailType.Header) || (this.Type == EAppointmentDetailType.EvralioMilestone))
                    return "\uF075";
                if (this.Type == EAppointmentDetailType.WorkDone)
                    return "\uF46D";
                if (this.Type == EAppointmentDetailType.CloseAppointment)
                    return "\uF46C";
                if (this.Type == EAppointmentDetailType.RequestToUnassignAppointment)
                    return "\uF317";
                if (this.Type == EAppointmentDetailType.SendReceivedStatus)
                    return "\uF56F";

                return "";
            }
        }
        /// <summary>
        /// Funcion para copiar el campo file en el cloud, copiarlo en uno temporal
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private string createTemporalImage(string filename)
        {
            // Each call copies to a new name in TMPPath built from "tmp", the current ticks and
            // ".jpg". Any exception during the copy, such as a missing source file, makes it
            // return the bare name "photoNotAvailable.png" instead of a path.
            dataaccess.Path path = new dataaccess.Path();
            string fileTMP = path.TMPPath + "tmp" + DateTime.Now.Ticks.ToString() + ".jpg";

            try
            {
                System.IO.File.Copy(filename, fileTMP);
            }
            catch (Exception e)
            {
                string message = e.Message;
                fileTMP = "photoNotAvailable.png";
            }
            return fileTMP;
        }

        /// <summary>
        /// Display text for the entry chosen by Type. For images it returns a file path instead of
        /// text.
        /// </summary>
        public String MessageString
        {
            get
            {
                if (this.Type == EAppointmentDetailType.Image)
                {
                    DTOAppointmentDetailImage detail = this.ValueDetailImage;
                    dataaccess.Path path = new dataaccess.Path();

                    string filename;
                    // On UWP the stored image path is returned as it is. On other platforms each
                    // read copies the file and returns the copy's path, so every read of
                    // MessageString for an image creates another temporary file.
                    if (Device.RuntimePlatform == "UWP")
                    {
                        filename = path.ImagePath + detail.Name;
                    }
                    else
                    {
                        filename = createTemporalImage(path.ImagePath + detail.Name);
                    }


                    return filename;
                }
                else if (this.Type == EAppointmentDetailType.Text)
                {
                    return this.ValueString;
                }
                else if (this.Type == EAppointmentDetailType.Header)
                {
                    return this.ValueString;
                }
                else if (this.Type == EAppointmentDetailType.RequestToUnassignAppointment)
                {
                    return this.ValueString;
                }
                else if (this.Type == EAppointmentDetailType.Location)
                {
                    return this.ValueDetailLocation.Name;
                }
                else if (this.Type == EAppointmentDetailType.Vehicle)
                {
                    String Salida = "";
                    // Each vehicle gives one uppercased line ending in a newline, so the text ends
                    // with a line break; an empty list gives an empty string.
                    foreach (DTOVehicle vehicle in this.ValueDetailVehicle.Vehicles)
                    {
                        Salida += vehicle.ToString().ToUpperInvariant() + Environment.NewLine;
                    }
                    return Salida;
                }
                else if (this.Type == EAppointmentDetailType.Scales)
                {
                    DTOAppointmentDetailScale detail = this.ValueDetailScale;
                    String scalesData = "";
                    // The header line depends on LineType; any other LineType leaves only the
                    // bullet lines.
                    if (detail.LineType == ETypeActionScale.LabourtCost)
                    {
                        scalesData = "Baremos de mano de obra seleccionados:" + Environment.NewLine;
                    }
                    else if (detail.LineType == ETypeActionScale.Material)
                    {
                        scalesData = "Baremos de tipo material seleccionados:" + Environment.NewLine;
                    }
                    else if (detail.LineType == ETypeActionScale.Waste)
                    {
                        scalesData = "Baremos de tipo residuo seleccionados:" + Environment.NewLine;
                    }

                    foreach (DTOMasterDetailLine line in detail.ListDTOScales)
                    {
                        scalesData += " · " + line.ToString().ToUpperInvariant() + Environment.NewLine;
                    }
                    return scalesData;
                }
                else if (this.Type == EAppointmentDetailType.Injured)
                {
                    DTOAppointmentDetailInjured detail = this.ValueDetailInjured;
                    String Salida = "";
                    foreach (DTOInjured injured in detail.Injureds)
                    {
                        Salida += injured.Name.ToUpperInvariant() + Environment.NewLine;
                    }
                    return Salida;
                }
                else if (this.Type == EAppointmentDetailType.Employee)
                {
                    DTOAppointmentDetailEmployee detail = this.ValueDetailEmployee;
                    String Salida = "";
                    foreach (DTOEmployExtend employee in detail.Employees)
                    {
                        Salida += employee.Name.ToUpperInvariant() + Environment.NewLine;
                    }
                    return Salida;
                }
                else if (this.Type == EAppointmentDetailType.WorkDone)
                {
                    return this.ValueString;
                }
                else if (this.Type == EAppointmentDetailType.AppointmentChange)
                {
                    var Salida = "";
                    var subdetail = this.ValueDetailAppointmentchange;
                    // Date and time use the current culture's short patterns. Observations are
                    // added after a blank line only when they are not blank, and NewEndAppointment
                    // is not shown.
                    Salida = Salida + "Cambio de cita solicitado para la siguiente fecha y hora: " + subdetail.NewAppointment.ToShortDateString() + " " + subdetail.NewAppointment.ToShortTimeString() + ".";
                    if (!String.IsNullOrWhiteSpace(subdetail.Observations))
                    {
                        Salida = Salida + Environment.NewLine + Environment.NewLine + "Observaciones: " + subdetail.Observations;
                    }

                    return Salida;
                }
                else if (this.Type == EAppointmentDetailType.CloseAppointment)
                {
                    return "Parte finalizado correctamente";
                }
                else if (this.Type == EAppointmentDetailType.SendReceivedStatus)
                {
                    return "Enviada confirmación de parte recibido";

                }
                else if (this.Type == EAppointmentDetailType.CheckIn)
                {
                    return this.ValueDetailAppointmentCheckin.ToString();
                }
                else if (this.Type == EAppointmentDetailType.Error)
                {
                    return this.ValueDetailAppointmentError.Text;
                }
                else if (this.Type == EAppointmentDetailType.EvralioMilestone)
                {
                    var Salida = "Hito enviado: ";
                    var subdetail = this.ValueDetailAppointmentEvralioMilestone;

                    // Each known milestone type maps to a Spanish label, and any other value gives
                    // "Ninguno". Example: StartOfRepair gives "Hito enviado: Inicio de
                    // reparación".
                    if (subdetail.Type == EEvralioMilestoneType.FirstContact)
                        Salida += "Primer contacto";
                    else if (subdetail.Type == EEvralioMilestoneType.ContactAttempt)
                        Salida += "Intento de contacto";
                    else if (subdetail.Type == EEvralioMilestoneType.UnsuccessfulContact)
                        Salida += "Contacto infructuoso";
                    else if (subdetail.Type == EEvralioMilestoneType.Postponement)
                        Salida += "Aplazamiento de cita";
                    else if (subdetail.Type == EEvralioMilestoneType.StartOfRepair)
                        Salida += "Inicio de reparación";
                    else if (subdetail.Type == EEvralioMilestoneType.EndOfWorkorder)
                        Salida += "Fin de reparación";
                    else
                        Salida += "Ninguno";

                    return Salida;
                }
                else
                {
                    // Types with no branch here, such as Observations, show an empty string.
                    return "";
                }
            }
        }

        bool labelVisible;
        bool imageVisible;

        /// <summary>
        /// The getter derives its result from Type alone, false for Image and true otherwise, and
        /// overwrites the stored field on each read. ImageVisible gives the opposite value.
        /// </summary>
        public bool LabelVisible
        {
            set
            {
                labelVisible = value;
            }

            get
            {
                if (Type == EAppointmentDetailType.Image)
                    labelVisible = false;
                else
                    labelVisible = true;

                return labelVisible;
            }
        }

        public bool ImageVisible
        {
            set
            {
                imageVisible = value;
            }

            get
            {
                if (Type == EAppointmentDetailType.Image)
                    imageVisible = true;
                else
                    imageVisible = false;


                return imageVisible;
            }
        }


        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Without an argument, CallerMemberName fills in the calling member's name. The null check
        /// skips raising the event when nothing is subscribed.
        /// </summary>
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
