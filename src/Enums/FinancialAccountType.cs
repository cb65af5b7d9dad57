/*
 * Account kinds with non-consecutive values; 1, 3, 4 and 6 have no member.
 */
namespace TozinProject.Enums
{
    public enum FinancialAccountType
    {
        CashBox = 0,
        BankCash = 2,
        BankNonCash = 5,
        NonCashBox = 7,
        TransferCashless = 8

    }
}
