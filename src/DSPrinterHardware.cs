/*
 * Typed data set that the fetchers return: one table, PrinterHardware, a row per device and queue,
 * or per device and link in the link history. Written by hand with the members the fetchers use.
 */
using System;
using System.Data;

namespace solrilor.storage.hardware
{
    /// <summary>
    /// A DataSet whose only table is created in the constructor. The PrinterHardware property and
    /// Tables["PrinterHardware"] therefore return the same table object.
    /// </summary>
    public class DSPrinterHardware : DataSet
    {
        public DSPrinterHardware()
        {
            // WriteXml uses this name as the root element of the XML that the example prints.
            DataSetName = "DSPrinterHardware";
            PrinterHardware = new PrinterHardwareDataTable();
            // Adding the table to Tables lets code that looks the table up by name find it, and
            // puts its rows in WriteXml output.
            Tables.Add(PrinterHardware);
        }

        public PrinterHardwareDataTable PrinterHardware { get; private set; }

        public class PrinterHardwareDataTable : DataTable
        {
            /// <summary>
            /// The table name must stay "PrinterHardware". Filling looks the table up by this name,
            /// and WriteXml writes it as each row's element name.
            /// </summary>
            public PrinterHardwareDataTable() : base("PrinterHardware")
            {
                // Rows are filled by copying each result column into the table column of the same
                // name. The query's column names must match these names, and each value must
                // convert to the column's type.
                Columns.Add("id", typeof(int));
                Columns.Add("mac", typeof(string));
                Columns.Add("serial", typeof(string));
                Columns.Add("model", typeof(string));
                Columns.Add("queue", typeof(string));
                Columns.Add("account", typeof(string));
                Columns.Add("item_account", typeof(string));
                Columns.Add("cost", typeof(decimal));
                Columns.Add("color_multiplier", typeof(decimal));
                Columns.Add("is_color", typeof(int));
                // page_count has no typed property below, so callers read it as row["page_count"].
                Columns.Add("page_count", typeof(int));
                Columns.Add("initial_date", typeof(DateTime));
                Columns.Add("last_date", typeof(DateTime));
                Columns.Add("initial_counter", typeof(int));
                Columns.Add("last_counter", typeof(int));
                Columns.Add("initial_color_counter", typeof(int));
                Columns.Add("last_color_counter", typeof(int));
            }

            /// <summary>
            /// This cast only works because NewRowFromBuilder below builds a PrinterHardwareRow.
            /// Without that override, NewRow returns a plain DataRow and the cast throws
            /// InvalidCastException.
            /// </summary>
            public PrinterHardwareRow NewPrinterHardwareRow()
            {
                return (PrinterHardwareRow)NewRow();
            }

            public void AddPrinterHardwareRow(PrinterHardwareRow row)
            {
                Rows.Add(row);
            }

            /// <summary>
            /// Tells the DataTable which row class it holds, to match the rows that
            /// NewRowFromBuilder creates.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(PrinterHardwareRow);
            }

            /// <summary>
            /// NewRow calls this, so every row the table creates, including rows that fill code
            /// creates, is a PrinterHardwareRow.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new PrinterHardwareRow(builder);
            }
        }

        public class PrinterHardwareRow : DataRow
        {
            internal PrinterHardwareRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// Each getter casts the stored value directly. On a DBNull field the cast throws
            /// InvalidCastException, so callers check IsNull(column) before reading a nullable
            /// column, as the tests do for queue and the counters.
            /// </summary>
            public int id { get { return (int)this["id"]; } set { this["id"] = value; } }
            public string mac { get { return (string)this["mac"]; } set { this["mac"] = value; } }
            public string serial { get { return (string)this["serial"]; } set { this["serial"] = value; } }
            public string model { get { return (string)this["model"]; } set { this["model"] = value; } }
            public string queue { get { return (string)this["queue"]; } set { this["queue"] = value; } }
            public string account { get { return (string)this["account"]; } set { this["account"] = value; } }
            public string item_account { get { return (string)this["item_account"]; } set { this["item_account"] = value; } }
            public decimal cost { get { return (decimal)this["cost"]; } set { this["cost"] = value; } }
            public decimal color_multiplier { get { return (decimal)this["color_multiplier"]; } set { this["color_multiplier"] = value; } }
            public int is_color { get { return (int)this["is_color"]; } set { this["is_color"] = value; } }
            public DateTime initial_date { get { return (DateTime)this["initial_date"]; } set { this["initial_date"] = value; } }
            public DateTime last_date { get { return (DateTime)this["last_date"]; } set { this["last_date"] = value; } }
            public int initial_counter { get { return (int)this["initial_counter"]; } set { this["initial_counter"] = value; } }
            public int last_counter { get { return (int)this["last_counter"]; } set { this["last_counter"] = value; } }
            public int initial_color_counter { get { return (int)this["initial_color_counter"]; } set { this["initial_color_counter"] = value; } }
            public int last_color_counter { get { return (int)this["last_color_counter"]; } set { this["last_color_counter"] = value; } }

            /// <summary>
            /// Stores DBNull in account. After this, the account getter throws, and
            /// IsNull("account") is how to detect the value.
            /// </summary>
            public void SetaccountNull()
            {
                this["account"] = DBNull.Value;
            }

            public void Setitem_accountNull()
            {
                this["item_account"] = DBNull.Value;
            }
        }
    }
}
