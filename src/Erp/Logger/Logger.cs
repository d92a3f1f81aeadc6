using System;
using SubSonic.Generated;
using System.Data;

namespace Erp.Logger
{
    public class Logger
    {
        public void WriteLog(string CustomerID, string logEvent, string logContent)
        {
            LogCustomer log = new LogCustomer();
            log.CuId = CustomerID;
            // The timestamp is the server's local time from DateTime.Now, not UTC.
            log.Dt = DateTime.Now;
            log.EventX = logEvent;
            log.Content = logContent;
            // Nothing is stored until Save runs, so set every field before calling it.
            log.Save();

        }
        public DataSet GetLogCustomer(string CustomerID)
        {
            SubSonic.Query query = LogCustomer.CreateQuery();
            // Returns only the log rows whose CuId equals the given customer ID.
            DataSet dt = query.AddWhere(LogCustomer.Columns.CuId, CustomerID).ExecuteDataSet();
            return dt;
        }
    }
}
