/*
 * Holds one Beton weighing as a flat record, joining its scale entry, Beton details, Empty
 * weighing, vehicle, user, customer, report and SMS values in a single object. It has no logic, so
 * every value, and any agreement between related fields, comes from whoever fills it.
 */
using System;

namespace TozinProject.DTOs.Responses.Weighing.Beton;

/// <summary>
/// As a record, two instances with equal property values compare equal. Every setter is public, so
/// changing a property after the instance is used as a dictionary key alters its hash.
/// </summary>
public record BetonDTO {
    public int TozinId { get; set; }
    public string Comment { get; set; }
    public Guid? ReportId { get; set; }
    public int? ReportRow { get; set; }
    public bool Inspection { get; set; }
    public int NetWeight { get; set; }
    
    public int BetonId { get; set; }
    /// <summary>
    /// When unset, this non-nullable DateTime holds DateTime.MinValue, while BetonUpdatedAt stays
    /// null.
    /// </summary>
    public DateTime BetonCreatedAt { get; set; }
    public DateTime? BetonUpdatedAt { get; set; }
    public string? BetonUpdatedAtFa { get; set; }
    /// <summary>
    /// Date and time also travel as strings, and nothing here keeps them in step with
    /// BetonCreatedAt.
    /// </summary>
    public string BetonDate { get; set; }
    public string BetonTime { get; set; }
    public int CustomerId { get; set; }
    public int Slamp { get; set; }
    public decimal WeightMakhsoos { get; set; }
    public int Ayar { get; set; }
    public int Ciment { get; set; }
    public int Shen { get; set; }
    public int Maseh { get; set; }
    public int Water { get; set; }
    public int Afzoodani { get; set; }
    public string? CimentFactory { get; set; }
    public string? ShenFactory { get; set; }
    public string? MasehFactory { get; set; }
    public int BetonRow { get; set; }
    public decimal Weight { get; set; }
    public string Driver { get; set; }
    public string? Pomp { get; set; }
    public string? TakhliehAddress { get; set; }
    public string? BetonType { get; set; }
    public string? SefareshType { get; set; }
    public string? SharayetMohiti { get; set; }
    public string? RadehMoghavemati { get; set; }
    public string? MahalBetonRizi { get; set; }
    public string? CimentType { get; set; }
    public string? Temperature { get; set; }
    /// <summary>
    /// These nullable numbers let a missing value be told apart from zero.
    /// </summary>
    public int? CountRotation { get; set; }
    public int? Delay { get; set; }
    public decimal? Penalty { get; set; }
    public decimal? DriverTip { get; set; }
    public decimal? Transport { get; set; }
    public decimal? BetonFee { get; set; }
    public decimal Metraj { get; set; }
    /// <summary>
    /// SendSms is not tied to SmsPhoneNumber or SmsMessage within this type.
    /// </summary>
    public bool SendSms { get; set; }
    public int UserId { get; set; }
    public int EmptyRow { get; set; }
    public string? EmptyCreatedAt { get; set; }
    public string? EmptyDate { get; set; }
    public string? EmptyTime { get; set; }
    public decimal EmptyWeight { get; set; }
    public string? EmptyDriver { get; set; }
    public decimal EmptyPrice { get; set; }
    public decimal EmptyOft { get; set; }
    public decimal EmptyOftPercent { get; set; }
    public string MachinNumber { get; set; }
    public string MachineTypeName { get; set; }
    public string UserNameFam { get; set; }
    public string CustomerName { get; set; }
    public string? CustomerCode { get; set; }
    /// <summary>
    /// The balance and its status string are separate values, and neither is computed from the
    /// other here.
    /// </summary>
    public decimal CustomerRemain { get; set; }
    public string CustomerRemainStatus { get; set; }
    public string? CustomerNationalCode { get; set; }
    public string? CustomerMobile { get; set; }
    public string? CustomerExtraCode { get; set; }
    
    public string? ReportName { get; set; }
    public string? SmsPhoneNumber { get; set; }
    public string? SmsMessage { get; set; }
}
