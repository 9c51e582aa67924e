/*
 * Tests each job end to end. Every test builds a fresh temporary database from the schema plus a
 * SQL string, runs one fetcher inside a transaction, and turns the result into an array of typed
 * rows. It then compares chosen fields against expected values. The helpers are internal static,
 * so RuleTests reuses them, together with data, begin and end, through a using static directive.
 */
using System;
using System.Linq;
using solrilor.storage.hardware;
using Xunit;

namespace tests
{
    /// <summary>
    /// One test a job, on device 100 linked to printer 10 'HP1' and read three times, and the
    /// client-local printer 11 'LOC1' with a job before the period and one in it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The schema and this text run as one command, and other tests append more statements
        /// directly after it. Each statement here must therefore end with a semicolon.
        /// </summary>
        internal const string data = @"
insert into tblaccount values (1, 'Sales');
insert into tblcontainer values (1, 'pc-01', 4);
insert into printer (idprinter, nmprinter, dsudn, vlcostperpage, nucolormultiplier, stcolor, idcontainer, idaccount) values
    (10, 'HP1', 'hp1.udn', 0.05, 1, 0, null, 1), (11, 'LOC1', 'loc1.udn', 0.05, 1, 0, 1, 1), (12, 'HP2', 'hp2.udn', 0.1, 2, 1, null, 1);
insert into tblprinterhdw values (100, '00:11', 'S100', 'M1', 10, 1, null);
insert into tblcounterhdw (idcounterhdw, idprinterhdw, dtread, vlend) values
    (1, 100, '2026-01-01 00:00:00', 1000), (2, 100, '2026-01-15 00:00:00', 1500), (3, 100, '2026-02-01 00:00:00', 2000);
insert into jobhistory values (10, 2, '2026-01-15 00:00:00', 3, 2, 0), (11, null, '2025-12-20 10:00:00', 5, 1, 0),
    (11, null, '2026-01-12 10:00:00', 4, 1, 1);
";
        /// <summary>
        /// The period ends a day after device 100's last reading, so that reading falls inside the
        /// period and is expected as last counter 2000.
        /// </summary>
        internal static readonly DateTime begin = new DateTime(2026, 1, 1);
        internal static readonly DateTime end = new DateTime(2026, 2, 2);

        /// <summary>
        /// Keeps the fetcher's row order. The index-based assertions below depend on that order.
        /// </summary>
        internal static DSPrinterHardware.PrinterHardwareRow[] rows(DSPrinterHardware set)
        {
            return set.PrinterHardware.Rows.Cast<DSPrinterHardware.PrinterHardwareRow>().ToArray();
        }

        internal static DSPrinterHardware.PrinterHardwareRow[] summary(string data)
        {
            return rows(Database.run(data, (cn, tr) => new SummaryFetcher().fetch(cn, tr, begin, end, false)));
        }

        /// <summary>
        /// whereClause defaults to empty text. RuleTests passes a fragment that begins with "and".
        /// </summary>
        internal static DSPrinterHardware.PrinterHardwareRow[] billing(string data, bool use_history, string whereClause = "", bool alternative = false)
        {
            return rows(Database.run(data, (cn, tr) => new BillingFetcher().fetch(cn, tr, begin, end, alternative, use_history, whereClause)));
        }

        /// <summary>Initial and last black-and-white, then colour counters, null as -1.</summary>
        internal static int[] counters(DSPrinterHardware.PrinterHardwareRow row)
        {
            // Returns counters in a fixed order: black-and-white initial and last, then colour
            // initial and last. A null becomes -1 so whole arrays compare without DBNull. -1 can
            // only mark null while no real counter is -1.
            return new[] { "initial_counter", "last_counter", "initial_color_counter", "last_color_counter" }
                .Select(c => row.IsNull(c) ? -1 : (int)row[c]).ToArray();
        }

        private static void assert_client_local(DSPrinterHardware.PrinterHardwareRow row)
        {
            // A client-local row is expected to carry id -11, the printer name as queue, and the
            // container name in mac.
            Assert.Equal(new object[] { -11, "LOC1", "pc-01" }, new object[] { row.id, row.queue, row.mac });
            Assert.Equal(new[] { 5, 5, 0, 4 }, counters(row));
        }

        [Fact]
        public void Summary_counts_pages_per_queue_and_reads_the_period_counters()
        {
            DSPrinterHardware.PrinterHardwareRow[] table = summary(data);

            // The IsNull guard comes before reading queue, because summary rows may hold a null
            // queue and the typed getter would throw on them.
            Assert.Equal(6, table.Single(r => r.id == 100 && !r.IsNull("queue") && r.queue == "HP1")["page_count"]);
            Assert.Equal(new object[] { 100, 1000, new DateTime(2026, 1, 1), 2000, new DateTime(2026, 2, 1) },
                new object[] { table[0].id, table[0].initial_counter, table[0].initial_date, table[0].last_counter, table[0].last_date });
        }

        [Fact]
        public void Billing_by_current_links_reads_network_and_client_local_printers()
        {
            DSPrinterHardware.PrinterHardwareRow[] table = billing(data, false);

            // Only device 100 is linked in tblprinterhdw, so the expected rows are its HP1 row and
            // the client-local printer's row.
            Assert.Equal(2, table.Length);
            Assert.Equal(new object[] { 100, "HP1", "Sales" }, new object[] { table[0].id, table[0].queue, table[0].account });
            Assert.Equal(new[] { 1000, 2000, -1, -1 }, counters(table[0]));
            assert_client_local(table[1]);
        }

        [Fact]
        public void Billing_by_link_history_splits_the_period_at_each_link()
        {
            // Device 100 is linked to HP1 before the period and to HP2 within it. HP2 is inserted
            // with colour flag 1 and cost 0.1.
            DSPrinterHardware.PrinterHardwareRow[] table = billing(data + "insert into tblhdwhistory values (100, 10, '2025-06-01 00:00:00'), (100, 12, '2026-01-20 00:00:00');", true);

            Assert.Equal(3, table.Length);
            Assert.Equal(new object[] { 100, "HP1", new DateTime(2026, 1, 1), new DateTime(2026, 1, 15) },
                new object[] { table[0].id, table[0].queue, table[0].initial_date, table[0].last_date });
            // The HP1 segment is expected to end at reading 1500, the last reading before the link
            // to HP2. The HP2 segment starts at that same reading, and its counts appear in the
            // colour slots.
            Assert.Equal(new[] { 1000, 1500, -1, -1 }, counters(table[0]));
            Assert.Equal(new object[] { 100, "HP2" }, new object[] { table[1].id, table[1].queue });
            Assert.Equal(new[] { -1, -1, 1500, 2000 }, counters(table[1]));
            // In both billing modes, the client-local row is expected after the device rows.
            assert_client_local(table[2]);
        }
    }
}
