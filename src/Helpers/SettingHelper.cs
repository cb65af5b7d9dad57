/*
 * Holds application settings as properties: general options, the active-field highlight color read
 * by SetControlBackColorIsFocused, and groups for the public, empty, full, full special and beton
 * registration forms. Three string properties have custom getters. For an empty stored value, each
 * returns a default. Two of them also strip apostrophes and commas from the stored text. All other
 * members are plain auto-properties.
 */
namespace TozinProject.Helpers;

/// <summary>
/// The auto-properties do no validation: bools start false, strings null and the int zero until
/// assigned.
/// </summary>
public class SettingHelper
{
    // تنظیمات عمومی
    public string TxtCurrentTozinRow { get; set; }
    public int TxtTozinValidDays { get; set; }
    public string TxtMoneyUnit { get; set; }
    public string Txtworkshop { get; set; }
    public string TxtUnit { get; set; }
    public string TarazCountArray { get; set; }
    public bool ChkPlakStandard { get; set; }
    public bool ChkCheckLasteAppVersion { get; set; }

    // میزان برجسته سازی فعال کردن فیلد
    public string ActivFieldColorPicker { get; set; }

    // تنظیمات ثبت عمومی
    public bool ChkPublicDateTime { get; set; }
    public bool ChkPublicWeight { get; set; }
    public bool ChkPublicCustomer { get; set; }
    public bool ChkPublicDriver { get; set; }
    public bool ChkPublicComment { get; set; }
    public bool ChkPublic_Fix_Wieght { get; set; }
    public bool ChkShowBtnPublicTozinWeightReport { get; set; }
    public string TxtHotKeyPublicWieght { get; set; }
    public string ColorPickerBackColorPublic { get; set; }

    // تنظیمات ثبت خالی
    public bool ChkEmptyRow { get; set; }
    public bool ChkEmptyWeight { get; set; }
    public bool ChkOft { get; set; }
    public bool ChkEmptyDriver { get; set; }
    public bool ChkEmptyDateTime { get; set; }
    public bool ChkEmptySendSms { get; set; }
    public bool ChkEmptyComment { get; set; }
    public bool ChkEmpty_Fix_Wieght { get; set; }
    public bool ChkShowBtnEmptyTozinWeightReport { get; set; }
    public string TxtHotKeyEmptyWieght { get; set; }
    public string TxtHotKeyEmptyWieghtReport { get; set; }
    public bool ChkEmptyOnce { get; set; }
    public bool Chk_Calculation_Oft_Kg { get; set; }
    public string ColorPickerBackColorEmpty { get; set; }

    // تنظیمات ثبت کامل
    public bool ChkFullRow { get; set; }
    public bool ChkFullWeight { get; set; }
    public bool ChkFullDriver { get; set; }
    public bool ChkFullDateTime { get; set; }
    public bool ChkFullComment { get; set; }
    public bool ChkFull_Fix_Wieght { get; set; }
    public bool ChkFullProduct { get; set; }
    public bool ChkFull_Takhlieh_Address { get; set; }
    public bool ChkFullCustomer { get; set; }
    public bool ChkFullSendSms { get; set; }
    public bool ChkShowBtnFullTozinWeightReport { get; set; }
    public string TxtHotKeyFullWieght { get; set; }
    public string TxtHotKeyFullWieghtReport { get; set; }
    public bool ChkFullOnce { get; set; }
    public string ColorPickerBackColorFull { get; set; }

    // تنظیمات ثبت کامل خاص
    public bool ChkFullSpecialRow { get; set; }
    public bool ChkFullSpecialWeight { get; set; }
    public bool ChkFullSpecialDriver { get; set; }
    public bool ChkFullSpecialDateTime { get; set; }
    public bool ChkFullSpecialComment { get; set; }
    public bool ChkFullSpecial_Fix_Wieght { get; set; }
    public bool ChkFullSpecialFee { get; set; }
    public bool ChkFullSpecialTakhlieh { get; set; }
    public bool ChkFullSpecialTariff { get; set; }
    public bool ChkFullSpecialTransport { get; set; }
    public bool ChkFullSpecialTax { get; set; }
    public bool ChkFullSpecialDiscountAmount { get; set; }
    public bool ChkFullSpecialMachineType { get; set; }
    public bool ChkShowBtnFullSpecialWeightReport { get; set; }
    public string TxtHotKeyFullSpecialWieght { get; set; }
    public string TxtHotKeyFullSpecialWieghtReport { get; set; }
    public string TxtTaxFullSpecial { get; set; }
    
    /// <summary>
    /// The backing field holds exactly what the setter received, including null or separator
    /// characters.
    /// </summary>
    private string _txtVATPercentFullSpecial;
    /// <summary>
    /// The getter turns an empty string into "0", returns null for null, and otherwise removes
    /// every apostrophe and comma. For example, a stored "1,250" reads back as "1250". Reading back
    /// can therefore differ from what was written.
    /// </summary>
    public string TxtVATPercentFullSpecial
    {
        get
        {
            if (_txtVATPercentFullSpecial == string.Empty) {
                return "0";
            }
            return _txtVATPercentFullSpecial?.Replace("'", "").Replace(",", "");
        }
        set => _txtVATPercentFullSpecial = value;
    }
    /// <summary>
    /// Unlike TxtVATPercentFullSpecial, this and the neighboring tariff, tax and transport strings
    /// come back exactly as stored, separators included.
    /// </summary>
    public string TxtTariffFullSpecial { get; set; }
    public string TxtTransportFullSpecial { get; set; }
    public bool ChkTransportInPercentFullSpecial { get; set; }
    public bool ChkFullSpecia1lInsertFinancialDetail { get; set; }
    public bool ChkLastFee { get; set; }
    public string ColorPickerBackColorFullSpecial { get; set; }
    public string TxtFullSpecialCommentSuggest { get; set; }
    
    // تنظیمات ثبت بتن
    public bool ChkBetonRow { get; set; }
    public bool ChkBetonWeight { get; set; }
    public bool ChkBetonDriver { get; set; }
    public bool ChkBetonDateTime { get; set; }
    public bool ChkBetonComment { get; set; }
    public bool ChkBetonPrice { get; set; }
    public bool ChkBeton_Fix_Wieght { get; set; }
    public bool ChkShowBtnBetonReport { get; set; }
    public string TxtHotKeyBeton { get; set; }
    public string TxtHotKeyBetonReport { get; set; }
    public string TxtMetrajErsali { get; set; }
    public bool ChkCheckAcceptAccountingBeton { get; set; }
    private string _txtBetonSpecialWeight;
    /// <summary>
    /// The same pattern as TxtVATPercentFullSpecial, but an empty value reads as "2300". For
    /// example, a stored "2,400" reads as "2400", and null stays null.
    /// </summary>
    public string TxtBetonSpecialWeight
    {
        get => (_txtBetonSpecialWeight==""?"2300":_txtBetonSpecialWeight?.Replace("'","").Replace(",",""));
        set => _txtBetonSpecialWeight = value;
    }
    public string TxtBetonAyar { get; set; }
    public string TxtBetonSlamp { get; set; }
    public string TxtBetonTemperature { get; set; }
    public string TxtBetonAccuracy { get; set; }
    public string TxtPercentShen { get; set; }
    public string TxtPercentMaseh { get; set; }
    public string TxtPercentWater { get; set; }
    public string TxtCimentType { get; set; }
    public string TxtCimentFactory { get; set; }
    public string TxtShenFactory { get; set; }
    public string TxtMasehFactory { get; set; }
    public string TxtBetonType { get; set; }
    public string TxtSefareshType { get; set; }
    public string TxtSharayetMohiti { get; set; }
    public string TxtRadehMoghavemati { get; set; }
    public string TxtMahalBetonRizi { get; set; }
    public string TxtMetrajHistoryHours { get; set; }
    private string _txtBetonPriceAyar;
    /// <summary>
    /// An empty value reads as an eight-line default, one "name=number=number" entry per line,
    /// separated by CRLF. Any other value, null included, is returned unchanged; commas and
    /// apostrophes are not stripped here.
    /// </summary>
    public string TxtBetonPriceAyar
    {
        get => _txtBetonPriceAyar == "" ? "C12=200=0\r\nC16=250=0\r\nC20=300=0\r\nC25=350=0\r\nC30=400=0\r\nC35=450=0\r\nC40=500=0\r\nC45=550=0" : _txtBetonPriceAyar;
        set => _txtBetonPriceAyar = value;
    }
    public string ColorPickerBackColorBeton { get; set; }
    public bool ChkBetonInsertFinancialDetail { get; set; }
}
