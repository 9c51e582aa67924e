/*
 * Checks the rules behind the billing and summary jobs, using JobTests' data, helpers and period.
 * Each test appends its own inserts to the shared SQL and asserts on rows picked by device id, so
 * the assertions do not depend on row order. Absent counters are compared as -1 through counters.
 */
using System;
using System.Linq;
using solrilor.storage.hardware;
using Xunit;
using static tests.JobTests;

namespace tests
{
    /// <summary>
    /// The rules the jobs rest on, on the jobs' data and three more devices: 200 on HP1 with split
    /// readings, 201 on the colour printer HP2, and 202 on HP1, first read after the start.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Inserts with column lists leave every unlisted column to the schema's defaults. Device
        /// 200 has a reading the day before the period starts, and another at the start whose split
        /// values are zero.
        /// </summary>
        private const string devices = data + @"
insert into printer (idprinter, nmprinter, dsudn, vlcostperpage, stcolor) values (13, 'NOACC', 'noacc.udn', 0.02, 0);
insert into tblprinterhdw (idprinterhdw, dsmac, idprinter) values (200, '00:20', 10), (201, '00:21', 12), (202, '00:22', 10);
insert into tblcounterhdw (idprinterhdw, dtread, vlend, vlendbw, vlendcolor) values
    (200, '2025-12-31 00:00:00', 900, 600, 300), (200, '2026-01-01 00:00:00', 999, 0, 0),
    (200, '2026-01-20 00:00:00', 1200, 800, 400), (200, '2026-02-01 00:00:00', 1300, null, null),
    (201, '2026-01-01 00:00:00', 100, null, null), (201, '2026-02-01 00:00:00', 150, null, null),
    (202, '2026-01-10 00:00:00', 50, null, null), (202, '2026-01-25 00:00:00', 80, null, null);
";

        private static DSPrinterHardware.PrinterHardwareRow[] of(DSPrinterHardware.PrinterHardwareRow[] table, int id)
        {
            return table.Where(r => r.id == id).ToArray();
        }

        [Fact]
        public void Meter_readings_split_colour_and_first_reading_after_start()
        {
            DSPrinterHardware.PrinterHardwareRow[] table = billing(devices, false);

            // Device 200 is expected to take 600/300 from the reading before the start, not the
            // zero split at the start. It takes 800/400 from the mid-period reading, not the final
            // reading whose split values are null.
            Assert.Equal(new[] { 600, 800, 300, 400 }, counters(of(table, 200).Single()));
            // Device 201 is on colour printer HP2, so its plain totals 100 and 150 are expected in
            // the colour slots.
            Assert.Equal(new[] { -1, -1, 100, 150 }, counters(of(table, 201).Single()));
            DSPrinterHardware.PrinterHardwareRow late = of(table, 202).Single();
            Assert.Equal(new[] { 50, 80, -1, -1 }, counters(late));
            // Device 202 was first read after the period began. That first reading supplies both
            // its initial counter and its initial date.
            Assert.Equal(new DateTime(2026, 1, 10), late.initial_date);
        }

        [Fact]
        public void Link_history_current_printer_repeated_link_unread_link_and_no_account()
        {
            DSPrinterHardware.PrinterHardwareRow[] table = billing(devices + @"insert into tblhdwhistory values
                (100, 10, '2025-06-01 00:00:00'), (100, 10, '2026-01-10 00:00:00'),
                (202, 12, '2025-06-01 00:00:00'), (202, 13, '2026-01-05 00:00:00');", true);

            // Two history rows linking device 100 to the same printer are expected to yield one
            // row covering the whole period.
            DSPrinterHardware.PrinterHardwareRow repeated = of(table, 100).Single();
            Assert.Equal(new[] { 1000, 2000, -1, -1 }, counters(repeated));
            // Device 201 has no history rows, yet it is still expected, under its current printer.
            DSPrinterHardware.PrinterHardwareRow current = of(table, 201).Single();
            Assert.Equal("HP2", current.queue);
            Assert.Equal(new[] { -1, -1, 100, 150 }, counters(current));
            DSPrinterHardware.PrinterHardwareRow linked = of(table, 202).Single();
            // Device 202's last link before its first reading is to printer 13. Printer 13 was
            // inserted without idaccount, so the row's account is null.
            Assert.Equal("NOACC", linked.queue);
            Assert.True(linked.IsNull("account"));
            Assert.Equal(new[] { 50, 80, -1, -1 }, counters(linked));
        }

        [Fact]
        public void Billing_where_clause_alternative_name_and_client_local_containers()
        {
            // The fragment keeps only printer 12, leaving device 201.
            Assert.Equal(new[] { 201 }, billing(devices, false, " and q.idprinter = 12").Select(r => r.id));

            DSPrinterHardware.PrinterHardwareRow[] table = billing(data + @"insert into tblcontainer values (2, 'srv-01', 3);
                insert into printer (idprinter, nmprinter, dsudn, vlcostperpage, idcontainer) values (14, 'LOC2', 'loc2.udn', 0.05, 2);
                insert into jobhistory values (14, null, '2026-01-12 10:00:00', 7, 1, 0);", false, "", true);
            // With alternative set, queue is expected to hold dsudn instead of nmprinter.
            // Container 2 differs from pc-01 only in its third value, and its printer LOC2 is
            // expected to be missing.
            Assert.Equal(new[] { "hp1.udn", "loc1.udn" }, table.Select(r => r.queue));
        }

        [Fact]
        public void Summary_pages_per_queue_within_the_period()
        {
            DSPrinterHardware.PrinterHardwareRow[] table = summary(data + @"insert into tblcounterhdw values (4, 100, '2025-12-15 00:00:00', 900, null, null);
                insert into jobhistory values (12, 3, '2026-02-01 00:00:00', 2, 1, 1), (10, 4, '2025-12-15 00:00:00', 10, 1, 0);");

            // The job on printer 12 at the end of the period is expected to count (2). The job on
            // printer 10 before the start is not, which leaves HP1 at 6. Rows are ordered by queue
            // so the comparison does not depend on row order.
            Assert.Equal(new object[] { 6, 2 }, table.Where(r => !r.IsNull("queue")).OrderBy(r => r.queue).Select(r => r["page_count"]));
        }
    }
}
