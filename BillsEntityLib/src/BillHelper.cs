/*
 * Turns a status string into a BillStatus; Bill calls it to keep its enum status matching its
 * Status text.
 */
namespace BillsEntityLib
{
    public static class BillHelper
    {
        public static BillStatus Convert(string stat)
        {
            // Null or unmatched text, including different casing such as "paid", falls through the
            // switch and returns Empty.
            var bstat = BillStatus.Empty;
            switch (stat)
            {
                case "Unpaid":
                    bstat = BillStatus.Unpaid;
                    break;
                case "Paid":
                    bstat = BillStatus.Paid;
                    break;
                case "Empty":
                    bstat = BillStatus.Empty;
                    break;
            }

            return bstat;
        }
    }
}
