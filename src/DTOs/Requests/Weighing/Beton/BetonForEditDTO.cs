/*
 * Carries the edited fields of a beton weighing record. Data annotation checks cover only the
 * identifier and the date. The other fields are plain numbers and text with no validation, and the
 * nullable ones are values the client may leave out.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TozinProject.DTOs.Requests.Weighing.Beton
{
    public record BetonForEditDTO
    {
        /// <summary>
        /// Required alone cannot reject a non-nullable int, since it always holds a value. The
        /// Range attribute is what refuses zero or negative ids; for example, TozinId 0 fails with
        /// the second message.
        /// </summary>
        [Required(ErrorMessage = "TozinId is Required")]
        [Range(1, int.MaxValue, ErrorMessage = "TozinId is required And greater than zero")]
        public int TozinId { get; set; }

        [Required(ErrorMessage = "BetonDateTime is Required")]
        public System.DateTime BetonDateTime { get; set; }
        public decimal EmptyWeight { get; set; }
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
        public string Driver { get; set; }
        public string Pomp { get; set; }
        public string TakhliehAddress { get; set; }
        public string BetonType { get; set; }
        public string SefareshType { get; set; }
        public string SharayetMohiti { get; set; }
        public string RadehMoghavemati { get; set; }
        public string MahalBetonRizi { get; set; }
        public string CimentType { get; set; }
        public string Temperature { get; set; }
        /// <summary>
        /// These nullable fields stay null when omitted, so they can be told apart from an explicit
        /// zero.
        /// </summary>
        public int? CountRotation { get; set; }
        public int? Delay { get; set; }
        public decimal? Penalty { get; set; }
        public decimal? DriverTip { get; set; }
        public decimal? BetonFee { get; set; }
        public string? Comment { get; set; }
        public bool SendSms { get; set; }

        /// <summary>
        /// UserId and ReportId carry no validation attributes, and ReportId is nullable, so it may
        /// be absent.
        /// </summary>
        public int UserId { get; set; }
        public Guid? ReportId { get; set; }
    }
}
