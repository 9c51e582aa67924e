/*
 * Builds a DSPrinterHardware data set that summarises each hardware device over a date range,
 * using three queries on the caller's connection and transaction. fetch first fills the
 * PrinterHardware table with device identity, queue and printed pages. Two passes then write the
 * initial and last meter readings and their dates into those rows. The counter passes match on the
 * id column, so they only take effect after the fill has created the rows.
 */
using System;
using System.Data.OleDb;

namespace solrilor.storage.hardware
{
    public class SummaryFetcher
    {
        /// <summary>
        /// The flag only chooses whether the queue column comes from dsudn or nmprinter. The inner
        /// join with the date filter keeps only devices that have at least one reading in the
        /// range. Jobs are reached through those readings, so page_count is pages times copies
        /// summed over them; a 3-page job with 2 copies adds 6. Grouping includes the queue name,
        /// so a device that printed through two queues gives two rows.
        /// </summary>
        private string get_printer_hardware_query_text(bool shall_use_alternative_printer_name)
        {
             return string.Format(
             "select p.idprinterhdw as id, p.dsmac as mac, p.dsserial as serial, p.dsdevice as model, q.{0} as queue, " +
             "sum (j.nupages * j.nucopies) as page_count " +
             "from ((tblprinterhdw p inner join tblcounterhdw c on p.idprinterhdw = c.idprinterhdw) left outer join jobhistory j on j.idcounterhdw = c.idcounterhdw) left outer join printer q on q.idprinter = j.idprinter " +
             "where c.dtread between ? and ? " +
             "group by p.idprinterhdw, p.dsmac, p.dsserial, p.dsdevice, q.{0} order by p.idprinterhdw", (shall_use_alternative_printer_name)?("dsudn"):("nmprinter"));
        }
        private void fill_printer_hardware(DSPrinterHardware set, OleDbConnection connection, OleDbTransaction transaction, DateTime begin, DateTime end, bool shall_use_alternative_printer_name)
        {
            OleDbDataAdapter adapter = new OleDbDataAdapter();

            // OLE DB binds "?" markers by position, so begin must be added before end whatever the
            // parameters are named.
            OleDbCommand command = new OleDbCommand(get_printer_hardware_query_text(shall_use_alternative_printer_name), connection, transaction);
            command.Parameters.Add("begin", OleDbType.Date).Value = begin;
            command.Parameters.Add("end", OleDbType.Date).Value = end;

            // Timeout in seconds for the grouped join over the whole range.
            command.CommandTimeout = 600;

            adapter.SelectCommand = command;
            adapter.Fill(set, "PrinterHardware");
        }
        /// <summary>
        /// For every reading the query returns, the first row with the same id gets the reading's
        /// vlend and dtread in the named columns. Readings for devices that are not in the table
        /// are passed over.
        /// </summary>
        private void update_counter(string query, string counter_to_update, string date_to_update, DSPrinterHardware set, OleDbConnection connection, OleDbTransaction transaction, DateTime date)
        {
            OleDbCommand command = new OleDbCommand(query, connection, transaction);
            command.Parameters.Add("date", OleDbType.Date);
            command.Parameters["date"].Value = date;

            using (OleDbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    foreach (DSPrinterHardware.PrinterHardwareRow row in set.PrinterHardware.Rows)
                    {
                        if (row.id == Convert.ToInt32(reader["idprinterhdw"]))
                        {
                            row[counter_to_update] = Convert.ToInt32(reader["vlend"]);
                            row[date_to_update] = Convert.ToDateTime(reader["dtread"]);
                            break;
                        }
                    }
                }
            }
        }
        private void update_counter_end(DSPrinterHardware set, OleDbConnection connection, OleDbTransaction transaction, DateTime end)
        {
            // Per device, the latest reading at or before end.
            update_counter("select c.idprinterhdw, c.dtread, c.vlend from tblcounterhdw c where c.dtread = (select max(c2.dtread) from tblcounterhdw c2 where c.idprinterhdw = c2.idprinterhdw and c2.dtread <= ?)", "last_counter", "last_date", set, connection, transaction, end);
        }
        private void update_counter_begin(DSPrinterHardware set, OleDbConnection connection, OleDbTransaction transaction, DateTime begin)
        {
            // Per device, the earliest reading at or after begin.
            update_counter("select c.idprinterhdw, c.dtread, c.vlend from tblcounterhdw c where c.dtread = (select min(c2.dtread) from tblcounterhdw c2 where c.idprinterhdw = c2.idprinterhdw and c2.dtread >= ?)", "initial_counter", "initial_date", set, connection, transaction, begin);
        }
        public DSPrinterHardware fetch(OleDbConnection connection, OleDbTransaction transaction, DateTime begin, DateTime end, bool shall_use_alternative_printer_name)
        {
            DSPrinterHardware set = new DSPrinterHardware();
            fill_printer_hardware(set, connection, transaction, begin, end, shall_use_alternative_printer_name);
            update_counter_begin(set, connection, transaction, begin);
            update_counter_end(set, connection, transaction, end);
            return set;
        }
    }
}
