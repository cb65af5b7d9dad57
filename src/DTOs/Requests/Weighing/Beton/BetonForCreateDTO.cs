/*
 * Holds the input for creating one Beton weighing entry as a plain data container with no logic.
 * Every property has a public setter, so callers fill it field by field, and nothing here checks
 * ranges or required values.
 */
using System;

namespace TozinProject.DTOs.Requests.Weighing.Beton
{
    /// <summary>
    /// As a record, two instances compare equal when all their property values match, even though
    /// the properties stay mutable.
    /// </summary>
    public record BetonForCreateDTO
    {
        public DateTime BetonDateTime { get; set; }
        public decimal EmptyWeight { get; set; }
        /// <summary>
        /// Non-nullable strings here have no initializer, so they stay null unless a caller sets
        /// them.
        /// </summary>
        public string MachineNumber { get; set; }
        public int MachinetypeId { get; set; }
        public int CustomerId { get; set; }
        public int Slamp { get; set; }
        public decimal WeightMakhsoos { get; set; }
        public int Ayar { get; set; }
        public int Ciment { get; set; }
        public int Shen { get; set; }
        public int Maseh { get; set; }
        public int Water { get; set; }
        public int Afzoodani { get; set; }
        public string CimentFactory { get; set; }
        public string ShenFactory { get; set; }
        public string MasehFactory { get; set; }
        public int BetonRow { get; set; }
        public decimal Weight { get; set; }
        /// <summary>
        /// The nullable strings from here on are optional and may be left null.
        /// </summary>
        public string? Driver { get; set; }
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
        /// These nullable numbers keep "not given" (null) apart from an explicit zero.
        /// </summary>
        public int? CountRotation { get; set; }
        public int? Delay { get; set; }
        public decimal? Penalty { get; set; }
        public decimal? DriverTip { get; set; }
        public decimal? BetonFee { get; set; }
        public string? Comment { get; set; }
        /// <summary>
        /// Defaults to false when the caller omits it.
        /// </summary>
        public bool SendSms { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// Null means no report identifier was supplied.
        /// </summary>
        public Guid? ReportId { get; set; }
    }
}
