/*
 * Records money movements as FinancialDetail rows: a customer paying into an account, a
 * card-to-card payment between two customers, a payment out to a customer, and a transfer between
 * two accounts. Each public method creates its own ApplicationDbContext and transaction and checks
 * that the referenced customers and accounts exist. It then takes a daily row number and a group
 * id from the inherited helpers, adds the rows and saves. After saving it calls the inherited
 * repair methods for each touched account and customer UId. The transaction commits only after the
 * repairs return.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Linq.Expressions;
using TozinProject.Data;
using TozinProject.DTOs.Responses.Financial;
using TozinProject.Enums;
using TozinProject.Models;
using TozinProject.Models.Financial;

namespace TozinProject.UseCases.Financial
{
    /// <summary>
    /// Inherits the daily-row, group-id and repair helpers. It keeps no fields, so each call works
    /// only through the context it creates.
    /// </summary>
    public class CreateFinancialDocument : FinancialDetailRepair
    {
        public CreateFinancialDocument() 
        { 
            
        }

        /// <summary>
        /// Writes one row on the chosen account with the amount negated, so receiving 500 stores
        /// -500, with the customer's UId as the opposite side. Passing groupId attaches the row to
        /// an existing group, and passing null opens a new one. The result holds the new row's Id
        /// and the group id used.
        /// </summary>
        public async Task<ReturnedAddFinancialDetailDTO> ReceiveCustomerCash(int CustomerId, int FinancialAccountId, decimal Amount, DateTime FinancialDetailDate, string? Comment, string Metadata, int UserId, int? groupId)
        {
            ApplicationDbContext _dbContext = new ApplicationDbContext();

            // Everything up to CommitAsync runs in this transaction, the repair calls included, so
            // a failing repair also discards the inserted row.
            using (IDbContextTransaction transaction = await _dbContext.Database.BeginTransactionAsync())
            {
                try
                {
                    /// بررسی صحت اطلاعات مشتری
                    Models.Customer? myCustomer = await _dbContext.Customers.FirstOrDefaultAsync(c => c.Id == CustomerId);
                    // The throw is inside the try, so the catch rolls back the transaction, which
                    // is still empty at this point.
                    if (myCustomer == null)
                    {
                        throw new Exception("شناسه مشتری معتبر نیست");
                    }

                    /// بررسی صحت اطلاعات بانکی
                    TozinProject.Models.Financial.FinancialAccount? myFinancialAccount = await _dbContext.FinancialAccounts.FirstOrDefaultAsync(c => c.Id == FinancialAccountId);
                    if (myFinancialAccount == null)
                    {
                        throw new Exception("حساب دریافت کننده را مشخص کنید");
                    }

                    /// تعیین تعداد حرکت مالی روزانه
                    int DailyRow = await GetFinancialDetailsDailyRow(_dbContext, FinancialDetailDate.Date);
                    // The row takes the helper's value plus one; for example 7 gives DailyRow 8.
                    DailyRow++;

                    /// توضیحات حساب های سند
                    string Debit_Desc = " دریافت از " + myCustomer.Name;
                    string Credit_Desc = " پرداخت به " + myFinancialAccount.Name;

                    // A fresh id is taken only when none is supplied: the current maximum plus
                    // one, so a maximum of 41 gives 42. A supplied id is used as is.
                    if (!groupId.HasValue)
                    {
                        groupId = await GetFinancialDetailsMaxGroupId(_dbContext);
                        ++groupId;
                    }

                    // Debit text names the customer and credit text the account. This is the only
                    // method here that stores a caller-supplied Metadata.
                    FinancialDetail mFinancialDetail = new FinancialDetail()
                    {
                        CreatedAt = FinancialDetailDate,
                        Amount = -Amount,
                        Comment = Comment,
                        CreditDescription = Credit_Desc,
                        DebitDescription = Debit_Desc,
                        FinancialAccountId = FinancialAccountId,
                        OppositeUId = myCustomer.UId,
                        Metadata = Metadata,
                        DailyRow = DailyRow,
                        GroupId = groupId.Value,
                        UserId = UserId
                    };

                    /// ثبت سند multi
                    _dbContext.FinancialDetails.Add(mFinancialDetail);
                    // Saving first gives the row its generated Id and writes it inside the
                    // transaction, before the repair calls run on the same context.
                    await _dbContext.SaveChangesAsync();

                    // Both repairs get FinancialDetailDate as both start and end. The account is
                    // repaired first, then the customer. base. and this. reach the same inherited
                    // methods, because this class overrides neither.
                    await base.BaseFinancialAccountRepair(_dbContext, mFinancialDetail.FinancialAccountId, FinancialDetailDate, FinancialDetailDate);

                    /// به روزرسانی مانده معین اشخاص
                    await this.BaseFinancialOppositeRepair(_dbContext, myCustomer.UId, FinancialDetailDate, FinancialDetailDate);

                    // The result is built before the commit but is returned only if the commit
                    // succeeds.
                    ReturnedAddFinancialDetailDTO result = new ReturnedAddFinancialDetailDTO();
                    result.FinancialDetailIds.Add(mFinancialDetail.Id);
                    result.GroupId = mFinancialDetail.GroupId;

                    /// اتمام تراکنش
                    await transaction.CommitAsync();

                    return result;

                }
                catch (Exception ex)
                {
                    await transaction.RollbackAsync();
                    // A new Exception is thrown with only the message text, so callers see neither
                    // the original exception type nor its stack trace.
                    throw new Exception($"{ex.Message}");
                }

            }
        }

        /// <summary>
        /// Records a customer paying another customer's card through a device. It writes two rows
        /// on the TransferCashless account in one group: -Amount against the depositor's UId and
        /// +Amount against the card owner's UId. With Amount 1000 and a helper value of 7, the rows
        /// are (-1000, row 8) and (+1000, row 9). That leaves the account's net change at zero
        /// while moving both customers' balances. depositorCardNumber is used only in the texts.
        /// </summary>
        public async Task<ReturnedAddFinancialDetailDTO> ReceiveCustomerCashCardToCard(int CustomerId, int CustomerIdToCard, string depositorCardNumber, decimal Amount, DateTime FinancialDetailDate, string? Comment, int UserId, int? groupId)
        {
            ApplicationDbContext _dbContext = new ApplicationDbContext();

            using (IDbContextTransaction transaction = await _dbContext.Database.BeginTransactionAsync())
            {
                try
                {

                    /// بررسی صحت اطلاعات مشتری
                    Models.Customer? myCustomer = await _dbContext.Customers.FirstOrDefaultAsync(c => c.Id == CustomerId);
                    if (myCustomer == null)
                    {
                        throw new Exception("شناسه مشتری معتبر نیست");
                    }

                    /// بررسی صحت اطلاعات مشتری مقصد کارت به کارت
                    Models.Customer? myCustomerCard = await _dbContext.Customers.FirstOrDefaultAsync(c => c.Id == CustomerIdToCard);
                    if (myCustomerCard == null)
                    {
                        throw new Exception("شناسه مشتری واریز شونده کارت به کارت معتبر نیست");
                    }


                    /// بررسی صحت اطلاعات بانکی
                    TozinProject.Models.Financial.FinancialAccount? FinancialAccountTransferCashless = await _dbContext.FinancialAccounts.Where(a => a.AccountType == FinancialAccountType.TransferCashless).FirstOrDefaultAsync();
                    if (FinancialAccountTransferCashless == null)
                    {
                        throw new Exception("حساب کارت به کارت کش لس یافت نشد");
                    }

                    /// تعیین تعداد حرکت مالی روزانه
                    int DailyRow = await GetFinancialDetailsDailyRow(_dbContext, FinancialDetailDate.Date);

                    if (!groupId.HasValue)
                    {
                        groupId = await GetFinancialDetailsMaxGroupId(_dbContext);
                        ++groupId;
                    }

                    FinancialDetail mFinancialDetail = new FinancialDetail();
                    string? comment = "";

                    // A non-empty caller comment replaces the generated device text and is
                    // followed by a newline, a dashed line and another newline. A null or empty
                    // comment gives a text naming the receiving customer and their card number.
                    if (!string.IsNullOrEmpty(Comment))
                    {
                        comment += Comment + Environment.NewLine + "--------------------" + Environment.NewLine;
                    }
                    else
                    {
                        comment += "انتقال با دستگاه به " + myCustomerCard.Name + " " + myCustomerCard.BankCardNumber;
                    }

                    string? Debit_Desc = $" دریافت از  {myCustomer.Name}" + Environment.NewLine + "طی کارت به کارت با دستگاه" + Environment.NewLine + "شماره کارت واریز کننده : " + depositorCardNumber;
                    string? Credit_Desc = null;

                    // This row carries the debit side only: CreditDescription is null and
                    // DebitDescription names the depositor and their card number.
                    mFinancialDetail = new FinancialDetail()
                    {
                        CreatedAt = FinancialDetailDate,
                        Amount = -Amount,
                        Comment = comment,
                        CreditDescription = Credit_Desc,
                        DebitDescription = Debit_Desc,
                        FinancialAccountId = FinancialAccountTransferCashless.Id,
                        OppositeUId = myCustomer.UId,
                        Metadata = null,
                        DailyRow = DailyRow + 1,
                        GroupId = groupId.Value,
                        UserId = UserId
                    };

                    /// ثبت سند آرتیکل
                    _dbContext.FinancialDetails.Add(mFinancialDetail);

                    // The comment and descriptions are rebuilt for the second row, which carries
                    // the credit side only and names both customers and the depositor's card.
                    comment = $"دریافت از طریق دستگاه " + Environment.NewLine + "واریز کننده :  " + myCustomer.Name + Environment.NewLine + "شماره کارت واریز کننده : " + depositorCardNumber;
                    Credit_Desc = $"پرداخت به : " + myCustomerCard.Name + " کارت : " + myCustomerCard.BankCardNumber + Environment.NewLine
                                    + "واریز کننده :  " + myCustomer.Name + Environment.NewLine + "شماره کارت واریز کننده : " + depositorCardNumber;
                    Debit_Desc = null;

                    FinancialDetail currentArticle = new FinancialDetail()
                    {
                        CreatedAt = FinancialDetailDate,
                        Amount = Amount,
                        Comment = comment,
                        CreditDescription = Credit_Desc,
                        DebitDescription = Debit_Desc,
                        FinancialAccountId = FinancialAccountTransferCashless.Id,
                        OppositeUId = myCustomerCard.UId,
                        Metadata = null,
                        DailyRow = DailyRow + 2,
                        GroupId = groupId.Value,
                        UserId = UserId
                    };

                    /// ثبت سند current
                    _dbContext.FinancialDetails.Add(currentArticle);
                    // One save stores both rows before any repair runs.
                    await _dbContext.SaveChangesAsync();

                    /// به روزرسانی مانده حساب ها و نقل و انتقالات موجودی بانکی
                    await this.BaseFinancialAccountRepair(_dbContext, mFinancialDetail.FinancialAccountId, FinancialDetailDate, FinancialDetailDate);

                    await base.BaseFinancialOppositeRepair(_dbContext, myCustomer.UId, FinancialDetailDate, FinancialDetailDate);
                    await base.BaseFinancialOppositeRepair(_dbContext, myCustomerCard.UId, FinancialDetailDate, FinancialDetailDate);

                    ReturnedAddFinancialDetailDTO result = new ReturnedAddFinancialDetailDTO();
                    result.FinancialDetailIds.Add(mFinancialDetail.Id);
                    result.GroupId = groupId.Value;

                    /// اتمام تراکنش
                    await transaction.CommitAsync();

                    return result;

                }
                catch (Exception ex)
                {
                    await transaction.RollbackAsync();
                    throw new Exception($"{ex.Message}");
                }

            }
        }


        /// <summary>
        /// Works like ReceiveCustomerCash in the other direction: the amount stays positive, so
        /// paying 500 stores +500 on the paying account against the customer's UId. It always opens
        /// a new group and returns only the new row's Id, not a DTO.
        /// </summary>
        public async Task<int> PayToCustomer(int CustomerId, int FinancialAccountId, decimal Amount, DateTime FinancialDetailDate, string? Comment, int UserId)
        {

            ApplicationDbContext _dbContext = new ApplicationDbContext();

            using (IDbContextTransaction transaction = await _dbContext.Database.BeginTransactionAsync())
            {
                try
                {
                    /// بررسی صحت اطلاعات مشتری
                    Models.Customer? myCustomer = await _dbContext.Customers.FirstOrDefaultAsync(c => c.Id == CustomerId);
                    if (myCustomer == null)
                    {
                        throw new Exception("شناسه مشتری معتبر نیست");
                    }

                    /// بررسی صحت اطلاعات بانکی
                    TozinProject.Models.Financial.FinancialAccount? myFinancialAccount = await _dbContext.FinancialAccounts.FirstOrDefaultAsync(c => c.Id == FinancialAccountId);
                    if (myFinancialAccount == null)
                    {
                        throw new Exception("حساب پرداخت کننده را مشخص کنید");
                    }

                    /// تعیین تعداد حرکت مالی روزانه
                    int DailyRow = await GetFinancialDetailsDailyRow(_dbContext, FinancialDetailDate.Date);
                    DailyRow++;

                    // No group can be supplied here; for example a maximum of 41 gives 42.
                    int maxGroupId = await GetFinancialDetailsMaxGroupId(_dbContext) + 1;

                    // Debit text names the account and credit text the customer, the reverse of a
                    // receipt. Metadata is left unset.
                    string Debit_Desc = " دریافت از " + myFinancialAccount.Name;
                    string Credit_Desc = " پرداخت به " + myCustomer.Name;

                    FinancialDetail mFinancialDetail = new FinancialDetail()
                    {
                        CreatedAt = FinancialDetailDate,
                        Amount = Amount,
                        Comment = Comment,
                        CreditDescription = Credit_Desc,
                        DebitDescription = Debit_Desc,
                        FinancialAccountId = FinancialAccountId,
                        OppositeUId = myCustomer.UId,
                        DailyRow = DailyRow,
                        GroupId = maxGroupId,
                        UserId = UserId
                    };

                    /// ثبت سند مالی
                    _dbContext.FinancialDetails.Add(mFinancialDetail);
                    // The row is saved before the repairs so that it already exists inside the
                    // transaction.
                    await _dbContext.SaveChangesAsync();

                    /// به روزرسانی مانده حساب ها و نقل و انتقالات موجودی بانکی
                    await base.BaseFinancialAccountRepair(_dbContext, mFinancialDetail.FinancialAccountId,
                                                                    FinancialDetailDate, FinancialDetailDate);

                    /// به روزرسانی مانده معین اشخاص
                    await this.BaseFinancialOppositeRepair(_dbContext, myCustomer.UId, FinancialDetailDate, FinancialDetailDate);

                    /// اتمام تراکنش
                    await transaction.CommitAsync();

                    return mFinancialDetail.Id;

                }
                catch (Exception ex)
                {
                    await transaction.RollbackAsync();
                    throw new Exception($"{ex.Message}");
                }

            }
        }


        /// <summary>
        /// Moves an amount between two financial accounts using two rows in one new group: +amount
        /// on the source and -amount on the destination. This matches the sign used above, where
        /// money leaving an account is positive. No customer is involved, so OppositeUId is null
        /// and only account repairs run.
        /// </summary>
        public async Task<ReturnedAddFinancialDetailDTO> TransferAccountToAccount(int fromAccountId, int toAccountId, decimal amount, string? comment, int UserId)
        {
            ApplicationDbContext _dbContext = new ApplicationDbContext();

            using (IDbContextTransaction transaction = await _dbContext.Database.BeginTransactionAsync())
            {
                try
                {
                    // Taken once, so both rows and the repair window share the same instant; the
                    // caller cannot choose the date.
                    DateTime FinancialDetailDate = DateTime.Now;

                    // Zero and negative amounts are both rejected before any lookup.
                    if (amount <= 0)
                    {
                        throw new Exception("با مبلغ صفر نمی توانیم سند ایجاد کنیم");
                    }

                    TozinProject.Models.Financial.FinancialAccount? fromAccount = await _dbContext.FinancialAccounts.Where(a => a.Id == fromAccountId).FirstOrDefaultAsync();

                    if (fromAccount == null)
                    {
                        throw new Exception("حساب مبداء یافت نشد");
                    }

                    /// بررسی حساب مقصد
                    TozinProject.Models.Financial.FinancialAccount? toAccount = await _dbContext.FinancialAccounts.Where(a => a.Id == toAccountId).FirstOrDefaultAsync();
                    if (toAccount == null)
                    {
                        throw new Exception("حساب مقصد یافت نشد");
                    }

                    /// تعیین تعداد حرکت مالی روزانه
                    int DailyRow = await GetFinancialDetailsDailyRow(_dbContext, DateTime.Now);

                    // Always a new group: maximum plus one.
                    int GroupId = await GetFinancialDetailsMaxGroupId(_dbContext);
                    ++GroupId;

                    FinancialDetail mFinancialDetail1 = new FinancialDetail();
                    FinancialDetail mFinancialDetail2 = new FinancialDetail();

                    // The source text names the destination, then a dashed line, then the trimmed
                    // comment. A null comment leaves an empty last line. The same text is stored
                    // as both Comment and CreditDescription.
                    string? Debit_Desc = $" واریز به حساب :  {toAccount.Name}{Environment.NewLine}---------------------------------{Environment.NewLine}{comment?.Trim()}";

                    // The source row takes DailyRow+1 and the destination DailyRow+2; for example
                    // 7 gives 8 and 9.
                    mFinancialDetail1 = new FinancialDetail()
                    {
                        CreatedAt = FinancialDetailDate,
                        Amount = amount,
                        Comment = Debit_Desc,
                        CreditDescription = Debit_Desc,
                        DebitDescription = null,
                        FinancialAccountId = fromAccount.Id,
                        OppositeUId = null,
                        Metadata = null,
                        DailyRow = DailyRow + 1,
                        GroupId = GroupId,
                        UserId = UserId
                    };

                    /// ثبت سند حساب مبدا در دیتابیس 
                    _dbContext.FinancialDetails.Add(mFinancialDetail1);

                    // The destination text names the source and is stored as both Comment and
                    // DebitDescription.
                    string? credit = $" دریافت از حساب :  {fromAccount.Name}{Environment.NewLine}---------------------------------{Environment.NewLine}{comment?.Trim()}";

                    mFinancialDetail2 = new FinancialDetail()
                    {
                        CreatedAt = FinancialDetailDate,
                        Amount = -amount,
                        Comment = credit,
                        CreditDescription = null,
                        DebitDescription = credit,
                        FinancialAccountId = toAccount.Id,
                        OppositeUId = null,
                        Metadata = null,
                        DailyRow = DailyRow + 2,
                        GroupId = GroupId,
                        UserId = UserId
                    };

                    /// ثبت سند حساب مقصد در دیتابیس 
                    _dbContext.FinancialDetails.Add(mFinancialDetail2);
                    // Both rows are saved together, which fills in the Ids used for the result.
                    await _dbContext.SaveChangesAsync();

                    /// به روزرسانی مانده حساب ها و نقل و انتقالات موجودی بانکی
                    await this.BaseFinancialAccountRepair(_dbContext, mFinancialDetail1.FinancialAccountId,
                                                                        FinancialDetailDate.AddMinutes(-30), FinancialDetailDate.AddMinutes(30));
                    await this.BaseFinancialAccountRepair(_dbContext, mFinancialDetail2.FinancialAccountId,
                                                                        FinancialDetailDate.AddMinutes(-30), FinancialDetailDate.AddMinutes(30));


                    // The Ids are listed in source then destination order, followed by the shared
                    // group id.
                    ReturnedAddFinancialDetailDTO result = new ReturnedAddFinancialDetailDTO();
                    result.FinancialDetailIds.Add(mFinancialDetail1.Id);
                    result.FinancialDetailIds.Add(mFinancialDetail2.Id);
                    result.GroupId = GroupId;

                    /// اتمام تراکنش
                    await transaction.CommitAsync();

                    return result;
                }
                catch (Exception ex)
                {
                    await transaction.RollbackAsync();
                    throw new Exception($"{ex.Message}");
                }
            }
        }
    }
}
