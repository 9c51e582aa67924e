/*
 * Builds billing rows for network printer hardware from the history of which print queue each
 * device was linked to. fill lists the devices that have a counter read in the period. For each
 * device, fillHdw splits the period into one segment per queue, starting from the last link made
 * before the period. Each segment becomes a row carrying device, queue, account and cost data. The
 * row is added only if CounterUpdater accepts both its begin and its end counters.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;

namespace solrilor.storage.hardware
{
    public class NetworkPrinterHardwareFiller
    {
        /// <summary>
        /// Holds one queue link of a device with that queue's pricing and account data; any field
        /// whose column is DB null keeps its default value.
        /// </summary>
        private class HdwHistory
        {
            public string printerName;
            public string accountName;
            public string itemAccountName;
            public decimal pageCost;
            public decimal colorMultiplier;
            public int isColored;
            public DateTime linkTime;
        }

        private class Hdw
        {
            public int id;
            public string mac;
            public string serial;
            public string device;
        }


        /// <summary>
        /// Returns links from previous_date through end in ascending link time, so consecutive
        /// entries form adjacent segments. Parameters are added in placeholder order because OleDb
        /// binds ? by position, not by name.
        /// </summary>
        private List<HdwHistory> get_hardware_history(OleDbConnection cn, OleDbTransaction tr, string printerCol, int hdw, DateTime previous_date, DateTime end, string whereClause)
        {
            string strCmd = "select q." + printerCol + @" as queue, a.nmaccount as account, ia.dsItem as item_account,
q.vlcostperpage as cost, q.nucolormultiplier as color_multiplier, q.stcolor, hh.dtlink from (((tblhdwhistory hh inner join printer q
on q.idprinter = hh.idprinter) left outer join tblaccount a
on q.idaccount = a.idaccount)
left outer join tblitemaccount ia on q.iditemaccount = ia.iditemaccount)
where hh.idprinterhdw = ? and hh.dtlink between ? and ? " + whereClause + " order by hh.dtlink asc";
            OleDbCommand cmd = new OleDbCommand(strCmd, cn, tr);



            cmd.Parameters.Add("hdw", OleDbType.Integer);
            cmd.Parameters["hdw"].Value = hdw;

            cmd.Parameters.Add("previous_date", OleDbType.Date);
            cmd.Parameters["previous_date"].Value = previous_date;

            cmd.Parameters.Add("end", OleDbType.Date);
            cmd.Parameters["end"].Value = end;

            return make_hdw_history_list(cmd);
        }


        /// <summary>
        /// Used as a fallback to read the device's current queue. The first ? is the selected
        /// dtlink, so begin is added before the device id.
        /// </summary>
        private List<HdwHistory> get_current_hdw(OleDbConnection cn, OleDbTransaction tr, string printerCol, int hdw, DateTime begin, string whereClause)
        {
            string strCmd = "select q." + printerCol + @" as queue, a.nmaccount as account, ia.dsItem as item_account,
q.vlcostperpage as cost, q.nucolormultiplier as color_multiplier, q.stcolor, ? as dtlink from (((tblprinterhdw h inner join printer q
on q.idprinter = h.idprinter) left outer join tblaccount a
on q.idaccount = a.idaccount)
left outer join tblitemaccount ia on q.iditemaccount = ia.iditemaccount) 
where h.idprinterhdw = ? " + whereClause;
            OleDbCommand cmd = new OleDbCommand(strCmd, cn, tr);

            cmd.Parameters.Add("begin", OleDbType.Date);
            cmd.Parameters["begin"].Value = begin;
            cmd.Parameters.Add("hdw", OleDbType.Integer);
            cmd.Parameters["hdw"].Value = hdw;

            return make_hdw_history_list(cmd);
        }


        /// <summary>
        /// Collapses consecutive rows with the same queue name into the first of them, so A, A, B
        /// yields two entries, while A, B, A keeps all three. lastName starts empty, so a first row
        /// whose queue is null or empty is also skipped.
        /// </summary>
        private List<HdwHistory> make_hdw_history_list(OleDbCommand cmd)
        {
            List<HdwHistory> historyList = new List<HdwHistory>();
            string lastName = "";
            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    HdwHistory h = new HdwHistory();

                    h.printerName = Convert.ToString(reader["queue"]);

                    if (h.printerName == lastName)
                    {
                        continue;
                    }
                    lastName = h.printerName;

                    h.pageCost = Convert.ToDecimal(reader["cost"]);
                    h.linkTime = Convert.ToDateTime(reader["dtlink"]);

                    object value = reader["account"];
                    if (value != DBNull.Value)
                    {
                        h.accountName = Convert.ToString(value);
                    }
                    value = reader["item_account"];
                    if (value != DBNull.Value)
                    {
                        h.itemAccountName = Convert.ToString(value);
                    }

                    value = reader["color_multiplier"];
                    if (value != DBNull.Value)
                    {
                        h.colorMultiplier = Convert.ToDecimal(value);
                    }

                    value = reader["stcolor"];
                    if (value != DBNull.Value)
                    {
                        h.isColored = Convert.ToInt32(value);
                    }
                    historyList.Add(h);
                }
            }

            return historyList;
        }

        /// <summary>
        /// Finds the last link made before begin, so the queue active at the start of the period is
        /// included. When there is no earlier link, max returns DB null and begin is used instead.
        /// </summary>
        private DateTime get_min_history_date(OleDbConnection cn, OleDbTransaction tr, int hdw, DateTime begin)
        {
            OleDbCommand cmd = new OleDbCommand("select max(hh.dtlink) from tblhdwhistory hh where hh.idprinterhdw = ? and hh.dtlink < ?", cn, tr);

            cmd.Parameters.Add("hdw", OleDbType.Integer);
            cmd.Parameters["hdw"].Value = hdw;

            cmd.Parameters.Add("begin", OleDbType.Date);
            cmd.Parameters["begin"].Value = begin;

            object v = cmd.ExecuteScalar();

            if (v == null || v == DBNull.Value)
            {
                return begin;
            }

            return Convert.ToDateTime(v);
        }


        private List<Hdw> get_hdws(OleDbConnection cn, OleDbTransaction tr, DateTime begin, DateTime end, string whereClause)
        {
            // Lists only devices with at least one counter read between begin and end, ordered by
            // device id.
            OleDbCommand cmd = new OleDbCommand(@"select idprinterhdw, dsmac, dsserial, dsdevice from Tblprinterhdw h left join printer q on h.idprinter = q.idprinter where exists (select * from Tblcounterhdw c where c.idprinterhdw = h.idprinterhdw and c.dtread between ? and ?) order by h.idprinterhdw", cn, tr);

            cmd.Parameters.Add("begin", OleDbType.Date);
            cmd.Parameters["begin"].Value = begin;

            cmd.Parameters.Add("end", OleDbType.Date);
            cmd.Parameters["end"].Value = end;

            List<Hdw> list = new List<Hdw>();

            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    Hdw h = new Hdw();
                    h.id = Convert.ToInt32(reader["idprinterhdw"]);
                    h.mac = Convert.ToString(reader["dsmac"]);
                    h.serial = Convert.ToString(reader["dsserial"]);
                    h.device = Convert.ToString(reader["dsdevice"]);
                    list.Add(h);
                }

            }
            return list;
        }

        private void fillHdw(DSPrinterHardware set, OleDbConnection cn, OleDbTransaction tr, Hdw hdw, string printerCol, DateTime begin, DateTime end, string whereClause)
        {
            DateTime minHistoryDate = get_min_history_date(cn, tr, hdw.id, begin);

            List<HdwHistory> historyList = get_hardware_history(cn, tr, printerCol, hdw.id, minHistoryDate, end, whereClause);

            // When there is no link in the range, the device stays on its current queue, and that
            // queue's link time is set to begin.
            if (historyList.Count == 0)
            {
                historyList = get_current_hdw(cn, tr, printerCol, hdw.id, begin, whereClause);
            }

            CounterUpdater updater = new CounterUpdater();

            for (int i = 0; i < historyList.Count; i++)
            {
                DSPrinterHardware.PrinterHardwareRow row = set.PrinterHardware.NewPrinterHardwareRow();
                row.id = hdw.id;
                row.mac = hdw.mac;
                row.serial = hdw.serial;
                row.model = hdw.device;

                HdwHistory h = historyList[i];

                row.queue = h.printerName;
                if (h.accountName == null)
                {
                    row.SetaccountNull();
                }
                else
                {
                    row.account = h.accountName;
                }
                if (h.itemAccountName == null)
                {
                    row.Setitem_accountNull();
                }
                else
                {
                    row.item_account = h.itemAccountName;
                }
                row.cost = h.pageCost;
                row.color_multiplier = h.colorMultiplier;
                row.is_color = h.isColored;

                // The first segment starts at begin even if its link came earlier. Each segment
                // ends where the next link starts, and the last one ends at end. For example, with
                // a link to A before begin and a link to B at time t inside the period, A covers
                // begin to t and B covers t to end.
                DateTime realBegin = begin;
                DateTime realEnd = end;

                if (i != 0)
                {
                    realBegin = h.linkTime;
                }

                if (i != historyList.Count - 1)
                {
                    realEnd = historyList[i + 1].linkTime;
                }

                // Called with the whole period's bounds, not the segment's.
                bool split = updater.areCountersSplit(cn, tr, hdw.id, begin, end);

                // updateCounterEnd runs only when updateCounterBegin succeeds, and the row is
                // dropped unless both succeed.
                if (updater.updateCounterBegin(cn, tr, row, realBegin, split) && updater.updateCounterEnd(cn, tr, row, realEnd, split))
                {
                    set.PrinterHardware.AddPrinterHardwareRow(row);
                }
            }
        }

        public void fill(DSPrinterHardware set, OleDbConnection cn, OleDbTransaction tr, DateTime begin, DateTime end, bool useAlternativeName, string whereClause)
        {
            // Queue names come from dsudn when the alternative name is requested, otherwise from
            // nmprinter.
            string printerCol = "nmprinter";
            if (useAlternativeName)
            {
                printerCol = "dsudn";
            }

            List<Hdw> list = get_hdws(cn, tr, begin, end, whereClause);

            foreach (Hdw h in list)
            {
                fillHdw(set, cn, tr, h, printerCol, begin, end, whereClause);

            }


        }
    }
}
