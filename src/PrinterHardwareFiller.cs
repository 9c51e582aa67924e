/*
 * Runs a caller-supplied query, binding begin and end to its first two placeholders, and appends
 * the rows to the set's PrinterHardware table.
 */
using System;
using System.Data.OleDb;

namespace solrilor.storage.hardware
{
    public class PrinterHardwareFiller
    {
        public void fill(DSPrinterHardware set, OleDbConnection connection, OleDbTransaction transaction, DateTime begin, DateTime end, string query)
        {
            OleDbDataAdapter adpt = new OleDbDataAdapter();
            OleDbCommand cmd = new OleDbCommand(query, connection, transaction);

            cmd.Parameters.Add("begin", OleDbType.Date).Value = begin;
            cmd.Parameters.Add("end", OleDbType.Date).Value = end;
            // Allows up to ten minutes.
            cmd.CommandTimeout = 600;
            adpt.SelectCommand = cmd;
            adpt.Fill(set, "PrinterHardware");
        }
    }
}
