/*
 * Creates, updates and deletes FinancialAccount rows. Each method uses its own
 * ApplicationDbContext, disposed at the end of the call, and a synchronous transaction. Each makes
 * one SaveChanges call before committing. The class shares its name with the model type, so the
 * model is always written with its full namespace.
 */
using Microsoft.EntityFrameworkCore;
using TozinProject.Data;
using TozinProject.Models.Financial;

namespace TozinProject.UseCases.Financial
{
    public class FinancialAccount
    {
        public FinancialAccount() 
        {
            
        }

        /// <summary>
        /// Returns the database-generated Id, which SaveChanges fills in on the added entity. The
        /// int type is cast straight into FinancialAccountType without a range check.
        /// </summary>
        public int CreateFinancialAccount(string Name, int FinancialAccountType, int? UserId)
        {
           using ApplicationDbContext _dbContext= new ApplicationDbContext();

            using (var dbContextTransaction = _dbContext.Database.BeginTransaction())
            {
                try
                {
                    var sqlConnection = _dbContext.Database.GetDbConnection();
                    if (UserId != null)
                    {
                        var mUser = _dbContext.Users.FirstOrDefault(c => c.Id == UserId);
                    }
                    // UserId may be null, in which case the account is stored without a user.
                    TozinProject.Models.Financial.FinancialAccount FinancialAccount = new TozinProject.Models.Financial.FinancialAccount()
                    {
                        Name = Name,
                        AccountType = (TozinProject.Enums.FinancialAccountType)FinancialAccountType,
                        UserId = UserId,
                    };

                    _dbContext.FinancialAccounts.Add(FinancialAccount);

                    _dbContext.SaveChanges();

                    // Every failure rolls back and is rethrown with its message.
                    dbContextTransaction.Commit();
                    return FinancialAccount.Id;
                }
                catch (Exception ex)
                {
                    dbContextTransaction.Rollback();
                    throw (new Exception(ex.Message));
                }
            }
        }

        /// <summary>
        /// Overwrites Name, AccountType and UserId on the account with the given Id, setting UserId
        /// to null when null is passed, and returns that Id.
        /// </summary>
        public int UpdateFinancialAccount(int Id, string Name, int FinancialAccountType, int? UserId)
        {
            using ApplicationDbContext _dbContext = new ApplicationDbContext();

            using (var dbContextTransaction = _dbContext.Database.BeginTransaction())
            {
                try
                {
                    var sqlConnection = _dbContext.Database.GetDbConnection();

                    if (UserId != null)
                    {
                        var mUser = _dbContext.Users.FirstOrDefault(c => c.Id == UserId);
                    }

                    TozinProject.Models.Financial.FinancialAccount? FinancialAccount = _dbContext.FinancialAccounts.FirstOrDefault(c => c.Id == Id);

                    FinancialAccount.Name = Name;
                    FinancialAccount.AccountType = (TozinProject.Enums.FinancialAccountType)FinancialAccountType;
                    FinancialAccount.UserId = UserId;

                    // The entity was loaded through this context, so change tracking saves the
                    // three assignments without an explicit Update call.
                    _dbContext.SaveChanges();

                    dbContextTransaction.Commit();
                    return FinancialAccount.Id;

                }
                catch (Exception ex)
                {
                    dbContextTransaction.Rollback();
                    throw (new Exception(ex.Message));
                }
            }
        }

        /// <summary>
        /// Returns true only after the row is removed and committed. An unknown Id does not return
        /// false; it throws.
        /// </summary>
        public bool DeleteFinancialAccount(int Id)
        {
            using ApplicationDbContext _dbContext = new ApplicationDbContext();

            using (var dbContextTransaction = _dbContext.Database.BeginTransaction())
            {

                try
                {
                    TozinProject.Models.Financial.FinancialAccount? iFinancialAccount = _dbContext.FinancialAccounts.FirstOrDefault(c => c.Id == Id);
                    if (iFinancialAccount != null)
                    {
                        // Removal is staged on the context and written by the SaveChanges that
                        // follows.
                        _dbContext.FinancialAccounts.Remove(iFinancialAccount);

                        _dbContext.SaveChanges();
                    }
                    else
                    {
                        // Thrown inside the try, so it is rolled back and rethrown below.
                        throw new Exception("ای دی حساب اشتباه است");
                    }

                    dbContextTransaction.Commit();
                    return true;

                }
                catch (Exception ex)
                {
                    // Rolling back here also covers a failed SaveChanges, such as a delete refused
                    // by the database.
                    dbContextTransaction.Rollback();
                    throw (new Exception(ex.Message));
                }
            }


        }
    }
}
