using System;

namespace SeltaDor
{
    /// <summary>
    /// Definition of a class that can get and submit DEX data
    /// </summary>
    public interface iDEXDataAccess
    {
        /// <summary>
        /// Gets the last time for remote accounting reading
        /// </summary>
        /// <returns></returns>
        DateTime GetLastRemoteAccountingDate();
        /// <summary>
        /// Gets the last dex reading date
        /// </summary>
        /// <param name="machID"></param>
        /// <returns></returns>
        DateTime GetLastDexDate(string machID);
        /// <summary>
        /// Assigns a new DEX date to a specified machine
        /// </summary>
        /// <param name="time"></param>
        /// <param name="machID"></param>
        bool AddLastDexDate(DateTime time, string machID);
        /// <summary>
        /// Assigns a new remote accounting date
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        bool AddLastRemoteAccountingDate(DateTime time);
        /// <summary>
        /// Adds a DEX event to the log
        /// </summary>
        /// <param name="type"></param>
        /// <param name="time"></param>
        /// <param name="machid"></param>
        /// <returns></returns>
        bool AddDEXEvent(string type, DateTime time, int machid);
        /// <summary>
        /// Gets the total value of cash sales for a specified machine since the specified date
        /// </summary>
        /// <param name="machID"></param>
        /// <param name="since"></param>
        /// <returns></returns>
        int getCashSalesValue(string machID, DateTime since);
        /// <summary>
        /// Gets the total number of cash sales for a specified machine since the specified date
        /// </summary>
        /// <param name="machID"></param>
        /// <param name="since"></param>
        /// <returns></returns>
        int getCashSales(string machID, DateTime since);
        /// <summary>
        /// Gets the total value of cashless sales for a specified machine since the specified date
        /// </summary>
        /// <param name="machID"></param>
        /// <param name="since"></param>
        /// <param name="cashlessID"></param>
        /// <returns></returns>
        int getCashlessSalesValue(string machID, DateTime since, char cashlessID);
        /// <summary>
        /// Gets the total number of cashless sales for a specified machine since the specified date
        /// </summary>
        /// <param name="machID"></param>
        /// <param name="since"></param>
        /// <param name="cashlessID"></param>
        /// <returns></returns>
        int getCashlessSales(string machID, DateTime since, char cashlessID);
        /// <summary>
        /// Gets the cashless vendor serial number
        /// </summary>
        /// <returns></returns>
        string getCashlessSerial();
        /// <summary>
        /// Gets the cashless vendor model number
        /// </summary>
        /// <returns></returns>
        string getCashlessModel();
        /// <summary>
        /// Gets the total value of sales for a specified machine since the specified date
        /// </summary>
        /// <param name="machID"></param>
        /// <param name="since"></param>
        /// <returns></returns>
        int getTotalSalesValue(string machID, DateTime since);
        /// <summary>
        /// Gets the total value of cash sales since the specified date
        /// </summary>
        /// <param name="since"></param>
        /// <returns></returns> 
        int getCashSalesValue(DateTime since);
        /// <summary>
        /// Gets the total number of sales for a specified selection for a machine
        /// </summary>
        /// <param name="selection"></param>
        /// <param name="machID"></param>
        /// <param name="since"></param>
        /// <returns></returns>
        int getSales(string selection, string machID, DateTime since);
        /// <summary>
        /// Gets the total value of sales for a specified selection for a machine
        /// </summary>
        /// <param name="selection"></param>
        /// <param name="machID"></param>
        /// <param name="since"></param>
        /// <returns></returns>
        int getSalesValue(string selection, string machID, DateTime since);
        /// <summary>
        /// Gets the number of DEX events
        /// </summary>
        /// <param name="MachID"></param>
        /// <param name="since"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        int getDEXEventCount(string MachID, DateTime since, string type);
    }
}
