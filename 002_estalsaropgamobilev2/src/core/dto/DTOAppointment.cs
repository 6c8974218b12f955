/*
 * Maps an appointment received as a data contract onto rows of the local appointments table, and
 * derives display text from it. DTOAppointmentBase holds the key columns that every mapping of
 * that table inherits: a local autoincrement id, the remote id, the claim id and a provider UID.
 * DTOAppointment adds insured, work-order, firm, provider and status columns, and
 * DTOAppointmentAgreed maps only the agreed flag over the same keys. Some members carry only
 * DataMember and are filled from the contract but not stored. Others carry only DBField and are
 * stored but absent from the contract, and computed properties such as ProviderType,
 * FormatDateAndMoreData and AddressComplete combine both kinds. Start and end times are kept as
 * tick counts, and every Async property wraps the matching getter in a newly started task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using es.talsaro.pgamobile.v2.interfaces;
using es.talsaro.utils;
using es.talsaro.utils.dataaccess;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Members marked IsRequired = true make DataContractSerializer reject a payload that lacks
    /// them, so a missing "hour" or "appointmentdate" fails deserialization rather than leaving the
    /// times at zero. All three classes here map the same "appointments" table.
    /// </summary>
    [DataContract]
    [DBTable(Name = "appointments")]
    public class DTOAppointment : DTOAppointmentBase, IDTOAppointment
    {

        #region ##### ATTRIBUTES #####

        internal const string TAG = "DTOAppointment";
        /// <summary>
        /// These names are attached to DBFilter attributes on LocalStatus, FromDateTimeTicks and
        /// RequireUpdate, tying each filter to its column.
        /// </summary>
        internal const string FilterStatus = "DTOAppointmentStatus";
        internal const string FilterFromDateTime = "DTOAppointmentFromDateTime";
        internal const string FilterRequireUpdate = "DTOAppointmentRequireUpdate";

        /// <summary>
        /// Backing list for Detail. It is internal, so code in the same assembly can set it without
        /// the property. Null is handled by the check-in properties and by FormatDateAndMoreData as
        /// having no details.
        /// </summary>
        internal List<DTOAppointmentDetail> _detail;

        #endregion ##### ATTRIBUTES #####

        #region ##### PROPERTIES #####

        /// <summary>
        /// Static, so one setting applies to every appointment at once. When true,
        /// FormatDateAndMoreData prefixes a non-empty ClaimInternalCode.
        /// </summary>
        public static bool ShowInternalCode { get; set; }

        /// <summary>
        /// Has neither DataMember nor DBField, so it is neither deserialized nor stored through
        /// these attributes; FormatPhones joins its numbers.
        /// </summary>
        public List<DTOPhone> Phones { get; set; }

        public int NotificationsCount { get; set; }

        public int NotificationsCountTypeMessage { get; set; }

        /// <summary>
        /// A zero or negative count both read as false.
        /// </summary>
        public bool HasNotifications { get { return NotificationsCount > 0; } }

        public ENotificationType NotificationType { get; set; }

        /// <summary>
        /// Builds a glyph string. Only NewAppointment and NewMessage add a glyph, each followed by
        /// a space, and a space plus another glyph is appended when UrgentClaim is exactly 1.
        /// Example: NewMessage with UrgentClaim 1 gives the message glyph, two spaces, then the
        /// urgent glyph. Any other type with UrgentClaim 0 gives an empty string.
        /// </summary>
        public string ImageNotification
        {
            get
            {
                string strNotifications = "";
                switch (NotificationType)
                {
                    case ENotificationType.NewAppointment:
                        strNotifications += "\uF319 ";
                        break;

                    case ENotificationType.NewMessage:
                        strNotifications += "\uF27A ";
                        break;
                }

                if (this.UrgentClaim == 1)
                {
                    strNotifications += " \uE02E";
                }

                return strNotifications;
            }
        }

        /// <summary>
        /// check if active Check In
        /// </summary>
        public bool HaveCheckinValidateLocal
        {
            get
            {
                if (this.Detail == null)
                {
                    return false;
                }

                // The loop body returns on its first pass, so the loop only yields false for an
                // empty list. For a non-empty list the result is whether any detail is a CheckIn
                // whose DeliveryStatus is Sent.
                foreach (DTOAppointmentDetail det in Detail)
                {
                    return (Detail.Where(reg =>
                        (reg.Type == EAppointmentDetailType.CheckIn
                        && (reg.DeliveryStatus == EDeliveryStatus.Sent))
                    ).Count() > 0);
                }

                return false;
            }
        }

        public bool HaveCheckinLocal
        {
            get
            {
                if (this.Detail == null)
                {
                    return false;
                }

                // Same shape as HaveCheckinValidateLocal, but any CheckIn detail counts whatever
                // its delivery status. A null or empty Detail gives false.
                foreach (DTOAppointmentDetail det in Detail)
                {
                    return (Detail.Where(reg =>
                            (reg.Type == EAppointmentDetailType.CheckIn)
                    ).Count() > 0);
                }

                return false;
            }
        }

        public List<DTOResponseThird> Thirds { get; set; }


        #region Cargado con formulario de nuevo aviso
        /// <summary>
        /// The contract key is optional, so a payload without it leaves 0; ImageNotification treats
        /// only the value 1 as urgent. Unlike the text columns, this column declares no
        /// DefaultValue.
        /// </summary>
        [DataMember(Name = "urgent_claim", IsRequired = false)]
        [DBField(FieldName = "urgentclaim", Type = ParamType.INTEGER)]
        public int UrgentClaim { get; set; }

        /// <summary>
        /// The insured fields come from "insured*" contract keys but are stored in columns without
        /// that prefix. Address, name, population, province and postal code are required in the
        /// contract; email is optional.
        /// </summary>
        [DataMember(Name = "insuredaddress", IsRequired = true)]
        [DBField(FieldName = "address", Type = ParamType.TEXT, DefaultValue = "")]
        public string Address { get; set; }

        [DataMember(Name = "insuredname", IsRequired = true)]
        [DBField(FieldName = "name", Type = ParamType.TEXT, DefaultValue = "")]
        public string Name { get; set; }

        [DataMember(Name = "insuredpopulation", IsRequired = true)]
        [DBField(FieldName = "population", Type = ParamType.TEXT, DefaultValue = "")]
        public string Population { get; set; }

        [DataMember(Name = "insuredprovince", IsRequired = true)]
        [DBField(FieldName = "province", Type = ParamType.TEXT, DefaultValue = "")]
        public string Province { get; set; }

        [DataMember(Name = "insuredpostalcode", IsRequired = true)]
        [DBField(FieldName = "postal_code", Type = ParamType.TEXT, DefaultValue = "")]
        public string PostalCode { get; set; }

        [DataMember(Name = "insuredmail", IsRequired = false)]
        [DBField(FieldName = "email", Type = ParamType.TEXT, DefaultValue = "")]
        public string Email { get; set; }

        [DataMember(Name = "description", IsRequired = true)]
        [DBField(FieldName = "description", Type = ParamType.TEXT, DefaultValue = "")]
        public string Description { get; set; }

        /// <summary>
        /// This is a stored column only: the contract value arrives through AgreedAppointmentInt.
        /// FormatDate and FormatDateAndMoreData choose their date pattern by it.
        /// </summary>
        [DBField(FieldName = "agreed_appointment", Type = ParamType.BOOLEAN, DefaultValue = false)]
        public bool AgreedAppointment { get; set; }

        /// <summary>
        /// The contract carries the flag as an integer. Any positive value sets true, and zero or a
        /// negative value sets false; reading gives back 1 or 0. Example: 2 is stored as true and
        /// serialized again as 1.
        /// </summary>
        [DataMember(Name = "agreedappointment", IsRequired = false)]
        public int AgreedAppointmentInt
        {
            get
            {
                return AgreedAppointment ? 1 : 0;
            }
            set
            {
                if (value > 0)
                {
                    AgreedAppointment = true;
                }
                else
                {
                    AgreedAppointment = false;
                }
            }
        }


        #region FromDateTime

        /// <summary>
        /// The start time is stored as DateTime ticks in a LONG column, and the default 0 reads
        /// back as DateTime.MinValue. The FromDateTime filter sits on this column, so date filters
        /// work on tick counts.
        /// </summary>
        [DBFilter(Name = FilterFromDateTime)]
        [DBField(FieldName = "from_datetime", Type = ParamType.LONG, DefaultValue = 0)]
        public long FromDateTimeTicks { get; set; }

        public DateTime FromDateTime
        {
            get
            {
                // The DateTime Kind is not kept in the ticks, so a value read back always has Kind
                // Unspecified.
                return new DateTime(FromDateTimeTicks);
            }
            set
            {
                FromDateTimeTicks = value.Ticks;
            }
        }
        #endregion
        #region ToDateTime

        /// <summary>
        /// The end time is also stored in ticks. The contract has no end field; FromDateAppointment
        /// fills it from the start time.
        /// </summary>
        [DBField(FieldName = "to_datetime", Type = ParamType.LONG, DefaultValue = 0)]
        public long ToDateTimeTicks { get; set; }
        public DateTime ToDateTime
        {
            get
            {
                return new DateTime(ToDateTimeTicks);
            }
            set
            {
                ToDateTimeTicks = value.Ticks;
            }
        }
        #endregion

        /// <summary>
        /// Raw contract strings, kept so the date and the hour can be combined once both have been
        /// set, in either order.
        /// </summary>
        private string fromHourAppointment;
        private string fromDateAppointment;

        [DataMember(Name = "hour", IsRequired = true)]
        public string FromHourAppointment
        {
            get
            {
                return fromHourAppointment;
            }
            set
            {
                fromHourAppointment = value;
                // A date deserialized before the hour is combined with it now.
                if (fromDateAppointment != null)
                {
                    // Reassigning through the property reruns the parse, so setting the hour again
                    // after the date recomputes both the start and end times.
                    FromDateAppointment = fromDateAppointment;
                }
            }
        }

        [DataMember(Name = "appointmentdate", IsRequired = true)]

        public string FromDateAppointment
        {
            get
            {
                // Returns the parsed start as a short date in the current culture, not the raw
                // string that was set. Before any parse this is the date of DateTime.MinValue.
                return FromDateTime.ToShortDateString();
            }
            set
            {
                // Parses the "appointmentdate" text in the fixed "dd/MM/yyyy HH:mm" format
                // combined with FromHourAppointment; before the hour is set, the date is kept and
                // parsed when the hour arrives. Example: "05/03/2024" with "09:30" gives 09:30,
                // and ToDateTime becomes 10:30.
                fromDateAppointment = value;
                if (fromHourAppointment == null)
                {
                    return;
                }
                // Extra text, such as seconds in the hour ("09:30:00"), makes ParseExact throw
                // FormatException. The exception leaves the previous ticks unchanged and
                // propagates out of the setter, although fromDateAppointment has already been
                // updated.
                FromDateTime = DateTime.ParseExact(value + " " + fromHourAppointment, "dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                ToDateTime = FromDateTime.AddHours(1);
            }
        }

        /// <summary>
        /// Formats the start time with one of two pattern strings from Parameters, chosen by
        /// AgreedAppointment.
        /// </summary>
        public string FormatDate
        {
            get
            {
                if (AgreedAppointment)
                {
                    return FromDateTime.ToString(Parameters.AppointmentDateText);
                }
                else
                {
                    return FromDateTime.ToString(Parameters.AppointmentDateTextNoAgreed);
                }

            }
        }


        [DataMember(Name = "descphase", IsRequired = false)]
        [DBField(FieldName = "phase", Type = ParamType.TEXT, DefaultValue = "")]
        public string PhaseDescription { get; set; }

        [DataMember(Name = "descguild", IsRequired = true)]
        [DBField(FieldName = "guild", Type = ParamType.TEXT, DefaultValue = "")]
        public string GuildDescription { get; set; }

        [DataMember(Name = "idguild", IsRequired = true)]
        [DBField(FieldName = "id_remote_guild", Type = ParamType.INTEGER, DefaultValue = -1)]
        public int IDRemoteGuild { get; set; }

        [DataMember(Name = "code", IsRequired = true)]
        [DBField(FieldName = "workorder_code", Type = ParamType.TEXT, DefaultValue = "")]
        public string WorkOrderCode { get; set; }

        [DataMember(Name = "claimnumber", IsRequired = true)]
        [DBField(FieldName = "claim_code", Type = ParamType.TEXT, DefaultValue = "")]
        public string ClaimCode { get; set; }

        [DataMember(Name = "assistancenumber", IsRequired = false)]
        [DBField(FieldName = "assistance_code", Type = ParamType.TEXT, DefaultValue = "")]
        public string AssistanceNumber { get; set; }

        [DataMember(Name = "claiminternalcode", IsRequired = false)]
        [DBField(FieldName = "claim_internal_code", Type = ParamType.TEXT, DefaultValue = "")]
        public string ClaimInternalCode { get; set; }

        [DataMember(Name = "descprovider", IsRequired = false)]
        [DBField(FieldName = "provider_name", Type = ParamType.TEXT, DefaultValue = "")]
        public string ProviderName { get; set; }

        [DataMember(Name = "policynumber", IsRequired = false)]
        [DBField(FieldName = "policy_number", Type = ParamType.TEXT, DefaultValue = "")]
        public string PolicyNumber { get; set; }


        /// <summary>
        /// The initializer gives white to instances created with new, and a contract value replaces
        /// it when present. This column declares no DefaultValue.
        /// </summary>
        [DataMember(Name = "colorapp", IsRequired = false)]
        [DBField(FieldName = "row_color", Type = ParamType.TEXT)]
        public string RowColor { get; set; } = "#FFFFFF";


        #region LocalStatus

        /// <summary>
        /// Stored as an integer and carries the status filter. It belongs to two indexes: "status"
        /// alone, and "uidprovider_status", which it shares with UIDProvider from the base class.
        /// FormatDateAndMoreData picks its status text from it.
        /// </summary>
        [DBFilter(Name = FilterStatus)]
        [DBField(FieldName = "status", DefaultValue = 0, Type = ParamType.INTEGER)]
        [DBIndex(Name = "uidprovider_status")]
        [DBIndex(Name = "status")]
        public EAppointmentState LocalStatus { get; set; }

        #endregion

        // Remote providers fields
        [DataMember(Name = "idcompany", IsRequired = false)]
        [DBField(FieldName = "id_company", Type = ParamType.INTEGER, DefaultValue = -1)]
        int IdCompany { get; set; }

        /// <summary>
        /// These provider ids have no access modifier, so they are private, yet
        /// DataContractSerializer still fills them through DataMember. A value of -1 marks an id as
        /// absent, and ProviderType, IDRemoteProvider and IDRemoteAssistance choose among the ids
        /// by that marker.
        /// </summary>
        [DataMember(Name = "idsubcompany", IsRequired = false)]
        [DBField(FieldName = "id_subcompany", Type = ParamType.INTEGER, DefaultValue = -1)]
        int IdSubCompany { get; set; }

        [DataMember(Name = "idrepairer", IsRequired = false)]
        [DBField(FieldName = "id_repairer", Type = ParamType.INTEGER, DefaultValue = -1)]
        int IdRepairer { get; set; }

        [DataMember(Name = "idadministrator", IsRequired = false)]
        [DBField(FieldName = "id_administrator", Type = ParamType.INTEGER, DefaultValue = -1)]
        int IdAdministrator { get; set; }

        [DataMember(Name = "insureddni", IsRequired = false)]
        [DBField(FieldName = "identity_document", Type = ParamType.TEXT, DefaultValue = "")]
        public string IdentityDocument { get; set; }

        /// <summary>
        /// The phone and fax fields are read from the contract but have no DBField, so these
        /// attributes do not store them in the table. They are internal, so other code in the
        /// assembly can read them.
        /// </summary>
        [DataMember(Name = "insuredtel1", IsRequired = false)]
        internal string Tel1Aux { get; set; }

        [DataMember(Name = "insuredtel2", IsRequired = false)]
        internal string Tel2Aux { get; set; }

        [DataMember(Name = "insuredtel3", IsRequired = false)]
        internal string Tel3Aux { get; set; }

        [DataMember(Name = "insuredtelfax", IsRequired = false)]
        internal string TelFaxAux { get; set; }


        /// <summary>
        /// Required in the contract but not stored. The Firm* columns below have no DataMember, so
        /// they are filled by other code rather than from this payload.
        /// </summary>
        [DataMember(Name = "idfirm", IsRequired = true)]
        internal int IDFirm { get; set; }

        [DBField(FieldName = "firm_name", Type = ParamType.TEXT)]
        public string FirmName { get; set; }

        [DBField(FieldName = "firm_address", Type = ParamType.TEXT)]
        public string FirmAddress { get; set; }

        [DBField(FieldName = "firm_population", Type = ParamType.TEXT)]
        public string FirmPopulation { get; set; }

        [DBField(FieldName = "firm_province", Type = ParamType.TEXT)]
        public string FirmProvince { get; set; }

        [DBField(FieldName = "firm_postalcode", Type = ParamType.TEXT)]
        public string FirmPostalCode { get; set; }

        [DBField(FieldName = "firm_phone1", Type = ParamType.TEXT)]
        public string FirmPhone1 { get; set; }

        [DBField(FieldName = "firm_phone2", Type = ParamType.TEXT)]
        public string FirmPhone2 { get; set; }

        [DBField(FieldName = "firm_phone3", Type = ParamType.TEXT)]
        public string FirmPhone3 { get; set; }

        [DBField(FieldName = "firm_fax", Type = ParamType.TEXT)]
        public string FirmFax { get; set; }

        [DBField(FieldName = "firm_identitycard", Type = ParamType.TEXT)]
        public string FirmIdentityCard { get; set; }

        /// <summary>
        /// A stored flag with its own filter, so rows can be selected by it. It is not part of the
        /// contract.
        /// </summary>
        [DBFilter(Name = FilterRequireUpdate)]
        [DBField(FieldName = "require_update", Type = ParamType.BOOLEAN)]
        public bool RequireUpdate { get; set; }
        #endregion

        /// <summary>
        /// Checks the ids in a fixed priority: subcompany, then company, then repairer. Anything
        /// else counts as FarmAdministrator, even when IdAdministrator is also -1. Any value above
        /// -1 counts as present, including 0. Example: IdSubCompany -1 and IdCompany 7 give
        /// Company.
        /// </summary>
        public EProviderType ProviderType
        {
            get
            {
                if (IdSubCompany > -1)
                {
                    return EProviderType.SubCompany;
                }
                else if (IdCompany > -1)
                {
                    return EProviderType.Company;
                }
                else if (IdRepairer > -1)
                {
                    return EProviderType.Repairer;
                }
                else
                {
                    return EProviderType.FarmAdministrator;
                }
            }
        }
        /// <summary>
        /// Follows the same priority as ProviderType and returns the id that decided the type. When
        /// all four ids are -1 it returns -1 through IdAdministrator. Example: IdSubCompany 3 and
        /// IdCompany 7 give 3.
        /// </summary>
        public int IDRemoteProvider
        {
            get
            {
                if (IdSubCompany > -1)
                {
                    return IdSubCompany;
                }
            else if (IdCompany > -1)
                {
                    return IdCompany;
                }
                else if (IdRepairer > -1)
                {
                    return IdRepairer;
                }
                else
                {
                    return IdAdministrator;
                }
            }
        }
        /// <summary>
        /// Only a subcompany provider has an assistance id, and it is the parent IdCompany.
        /// Example: IdSubCompany 3 and IdCompany 7 give 7. IdSubCompany -1 gives -1 whatever
        /// IdCompany holds.
        /// </summary>
        public int IDRemoteAssistance
        {
            get
            {
                if (IdSubCompany > -1)
                {
                    return IdCompany;
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Joins address, postal code, population and province, in that order, with ", " after
        /// passing each through Strings.toFirstUpperCase. A "[ * ] " marker comes first when
        /// PendingSendingClousure is true.
        /// </summary>
        public string AddressComplete
        {
            get
            {
                return (PendingSendingClousure ? "[ * ] " : "") + Strings.toFirstUpperCase(this.Address) + ", " + Strings.toFirstUpperCase(this.PostalCode) + ", " + Strings.toFirstUpperCase(this.Population) + ", " + Strings.toFirstUpperCase(this.Province);
            }
        }

        /// <summary>
        /// Builds a status line in two parts: an optional internal-code prefix, then text chosen by
        /// LocalStatus. Only InProgress shows the start date, labelled as agreed or not.
        /// </summary>
        public string FormatDateAndMoreData
        {
            get
            {
                var inteCode = "";

                try
                {
                    if (ShowInternalCode && !string.IsNullOrEmpty(this.ClaimInternalCode))
                    {
                        inteCode += "Aviso: " + this.ClaimInternalCode + "   ";
                    }

                    // Any EAppointmentState without a case adds nothing, so the result can be just
                    // the internal-code prefix or an empty string.
                    switch (this.LocalStatus)
                    {
                        case EAppointmentState.InProgress:
                            inteCode += "Fecha: " + (this.AgreedAppointment
                                ? this.FromDateTime.ToString(Parameters.AppointmentDateText) + " (Citado)"
                                : this.FromDateTime.ToString(Parameters.AppointmentDateTextNoAgreed) + " (Sin citar)");
                            break;

                        case EAppointmentState.PendingCompletion:
                            inteCode += "Estado: Pendiente de envío";
                            break;

                        case EAppointmentState.Unassigned:
                            inteCode += "Estado: Desasignado";
                            break;

                        case EAppointmentState.Finished:
                            inteCode += "Estado: Finalizado";
                            // A null Detail skips the closing date. An empty list makes Last
                            // throw, and the catch below turns that into the plain start date.
                            if (this.Detail != null)
                            {
                                var lastDetail = this.Detail.Last();
                                if (lastDetail.Type == EAppointmentDetailType.CloseAppointment)
                                {
                                    // TemporaryMark is read as DateTime ticks, and the closing
                                    // date and time use the current culture's short formats.
                                    var date = new DateTime(lastDetail.TemporaryMark);
                                    inteCode += "   Cierre: " + date.ToShortDateString() + " " + date.ToShortTimeString();
                                }
                            }
                            break;
                    }

                    return inteCode;
                }
                catch
                {
                    // Any exception discards everything built so far, including the internal code
                    // and status text, and returns only the start date formatted as FormatDate
                    // does.
                    var formatDate = "";
                    formatDate = this.AgreedAppointment ? this.FromDateTime.ToString(Parameters.AppointmentDateText) : this.FromDateTime.ToString(Parameters.AppointmentDateTextNoAgreed);
                    return formatDate;
                }
            }
        }

        public string AddressShort
        {
            get
            {
                return Strings.toFirstUpperCase(this.Address) + ", " + Strings.toFirstUpperCase(this.PostalCode);
            }
        }

        /// <summary>
        /// Joins phone numbers with ", " and puts no separator after the last one. Example: numbers
        /// "600" and "911" give "600, 911". A null or empty list gives "".
        /// </summary>
        public string FormatPhones
        {
            get
            {
                string strRetorno = "";
                if (this.Phones != null)
                {
                    for (int i = 0; i < this.Phones.Count; i++)
                    {
                        strRetorno += this.Phones[i].Number;
                        if (i < this.Phones.Count - 1)
                        {
                            strRetorno += ", ";
                        }
                    }
                }
                return strRetorno;
            }
        }

        /// <summary>
        /// Assigning Detail replaces the list object held in _detail; it does not copy the items of
        /// the new list into the old one.
        /// </summary>
        public List<DTOAppointmentDetail> Detail
        {
            get { return _detail; }
            set { _detail = value; }
        }

        public bool isLocal { get; set; }

        #endregion ##### PROPERTIES #####

        #region ##### PROPERTIES ASYNCHRONOUS #####

        /// <summary>
        /// Each Async property starts a new task on every read through Task.Factory.StartNew and
        /// reads the synchronous property inside it. The value is therefore the one present when
        /// the task runs, and an exception thrown by a getter surfaces when the task is awaited.
        /// </summary>
        public Task<List<DTOAppointmentDetail>> DetailAsync { get { return Task.Factory.StartNew(() => Detail); } }
        public Task<int> IDRemoteAsync { get { return Task.Factory.StartNew(() => IDRemote); } }
        public Task<string> AddressAsync { get { return Task.Factory.StartNew(() => Address); } }
        public Task<int> UrgentClaimAsync { get { return Task.Factory.StartNew(() => UrgentClaim); } }
        public Task<string> NameAsync { get { return Task.Factory.StartNew(() => Name); } }
        public Task<string> PopulationAsync { get { return Task.Factory.StartNew(() => Population); } }
        public Task<string> ProvinceAsync { get { return Task.Factory.StartNew(() => Province); } }
        public Task<string> PostalCodeAsync { get { return Task.Factory.StartNew(() => PostalCode); } }
        public Task<string> EmailAsync { get { return Task.Factory.StartNew(() => Email); } }
        public Task<string> DescriptionAsync { get { return Task.Factory.StartNew(() => Description); } }
        public Task<bool> AgreedAppointmentAsync { get { return Task.Factory.StartNew(() => AgreedAppointment); } }
        public Task<DateTime> FromDateTimeAsync { get { return Task.Factory.StartNew(() => FromDateTime); } }
        public Task<DateTime> ToDateTimeAsync { get { return Task.Factory.StartNew(() => ToDateTime); } }
        public Task<string> GuildDescriptionAsync { get { return Task.Factory.StartNew(() => GuildDescription); } }
        public Task<string> WorkOrderCodeAsync { get { return Task.Factory.StartNew(() => WorkOrderCode); } }
        public Task<string> ClaimCodeAsync { get { return Task.Factory.StartNew(() => ClaimCode); } }
        public Task<string> AssistanceNumberAsync { get { return Task.Factory.StartNew(() => AssistanceNumber); } }
        public Task<string> ClaimInternalCodeAsync { get { return Task.Factory.StartNew(() => ClaimInternalCode); } }
        public Task<string> ProviderNameAsync { get { return Task.Factory.StartNew(() => ProviderName); } }
        public Task<string> PolicyNumberAsync { get { return Task.Factory.StartNew(() => PolicyNumber); } }
        public Task<string> UIDProviderAsync { get { return Task.Factory.StartNew(() => UIDProvider); } }
        public Task<EAppointmentState> LocalStatusAsync { get { return Task.Factory.StartNew(() => LocalStatus); } }
        public Task<string> IdentityDocumentAsync { get { return Task.Factory.StartNew(() => IdentityDocument); } }
        public Task<List<DTOPhone>> PhonesAsync { get { return Task.Factory.StartNew(() => Phones); } }

        public Task<EProviderType> ProviderTypeAsync{get { return Task.Factory.StartNew(() => ProviderType); }}
        public Task<int> IDRemoteProviderAsync { get { return Task.Factory.StartNew(() => IDRemoteProvider); } }
        public Task<string> AddressCompleteAsync { get { return Task.Factory.StartNew(() => AddressComplete); } }
        public Task<string> AddressShortAsync { get { return Task.Factory.StartNew(() => AddressShort); } }
        public Task<string> FormatDateAsync { get { return Task.Factory.StartNew(() => FormatDate); } }
        public Task<string> FormatPhonesAsync { get { return Task.Factory.StartNew(() => FormatPhones); } }
        public Task<int> NotificationsCountAsync { get { return Task.Factory.StartNew(() => NotificationsCount); } }
        public Task<bool> HasNotificationsAsync { get { return Task.Factory.StartNew(() => HasNotifications); } }
        public Task<bool> isLocalAsync { get { return Task.Factory.StartNew(() => isLocal); } }

        public Task<string> PhaseDescriptionAsync { get { return Task.Factory.StartNew(() => PhaseDescription); } }

        #endregion ##### PROPERTIES ASYNCHRONOUS #####

        /// <summary>
        /// Mapped to neither the contract nor a column. When true, AddressComplete begins with a
        /// marker.
        /// </summary>
        public bool PendingSendingClousure { get; set; }
    }

    /// <summary>
    /// Declares only agreed_appointment, plus the inherited key columns, over the same appointments
    /// table. Its AgreedAppointment has no DataMember, and the class, having no modifier, is
    /// internal.
    /// </summary>
    [DataContract]
    [DBTable(Name = "appointments")]
    class DTOAppointmentAgreed : DTOAppointmentBase
    {
        [DBField(FieldName = "agreed_appointment", Type = ParamType.BOOLEAN)]
        public bool AgreedAppointment { get; set; }
    }


    /// <summary>
    /// Key columns inherited by every mapping of the appointments table. IDRemote and UIDProvider
    /// share the index name "idremote_uidprovider", and UIDProvider also joins LocalStatus in
    /// "uidprovider_status".
    /// </summary>
    [DataContract]
    [DBTable(Name = "appointments")]
    public class DTOAppointmentBase
    {
        #region ##### ATTRIBUTES #####

        internal const string TAG = "DTOAppointmentBase";
        internal const string FilterUIDProvider = "DTOAppointmentBaseUIDProvider";
        internal const string FilterIDRemote = "DTOAppointmentBaseIDRemote";
        internal const string FilterID = "DTOAppointmentBaseID";

        #endregion ##### ATTRIBUTES #####

        /// <summary>
        /// Local autoincrement primary key, never part of the contract. It is internal and has its
        /// own filter for lookups by row id.
        /// </summary>
        [DBFilter(Name = FilterID)]
        [DBField(FieldName = "id", IsAutoincrement = true, IsPrimaryKey = true, Type = ParamType.INTEGER)]
        internal int ID { get; set; }

        /// <summary>
        /// Remote id, read from the "idmasterdetail" contract key. It shares an index with
        /// UIDProvider, so filters on both columns can use that index.
        /// </summary>
        [DataMember(Name = "idmasterdetail", IsRequired = true)]
        [DBField(FieldName = "idremote", Type = ParamType.INTEGER)]
        [DBIndex(Name = "idremote_uidprovider")]
        [DBFilter(Name = FilterIDRemote)]
        public int IDRemote { get; set; }

        /// <summary>
        /// Required in the contract. Its column default is int.MinValue, unlike the -1 default used
        /// for the provider and guild ids.
        /// </summary>
        [DataMember(Name = "idclaim", IsRequired = true)]
        [DBField(FieldName = "idclaimremote", DefaultValue = int.MinValue, Type = ParamType.INTEGER)]
        public int IDClaim { get; set; }

        [DBFilter(Name = FilterUIDProvider)]
        //Because firsttime if we delete the database it must not be null
        [DBField(FieldName = "uid_provider", Type = ParamType.TEXT, DefaultValue = "")]
        [DBIndex(Name = "idremote_uidprovider")]
        [DBIndex(Name = "uidprovider_status")]
        public string UIDProvider { get; set; }


        /// <summary>
        /// Read from the contract only. It has no DBField, so unlike LocalStatus it is not stored
        /// with the row.
        /// </summary>
        [DataMember(Name = "pgamobilestatus", IsRequired = false)]
        public int BELLATIXMobileStatus { get; set; }

    }


}
