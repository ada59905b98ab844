using System.Collections.Generic;
using System;
using BillsEntityLib;

namespace BillsBusinessLogicLib
{
    /// <summary>
    /// Bills manager interface.
    /// Provides funcationality to provide CRUD Operations.
    /// </summary>
    public interface IBillsManager
    {
        #region CRUD operations

        /// <summary>
        /// Read Bills
        /// </summary>
        /// <param name="fromDate">Start of the requested period.</param>
        /// <param name="toDate">End of the requested period.</param>
        /// <returns>Bills in the requested period.</returns>
        Bills Read(DateTime fromDate, DateTime toDate);


        /// <summary>
        /// Gets a Bill Instance associated with the ID
        /// </summary>
        /// <param name="id">Bill Id</param>
        /// <returns>Bill Instance.</returns>
        Bill ReadById(Guid id);


        /// <summary>
        /// Create Bill Instance.
        /// </summary>
        /// <param name="bill">Instance of Bills</param>
        void Insert(Bills bill);

        /// <summary>
        /// Delete a Bills Instance
        /// </summary>
        /// <param name="bill">the id of the bill to delete</param>
        /// <returns>number of deleted bills</returns>
        int Delete(Guid bill);

        /// <summary>
        /// Delete a Set of Bills Instance
        /// </summary>
        /// <param name="guids">guid instances associated with bills</param>
        /// <returns>number of deleted bills</returns>
        int Delete(IEnumerable<Guid> guids);


        /// <summary>
        /// Modify the Value of a Bill
        /// </summary>
        /// <param name="billId">Id of the existing bill to modify.</param>
        /// <param name="newBill">Updated bill value.</param>
        int Update(Guid billId, Bill newBill);

        # endregion

        /// <summary>
        /// External parameters to configure the DAL.
        /// </summary>
        Object[] Settings { get; set; }


    }
}
