/*
 * Flattens weighing records (Tozin) and their linked rows into the response DTOs the API returns,
 * and also maps customers and users. AutoMapper runs every mapping. Each Tozin map reads nested
 * navigation properties: Beton or FullSpecial, Empty, Machin, User, Report and Sms. It also splits
 * each CreatedAt into a Persian calendar date string and a 24-hour clock string. Net weight and
 * money fields are worked out from the full weight minus the empty weight minus Oft. They fall
 * back to zero when EmptyId is null, so a record with no empty weighing still maps.
 */
using System;
using AutoMapper;
using TozinProject.DTOs.Responses.Customer;
using TozinProject.DTOs.Responses.User;
using TozinProject.DTOs.Responses.Weighing.Beton;
using TozinProject.DTOs.Responses.Weighing.FullSpecial;
using TozinProject.Extensions;
using TozinProject.Models;

namespace TozinProject.Helpers.MappingProfile
{
    /// <summary>
    /// AutoMapper uses this Profile once it is added to the mapper configuration. Its constructor
    /// declares every map, and each CreateMap is independent of the others, so their order does not
    /// matter. Destination members not named in a ForMember are filled by AutoMapper's same-name
    /// convention.
    /// </summary>
    public class MappingProfile : Profile
    {
        /// <summary>
        /// In the Beton map, BetonUpdatedAtFa puts the clock time before the Persian date, and it
        /// is null when the Beton row has never been updated. NetWeight checks the EmptyId key, not
        /// the Empty navigation, so a set EmptyId with Empty not loaded still reads Empty. For
        /// example, Beton weight 30000, empty weight 12000 and Oft 200 give 30000 − 12000 − 200 =
        /// 17800.
        /// </summary>
        public MappingProfile()
        {
            // Mapping to BetonDTO
            CreateMap<Tozin, BetonDTO>()
                .ForMember(dest => dest.TozinId, opt => opt.MapFrom(src => src.Id))
                .ForMember(dest => dest.BetonId, opt => opt.MapFrom(src => src.Beton.Id))
                .ForMember(dest => dest.BetonCreatedAt, opt => opt.MapFrom(src => src.Beton.CreatedAt))
                .ForMember(dest => dest.BetonUpdatedAt, opt => opt.MapFrom(src => src.Beton.UpdatedAt))
                .ForMember(dest => dest.BetonUpdatedAtFa, opt => opt.MapFrom(src => src.Beton.UpdatedAt.HasValue ? src.Beton.UpdatedAt.Value.ToString("HH:mm:ss") + " " + PersianDate.Parse(src.Beton.UpdatedAt.Value).ToString("yyyy-MM-dd") : null))
                .ForMember(dest => dest.BetonDate, opt => opt.MapFrom(src => PersianDate.Parse(src.Beton.CreatedAt).ToString("yyyy-MM-dd")))
                .ForMember(dest => dest.BetonTime, opt => opt.MapFrom(src => src.Beton.CreatedAt.ToString("HH:mm:ss")))
                .ForMember(dest => dest.Weight, opt => opt.MapFrom(src => src.Beton.Weight))
                .ForMember(dest => dest.Slamp, opt => opt.MapFrom(src => src.Beton.Slamp))
                .ForMember(dest => dest.WeightMakhsoos, opt => opt.MapFrom(src => src.Beton.WeightMakhsoos))
                .ForMember(dest => dest.Ayar, opt => opt.MapFrom(src => src.Beton.Ayar))
                .ForMember(dest => dest.Ciment, opt => opt.MapFrom(src => src.Beton.Ciment))
                .ForMember(dest => dest.Shen, opt => opt.MapFrom(src => src.Beton.Shen))
                .ForMember(dest => dest.Maseh, opt => opt.MapFrom(src => src.Beton.Maseh))
                .ForMember(dest => dest.Water, opt => opt.MapFrom(src => src.Beton.Water))
                .ForMember(dest => dest.Afzoodani, opt => opt.MapFrom(src => src.Beton.Afzoodani))
                .ForMember(dest => dest.CimentFactory, opt => opt.MapFrom(src => src.Beton.CimentFactory))
                .ForMember(dest => dest.ShenFactory, opt => opt.MapFrom(src => src.Beton.ShenFactory))
                .ForMember(dest => dest.MasehFactory, opt => opt.MapFrom(src => src.Beton.MasehFactory))
                .ForMember(dest => dest.BetonRow, opt => opt.MapFrom(src => src.Beton.BetonRow))
                .ForMember(dest => dest.BetonType, opt => opt.MapFrom(src => src.Beton.BetonType))
                .ForMember(dest => dest.SefareshType, opt => opt.MapFrom(src => src.Beton.SefareshType))
                .ForMember(dest => dest.SharayetMohiti, opt => opt.MapFrom(src => src.Beton.SharayetMohiti))
                .ForMember(dest => dest.RadehMoghavemati, opt => opt.MapFrom(src => src.Beton.RadehMoghavemati))
                .ForMember(dest => dest.MahalBetonRizi, opt => opt.MapFrom(src => src.Beton.MahalBetonRizi))
                .ForMember(dest => dest.CimentType, opt => opt.MapFrom(src => src.Beton.CimentType))
                .ForMember(dest => dest.Driver, opt => opt.MapFrom(src => src.Beton.Driver))
                .ForMember(dest => dest.Pomp, opt => opt.MapFrom(src => src.Beton.Pomp))
                .ForMember(dest => dest.TakhliehAddress, opt => opt.MapFrom(src => src.Beton.TakhliehAddress))
                .ForMember(dest => dest.Temperature, opt => opt.MapFrom(src => src.Beton.Temperature))
                .ForMember(dest => dest.CountRotation, opt => opt.MapFrom(src => src.Beton.CountRotation))
                .ForMember(dest => dest.Delay, opt => opt.MapFrom(src => src.Beton.Delay))
                .ForMember(dest => dest.Penalty, opt => opt.MapFrom(src => src.Beton.Penalty))
                .ForMember(dest => dest.DriverTip, opt => opt.MapFrom(src => src.Beton.DriverTip))
                .ForMember(dest => dest.Transport, opt => opt.MapFrom(src => src.Beton.Transport))
                .ForMember(dest => dest.BetonFee, opt => opt.MapFrom(src => src.Beton.BetonFee))
                .ForMember(dest => dest.Metraj, opt => opt.MapFrom(src => src.Beton.Metraj))
                .ForMember(dest => dest.CustomerId, opt => opt.MapFrom(src => src.Beton.Customer.Id))
                .ForMember(dest => dest.CustomerName, opt => opt.MapFrom(src => src.Beton.Customer.Name))
                .ForMember(dest => dest.CustomerCode, opt => opt.MapFrom(src => src.Beton.Customer.CustomerCode))
                .ForMember(dest => dest.CustomerExtraCode, opt => opt.MapFrom(src => src.Beton.Customer.ExtraCode))
                .ForMember(dest => dest.CustomerRemain, opt => opt.MapFrom(src => src.Beton.Customer.Remain))
                .ForMember(dest => dest.CustomerRemainStatus, opt => opt.MapFrom(src => src.Beton.Customer.RemainStatus))
                .ForMember(dest => dest.CustomerNationalCode, opt => opt.MapFrom(src => src.Beton.Customer.NationalCode))
                .ForMember(dest => dest.CustomerMobile, opt => opt.MapFrom(src => src.Beton.Customer.Mobile))
                .ForMember(dest => dest.EmptyRow, opt => opt.MapFrom(src => src.Empty.EmptyRow))
                .ForMember(dest => dest.EmptyCreatedAt, opt => opt.MapFrom(src => src.Empty.CreatedAt))
                .ForMember(dest => dest.EmptyDate, opt => opt.MapFrom(src => PersianDate.Parse(src.Empty.CreatedAt).ToString("yyyy-MM-dd")))
                .ForMember(dest => dest.EmptyTime, opt => opt.MapFrom(src => src.Empty.CreatedAt.ToString("HH:mm:ss")))
                .ForMember(dest => dest.EmptyWeight, opt => opt.MapFrom(src => src.Empty.Weight))
                .ForMember(dest => dest.EmptyOft, opt => opt.MapFrom(src => src.Empty.Oft))
                .ForMember(dest => dest.NetWeight, opt => opt.MapFrom(src => src.EmptyId == null ? 0 : src.Beton.Weight - src.Empty.Weight - src.Empty.Oft))
                .ForMember(dest => dest.MachinNumber, opt => opt.MapFrom(src => src.Machin.Number))
                .ForMember(dest => dest.MachineTypeName, opt => opt.MapFrom(src => src.Machin.MachineType.Name))
                .ForMember(dest => dest.UserNameFam, opt => opt.MapFrom(src => src.User.Name))
                .ForMember(dest => dest.ReportName, opt => opt.MapFrom(src => src.Report.Name))
                .ForMember(dest => dest.ReportRow, opt => opt.MapFrom(src => src.ReportRow))
                .ForMember(dest => dest.Inspection, opt => opt.MapFrom(src => src.Report.Inspection))
                .ForMember(dest => dest.SmsPhoneNumber, opt => opt.MapFrom(src => src.Sms.PhoneNumber))
                .ForMember(dest => dest.SmsMessage, opt => opt.MapFrom(src => src.Sms.SmsMessage))
                ;

            // Mapping to FullSpecialDTO
            CreateMap<Tozin, FullSpecialDTO>()
                .ForMember(dest => dest.TozinId, opt => opt.MapFrom(src => src.Id))
                .ForMember(dest => dest.FullSpecialRow, opt => opt.MapFrom(src => src.FullSpecial.FullSpecialRow))
                .ForMember(dest => dest.FullSpecialCreatedAt, opt => opt.MapFrom(src => src.FullSpecial.CreatedAt))
                .ForMember(dest => dest.FullSpecialDate, opt => opt.MapFrom(src => PersianDate.Parse(src.FullSpecial.CreatedAt).ToString("yyyy-MM-dd")))
                .ForMember(dest => dest.FullSpecialTime, opt => opt.MapFrom(src => src.FullSpecial.CreatedAt.ToString("HH:mm:ss")))
                .ForMember(dest => dest.FullSpecialWeight, opt => opt.MapFrom(src => src.FullSpecial.Weight))
                .ForMember(dest => dest.FullSpecialDriver, opt => opt.MapFrom(src => src.FullSpecial.Driver))
                .ForMember(dest => dest.Tariff, opt => opt.MapFrom(src => src.FullSpecial.Tariff))
                .ForMember(dest => dest.Fee, opt => opt.MapFrom(src => src.FullSpecial.Fee))
                .ForMember(dest => dest.FullProductPrice, opt =>
                    opt.MapFrom((src, dest) =>
                    {
                        // The product price is the net weight times the per-unit Fee. For example,
                        // (30000 − 12000 − 200) × 1500 = 17800 × 1500 = 26,700,000. A Tozin with
                        // no EmptyId prices at zero. This resolver is a (src, dest) function, and
                        // the same net-weight product is recomputed inside FullTotal below. If the
                        // price rule changes, both places must change together.
                        return src.EmptyId != null ? (src.FullSpecial.Weight - src.Empty.Weight - src.Empty.Oft) * src.FullSpecial.Fee : decimal.Zero;
                    }))
                .ForMember(dest => dest.Tax, opt => opt.MapFrom(src => src.FullSpecial.Tax))
                .ForMember(dest => dest.VATAmount, opt => opt.MapFrom(src => src.FullSpecial.VATAmount))
                .ForMember(dest => dest.Transport, opt => opt.MapFrom(src => src.FullSpecial.Transport))
                .ForMember(dest => dest.DiscountAmount, opt => opt.MapFrom(src => src.FullSpecial.DiscountAmount))
                .ForMember(dest => dest.FullTotal, opt => opt.MapFrom(
                    (src, dest) => // src = source object, dest = destination object
                    {

                        // Holds the running total while charges are added one by one in the steps
                        // that follow.
                        decimal result;

                        // Without an empty weighing there is no net weight. In that case the whole
                        // total is zero, even when VAT, tariff, tax or transport already hold
                        // values on the FullSpecial row.
                        if (src.EmptyId == null)
                        {
                            // Returning here skips every later addition, so a record with no empty
                            // weighing never shows a negative total from its discount.
                            return decimal.Zero;
                        }

                        // محاسبه‌ی جمع کل
                        result = (src.FullSpecial.Weight - src.Empty.Weight - src.Empty.Oft) * src.FullSpecial.Fee;

                        // VAT is added on every record that has an empty weighing. Unlike
                        // transport, no flag controls it.
                        result += src.FullSpecial.VATAmount;   //مبلغ ارزش افزوده

                        // Transport counts toward the total only when
                        // UseTransportInFinancialDetail is true. The Transport member is still
                        // mapped either way. The same flag is later rendered as a Persian "applied
                        // / not applied" label, so the total and that label stay consistent.
                        if (src.FullSpecial.UseTransportInFinancialDetail)
                        {
                            // Adds the carriage charge. Example: 26,700,000 + VAT 2,403,000 +
                            // transport 500,000 = 29,603,000.
                            result += src.FullSpecial.Transport; //کرایه حمل
                        }

                        // The tariff is added as a flat amount. It is not multiplied by weight.
                        result += src.FullSpecial.Tariff;

                        // Tax is added as its own amount, separate from the VAT amount already
                        // counted.
                        result += src.FullSpecial.Tax;

                        // The discount is taken off last. A discount larger than the other charges
                        // yields a negative total, because nothing clamps the result. Continuing
                        // the example: 29,603,000 + tariff 100,000 + tax 0 − discount 200,000 =
                        // 29,503,000.
                        result -= src.FullSpecial.DiscountAmount;

                        // The members mapped after FullTotal reuse the same
                        // full-minus-empty-minus-Oft subtraction for NetWeight. EmptyOftPercent
                        // divides 100 × Oft by the full weight minus the empty weight and rounds
                        // to two decimals. It returns null when the two weights are equal, so the
                        // division by zero never runs.
                        return result;
                    }))
                .ForMember(dest => dest.InOut, opt => opt.MapFrom(src => src.FullSpecial.InOut))
                .ForMember(dest => dest.TakhliehAddress, opt => opt.MapFrom(src => src.FullSpecial.TakhliehAddress))
                .ForMember(dest => dest.UseTransportInFinancialDetail, opt => opt.MapFrom(src => src.FullSpecial.UseTransportInFinancialDetail ? "اعمال شود" : "اعمال نشود"))
                .ForMember(dest => dest.EmptyRow, opt => opt.MapFrom(src => src.Empty.EmptyRow))
                .ForMember(dest => dest.EmptyCreatedAt, opt => opt.MapFrom(src => src.Empty.CreatedAt))
                .ForMember(dest => dest.EmptyDate, opt => opt.MapFrom(src => PersianDate.Parse(src.Empty.CreatedAt).ToString("yyyy-MM-dd")))
                .ForMember(dest => dest.EmptyTime, opt => opt.MapFrom(src => src.Empty.CreatedAt.ToString("HH:mm:ss")))
                .ForMember(dest => dest.EmptyWeight, opt => opt.MapFrom(src => src.Empty.Weight))
                .ForMember(dest => dest.EmptyDriver, opt => opt.MapFrom(src => src.Empty.Driver))
                .ForMember(dest => dest.EmptyPrice, opt => opt.MapFrom(src => src.Empty.Price))
                .ForMember(dest => dest.EmptyOft, opt => opt.MapFrom(src => src.Empty.Oft))
                .ForMember(dest => dest.EmptyOftPercent, opt => opt.MapFrom(src => src.FullSpecial.Weight == src.Empty.Weight ? (decimal?)null : Math.Round((100 * src.Empty.Oft) / (src.FullSpecial.Weight - src.Empty.Weight), 2)))
                .ForMember(dest => dest.NetWeight, opt => opt.MapFrom(src => src.EmptyId == null ? 0 : src.FullSpecial.Weight - src.Empty.Weight - src.Empty.Oft))
                .ForMember(dest => dest.CustomerId, opt => opt.MapFrom(src => src.FullSpecial.Customer.Id))
                .ForMember(dest => dest.CustomerName, opt => opt.MapFrom(src => src.FullSpecial.Customer.Name))
                .ForMember(dest => dest.CustomerCode, opt => opt.MapFrom(src => src.FullSpecial.Customer.CustomerCode))
                .ForMember(dest => dest.CustomerExtraCode, opt => opt.MapFrom(src => src.FullSpecial.Customer.ExtraCode))
                .ForMember(dest => dest.CustomerRemain, opt => opt.MapFrom(src => src.FullSpecial.Customer.Remain))
                .ForMember(dest => dest.CustomerRemainStatus, opt => opt.MapFrom(src => src.FullSpecial.Customer.RemainStatus))
                .ForMember(dest => dest.CustomerNationalCode, opt => opt.MapFrom(src => src.FullSpecial.Customer.NationalCode))
                .ForMember(dest => dest.CustomerMobile, opt => opt.MapFrom(src => src.FullSpecial.Customer.Mobile))
                .ForMember(dest => dest.ProductName, opt => opt.MapFrom(src => src.FullSpecial.Product.Name))
                .ForMember(dest => dest.ProductCode, opt => opt.MapFrom(src => src.FullSpecial.Product.ProductCode))
                .ForMember(dest => dest.UserNameFam, opt => opt.MapFrom(src => src.User.Name)) // نام کاربر
                .ForMember(dest => dest.MachinNumber, opt => opt.MapFrom(src => src.Machin.Number)) // شماره دستگاه
                .ForMember(dest => dest.MachineTypeName, opt => opt.MapFrom(src => src.Machin.MachineType.Name)) // نام نوع دستگاه
                .ForMember(dest => dest.ReportName, opt => opt.MapFrom(src => src.Report.Name))
                .ForMember(dest => dest.ReportRow, opt => opt.MapFrom(src => src.ReportRow))
                .ForMember(dest => dest.Inspection, opt => opt.MapFrom(src => src.Report.Inspection))
                .ForMember(dest => dest.SmsPhoneNumber, opt => opt.MapFrom(src => src.Sms.PhoneNumber))
                .ForMember(dest => dest.SmsMessage, opt => opt.MapFrom(src => src.Sms.SmsMessage))
                //در اینجا نام خصیصه های دیتتیبس نوع مشتری و وضعیت فعال غیرفعال را به نام و برچسب مد نظر تبدیل می کنیم
                //نوع مشتری دریافت کننده
                ;


            // Turns stored customer codes into display labels. The CustomerType value goes through
            // the GetDisplayName extension. CustomerStatus 1 becomes the Persian "active" label,
            // and any other number becomes "inactive". A null IsSendSms is treated as false, so it
            // shows the "will not send" label instead of failing.
            CreateMap<Customer, CustomerDTO>()
                .ForMember(dest => dest.CustomerTypeLabel, opt => opt.MapFrom(src => src.CustomerType.GetDisplayName()))
                .ForMember(dest => dest.CustomerStatusLabel, opt => opt.MapFrom(src => src.CustomerStatus == 1 ? "فعال" : "غیرفعال"))
                .ForMember(dest => dest.IsSendSmsLabel, opt => opt.MapFrom(src => (src.IsSendSms ?? false) ? "شود" : "نشود"))
                ;


            // UserDTO is filled only by AutoMapper's name matching. No member is renamed or
            // computed, so a property added to UserDTO stays unset unless User has a property with
            // the same name.
            CreateMap<User, UserDTO>();
        }

    }
}
