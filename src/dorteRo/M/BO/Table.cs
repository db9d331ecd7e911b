/*
 * Builds HTML markup as strings from DataTable rows, as checkbox-and-button list items or as
 * multi-line grid tables, and also wraps a few database lookups and an error logger. The table
 * builders share one path: they join each row's key columns into an HTML-encoded row id, emit
 * optional checkbox, button and sequence-number cells that span the stacked lines, then emit one
 * cell per column spec, formatting each value by the same leading-zero and decimal rules.
 * ScriptAttribute builds every per-row click script from a caller-supplied format template and the
 * raw row key. Builders that take a start index write the running number back into an Index column
 * of the DataTable, so the caller's table is changed by the call. The query helpers each clear
 * parameters, bind them and run one parameterised statement in that order.
 */
namespace dorteRo.M.BO
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;
    using System.Web;

    /// <summary>
    /// All members are static and keep no state between calls; each builder starts a new
    /// StringBuilder and returns its text.
    /// </summary>
    public class Table
    {
        /// <summary>
        /// Forwards with olddata set to false; argument rules are those of the eight-argument
        /// overload and of CreateRows.
        /// </summary>
        public static string CreateTable(ref DataTable dt, List<string[,]> row, string[] key, string tableId, string startIndex, string[] checkBox, string[] button)
        {
            return CreateTable(ref dt, row, key, tableId, startIndex, checkBox, button, false);
        }
        /// <summary>
        /// Emits one list item holding the select-all checkbox and a button placeholder, then
        /// appends the per-row list items from CreateRows, so dt gains an Index column whenever
        /// startIndex is non-empty.
        /// </summary>
        public static string CreateTable(ref DataTable dt, List<string[,]> row, string[] key, string tableId, string startIndex, string[] checkBox, string[] button, bool olddata)
        {
            StringBuilder html = new StringBuilder();

            // The header item carries tableId, and the header and per-row checkbox ids are built
            // from the same value, so the select-all script only reaches the rows of the table
            // that shares this id.
            html.AppendFormat("<li  id='{0}' >", tableId);
            // checkbox 
            if (checkBox != null)
            {
                html.AppendFormat("<div class='{0}_checkbox' style='width:50%; text-align: left; vertical-align: middle'> ", tableId);
                html.AppendFormat("    <div class='eAIbutton' >", tableId);
                // Clicking select-all copies its checked state to every element whose id starts
                // with tableId plus _cb_, which is the prefix CreateRows gives each row checkbox;
                // renaming either id pattern breaks select-all. The script calls jQuery, so the
                // page must load it.
                html.AppendFormat("          <input id='{0}_all' type='checkbox' onclick='$(\"[id^={0}_cb_]\").prop(\"checked\", $(this).is(\":checked\"));'> ", tableId);
                html.AppendFormat("          <label id='{0}_Lall' class=\"eAIcheckbox\" for='{0}_all'>&nbsp;全選</label>", tableId);
                html.AppendFormat("     </div>  ");
                html.AppendFormat("</div>");
            }
            // button 
            if (button != null)
            {
                // The header reserves the button column with an empty div; rowspan is set to the
                // number of stacked line specs in row.
                html.AppendFormat("<div class='{0}_button' rowspan='{1}' style='width: 50%; text-align: left; vertical-align: middle'></div>", tableId, row.Count);
            }
            // Rows are appended after the header item closes, so header and rows are sibling list
            // items.
            html.Append("</li>");
            //opreate data rows 
            html.Append(CreateRows(ref dt, row, key, tableId, startIndex, checkBox, button));
            return html.ToString();
        }

        /// <summary>
        /// Renders one list item per DataTable row, in dt.Rows order, with optional checkbox,
        /// button and sequence-number cells followed by one line per entry in row. Each row spec is
        /// a string[n, 4] whose columns hold the visible label, the DataTable column name, a CSS
        /// width and an editable flag. Returns an empty string when dt has no rows.
        /// </summary>
        public static string CreateRows(ref DataTable dt, List<string[,]> row, string[] key, string tableId, string startIndex, string[] checkBox, string[] button)
        {
            StringBuilder html = new StringBuilder();

            // A non-empty startIndex adds the Index column once; the Contains check lets repeated
            // calls on the same table reuse it instead of failing on a duplicate column name.
            // startIndex must not be null.
            if (startIndex.Length != 0 && !dt.Columns.Contains("Index"))
            {
                dt.Columns.Add("Index");
            }
            // Whitespace-only startIndex gives -1, meaning no numbering, while any other text must
            // parse as an int or int.Parse throws. Example: startIndex " " has Length 1, so the
            // column is added above, yet index is -1 and rendering takes the stored-value branch
            // below.
            int index = startIndex.Trim() == "" ? -1 : int.Parse(startIndex);
            StringBuilder rowkey = new StringBuilder();
            foreach (DataRow dtRow in dt.Rows)
            {
                if (index != -1)
                {
                    // Writes the padded number back into the caller's table before rendering; the
                    // lowercase name reaches the Index column because DataRow lookup by name falls
                    // back to a case-insensitive match. Example: startIndex "001" gives 001, 002
                    // and so on; from 1000 upward the text simply grows, since PadLeft never
                    // trims.
                    dtRow["index"] = index.ToString().PadLeft(startIndex.Length, '0');
                }

                // One builder is reused across rows, so it is cleared before each row's key is
                // built.
                rowkey.Clear();
                foreach (string k in key)
                {
                    // Key values are concatenated untrimmed and with no separator: keys holding
                    // "12" and "3" yield "123", the same as "1" and "23", so element ids are
                    // distinct only if these joined strings are.
                    rowkey.Append(dtRow[k]);
                }

                // The encoded key goes into element ids, while the raw key is handed to
                // ScriptAttribute, which applies its own script and HTML encoding.
                string rowId = HttpUtility.HtmlEncode(rowkey.ToString());
                // Each record is a list item with id tableId_tr_rowId, so client code can find a
                // row by its key.
                html.AppendFormat("<li id='{0}_tr_{1}'><table   cellspacing='0' cellpadding='5' style='width: 100%;'><tr>", tableId, rowId);
                // data 
                html.Append("<td><table style=' background-color:white; width: 100%;'  cellspacing='0' cellpadding='0' style='width: 100%;'><tr>");
                // checkbox 
                if (checkBox != null)
                {
                    // checkBox[0] is the label text, inserted without encoding, and checkBox[1] is
                    // a script template filled with the row key; the id tableId_cb_rowId is what
                    // the select-all script matches.
                    html.AppendFormat(
                        @"<td class='{3}_checkbox' rowspan='{4}' style='width:50%; text-align: left; vertical-align: middle'>
                                         <div class='eAIbutton' >
                                            <input id='{3}_cb_{0}' type='checkbox' onclick='{2}'>
                                            <label class='eAIcheckbox' for='{3}_cb_{0}'>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;{1}</label>
                                          </div>
                                      </td>",
                        rowId,
                        checkBox[0],
                        ScriptAttribute(checkBox[1], rowkey.ToString()),
                        tableId,
                        row.Count
                    );
                }
                // button 
                if (button != null)
                {
                    // button[0] becomes the button's inner markup without encoding and button[1]
                    // is its click-script template; the div id is tableId_btn_rowId.
                    html.AppendFormat(
                        @"<td class='{3}_button' rowspan='{4}' style='width: 50%; text-align: left; vertical-align: middle'>
                                        <div id='{3}_btn_{0}' class='eAIbutton' onclick='{2}'>{1}</div>
                                      </td>",
                        rowId,
                        button[0],
                        ScriptAttribute(button[1], rowkey.ToString()),
                        tableId,
                        row.Count
                    );
                }

                // index 
                if (index != -1)
                {
                    // Shows the same padded number just stored in the row, prefixed with the
                    // sequence label, then advances the counter, so numbering follows the order of
                    // dt.Rows.
                    html.AppendFormat(
                        @"<td id='{1}_index_{2}' rowspan='{3}' style='width: 50%; text-align: center; vertical-align: middle'>序號:{0}</td>",
                        index.ToString().PadLeft(startIndex.Length, '0'),
                        tableId,
                        rowId,
                        row.Count
                    );
                    index++;
                }
                else if (dt.Columns.Contains("Index"))
                {
                    // Reached when an Index column exists but numbering is off, either from a
                    // whitespace startIndex or a column added by an earlier call or the caller.
                    // The stored value is space-padded to 48 characters and encoded; a DBNull
                    // value prints as 48 spaces.
                    html.AppendFormat(
                        "<td id='{1}_index_{2}' rowspan='2' style='width: 2em; text-align: left; vertical-align: middle'>序號:{0}</td>",
                        HttpUtility.HtmlEncode(dtRow["index"].ToString().PadLeft(48)),
                        tableId,
                        rowId
                    );
                }
                // Closes the row holding the checkbox, button and index cells before the per-spec
                // lines follow.
                html.Append("</tr></table></tr>");
                // One nested table per entry in row, which is why the cells above use rowspan
                // equal to row.Count.
                for (int r = 0; r < row.Count; r++)
                {
                    decimal deTemp = 0;
                    string data = "";
                    html.Append("<tr><td><table  cellspacing='0' cellpadding='1' style='width: 100%;'><tr>");
                    for (int c = 0; c < row[r].GetLength(0); c++)
                    {
                        // IndexOf returns 0 only when the first character is the digit 0, so such
                        // values are shown exactly as stored, keeping codes like "007" and text
                        // like "0.50" intact.
                        if (dtRow[row[r][c, 1]].ToString().IndexOf('0') == 0)
                        {
                            data = dtRow[row[r][c, 1]].ToString();
                        }
                        else if (decimal.TryParse(dtRow[row[r][c, 1]].ToString(), out deTemp))
                        {
                            // Other values that parse as decimal under the current culture are
                            // reformatted with at most three decimals and no trailing zeros:
                            // "12.5000" becomes "12.5", "3.14159" becomes "3.142", and in a
                            // culture with comma grouping "1,234" becomes "1234".
                            data = deTemp.ToString("0.###");
                        }
                        else
                        {
                            // Non-numeric text and empty or DBNull values pass through unchanged.
                            data = dtRow[row[r][c, 1]].ToString();
                        }
                        // A fourth spec entry of "1" renders the value in a text box, any other
                        // value renders read-only text; every row spec here therefore needs four
                        // columns, or reading index 3 throws.
                        if (row[r][c, 3] == "1")
                        {
                            // The label from spec column 0 sits beside every value, and the value
                            // is HTML-encoded before it goes into the value attribute; the input
                            // id tableId_column_rowId lets client code read the edited value.
                            html.AppendFormat(@"<td  style='width:{3}; text-align: left'>  
                                                <table stype='width:100%;'>
                                                    <tr>
                                                       <td>
                                                        <span style='border:1px solid #000000; white-space: nowrap;'> {5}</span>   
                                                       </td>
                                                       <td>
                                                        <input type='text'  id='{4}_{1}_{0}' value='{2}' style='width:80px;'>
                                                       </td>
                                                     </tr>
                                                    </table>                       
                                              </td>", rowId, row[r][c, 1], HttpUtility.HtmlEncode(data), row[r][c, 2], tableId, row[r][c, 0]);
                        }
                        else
                        {
                            // Read-only variant: the span uses the same id pattern as the text
                            // box, so client code can address either by column name and row key.
                            html.AppendFormat("<td  style='width:{3}; text-align: left'>  <span style='border:1px solid #000000; white-space: nowrap;'> {5}</span>   <span id='{4}_{1}_{0}'>{2}</span></td>", rowId, row[r][c, 1], HttpUtility.HtmlEncode(data), row[r][c, 2], tableId, row[r][c, 0]);
                        }
                    }
                    html.Append("</tr></table></td></tr>");
                }
                html.Append("</table></li>");
            }
            return html.ToString();
        }

        /// <summary> 建立表格 </summary> 
        public static string CreateTable(DataTable dt, string[,] row1, string[,] row2, string[] key, string tableId, string startIndex, string[] checkBox, string[] button)
        {
            // Forwards with hasDecimalpoint false, so numeric values are reformatted by the
            // decimal rules.
            return CreateTable(dt, row1, row2, key, tableId, startIndex, checkBox, button, false);
        }
        /// <summary> 建立表格 </summary> 
        public static string CreateTable(DataTable dt, string[,] row1, string[,] row2, string[] key, string tableId, string startIndex, string[] checkBox, string[] button, bool hasDecimalpoint)
        {
            // Wraps the two line specs in a list so the list-based builder renders exactly two
            // stacked lines; null is passed for checkboxall, which selects the default jQuery
            // select-all script.
            List<string[,]> rows = new List<string[,]>();
            rows.Add(row1);
            rows.Add(row2);
            // Index column handling and numbering follow the list-based builder, including its
            // write-back into dt.
            return CreateTable(dt, rows, key, tableId, startIndex, checkBox, null, button, hasDecimalpoint);
        }
        /// <summary> 建立表格 </summary> 
        public static string CreateTable(DataTable dt, List<string[,]> rows, string[] key, string tableId, string startIndex, string[] checkBox, string[] checkboxall, string[] button, bool hasDecimalpoint)
        {
            // Builds a full table: a header with one caption line per spec, then one body row per
            // DataTable row whose checkbox, button and index cells span all spec lines. Each spec
            // is a string[n, 3] or wider holding caption, column name and CSS width.
            StringBuilder html = new StringBuilder();

            html.AppendFormat("<table id='{0}' style='width: 100%'>", tableId);

            // column 
            html.Append("<thead><tr><td><table cellspacing='0' cellpadding='0' style='width: 100%; border-bottom: solid 1px'><tr>");
            // An empty leading header cell spans every caption line.
            html.AppendFormat("<th rowspan='{0}' style='text-align: center; vertical-align: middle'></th>", rows.Count);

            // checkbox 
            if (checkBox != null)
            {
                // Without checkboxall the header box toggles every row checkbox through jQuery;
                // with it, checkboxall[0] becomes the label and checkboxall[1] a click-script
                // template that is filled with tableId rather than a row key.
                if (checkboxall == null)
                {
                    html.AppendFormat("<th class='{0}_checkbox' rowspan='{1}' style='width: 6.5em; text-align: center; vertical-align: middle'> ", tableId, rows.Count);
                    html.AppendFormat("    <div class='eAIbutton''>", tableId);
                    html.AppendFormat("          <input id='{0}_all' type='checkbox' onclick='$(\"[id^={0}_cb_]\").prop(\"checked\", $(this).is(\":checked\"));'> ", tableId);
                    html.AppendFormat("          <label id='{0}_Lall' class=\"eAIcheckbox\" for='{0}_all'>&nbsp;全選</label>", tableId);
                    html.AppendFormat("     </div>  ");
                    html.AppendFormat("</th>");
                }
                else
                {
                    html.AppendFormat("<th class='{0}_checkbox' rowspan='{1}' style='width: 6.5em; text-align: center; vertical-align: middle'> ", tableId, rows.Count);
                    html.AppendFormat("    <div class='eAIbutton''>", tableId);
                    html.AppendFormat("          <input id='{0}_all' type='checkbox' onclick='{1}'> ", tableId, ScriptAttribute(checkboxall[1], tableId));
                    html.AppendFormat("          <label id='{0}_Lall' class=\"eAIcheckbox\" for='{0}_all'>&nbsp;{1}</label>", tableId, checkboxall[0]);
                    html.AppendFormat("     </div>  ");
                    html.AppendFormat("</th>");
                }
            }
            // button 
            if (button != null)
            {
                // The header only reserves the button column; it holds no content.
                html.AppendFormat("<th class='{0}_button' rowspan='{1}' style='width: 6em; text-align: center; vertical-align: middle'></th>", tableId, rows.Count);
            }
            // index 
            if (startIndex.Length != 0)
            {
                // Columns.Add throws on a duplicate name, so dt must not already have an Index
                // column when startIndex is non-empty; a whitespace startIndex still adds the
                // column while numbering stays off.
                dt.Columns.Add("Index");
                html.AppendFormat("<th rowspan='{0}' style='width: 2em; text-align: left; vertical-align: middle'>序號</th>", rows.Count);
            }
            // row 
            bool isFirstLine = true;
            // The first caption line continues the header row that holds the checkbox, button and
            // index cells; later lines open their own rows, matching the rowspan of rows.Count
            // used above.
            foreach (string[,] r in rows)
            {
                if (isFirstLine)
                {
                    isFirstLine = false;
                    html.Append("<td><table cellspacing='3' cellpadding='0' style='width: 100%;'><tr>");
                }
                else
                {
                    html.Append("<tr><td><table cellspacing='3' cellpadding='0' style='width: 100%;'><tr>");
                }
                for (int i = 0; i < r.GetLength(0); i++)
                {
                    // Only spec columns 0 and 2 are used for captions: the caption text, inserted
                    // unencoded, and the CSS width.
                    html.AppendFormat("<th style='width:{1}; text-align: left; white-space: nowrap;'>{0}</th>", r[i, 0], r[i, 2]);
                }
                html.Append("</tr></table></td></tr>  ");
            }
            html.Append(" </table></td></tr></thead> ");
            //column end 
            html.Append("<tbody>");
            // data 
            int index = startIndex.Trim() == "" ? -1 : int.Parse(startIndex);
            // Reused per record and cleared before each key is built.
            StringBuilder rowkey = new StringBuilder();
            foreach (DataRow dtRow in dt.Rows)
            {
                rowkey.Clear();
                foreach (string k in key)
                {
                    // Unlike the other builders, key values are trimmed here, so a key of "A01  "
                    // gives row id A01, while CreateRows for the same data keeps the trailing
                    // spaces in its ids.
                    rowkey.Append(dtRow[k].ToString().Trim());
                }

                string rowId = HttpUtility.HtmlEncode(rowkey.ToString());
                // Body row id is tableId_tr_rowId; the nested table's bottom border separates
                // records.
                html.AppendFormat("<tr id='{0}_tr_{1}'><td><table cellspacing='0' cellpadding='0' style='width: 100%; border-bottom: solid 1px'><tr>", tableId, rowId);

                if (checkBox != null)
                {
                    // Same checkbox cell as in CreateRows, spanning all spec lines.
                    html.AppendFormat(
                        @"<td class='{3}_checkbox' rowspan='{4}' style='width: 6.5em; text-align: center; vertical-align: middle'>
                                         <div class='eAIbutton' >
                                            <input id='{3}_cb_{0}' type='checkbox' onclick='{2}'>
                                            <label class='eAIcheckbox' for='{3}_cb_{0}'>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;{1}</label>
                                          </div>
                                      </td>",
                        rowId,
                        checkBox[0],
                        ScriptAttribute(checkBox[1], rowkey.ToString()),
                        tableId,
                         rows.Count
                    );
                }

                // Same button cell, also spanning all spec lines.
                if (button != null)
                {
                    html.AppendFormat(
                        @"<td class='{3}_button' rowspan='{4}' style='width: 6em; text-align: center; vertical-align: middle'>
                                        <div id='{3}_btn_{0}' class='eAIbutton' onclick='{2}'>{1}</div>
                                      </td>",
                        rowId,
                        button[0],
                        ScriptAttribute(button[1], rowkey.ToString()),
                        tableId,
                        rows.Count
                    );
                }

                // Stores the padded number in the row and shows it with no label; startIndex "1"
                // gives 1, 2 up to 10 and beyond with no zero padding, since the width is 1.
                if (index != -1)
                {
                    dtRow["index"] = index.ToString().PadLeft(startIndex.Length, '0');
                    html.AppendFormat(
                        "<td id='{1}_index_{2}' rowspan='{3}' style='width: 2em; text-align: left; vertical-align: middle'>{0}</td>",
                        index.ToString().PadLeft(startIndex.Length, '0'),
                        tableId,
                        rowId,
                        rows.Count
                    );
                    index++;
                }
                // The header loop left isFirstLine false, so it is reset for each record; without
                // this every spec line would open a new row and none would share the row holding
                // the checkbox, button and index cells.
                isFirstLine = true;
                // the first tr 
                foreach (string[,] r in rows)
                {
                    // data 
                    decimal deTemp = 0;
                    string data = "";
                    DateTime parsedDate = new DateTime();
                    if (isFirstLine)
                    {
                        isFirstLine = false;
                        html.Append("<td><table cellspacing='3' cellpadding='0' style='width: 100%;'><tr>");
                        for (int c = 0; c < r.GetLength(0); c++)
                        {
                            // hasDecimalpoint true shows every value as stored; otherwise the
                            // leading-zero and decimal rules apply as in the other builders.
                            if (hasDecimalpoint)
                            {
                                data = dtRow[r[c, 1]].ToString();
                            }
                            else if (dtRow[r[c, 1]].ToString().IndexOf('0') == 0)
                            {
                                data = dtRow[r[c, 1]].ToString();
                            }
                            else if (decimal.TryParse(dtRow[r[c, 1]].ToString(), out deTemp))
                            {
                                data = deTemp.ToString("0.###");
                            }
                            else
                            {
                                data = dtRow[r[c, 1]].ToString();
                            }
                            // DateTime columns are re-parsed from their culture text and shown as
                            // year-month-day with the time of day dropped; this runs even when the
                            // text was kept raw above, and text that fails to parse stays as it
                            // was.
                            if (dt.Columns[r[c, 1]].DataType == typeof(DateTime))
                            {
                                if (DateTime.TryParse(data, out parsedDate))
                                {
                                    data = parsedDate.ToString("yyyy-MM-dd");
                                }
                            }
                            // The cell id tableId_column_rowId lets client code address a single
                            // value; the value is HTML-encoded, the width is not.
                            html.AppendFormat("<td id='{4}_{1}_{0}' style='width:{3}; text-align: left'>{2}</td>", rowId, r[c, 1], HttpUtility.HtmlEncode(data), r[c, 2], tableId);
                        }
                        html.Append("</tr></table></td></tr>");
                    }
                    else // the rest row 
                    {
                        // Later spec lines repeat the same formatting, each in a row of its own.
                        html.Append("<tr><td><table cellspacing='3' cellpadding='0' style='width: 100%;'><tr>");
                        for (int c = 0; c < r.GetLength(0); c++)
                        {
                            if (hasDecimalpoint)
                            {
                                data = dtRow[r[c, 1]].ToString();
                            }
                            else if (dtRow[r[c, 1]].ToString().IndexOf('0') == 0)
                            {
                                data = dtRow[r[c, 1]].ToString();
                            }
                            else if (decimal.TryParse(dtRow[r[c, 1]].ToString(), out deTemp))
                            {
                                data = deTemp.ToString("0.###");
                            }
                            else
                            {
                                data = dtRow[r[c, 1]].ToString();
                            }
                            // Same test as the first line, written through the type name; both
                            // compare the column's declared type with DateTime.
                            if (dt.Columns[r[c, 1]].DataType.Equals(Type.GetType("System.DateTime")))
                            {
                                if (DateTime.TryParse(data, out parsedDate))
                                {
                                    data = parsedDate.ToString("yyyy-MM-dd");
                                }
                            }
                            html.AppendFormat("<td id='{4}_{1}_{0}' style='width:{3}; text-align: left'>{2}</td>", rowId, r[c, 1], HttpUtility.HtmlEncode(data), r[c, 2], tableId);
                        }
                        html.Append("</tr></table></td></tr>");
                    }
                }
                // Closes the record's nested table and its outer body row.
                html.Append(" </table></td></tr>");

            }

            html.Append("</tbody>");
            html.Append("</table>");

            return html.ToString();
        }

        /// <summary> 建立表格 </summary> 
        public static string CreateTable(DataTable dt, string[,] row1, string[,] row2, string[] key, string tableId, string[] checkBox, string[] button)
        {
            // Forwards with hasDecimalpoint false.
            return CreateTable(dt, row1, row2, key, tableId, checkBox, button, false);
        }
        /// <summary> 建立表格 </summary> 
        public static string CreateTable(DataTable dt, string[,] row1, string[,] row2, string[] key, string tableId, string[] checkBox, string[] button, bool hasDecimalpoint)
        {
            // Two-line table without a start index: the header always has a sequence-number
            // column, and each body row reads its number from dt's index column, so dt must
            // already contain one or the lookup throws.
            StringBuilder html = new StringBuilder();

            html.AppendFormat("<table id='{0}' style='width: 100%'>", tableId);

            // column 
            html.Append("<thead><tr><td><table cellspacing='0' cellpadding='0' style='width: 100%; border-bottom: solid 1px'><tr>");
            // Rowspans here are fixed at 2 because this overload always renders exactly the two
            // specs row1 and row2.
            html.Append("<th rowspan='2' style='text-align: center; vertical-align: middle'></th>");

            // checkbox 
            if (checkBox != null)
            {
                html.AppendFormat("<th class='{0}_checkbox' rowspan='2' style='width: 6.5em; text-align: center; vertical-align: middle'> ", tableId);
                html.AppendFormat("    <div class='eAIbutton''>", tableId);
                html.AppendFormat("          <input id='{0}_all' type='checkbox' onclick='$(\"[id^={0}_cb_]\").prop(\"checked\", $(this).is(\":checked\"));'> ", tableId);
                html.AppendFormat("          <label id='{0}_Lall' class=\"eAIcheckbox\" for='{0}_all'>&nbsp;全選</label>", tableId);
                html.AppendFormat("     </div>  ");
                html.AppendFormat("</th>");

            }
            // button 
            if (button != null)
            {
                html.AppendFormat("<th class='{0}_button' rowspan='2' style='width: 6em; text-align: center; vertical-align: middle'></th>", tableId);
            }
            // index 
            html.Append("<th rowspan='2' style='width: 2em; text-align: left; vertical-align: middle'>序號</th>");
            // row 
            html.Append("<td><table cellspacing='3' cellpadding='0' style='width: 100%;'><tr>");
            for (int i = 0; i < row1.GetLength(0); i++)
            {
                html.AppendFormat("<th style='width:{1}; text-align: left; white-space: nowrap;'>{0}</th>", row1[i, 0], row1[i, 2]);
            }
            html.Append("</tr></table></td></tr>");


            html.Append("<tr><td><table cellspacing='3' cellpadding='0' style='width: 100%;'><tr>");
            for (int i = 0; i < row2.GetLength(0); i++)
            {
                html.AppendFormat("<th style='width:{1}; text-align: left; white-space: nowrap;'>{0}</th>", row2[i, 0], row2[i, 2]);
            }
            html.Append("</tr></table></td></tr></table></td></tr></thead>");
            //column end 
            html.Append("<tbody>");
            // data 
            StringBuilder rowkey = new StringBuilder();
            // Keys are joined untrimmed here, matching CreateRows rather than the list-based
            // CreateTable.
            foreach (DataRow dtRow in dt.Rows)
            {
                rowkey.Clear();
                foreach (string k in key)
                {
                    rowkey.Append(dtRow[k]);
                }

                string rowId = HttpUtility.HtmlEncode(rowkey.ToString());
                html.AppendFormat("<tr id='{0}_tr_{1}'><td><table cellspacing='0' cellpadding='0' style='width: 100%; border-bottom: solid 1px'><tr>", tableId, rowId);

                if (checkBox != null)
                {
                    html.AppendFormat(
                        @"<td class='{3}_checkbox' rowspan='2' style='width: 6.5em; text-align: center; vertical-align: middle'>
                                         <div class='eAIbutton' >
                                            <input id='{3}_cb_{0}' type='checkbox' onclick='{2}'>
                                            <label class='eAIcheckbox' for='{3}_cb_{0}'>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;{1}</label>
                                          </div>
                                      </td>",
                        rowId,
                        checkBox[0],
                        ScriptAttribute(checkBox[1], rowkey.ToString()),
                        tableId
                    );
                }

                if (button != null)
                {
                    html.AppendFormat(
                        @"<td class='{3}_button' rowspan='2' style='width: 6em; text-align: center; vertical-align: middle'>
                                        <div id='{3}_btn_{0}' class='eAIbutton' onclick='{2}'>{1}</div>
                                      </td>",
                        rowId,
                        button[0],
                        ScriptAttribute(button[1], rowkey.ToString()),
                        tableId
                    );
                }

                // The stored index value is space-padded to 48 characters and encoded; a DBNull
                // value shows as spaces only.
                html.AppendFormat(
                    "<td id='{1}_index_{2}' rowspan='2' style='width: 2em; text-align: left; vertical-align: middle'>{0}</td>",
                    HttpUtility.HtmlEncode(dtRow["index"].ToString().PadLeft(48)),
                    tableId,
                    rowId
                );

                // the first tr 
                // data 
                decimal deTemp = 0;
                string data = "";
                html.Append("<td><table cellspacing='3' cellpadding='0' style='width: 100%;'><tr>");
                // No DateTime reformatting happens in this overload, so dates appear in their
                // default culture text.
                for (int c = 0; c < row1.GetLength(0); c++)
                {
                    if (hasDecimalpoint)
                    {
                        data = dtRow[row1[c, 1]].ToString();
                    }
                    else if (dtRow[row1[c, 1]].ToString().IndexOf('0') == 0)
                    {
                        data = dtRow[row1[c, 1]].ToString();
                    }
                    else if (decimal.TryParse(dtRow[row1[c, 1]].ToString(), out deTemp))
                    {
                        data = deTemp.ToString("0.###");
                    }
                    else
                    {
                        data = dtRow[row1[c, 1]].ToString();
                    }
                    html.AppendFormat("<td id='{4}_{1}_{0}' style='width:{3}; text-align: left'>{2}</td>", rowId, row1[c, 1], HttpUtility.HtmlEncode(data), row1[c, 2], tableId);
                }
                html.Append("</tr></table></td></tr>");

                // the rest row 
                html.Append("<tr><td><table cellspacing='3' cellpadding='0' style='width: 100%;'><tr>");
                for (int c = 0; c < row2.GetLength(0); c++)
                {
                    if (hasDecimalpoint)
                    {
                        data = dtRow[row2[c, 1]].ToString();
                    }
                    else if (dtRow[row2[c, 1]].ToString().IndexOf('0') == 0)
                    {
                        data = dtRow[row2[c, 1]].ToString();
                    }
                    else if (decimal.TryParse(dtRow[row2[c, 1]].ToString(), out deTemp))
                    {
                        data = deTemp.ToString("0.###");
                    }
                    else
                    {
                        data = dtRow[row2[c, 1]].ToString();
                    }
                    html.AppendFormat("<td id='{4}_{1}_{0}' style='width:{3}; text-align: left'>{2}</td>", rowId, row2[c, 1], HttpUtility.HtmlEncode(data), row2[c, 2], tableId);
                }
                html.Append("</tr></table></td></tr></table></td></tr>");

            }

            html.Append("</tbody>");
            html.Append("</table>");

            return html.ToString();
        }
        /// <summary> 建立表格 </summary> 
        public static string CreateRows(DataTable dt, string[,] row1, string[,] row2, string[] key, string tableId, string startIndex, string[] checkBox, string[] button)
        {
            // Forwards with hasDecimalpoint false.
            return CreateRows(dt, row1, row2, key, tableId, startIndex, checkBox, button, false);
        }
        /// <summary> 建立表格 </summary> 
        public static string CreateRows(DataTable dt, string[,] row1, string[,] row2, string[] key, string tableId, string startIndex, string[] checkBox, string[] button, bool hasDecimalpoint)
        {
            // Emits only body rows, with the same nested structure and ids as the two-line table
            // bodies above, and no header.
            StringBuilder html = new StringBuilder();

            // Adds Index without checking, so calling this twice on the same DataTable with a
            // non-empty startIndex throws on the duplicate column name.
            if (startIndex.Length != 0)
            {
                dt.Columns.Add("Index");
            }

            // Whitespace gives -1 and no numbering; other text must parse as an int.
            int index = startIndex.Trim() == "" ? -1 : int.Parse(startIndex);
            StringBuilder rowkey = new StringBuilder();

            foreach (DataRow dtRow in dt.Rows)
            {
                rowkey.Clear();
                foreach (string k in key)
                {
                    rowkey.Append(dtRow[k]);
                }

                string rowId = HttpUtility.HtmlEncode(rowkey.ToString());
                html.AppendFormat("<tr id='{0}_tr_{1}'><td><table cellspacing='0' cellpadding='0' style='width: 100%; border-bottom: solid 1px'><tr>", tableId, rowId);

                if (checkBox != null)
                {
                    html.AppendFormat(
                        @"<td class='{3}_checkbox' rowspan='2' style='width: 6.5em; text-align: center; vertical-align: middle'>
                                         <div class='eAIbutton' >
                                            <input id='{3}_cb_{0}' type='checkbox' onclick='{2}'>
                                            <label class='eAIcheckbox' for='{3}_cb_{0}'>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;{1}</label>
                                          </div>
                                      </td>",
                        rowId,
                        checkBox[0],
                        ScriptAttribute(checkBox[1], rowkey.ToString()),
                        tableId
                    );
                }

                //button
                if (button != null)
                {
                    html.AppendFormat(
                        @"<td class='{3}_button' rowspan='2' style='width: 6em; text-align: center; vertical-align: middle'>
                                        <div id='{3}_btn_{0}' class='eAIbutton' onclick='{2}'>{1}</div>
                                      </td>",
                        rowId,
                        button[0],
                        ScriptAttribute(button[1], rowkey.ToString()),
                        tableId
                    );
                }

                //index
                if (index != -1)
                {
                    // The padded number is written into the caller's row before it is shown, then
                    // the counter advances.
                    dtRow["index"] = index.ToString().PadLeft(startIndex.Length, '0');
                    html.AppendFormat(
                        "<td id='{1}_index_{2}' rowspan='2' style='width: 2em; text-align: left; vertical-align: middle'>{0}</td>",
                        index.ToString().PadLeft(startIndex.Length, '0'),
                        tableId,
                        rowId
                    );
                    index++;
                }

                // data 
                decimal deTemp = 0;
                string data = "";
                //the first tr 
                //data 
                html.Append("<td><table cellspacing='3' cellpadding='0' style='width: 100%;'><tr>");
                // First spec line, rendered next to the checkbox, button and index cells that span
                // both lines.
                for (int c = 0; c < row1.GetLength(0); c++)
                {
                    if (hasDecimalpoint)
                    {
                        data = dtRow[row1[c, 1]].ToString();//本來就要顯示小數點
                    }
                    else if (dtRow[row1[c, 1]].ToString().IndexOf('0') == 0)
                    {
                        data = dtRow[row1[c, 1]].ToString();
                    }
                    else if (decimal.TryParse(dtRow[row1[c, 1]].ToString(), out deTemp))
                    {
                        data = deTemp.ToString("0.###");
                    }
                    else
                    {
                        data = dtRow[row1[c, 1]].ToString();
                    }
                    html.AppendFormat("<td id='{4}_{1}_{0}' style='width:{3}; text-align: left'>{2}</td>", rowId, row1[c, 1], HttpUtility.HtmlEncode(data), row1[c, 2], tableId);
                }
                html.Append("</tr></table></td></tr>");

                // the rest row 
                html.Append("<tr><td><table cellspacing='3' cellpadding='0' style='width: 100%;'><tr>");
                // Second spec line in its own row; like the first it skips DateTime reformatting.
                for (int c = 0; c < row2.GetLength(0); c++)
                {
                    if (hasDecimalpoint)
                    {
                        data = dtRow[row2[c, 1]].ToString();
                    }
                    else if (dtRow[row2[c, 1]].ToString().IndexOf('0') == 0)
                    {
                        data = dtRow[row2[c, 1]].ToString();
                    }
                    else if (decimal.TryParse(dtRow[row2[c, 1]].ToString(), out deTemp))
                    {
                        data = deTemp.ToString("0.###");
                    }
                    else
                    {
                        data = dtRow[row2[c, 1]].ToString();
                    }
                    html.AppendFormat("<td id='{4}_{1}_{0}' style='width:{3}; text-align: left'>{2}</td>", rowId, row2[c, 1], HttpUtility.HtmlEncode(data), row2[c, 2], tableId);
                }
                html.Append("</tr></table></td></tr></table></td></tr>");

            }
            return html.ToString();
        }


        /// <summary> 抓取使用者的啟用列印功能 </summary> 
        public static DataTable GetPrint(string UserAcunt)
        {
            // The two administrator accounts are looked up under pcadmin, so they share that
            // account's print settings.
            if (UserAcunt == "admin" || UserAcunt == "systemadmin")//訪客
            {
                UserAcunt = "pcadmin";
            }
            dorteRo.BO.SybaseAccess objDBAccess = new dorteRo.BO.SybaseAccess();
            // Returns print_id, print_def and print_desc for the user, ordered by print_def
            // descending.
            string strSql = "select print_id,print_def,print_desc from naj_bas_action_print where user_id = @UserAcunt  order by print_def desc";
            // Every query method here follows the same order: clear parameters, bind, execute.
            objDBAccess.ClearParameter();
            objDBAccess.AddParameter("@UserAcunt", UserAcunt);
            return objDBAccess.DBExecuteDataTable(strSql);
        }
        /// <summary> 抓取使用者的資料 </summary> 
        public static DataTable getUserInfo(string UserAcunt)
        {
            // Same administrator-to-pcadmin mapping as GetPrint.
            if (UserAcunt == "admin" || UserAcunt == "systemadmin")//訪客
            {
                UserAcunt = "pcadmin";
            }
            dorteRo.BO.SybaseAccess objSysDBAccess = new dorteRo.BO.SybaseAccess();
            // Returns user_id and the stored encrypt_password column under the alias password.
            string getUserInfoSql = "select user_id,encrypt_password as password from pc_user_def where user_id = @UserAcunt";
            objSysDBAccess.ClearParameter();
            objSysDBAccess.AddParameter("@UserAcunt", UserAcunt);
            return objSysDBAccess.DBExecuteDataTable(getUserInfoSql);

        }
        /// <summary> 定期檢察web單號到ERP單號轉換結果   </summary> 
        public static DataTable checkWebToErp(string orderNo, string ordertype)
        {
            // The query text stays empty unless ordertype is one of the eight codes below.
            string strSql = "";//1.檢查有無erp_rec_nbr欄位 2.posted_flag是否有過帳
            // This lookup and GetUserName use DBAccess, while the other queries use SybaseAccess.
            dorteRo.BO.DBAccess objDBAccess = new dorteRo.BO.DBAccess();
            //採購暫收
            if (ordertype == "RV14" || ordertype == "RV11" || ordertype == "RV13" )
            {
                // Purchase codes RV11, RV13 and RV14 read pur_rec_mst by rec_nbr; isnull turns a
                // missing posted_flag or erp_rec_nbr into an empty string, the latter returned as
                // ERP.
                strSql = "Select isnull(posted_flag,'') as posted_flag,kind,isnull(erp_rec_nbr,'') as ERP from pur_rec_mst noluck where rec_nbr = @orderNo";
            }
            //委外暫收
            else if (ordertype == "SV14" || ordertype == "SV11" || ordertype == "SV13" )
            {
                // Subcontract codes SV11, SV13 and SV14 read sub_recm with the same columns and
                // the same rec_nbr match.
                strSql = "Select isnull(posted_flag,'') as posted_flag,kind,isnull(erp_rec_nbr,'') as ERP from sub_recm noluck where rec_nbr = @orderNo";
            }
            //調撥.庫調
            else if (ordertype == "TR04" || ordertype == "TR03")
            {
                // Transfer codes TR03 and TR04 match on web_nbr instead of rec_nbr.
                strSql = "Select isnull(posted_flag,'') as posted_flag,kind,isnull(erp_rec_nbr,'') as ERP from inv_trans_mst noluck where web_nbr = @orderNo";
            }
            objDBAccess.ClearParameter();
            // orderNo is trimmed before binding; a null orderNo throws here.
            objDBAccess.AddParameter("@orderNo", orderNo.Trim());
            return objDBAccess.DBExecuteDataTable(strSql);
        }
        /// <summary> 取得呆行程式log錯誤訊息 </summary> 
        public static string getERP_Error_Message(string UserAcunt, string OrderType)
        {
            string win_name = string.Empty;
            // Maps each purchase and subcontract receipt code to the window name used to filter
            // the job log; TR codes and unknown codes leave win_name empty.
            switch (OrderType)
            {
                case "RV14":
                    win_name = "w_najpur_p_0435";
                    break;
                case "RV11":
                    win_name = "w_najpur_p_0431";
                    break;
                case "RV13":
                    win_name = "w_najpur_p_0433";
                    break;
                case "SV14":
                    win_name = "w_najsub_p_0435";
                    break;
                case "SV11":
                    win_name = "w_najsub_p_0431";
                    break;
                case "SV13":
                    win_name = "w_najsub_p_0433";
                    break;
                default:
                    break;
            }

            // Same administrator-to-pcadmin mapping as the other user lookups.
            if (UserAcunt == "admin" || UserAcunt == "systemadmin")//訪客
            {
                UserAcunt = "pcadmin";
            }
            dorteRo.BO.SybaseAccess objDBAccess = new dorteRo.BO.SybaseAccess();
            // datediff in days equal to 0 keeps only entries whose proc_date falls on the database
            // server's current day.
            string strSql =
                @"select description from sys_job_log 
                            where user_id = @UserAcunt
                              and win_name = @win_name
                              and datediff(DAY , proc_date ,getdate()) = 0";
            objDBAccess.ClearParameter();
            objDBAccess.AddParameter("@UserAcunt", UserAcunt);
            objDBAccess.AddParameter("@win_name", win_name);
            DataTable dt = objDBAccess.DBExecuteDataTable(strSql);
            string Message = string.Empty;
            // Joins the non-blank trimmed descriptions, each followed by a newline: entries "A ",
            // "" and "B" give "A\nB\n"; no matching rows give an empty string.
            foreach (DataRow dr in dt.Rows)
            {
                if (!string.IsNullOrEmpty(dr["description"].ToString().Trim()))
                {
                    Message += dr["description"].ToString().Trim() + "\n";
                }
            }
            return Message;
        }
        /// <summary> 取得使用者姓名 </summary> 
        public static string GetUserName(string accunt)
        {
            dorteRo.BO.DBAccess objDBAccess = new dorteRo.BO.DBAccess();
            // isnull falls back to the account column when name is null.
            string strSql = "select isnull(name,Acunt) as name from sysUser where Acunt = @accunt";
            objDBAccess.ClearParameter();
            objDBAccess.AddParameter("@accunt", accunt);
            DataTable dt = objDBAccess.DBExecuteDataTable(strSql);
            // Defaults to the account passed in when no user row exists; with several rows the
            // first one wins.
            string name = accunt;
            if (dt.Rows.Count > 0)
            {
                name = dt.Rows[0]["name"].ToString();
            }
            return name;
        }
        /// <summary> 寫入錯誤log </summary> 
        public static void log(string programname, string msg)
        {
            // The file log is written first; if it throws, the database write is skipped, and any
            // exception from either is swallowed, so logging never interrupts the caller.
            try
            {
                dorteRo.BO.Log.WriteEntry(string.Format("Error:{0},訊息:{1}", programname, msg));//寫入檔案log
                dorteRo.BO.Log.LogtoDB(programname, string.Format("Error:{0},訊息:{1}", programname, msg));//寫入資料庫log
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Fills the template's {0} with the key escaped for a JavaScript string, then HTML-encodes
        /// the result for use inside a single-quoted onclick attribute. The escaping adds no
        /// quotes, so the template must quote the placeholder itself, as in f('{0}'), and literal
        /// braces in it must be doubled or string.Format throws.
        /// </summary>
        private static string ScriptAttribute(string script, string key)
        {
            return HttpUtility.HtmlEncode(string.Format(script, HttpUtility.JavaScriptStringEncode(key)));
        }
    }
}
