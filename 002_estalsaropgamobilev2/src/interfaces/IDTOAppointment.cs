/*
 * Defines the data contract for an appointment: customer and address data, claim and work-order
 * codes, provider, status, detail entries, phones, notifications and firm data. Most values come
 * in pairs, a synchronous property and a get-only Task-returning twin with the Async suffix, so
 * callers can read either way. A few, such as IDRemoteGuild, NotificationType and the Firm
 * members, have no async twin. Writes go only through synchronous setters, and several members,
 * including the lists, formatted text and firm data, have no setter at all.
 */
using es.talsaro.pgamobile.v2.core.dto;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace es.talsaro.pgamobile.v2.interfaces
{
    public interface IDTOAppointment
    {
        int IDRemote { get; set; }

        int IDClaim { get; set; }

        /// <summary>
        /// Exposes no setter; a new value can only be assigned through IDRemote.
        /// </summary>
        Task<int> IDRemoteAsync { get; }

        string Address { get; set; }

        Task<string> AddressAsync { get; }

        string Name { get; set; }

        Task<string> NameAsync { get; }

        string Population { get; set; }

        Task<string> PopulationAsync { get; }

        string Province { get; set; }

        Task<string> ProvinceAsync { get; }

        string PostalCode { get; set; }

        Task<string> PostalCodeAsync { get; }

        string Email { get; set; }

        Task<string> EmailAsync { get; }

        string Description { get; set; }

        Task<string> DescriptionAsync { get; }

        bool AgreedAppointment { get; set; }

        Task<bool> AgreedAppointmentAsync { get; }

        /// <summary>
        /// UrgentClaim is an int, not a bool, so it can carry more than two values.
        /// </summary>
        int UrgentClaim { get; set; }

        Task<int> UrgentClaimAsync { get; }

        /// <summary>
        /// Nothing in this contract requires FromDateTime to be earlier than ToDateTime.
        /// </summary>
        DateTime FromDateTime { get; set; }

        Task<DateTime> FromDateTimeAsync { get; }

        DateTime ToDateTime { get; set; }

        Task<DateTime> ToDateTimeAsync { get; }

        /// <summary>
        /// Unlike most members, IDRemoteGuild has no async twin.
        /// </summary>
        int IDRemoteGuild { get; set; }

        string GuildDescription { get; set; }

        Task<string> GuildDescriptionAsync { get; }

        string PhaseDescription { get; set; }

        Task<string> PhaseDescriptionAsync { get; }

        string WorkOrderCode { get; set; }

        Task<string> WorkOrderCodeAsync { get; }

        string ClaimCode { get; set; }

        Task<string> ClaimCodeAsync { get; }

        string AssistanceNumber { get; set; }

        Task<string> AssistanceNumberAsync { get; }

        string ClaimInternalCode { get; set; }

        Task<string> ClaimInternalCodeAsync { get; }

        string ProviderName { get; set; }

        Task<string> ProviderNameAsync { get; }

        string PolicyNumber { get; set; }

        Task<string> PolicyNumberAsync { get; }

        string UIDProvider { get; set; }

        Task<string> UIDProviderAsync { get; }

        /// <summary>
        /// EAppointmentState has InProgress at 0, so an unassigned status reads as in progress.
        /// </summary>
        EAppointmentState LocalStatus { get; set; }

        Task<EAppointmentState> LocalStatusAsync { get; }

        string IdentityDocument { get; set; }

        Task<string> IdentityDocumentAsync { get; }

        /// <summary>
        /// Get-only, so the list reference cannot be replaced through this contract.
        /// </summary>
        List<DTOAppointmentDetail> Detail { get; }

        Task<List<DTOAppointmentDetail>> DetailAsync { get; }

        List<DTOPhone> Phones { get; }

        Task<List<DTOPhone>> PhonesAsync { get; }

        /// <summary>
        /// No setter here; EProviderType's zero value is Particular.
        /// </summary>
        EProviderType ProviderType { get; }

        Task<EProviderType> ProviderTypeAsync { get; }

        /// <summary>
        /// Both IDs are read-only, and only IDRemoteProvider has an async twin, declared below.
        /// </summary>
        int IDRemoteProvider { get; }
        int IDRemoteAssistance { get; }

        Task<int> IDRemoteProviderAsync { get; }

        /// <summary>
        /// The address and format members from here to FormatPhonesAsync have no setters, so
        /// callers can only read them.
        /// </summary>
        string AddressComplete { get; }

        Task<string> AddressCompleteAsync { get; }

        string AddressShort { get; }

        Task<string> AddressShortAsync { get; }

        string FormatDate { get; }

        Task<string> FormatDateAsync { get; }

        string FormatPhones { get; }

        Task<string> FormatPhonesAsync { get; }

        /// <summary>
        /// NotificationsCount is settable, while HasNotifications below is read-only.
        /// </summary>
        int NotificationsCount { get; set; }

        Task<int> NotificationsCountAsync { get; }

        /// <summary>
        /// A separate counter with no async twin.
        /// </summary>
        int NotificationsCountTypeMessage { get; set; }

        bool HasNotifications { get; }

        Task<bool> HasNotificationsAsync { get; }

        string ImageNotification { get; }

        /// <summary>
        /// Settable; ENotificationType.None is -1, while a zero value means NewAppointment.
        /// </summary>
        ENotificationType NotificationType { get; set; }

        /// <summary>
        /// isLocal and isLocalAsync start with a lowercase letter, and implementers must match that
        /// casing exactly.
        /// </summary>
        bool isLocal { get; set; }

        Task<bool> isLocalAsync { get; }

        /// <summary>
        /// The Firm members are read-only strings with no async twins.
        /// </summary>
        string FirmName { get; }

        string FirmAddress { get; }

        string FirmPopulation { get; }

        string FirmProvince { get; }
        string FirmPostalCode { get; }
        string FirmPhone1 { get; }

        string FirmPhone2 { get; }

        string FirmPhone3 { get; }

        string FirmFax { get; }

        string FirmIdentityCard { get; }
    }
}
