/*
 * Handles the customer records (customers, kept in `Customers`): a paged and filtered list,
 * inserts and edits that enforce unique names and codes, a delete gated by user permissions, and
 * loading active customers into a combo box. No state is shared between calls, because each method
 * creates its own `ApplicationDbContext`. Insert, edit and delete run inside a transaction. On any
 * failure they roll back and throw a new `Exception` that carries only the original message, so
 * the caller sees the Persian validation text.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using TozinProject.Controls;
using TozinProject.Data;
using TozinProject.DTOs.Requests.Customer;
using TozinProject.DTOs.Responses;
using TozinProject.DTOs.Responses.Customer;
using TozinProject.Enums;
using TozinProject.Extensions.Filter;

namespace TozinProject.UseCases.Customer
{
    public class Customer
    {
        /// <summary>
        /// Paging is zero-based: with PageNumber 2 and PageSize 20 it skips 40 rows and returns
        /// rows 41 to 60, and `CurrentPage` reports the same 2.
        /// </summary>
        public async Task<AppPaginatedResponse<List<CustomerDTO>>> GetCustomerList(CustomerFilterDTO model)
        {
            ApplicationDbContext context = new ApplicationDbContext();
            var response = new AppPaginatedResponse<List<CustomerDTO>>();
            var result = context.Customers.FilterCustomer(model);

            //محاسبه تعداد کل
            int totalCount = await result.CountAsync();


            // The count above and this page both come from the same filtered query, so TotalCount
            // covers every match and not just this page.
            var data = await result.Skip(model.PageNumber * model.PageSize)
                .Take(model.PageSize)
                .ToListAsync();

            // Rounds up so a partial last page still counts: 45 matches at PageSize 20 gives 2.25,
            // which becomes 3 pages.
            int totalPages = (int)Math.Ceiling((double)totalCount / model.PageSize);
            var pagin = new PagingMetaData
            {
                TotalCount = totalCount,
                PageSize = model.PageSize,
                CurrentPage = model.PageNumber,
                TotalPages = totalPages
            };

            // Requires `App.Mapper` to have been set before this runs.
            var mapped = App.Mapper!.Map<List<CustomerDTO>>(data);

            response.Data = mapped;
            response.PagingMetaData = pagin;
            return response;
        }


        /// <summary>
        /// Returns the new customer's Id. `Name`, `CustomerCode`, `Address`, `Phone`, `Phone2`,
        /// `Fax`, `Mobile` and `NationalCode` must not be null because they are trimmed directly;
        /// only `ExtraCode` and `BankCardNumber` may be null.
        /// </summary>
        public int InsertCustomer(CustomerForCreateDTO model)
        {
            ApplicationDbContext context = new ApplicationDbContext();
            using var transaction = context.Database.BeginTransaction();
            try
            {
                // Checks the trimmed length, so a name of only spaces is refused as well.
                if (model.Name.Trim().Length ==0)
                    throw new Exception("نام مشتری را وارد کنید");
                // Compares with the trimmed input; names are stored trimmed, so " Ali " and "Ali"
                // count as duplicates.
                var exist = context.Customers.FirstOrDefault(c => c.Name == model.Name.Trim());
                if (exist != null)
                    throw new Exception("نام مشتری تکراری است");
                // An empty code skips the uniqueness check, so any number of customers may share
                // an empty code.
                if (!string.IsNullOrEmpty(model.CustomerCode.Trim()))
                {
                    exist = context.Customers.FirstOrDefault(c => c.CustomerCode == model.CustomerCode.Trim());
                    // The message names the customer who already holds the code.
                    if (exist != null)
                        throw new Exception($"کد مشتری برای :  {exist.Name} {Environment.NewLine}ثبت شده و امکان کد تکراری وجود ندارد");
                }
                var customer = new Models.Customer
                {
                   
                    Name = model.Name.Trim(),
                    CustomerCode = model.CustomerCode.Trim(),
                    Address = model.Address.Trim(),
                    Phone = model.Phone.Trim(),
                    Phone2 = model.Phone2.Trim(),
                    Fax = model.Fax.Trim(),
                    Mobile = model.Mobile.Trim(),
                    ExtraCode = model.ExtraCode?.Trim(),
                    NationalCode = model.NationalCode.Trim(),
                    Credit = model.Credit,
                    IsSendSms = model.IsSendSms,
                    CustomerStatus = model.CustomerStatus,
                    BankCardNumber = model.BankCardNumber?.Trim(),
                    CustomerType = model.CustomerType
                };
                context.Customers.Add(customer);
                context.SaveChanges();
                transaction.Commit();
                // `SaveChanges` fills in the database-generated Id before it is returned.
                return customer.Id;
            }
            catch (Exception ex)
            {
                // Undoes anything written inside the transaction before the error is passed to the
                // caller.
                transaction.Rollback();
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Validates like `InsertCustomer`, but the duplicate queries exclude the customer being
        /// edited, matched by `UId`. It returns that customer's Id.
        /// </summary>
        public int EditCustomer(CustomerForEditDTO model)
        {
            ApplicationDbContext context = new ApplicationDbContext();
            using var transaction = context.Database.BeginTransaction();
            try
            {
               
                if (string.IsNullOrEmpty(model.Name.Trim()))
                    throw new Exception("نام مشتری را وارد کنید");
                // Excluding its own `UId` lets a customer keep its current name; only a different
                // customer with the same name blocks the edit.
                var exist = context.Customers.FirstOrDefault(c => c.UId != model.UId && c.Name == model.Name.Trim());
                if (exist != null)
                    throw new Exception("این نام قبلا برای مشتری دیگر استفاده شده" + Environment.NewLine + "و شما نمی توانید برای این مشتری استفاده کنید");
                if (!string.IsNullOrEmpty(model.CustomerCode.Trim()))
                {
                    exist = context.Customers.FirstOrDefault(c => c.UId != model.UId && c.CustomerCode == model.CustomerCode.Trim());
                    if (exist != null)
                        throw new Exception($"کد مشتری برای :  {exist.Name} {Environment.NewLine}ثبت شده و امکان کد تکراری وجود ندارد");
                }

                // If no customer has this `UId`, the null dereference below is caught, rolled back
                // and rethrown as a plain `Exception`.
                var customer = context.Customers.FirstOrDefault(c => c.UId == model.UId);
                customer!.Name = model.Name.Trim();
                customer.CustomerCode = model.CustomerCode.Trim();
                customer.Address = model.Address.Trim();
                customer.Phone = model.Phone.Trim();
                customer.Phone2 = model.Phone2.Trim();
                customer.Fax = model.Fax.Trim();
                customer.Mobile = model.Mobile.Trim();
                customer.ExtraCode = model.ExtraCode?.Trim();
                customer.NationalCode = model.NationalCode.Trim();
                customer.Credit = model.Credit;
                customer.IsSendSms = model.IsSendSms;
                customer.CustomerStatus = model.CustomerStatus;
                customer.BankCardNumber = model.BankCardNumber?.Trim();
                customer.CustomerType = model.CustomerType;
                // The entity is tracked by this context, so assigning its properties is enough for
                // `SaveChanges` to write the update.
                context.SaveChanges();
                transaction.Commit();
                return customer.Id;
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Returns false after a message box when permission is lacking, and true once the row is
        /// deleted. It throws when no customer has the given Id.
        /// </summary>
        public async Task<bool> DeleteCustomer(int customerId)
        {
            // The inner check is the body of this `if`, so managers skip the delete-permission
            // test altogether.
            if (!AppConfiguration.myPermissions.ChkManager)
                
            if (!AppConfiguration.myPermissions.ChkCustomerDelete)
            {
               
                 // This runs before any await, so the message box is shown on the caller's thread.
                 System.Windows.MessageBox.Show("شما دسترسی به حذف رکورد طرف حساب را ندارید");
                return false;
            }
            var context = new ApplicationDbContext();
            using var transaction = await context.Database.BeginTransactionAsync();
            try
            {
                // Looks the customer up by `Id`, not by `UId` as `EditCustomer` does.
                var customer = await context.Customers.FirstOrDefaultAsync(c => c.Id == customerId);
                if (customer == null)
                    throw new Exception("طرف حساب یافت نشد");
                context.Customers.Remove(customer);
                await context.SaveChangesAsync();
                await transaction.CommitAsync();
                return true;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// Loads only customers whose `CustomerStatus` is 1, narrows them by type, and binds the
        /// result to the given combo box.
        /// </summary>
        public async Task FillCmbCustomer(SelbebexMultiColumnComboBox selbebexMultiColumnComboBox, CustomerType customerType)
        {
            ApplicationDbContext context = new ApplicationDbContext();
            // Each `FieldName` must match a property of the projected customer; "N0" shows
            // `Remain` with thousands separators and no decimals.
            List<object> displayColumns = new List<object>()
              {
                  new  { FieldName="Name",              Header="نام طرف حساب",       Width="2*"},
                  new  { FieldName="CustomerCode",       Header="کد ",                 Width="*"},
                  new  { FieldName="Remain",             Header="مانده",                  Width="*" , Format="N0"},
                  new  { FieldName="RemainStatus",      Header="وضعیت",                Width="*"},
              };
            // No tracking is needed because the results are only displayed.
            var query = context.Customers.AsNoTracking().Where(c => c.CustomerStatus == 1);

            // The type sets overlap: Normal adds NormalAndTemporary customers, and
            // NormalAndTemporary returns Temporary plus NormalAndTemporary, leaving out plain
            // Normal. Any other value keeps only the status filter.
            switch (customerType)
            {
                case CustomerType.Normal:
                    query = query.Where(c => c.CustomerType == CustomerType.Normal || c.CustomerType == CustomerType.NormalAndTemporary);
                    break;
                case CustomerType.Temporary:
                    query = query.Where(c => c.CustomerType == CustomerType.Temporary);
                    break;
                case CustomerType.NormalAndTemporary:
                    query = query.Where(c => c.CustomerType == CustomerType.Temporary || c.CustomerType == CustomerType.NormalAndTemporary);
                    break;
            }

            // Projected to an anonymous type; the column FieldName values in displayColumns and DisplayMemberPath
            // must match these property names.
            var customers = await query
         .Select(c => new { c.Id, c.Name, c.CustomerCode, c.Remain, c.IsSendSms, c.Mobile, c.Credit, c.BankCardNumber, c.RemainStatus }).ToListAsync();

            selbebexMultiColumnComboBox.isSelectedFirstRow = true;
            selbebexMultiColumnComboBox.DisplayColumns = displayColumns;
            selbebexMultiColumnComboBox.DisplayMemberPath = "Name";
            // Only `Name` and `CustomerCode` are listed here as filterable columns.
            selbebexMultiColumnComboBox.FilterableColumns = new List<string>
              {
                  "Name",
                  "CustomerCode",

              };
            // Items carry the projected `Id`, `Mobile`, `Credit` and the other fields, so callers
            // can read these from the selected item even though they are not shown as columns.
            selbebexMultiColumnComboBox.ItemsSource = customers;


        }


    }
}
