/*
 * Sets the initial and last meter readings on each PrinterHardwareRow of a DSPrinterHardware set,
 * reading each device either as one counter or as split black-and-white and colour counters.
 * updateCounter first asks areCountersSplit whether the device has any split reading in the range.
 * updateCounterBegin and updateCounterEnd then each find a reading date with the min/max lookups
 * and load that one reading through get_counter. The split flag is passed down to both, so a
 * device is read in one mode for both ends of the period.
 */
using System;
using System.Data.OleDb;

namespace solrilor.storage.hardware
{
    public class CounterUpdater
    {
        /// <summary>
        /// Extra filter for the date lookups in split mode, so only readings that carry a positive
        /// black-and-white or colour value are chosen. It starts with a space so it can follow a
        /// parameter marker directly.
        /// </summary>
        string c_has_split_counters = " and (vlendbw > 0 or vlendcolor > 0) ";
        private string get_query_has_split_counters(bool shall_split_counters)
        {
            if (!shall_split_counters)
            {
                return "";
            }
            return c_has_split_counters;
        }
        /// <summary>
        /// Returns the earliest reading date at or after date for one device. min() yields DBNull
        /// when no row matches; the result then stays new DateTime(), which equals
        /// DateTime.MinValue, the value callers test for.
        /// </summary>
        private DateTime get_min_counter_date(OleDbConnection connection, OleDbTransaction transaction, int hdw, DateTime date, bool shall_split_counters)
        {
            DateTime min_counter_dt = new DateTime();

            string query = "select min(c2.dtread) from Tblcounterhdw c2 where c2.idprinterhdw = ? and c2.dtread >= ? " + get_query_has_split_counters(shall_split_counters);
            OleDbCommand command = new OleDbCommand(query, connection, transaction);

            // Order of Add matters: OLE DB fills "?" markers by position, device first, then date.
            command.Parameters.Add("hdw", OleDbType.Integer).Value = hdw;
            command.Parameters.Add("date", OleDbType.Date).Value = date;

            object o = command.ExecuteScalar();
            if (o != null && o != Convert.DBNull)
            {
                min_counter_dt = Convert.ToDateTime(o);
            }

            return min_counter_dt;
        }
        /// <summary>
        /// Mirror of get_min_counter_date: the latest reading date at or before date, or
        /// DateTime.MinValue when there is none.
        /// </summary>
        private DateTime get_max_counter_date(OleDbConnection connection, OleDbTransaction transaction, int hdw, DateTime date, bool shall_split_counters)
        {
            DateTime max_counter_dt = new DateTime();

            string query = "select max(c2.dtread) from Tblcounterhdw c2 where c2.idprinterhdw = ? and c2.dtread <= ?" + get_query_has_split_counters(shall_split_counters);
            OleDbCommand command = new OleDbCommand(query, connection, transaction);
            
            command.Parameters.Add("hdw", OleDbType.Integer).Value = hdw;
            command.Parameters.Add("date", OleDbType.Date).Value = date;

            object o = command.ExecuteScalar();
            if (o != null && o != Convert.DBNull)
            {
                max_counter_dt = Convert.ToDateTime(o);
            }
            
            return max_counter_dt;
        }
        /// <summary>
        /// Values of one reading. The Set flags tell a stored value from a null split column, since
        /// endBw and endColor stay 0 when the column is null.
        /// </summary>
        private class Counter
        {
            public DateTime date;
            public int end;
            public int endBw;
            public bool endBwSet = false;
            public int endColor;
            public bool endColorSet = false;
        }
        /// <summary>
        /// Loads one device's reading at an exact date. If no row matches, the returned Counter
        /// keeps its defaults: date DateTime.MinValue and all values 0.
        /// </summary>
        private Counter get_counter(OleDbConnection connection, OleDbTransaction transaction, int hdw, DateTime date)
        {
            string query =
                "select c.dtread, c.vlend, c.vlendbw, c.vlendcolor " +
                "from Tblcounterhdw c " +
                "where c.idprinterhdw = ? and c.dtread = ?";
            OleDbCommand command = new OleDbCommand(query, connection, transaction);

            command.Parameters.Add("hdw", OleDbType.Integer).Value = hdw;
            command.Parameters.Add("date", OleDbType.Date).Value = date;

            Counter counter = new Counter();
            using (OleDbDataReader reader = command.ExecuteReader())
            {
                if (reader.Read())
                {
                    counter.date = Convert.ToDateTime(reader[0]);
                    counter.end = Convert.ToInt32(reader[1]);
                    if (reader[2] != Convert.DBNull)
                    {
                        counter.endBw = Convert.ToInt32(reader[2]);
                        counter.endBwSet = true;
                    }
                    if (reader[3] != Convert.DBNull)
                    {
                        counter.endColor = Convert.ToInt32(reader[3]);
                        counter.endColorSet = true;
                    }
                }
            }

            return counter;
        }

        /// <summary>
        /// Reads an integer flag column: DBNull gives default_value, 1 gives true and any other int
        /// gives false. The cast unboxes, so a non-null value must be an Int32.
        /// </summary>
        private bool int_to_bool(object o, bool default_value)
        {
            if (o == Convert.DBNull)
            {
                return default_value;
            }

            return (int)o == 1;
        }

        public bool updateCounterBegin(OleDbConnection connection, OleDbTransaction transaction, DSPrinterHardware.PrinterHardwareRow printer, DateTime date, bool shall_split_counters)
        {
            // Get the counter at or before the start date.
            DateTime max_counter_dt = get_max_counter_date(connection, transaction, printer.id, date, shall_split_counters);
            // No reading at or before the start, for example a device first read after begin: fall
            // back to its earliest reading at or after begin.
            if (max_counter_dt == DateTime.MinValue)
            {
                max_counter_dt = get_min_counter_date(connection, transaction, printer.id, date, shall_split_counters);
            }

            // If neither lookup found a reading, max_counter_dt is still DateTime.MinValue and is
            // queried as such.
            Counter counter = get_counter(connection, transaction, printer.id, max_counter_dt);

            printer.initial_date = counter.date;

            if (shall_split_counters)
            {
                // In split mode initial_counter holds the black-and-white value; a null column
                // arrives as 0.
                printer.initial_counter = counter.endBw;
                printer.initial_color_counter = counter.endColor;
            }
            else
            {
                // A null is_color counts as a black-and-white device.
                if (int_to_bool(printer["is_color"], false))
                {
                    // Colour printers don't split the counters.
                    // However, in contrast to black-and-white printers, their vlend
                    // counter is stored in the colour counter instead of the black-and-white one.
                    printer.initial_color_counter = counter.end;
                }
                else
                {
                    printer.initial_counter = counter.end;
                }
            }

            // Returns true whether or not a reading was found.
            return true;
        }
        
        public bool updateCounterEnd(OleDbConnection connection, OleDbTransaction transaction, DSPrinterHardware.PrinterHardwareRow printer, DateTime date, bool shall_split_counters)
        {
            // Get the counter at or before the end date.
            DateTime max_counter_dt = get_max_counter_date(connection, transaction, printer.id, date, shall_split_counters);
            // There is no fallback to later readings here: with no reading at or before end, the
            // row's last values stay unchanged and false is returned.
            if (max_counter_dt == DateTime.MinValue)
            {
                return false;
            }

            Counter counter = get_counter(connection, transaction, printer.id, max_counter_dt);

            printer.last_date = counter.date;
            if (shall_split_counters)
            {
                printer.last_counter = counter.endBw;
                printer.last_color_counter = counter.endColor;
            }
            else
            {
                if (int_to_bool(printer["is_color"], false))
                {
                    // Colour printers don't split the counters.
                    // However, in contrast to black-and-white printers, their vlend
                    // counter is stored in the colour counter instead of the black-and-white one.
                    printer.last_color_counter = counter.end;
                }
                else
                {
                    printer.last_counter = counter.end;
                }
            }
            
            return true;
        }
        /// <summary>
        /// True when at least one reading in the inclusive range has a positive vlendbw or
        /// vlendcolor. Readings where both are 0 or null do not count, so a device with only vlend
        /// values is read in single-counter mode.
        /// </summary>
        public bool areCountersSplit(OleDbConnection connection, OleDbTransaction transaction, int hdw, DateTime begin, DateTime end)
        {
            string query = "select count(*) from tblcounterhdw p where p.idprinterhdw = ? and dtread between ? and ? and (vlendbw > 0 or vlendcolor > 0)";
            OleDbCommand command = new OleDbCommand(query, connection, transaction);
            command.Parameters.Add("hdw", OleDbType.Integer).Value = hdw;
            command.Parameters.Add("begin", OleDbType.Date).Value = begin;
            command.Parameters.Add("end", OleDbType.Date).Value = end;
            return Convert.ToInt32(command.ExecuteScalar()) > 0;
        }

        /// <summary>
        /// Handles rows one at a time, at four to six queries per device: the split check, two or
        /// three for the start and one or two for the end.
        /// </summary>
        public void updateCounter(DSPrinterHardware set, OleDbConnection connection, OleDbTransaction transaction, DateTime begin, DateTime end)
        {
            foreach (DSPrinterHardware.PrinterHardwareRow printer in set.PrinterHardware.Rows)
            {
                bool shall_split_counters = areCountersSplit(connection, transaction, printer.id, begin, end);

                updateCounterBegin(connection, transaction, printer, begin, shall_split_counters);
                updateCounterEnd(connection, transaction, printer, end, shall_split_counters);
            }
        }
    }
}
