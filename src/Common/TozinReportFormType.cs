/*
 * Report kinds numbered in hundreds, with Sms at 950. The four weighing kinds come first.
 */
namespace TozinProject.Common
{
    public enum TozinReportFormType
    {
        Empty=100,
        Full=200,
        FullSpecial=300,
        Beton=400,
        Customer = 500,
        Product = 600,
        User = 700,
        FinancialAccount = 800,
        FinancialDetail = 900,
        Sms = 950,
    }
}
