/*
 * Tables a log entry can refer to, numbered from 1.
 */
namespace TozinProject.Common
{
    public enum ActionTableNameLog
    {
        Tozin = 1,
        FinancialDetail = 2,
        Customer = 3,
        Product = 4,
    }
}
