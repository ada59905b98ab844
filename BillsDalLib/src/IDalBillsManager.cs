/*
 * Contract for storing bills: read by date range or id, insert a batch, delete one or many,
 * update, and get or set settings.
 */
using System;
using System.Collections.Generic;
using BillsEntityLib;

namespace BillsDalLib
{
    /// <summary>
    /// Interface for Create, Read, Update and Delete
    /// </summary>
    public interface IDalBillsManager
    {
        Bills Read(DateTime fromDate, DateTime toDate);
        Bill ReadById(Guid id);
        void Insert(Bills bill);
        int Delete(Guid value);
        int Delete(IEnumerable<Guid> guids);
        int Update(Guid billId, Bill newBill);

        /// <summary>
        /// Untyped array whose layout each implementation defines.
        /// </summary>
        object[] Settings { get; set; }
    }
}
