/*
 * Creates or updates a machine record keyed by its number and returns that row's id. The caller
 * supplies the database context, and changes are saved before the method returns.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace TozinProject.UseCases
{
    public class Machine
    {
        public Machine()
        {
        }
        /// <summary>
        /// Checks the machine type first, so an unknown MachineTypeId throws before any machine
        /// lookup or write. Otherwise the first machine with an equal Number is updated, or a new
        /// one is inserted when none exists.
        /// </summary>
        public async Task<int> InsertOrUpdateMachine(Data.ApplicationDbContext _dbContext,string MachineNumber,string Driver,int MachineTypeId)
        {
            var machineType = await _dbContext.MachineTypes.FirstOrDefaultAsync(t => t.Id == MachineTypeId);
            if (machineType == null)
                throw new Exception("MachinetypeId Invalid");

            int machineId = 0;
            //insert
            var Machine = await _dbContext.Machines.FirstOrDefaultAsync(t => t.Number == MachineNumber);
            if (Machine == null)
            {
                Models.Machin mMachin = new Models.Machin()
                {
                    Number = MachineNumber,
                    Driver = Driver,
                    MachineTypeId = MachineTypeId,
                };
                _dbContext.Machines.Add(mMachin);
                await _dbContext.SaveChangesAsync();
                // The id is read only after SaveChangesAsync, because the database assigns it when
                // the new row is inserted.
                machineId = mMachin.Id;
            }
            //update
            else
            {
                // Number is rewritten with the value it was just matched on, so in practice only
                // Driver and MachineTypeId change here.
                Machine.Number = MachineNumber;
                Machine.Driver = Driver;
                Machine.MachineTypeId = MachineTypeId;
                await _dbContext.SaveChangesAsync();
                machineId = Machine.Id;
            }
            return machineId;
        }
    }
}
