/*
 * Builds the empty table shapes that connectors fill and pass to the host: users, fingerprint
 * templates and movements. Each call makes a new DataTable with columns only, so callers never
 * share rows. A user row can carry whole tables in its fingers, faces and palms cells, for example
 * a table from GenerateFingerTable holding one row per template.
 */
namespace AccessUtils
{
    using System;
    using System.Data;

    /// <summary>
    /// Tables that the connectors hand to the host.
    /// </summary>
    public static class AccessUtils
    {
        /// <summary>
        /// One row a user.
        /// </summary>
        /// <returns></returns>
        public static DataTable GenerateUserInformationTable()
        {
            DataTable table = new DataTable("UserInformation");
            // dwEnrollNumber is an int here and in the movement table, which lets movements be
            // matched to users.
            table.Columns.Add("dwEnrollNumber", typeof(int));
            table.Columns.Add("name", typeof(string));
            table.Columns.Add("password", typeof(string));
            table.Columns.Add("privilege", typeof(int));
            table.Columns.Add("enabled", typeof(bool));
            table.Columns.Add("cardNumber", typeof(string));
            // Cells of this type hold a whole nested table per user; a cell left unset reads as
            // DBNull.
            table.Columns.Add("fingers", typeof(DataTable));
            table.Columns.Add("hasAccess", typeof(bool));
            table.Columns.Add("group", typeof(int));
            table.Columns.Add("faces", typeof(DataTable));
            table.Columns.Add("palms", typeof(DataTable));
            return table;
        }

        /// <summary>
        /// One row a fingerprint template.
        /// </summary>
        /// <returns></returns>
        public static DataTable GenerateFingerTable()
        {
            DataTable table = new DataTable("Fingers");
            table.Columns.Add("fingerIndex", typeof(int));
            table.Columns.Add("template", typeof(string));
            table.Columns.Add("flag", typeof(int));
            // A template can be kept as a string, as raw bytes, or both.
            table.Columns.Add("templateBytes", typeof(byte[]));
            return table;
        }

        /// <summary>
        /// One row a movement.
        /// </summary>
        /// <returns></returns>
        public static DataTable GenerateGeneralLogTable()
        {
            DataTable table = new DataTable("GeneralLog");
            table.Columns.Add("dwEnrollNumber", typeof(int));
            table.Columns.Add("dwVerifyMode", typeof(int));
            table.Columns.Add("dwInOutMode", typeof(int));
            table.Columns.Add("dateTime", typeof(DateTime));
            return table;
        }
    }
}
