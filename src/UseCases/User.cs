/*
 * Handles user accounts: lookup by user name, create, update and delete, plus two login checks.
 * Each method opens its own ApplicationDbContext and shares no state with the others. Create,
 * update and delete run inside a database transaction. On any exception that transaction is rolled
 * back and a new Exception carrying only the original message is thrown. Passwords are stored as
 * hashes from PasswordHasher.HashPassword, and LoginCheke checks them with
 * PasswordHasher.VerifyPassword.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TozinProject.Data;
using AutoMapper;
using TozinProject.DTOs.Responses.User;
using System.Data.Common;
using TozinProject.Models;
using TozinProject.Services;
using Microsoft.EntityFrameworkCore;

namespace TozinProject.UseCases
{
    public class User
    {
        public User()
        {
        }
        /// <summary>
        /// Takes the first user whose UserName equals the argument and maps it to UserDTO through
        /// the shared App.Mapper.
        /// </summary>
        public async Task<UserDTO> GetUserByUserName(string userName)
        {
            ApplicationDbContext _dbContext = new ApplicationDbContext();
            var user = await _dbContext.Users.FirstOrDefaultAsync(u => u.UserName == userName);

            return App.Mapper.Map<UserDTO>(user);
        }

        public Models.User CreateUser(string Name, string CodeMeli, string Mobile, string Address, string UserName, string Password, int UserStatus)
        {
            ApplicationDbContext _dbContext = new ApplicationDbContext();
            using (var transaction = _dbContext.Database.BeginTransaction())
            {
                try
                {
                    DbConnection connection = _dbContext.Database.GetDbConnection();

                    // Rejects the new account when any existing user has the same user name or the
                    // same Name, so both fields are kept unique. For example, creating user name
                    // "b" with Name "x" fails if another user already has Name "x".
                    if(_dbContext.Users.FirstOrDefault(c => c.UserName == UserName || c.Name == Name) != null)
                    {
                      throw new Exception("این نام یا نام کاربری قبلا وجود دارد");
                    }

                    var user = new Models.User
                    {
                        Name = Name,
                        NationalCode = CodeMeli,
                        Mobile = Mobile,
                        Address = Address,
                        UserName = UserName,
                        Password = PasswordHasher.HashPassword(Password),
                        UserStatus = UserStatus
                    };
                    _dbContext.Users.Add(user);
                    _dbContext.SaveChanges();

                    // The commit comes after SaveChanges, so the returned user already holds its
                    // database-assigned id.
                    transaction.Commit();
                    return user;
                }
                catch (Exception ex)
                {
                    // Every failure in the block, including the duplicate check, passes through
                    // here. The transaction is undone and the caller receives a new Exception with
                    // the same message.
                    transaction.Rollback();
                    throw new Exception(ex.Message);
                }
            }
        }

        public Models.User UpdateUser(int Id, string Name, string CodeMeli, string Mobile, string Address, string UserName, string Password, int UserStatus)
        {
            ApplicationDbContext _dbContext = new ApplicationDbContext();
            using (var transaction = _dbContext.Database.BeginTransaction())
            {
                try
                {
                    DbConnection connection = _dbContext.Database.GetDbConnection();


                    // Uses the same uniqueness rule as CreateUser but skips the row being edited.
                    // A user can therefore keep their own name or user name, yet cannot take
                    // another user's.
                    if (_dbContext.Users.FirstOrDefault(c => (c.UserName == UserName || c.Name == Name) && c.Id != Id) != null)
                    {
                        throw new Exception("این نام یا نام کاربری قبلا وجود دارد");
                    }

                    var user = _dbContext.Users.FirstOrDefault(c => c.Id == Id);
                    if (user == null)
                    {
                        throw new Exception("ای دی حساب اشتباه است");
                    }
                    user.Name = Name;
                    user.NationalCode = CodeMeli;
                    user.Mobile = Mobile;
                    user.Address = Address;
                    user.UserName = UserName;
                    user.UserStatus = UserStatus;
                    // An empty string leaves the stored hash unchanged, so callers pass "" to keep
                    // the current password. Any other value is hashed and replaces it.
                    if (Password != "")
                    {
                        user.Password = PasswordHasher.HashPassword(Password);
                    }
                    _dbContext.SaveChanges();

                    transaction.Commit();
                    return user;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    throw new Exception(ex.Message);
                }
            }
        }

        public bool DeleteUser(int Id)
        {
            ApplicationDbContext _dbContext = new ApplicationDbContext();
            using (var transaction = _dbContext.Database.BeginTransaction())
            {
                try
                {
                    var user = _dbContext.Users.FirstOrDefault(c => c.Id == Id);
                    if (user != null)
                    {
                        // Removes the user's MyConfigs rows in the same SaveChanges as the user,
                        // so both deletions commit or roll back together.
                        _dbContext.MyConfigs.RemoveRange(_dbContext.MyConfigs.Where(c => c.UserId == Id));
                        _dbContext.Users.Remove(user);
                        _dbContext.SaveChanges();
                    }
                    else
                    {
                        // An unknown id throws inside the try and goes through rollback and
                        // rethrow, so the method never returns false.
                        throw new Exception("ای دی حساب اشتباه است");
                    }
                    transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    throw new Exception(ex.Message);
                }
            }
        }

        public async Task<bool> LoginCheke(string username, string password)
        {
            ApplicationDbContext _dbContext = new ApplicationDbContext();
            var user = await _dbContext.Users.FirstOrDefaultAsync(u => u.UserName == username);

            // Login succeeds only when the user exists, its UserStatus is nonzero, and the
            // password verifies against the stored hash. A status of 0 blocks login even with a
            // correct password.
            if (user != null && user.UserStatus != 0 && PasswordHasher.VerifyPassword(password, user.Password))
            {
                return true; // Authentication successful
            }

            return false; // Invalid credentials
        }

        /// <summary>
        /// Matches a customer by mobile number alone, with no password check. Returns the first
        /// match, or null when none exists.
        /// </summary>
        public async Task<Models.Customer?> LoginChekeBale(string mobile)
        {
            ApplicationDbContext _dbContext = new ApplicationDbContext();
            var customer = await _dbContext.Customers.FirstOrDefaultAsync(u => u.Mobile == mobile);

            if (customer != null )
            {
                return customer; // Authentication successful
            }

            return null; // Invalid credentials
        }
    }
}
