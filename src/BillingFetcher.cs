/*
 * Builds a DSPrinterHardware set of per-printer page counts for a billing period from two sources
 * on the caller's connection and transaction. Network hardware rows come either from queue link
 * history through NetworkPrinterHardwareFiller or from a direct query whose counters
 * CounterUpdater then sets. Rows for printers in containers of type 4 are always appended
 * afterwards from summed job history, and their counters are then shifted by the jobs printed
 * before the period. whereClause is appended to every query text built here.
 */
using System;
using System.Data.OleDb;

namespace solrilor.storage.hardware
{
    public class BillingFetcher
    {
        private string get_billing_network_printers_query_text(bool shall_use_alternative_printer_name, string whereClause)
        {
            // The chosen column is substituted for {0}; PrinterHardwareFiller binds begin and end
            // to the two ? placeholders, so a device appears only if it has a counter read in the
            // period.
            return string.Format(@"select p.idprinterhdw as id, p.dsmac as mac, p.dsserial as serial, p.dsdevice as model, 
                q.{0} as queue, a.nmaccount as account, ia.dsItem as item_account, q.vlcostperpage as cost, q.nucolormultiplier as color_multiplier, q.stcolor as is_color
                from (((tblprinterhdw p left outer join printer q on q.idprinter = p.idprinter) left outer join tblaccount a on p.idaccount = a.idaccount)
                left outer join tblitemaccount ia on p.iditemaccount = ia.iditemaccount) 
                where exists (select * from tblcounterhdw c where c.idprinterhdw = p.idprinterhdw and c.dtread between ? and ?) " 
                + whereClause + " order by p.idprinterhdw", (shall_use_alternative_printer_name ? "dsudn" : "nmprinter"));
        }


        private string get_client_local_printers_query_text(bool shall_use_alternative_printer_name, string whereClause)
        {
            // Ids are negated so update_client_local_initial_counter can match these rows again. A
            // job of 3 pages and 2 copies adds 6 to last_counter when stcolor is 0, or 6 to
            // last_color_counter when it is 1. Initial counters start at 0 here.
            return string.Format(@"select -1 * q.idprinter as id,min(j.dtstart) as initial_date, max(j.dtstart) as last_date, 
0 as initial_counter, 0 as initial_color_counter,
 sum(j.nupages * j.nucopies * -1 * (j.stcolor-1))  as last_counter, 
 sum(j.nupages * j.nucopies * j.stcolor) as last_color_counter, c.nmcontainer as mac, q.{0} as queue, a.nmaccount as account, ia.dsItem as item_account, q.vlcostperpage as cost, 
q.nucolormultiplier as color_multiplier
from ((((jobhistory j inner join printer q on q.idprinter = j.idprinter) 
inner join tblcontainer c on c.idcontainer = q.idcontainer) left outer join tblaccount a on q.idaccount = a.idaccount)
left outer join tblitemaccount ia on q.iditemaccount = ia.iditemaccount)
where c.idtype = 4 and j.dtstart between ? and ? " + whereClause + @" 
group by q.idprinter, c.nmcontainer, q.{0}, a.nmaccount, ia.dsitem, q.vlcostperpage, 
q.nucolormultiplier 
", (shall_use_alternative_printer_name ? "dsudn" : "nmprinter"));
        }

        private void update_client_local_initial_counter(DSPrinterHardware set, OleDbConnection connection, OleDbTransaction transaction, DateTime date, string whereClause)
        {
            // Sums the same mono and color pages, but for jobs before the period start.
            string query = @"select j.idprinter, sum(j.nupages * j.nucopies * -1 * (j.stcolor-1)) as pb_counter, sum(j.nupages * j.nucopies * j.stcolor) as color_counter
from ((jobhistory j inner join printer q on q.idprinter = j.idprinter)
inner join tblcontainer c on q.idcontainer = c.idcontainer)
where c.idtype = 4 and dtstart < ? " + whereClause + @"
group by j.idprinter";
            OleDbCommand cmd = new OleDbCommand(query, connection, transaction);
            // A timeout of 0 lets the query run without a time limit.
            cmd.CommandTimeout = 0;
            cmd.Parameters.Add("date", OleDbType.Date);
            cmd.Parameters["date"].Value = date;
            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {


                    foreach (DSPrinterHardware.PrinterHardwareRow row in set.PrinterHardware.Rows)
                    {
                        // Reader ids are negated to match the row ids, so printer 17 matches row
                        // id -17.
                        if (row.id == Convert.ToInt32(reader["idprinter"]) * -1)
                        {
                            row.initial_counter = Convert.ToInt32(reader["pb_counter"]);
                            // Turns the in-period total into a running counter: with 100 pages
                            // before the period and 40 inside it, initial_counter becomes 100 and
                            // last_counter 140.
                            row.last_counter += row.initial_counter;

                            row.initial_color_counter = Convert.ToInt32(reader["color_counter"]);
                            row.last_color_counter += row.initial_color_counter;

                            break;
                        }
                    }
                }
            }
        }

        public DSPrinterHardware fetch(
            OleDbConnection connection, OleDbTransaction transaction, DateTime begin,
            DateTime end, bool shall_use_alternative_printer_name, bool use_history, string whereClause)
        {
            DSPrinterHardware set = new DSPrinterHardware();
            PrinterHardwareFiller filler = new PrinterHardwareFiller();


            if (use_history)
            {
                new NetworkPrinterHardwareFiller().fill(set, connection, transaction, begin, end, shall_use_alternative_printer_name, whereClause);
            }
            else
            {
                filler.fill(set, connection, transaction, begin, end, get_billing_network_printers_query_text(shall_use_alternative_printer_name, whereClause));
                CounterUpdater updater = new CounterUpdater();
                updater.updateCounter(set, connection, transaction, begin, end);
            }
            filler.fill(set, connection, transaction, begin, end, get_client_local_printers_query_text(shall_use_alternative_printer_name, whereClause));
            // This must run after the local rows are filled, because it only updates rows already
            // in the set.
            update_client_local_initial_counter(set, connection, transaction, begin, whereClause);
            return set;
        }
    }
}
