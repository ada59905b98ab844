/*
 * Console demo that points the shared BillsManager at the archive path from the command line,
 * inserts two unpaid bills, then reads them back by date window and by ID, marks one paid through
 * Update and deletes the other, printing each result.
 */
using System;
using BillsBusinessLogicLib;
using BillsEntityLib;

namespace BillsExample
{
    /// <summary>
    /// Short example of the library: BillsExample.exe ARCHIVE.xml
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: BillsExample.exe ARCHIVE.xml");
                return 1;
            }

            var manager = BillsManager.GetInstance();
            // Settings takes the archive path, then the trace flag.
            manager.Settings = new object[] { args[0], false };

            var now = DateTime.Now;
            var rent = new Bill("Rent", now.AddDays(10), 750.00m, now, BillStatus.Unpaid, Guid.NewGuid());
            var power = new Bill("Power", now.AddDays(20), 64.30m, now, BillStatus.Unpaid, Guid.NewGuid());
            manager.Insert(new Bills(rent, power));
            Console.WriteLine("Inserted 2 bills into " + manager.Settings[0]);

            Console.WriteLine("Read from yesterday to tomorrow:");
            // Read keeps bills added strictly between the bounds, so yesterday to tomorrow catches
            // both bills added at now.
            foreach (var bill in manager.Read(now.AddDays(-1), now.AddDays(1)).Items)
            {
                Console.WriteLine(bill);
            }

            // Bill.ID is a string, so it is parsed back into a Guid for the manager calls.
            var id = new Guid(rent.ID);
            Console.WriteLine("ReadById " + id + ":");
            Console.WriteLine(manager.ReadById(id));

            rent.BillStatus = BillStatus.Paid;
            Console.WriteLine("Update marking Rent Paid: " + manager.Update(id, rent));
            Console.WriteLine(manager.ReadById(id));

            Console.WriteLine("Delete Power: " + manager.Delete(new Guid(power.ID)));
            return 0;
        }
    }
}
