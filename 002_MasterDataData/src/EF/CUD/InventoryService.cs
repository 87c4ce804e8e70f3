/*
 * Inserts one XUAT_KHO record through a fresh InventoryDbContext inside an explicit transaction,
 * and reports the outcome as true or false.
 */
using MasterData.Data.Entities.Inventory;
using MasterData.Utilities.Helpers;
using Microsoft.EntityFrameworkCore;
using System;

namespace MasterData.Data.EF.CUD
{
    public class InventoryService
    {
        public static bool Xuat_Kho_Save(XUAT_KHO obj)
        {
            using (InventoryDbContext db = new InventoryDbContext())
            {
                using (var dbContextTransaction = db.Database.BeginTransaction())
                {
                    try
                    {
                        db.XUAT_KHO.Add(obj);
                        db.SaveChanges();
                        dbContextTransaction.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // A failure in Add, SaveChanges or Commit, such as a row whose StoreCode,
                        // ItemCode, UOM and LotNo already exist, is rolled back, logged by message
                        // only and returned as false.
                        dbContextTransaction.Rollback();
                        LoggingHelper.Warn("Xuat_Kho_Save Exception: " + ex.Message.ToString());
                        return false;
                    }
                }

            }
        }
    }
}
