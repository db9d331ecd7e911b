/*
 * Finds open outsourcing order lines and records receipts against them as a header row in sub_recm
 * plus one detail row per received line in sub_recd. GetSub and GetRec read open sub_sof lines
 * through SybaseAccess. They build their WHERE clauses from optional filters and use
 * AddListParameters to turn comma-separated key lists into numbered parameters. SaveRec numbers a
 * new receipt from GetMstSeq and writes the header and details in one DBAccess transaction;
 * UpdateRec rewrites the details of an existing receipt, and DeleteRec removes a receipt's rows
 * from both tables. GetNotoERPOrder lists unposted headers, and getOrderDetailOrderSV14 reads a
 * receipt back under the column names that SaveRec and UpdateRec read, so a saved receipt can be
 * edited and written again.
 */
namespace LanveNo.M.Pur.BO {
	using System;
	using System.Data;
	using System.Text;
	using dorteRo.BO;

	/// <summary>
	/// Every method is static and creates its own SybaseAccess or DBAccess, so no connection or
	/// parameter state is kept between calls.
	/// </summary>
	public class DirectstorageSubPO
	{
		/// <summary>
		/// Passing "" for so_nbr makes the full overload skip the order-number condition.
		/// </summary>
		public static DataTable GetSub(string vendorId, DateTime planRecvDate, string keyList)
		{
			return GetSub(vendorId, planRecvDate, keyList, "");
		}

		/// <summary>
		/// Returns one vendor's open lines (status OP, IN or IS) that are due on or before
		/// planRecvDate and still have quantity outstanding, joined to the item master for name and
		/// spec. keyList names lines to leave out, and so_nbr narrows the result to one order; each
		/// filter is applied only when it is not the empty string.
		/// </summary>
		public static DataTable GetSub(string vendorId, DateTime planRecvDate, string keyList, string so_nbr)
		{
			SybaseAccess db = new SybaseAccess();
			StringBuilder sb = new StringBuilder();

			// cde_wait_qty is the quantity still to receive, with rejected units counted as not
			// yet received: so_qty 100, rec_qty 60 and rejects of 5 and 5 give 100 - 60 + 5 + 5 =
			// 50. The last WHERE condition requires this same difference to be above zero, so abs
			// never changes a returned value.
			sb.Append(" SELECT sub_sof.so_nbr,   --委外單號\r\n" +
                            "                       sub_sof.so_nbr_step,  --委外項次\r\n" +
                            "                       sub_sof.item_no,   --料品代號\r\n" +
                            "                       bas_item_master.item_name,   --料品名稱\r\n" +
                            "                       bas_item_master.item_spk,   --料品規格\r\n" +
                            "                       sub_sof.so_qty,   --委外量\r\n" +
                            "                       sub_sof.so_um as rec_unit,   --『搜尋委外單』畫面的「委外單位」欄位,帶入明細「單位」欄位\r\n" +
                            "                       sub_sof.fin_ware,   --廠庫\r\n" +
                            "                       abs(sub_sof.so_qty - sub_sof.rec_qty + sub_sof.iqc_reject_qty + sub_sof.rec_reject_qty) as cde_wait_qty --搜尋委外單』畫面的「待入量」欄位,帶入明細「驗收量」欄位\r\n" +
                            "                  FROM sub_sof,bas_item_master  \r\n" +
                            "                 WHERE (sub_sof.item_no = bas_item_master.item_no)\r\n" +
                            "                   AND (sub_sof.so_status in ( 'OP','IN','IS' )) \r\n" +
                            "                   AND  sub_sof.vendor_id = @vendor_id\r\n" +
                            "                   AND  sub_sof.so_required_date <= @so_required_date\r\n" +
                            "                   AND  sub_sof.so_qty > (sub_sof.rec_qty - sub_sof.iqc_reject_qty - sub_sof.rec_reject_qty)");
			db.AddParameter("@so_required_date", planRecvDate);
			db.AddParameter("@vendor_id", vendorId);
			if (keyList != "")
			{
                // A key is matched against so_nbr + so_nbr_step as one string, so the key A102
                // excludes order A1 step 02. AddListParameters binds the keys as @key0, @key1 and
                // so on and returns those names for the IN list.
                sb.AppendFormat(" AND sub_sof.so_nbr + sub_sof.so_nbr_step not in ({0})", AddListParameters(db, keyList, "@key"));
			}
            if (so_nbr != "")
            {
                sb.Append(" AND sub_sof.so_nbr = @so_nbr ");
                db.AddParameter("@so_nbr", so_nbr);
            } 
            // Highest order number first, then each order's steps in ascending order.
            sb.Append(" order by sub_sof.so_nbr desc, sub_sof.so_nbr_step ");
			return db.DBExecuteDataTable(sb.ToString());
		}

		/// <summary>
		/// Reads specific lines by key with no vendor or date filter; id is a concatenated
		/// order-and-step list in the format AddListParameters parses.
		/// </summary>
		public static DataTable GetRec(string id)
		{
			return GetRec("", "", "", "", id, "");
		}

		/// <summary>
		/// Same as GetRec(id) but also restricted to one vendor; the arguments are passed in the
		/// private overload's order, vendor first.
		/// </summary>
		public static DataTable GetRec(string id,string vendorId)
		{
			return GetRec(vendorId,"","","",id, "");
		}

		/// <summary>
		/// Unlike GetSub, every filter here is optional and is skipped when null or empty. Each row
		/// also carries the fields a receipt detail needs: lot control, default location, empty
		/// BarCode and BatchNo placeholders, and the vendor. Here planRecvDate is a string and is
		/// bound as given.
		/// </summary>
		private static DataTable GetRec(string vendorId, string purNbr, string planRecvDate, string keyList, string id, string purSeq)
		{
			SybaseAccess db = new SybaseAccess();
			StringBuilder sb = new StringBuilder();

			// wait_qty and cde_wait_qty start out equal to the outstanding quantity. SaveRec
			// stores whatever the caller leaves in cde_wait_qty as the received quantity, and
			// wait_qty as the outstanding one. loc_no is the item's default location in the line's
			// fin_ware stockroom and is filled only when that stockroom has loc_ctl 'Y'; otherwise
			// the subquery finds nothing and the column is null.
			sb.Append("  SELECT sub_sof.so_nbr   --委外單號\r\n                       ,sub_sof.so_nbr_step  --委外項次\r\n                       ,sub_sof.item_no   --料品代號\r\n                       ,bas_item_master.item_name   --料品名稱\r\n                       ,bas_item_master.item_spk   --料品規格\r\n                       ,sub_sof.so_qty   --委外量\r\n                       ,sub_sof.so_um as rec_unit   --『搜尋委外單』畫面的「委外單位」欄位,帶入明細「單位」欄位\r\n                       ,sub_sof.fin_ware   --廠庫\r\n                       ,abs(sub_sof.so_qty - sub_sof.rec_qty + sub_sof.iqc_reject_qty + sub_sof.rec_reject_qty) as wait_qty --待入量\r\n                       ,abs(sub_sof.so_qty - sub_sof.rec_qty + sub_sof.iqc_reject_qty + sub_sof.rec_reject_qty) as cde_wait_qty --驗收量\r\n                       ,bas_item_master.lot_ctl -- 判斷是否需要輸入批號\r\n\t                   ,sub_sof.lot_nbr --批號\r\n    \t               ,(select loc_ctl from bas_stockroom where bas_stockroom.stockroom = sub_sof.fin_ware) as stockroom_loc_ctl  --判斷是否要輸入儲位\r\n\t                   ,( SELECT bas_item_loc.loc_no FROM bas_item_loc ,bas_stockroom        \r\n                           WHERE bas_item_loc.item_no = sub_sof.item_no AND bas_item_loc.stockroom = bas_stockroom.stockroom \r\n                             AND sub_sof.fin_ware = bas_item_loc.stockroom\r\n                             AND bas_item_loc.loc_default ='Y' AND bas_stockroom.loc_ctl = 'Y' ) as loc_no   --儲位\r\n                       ,'' as BarCode --條碼\r\n                       ,'' as BatchNo --籠號\r\n                       ,sub_sof.vendor_id --供應商編號\r\n            FROM sub_sof,bas_item_master  \r\n           WHERE (sub_sof.item_no = bas_item_master.item_no)\r\n             AND (sub_sof.so_status in ( 'OP','IN','IS' )) \r\n             AND sub_sof.so_qty > (sub_sof.rec_qty - sub_sof.iqc_reject_qty - sub_sof.rec_reject_qty) ");

			db.ClearParameter();
			if (!string.IsNullOrEmpty(vendorId))
			{
                sb.Append(" AND  sub_sof.vendor_id = @vendor_id ");
                db.AddParameter("@vendor_id", vendorId);
			}
			if (!string.IsNullOrEmpty(planRecvDate))
			{
				sb.AppendFormat(" AND  sub_sof.so_required_date <= @so_required_date ");
				db.AddParameter("@so_required_date", planRecvDate);
			}
			if (!string.IsNullOrEmpty(keyList))
			{
				sb.AppendFormat(" AND sub_sof.so_nbr + sub_sof.so_nbr_step not in ({0})", AddListParameters(db, keyList, "@key"));
			}
			if (!string.IsNullOrEmpty(id))
			{
				// id is trimmed first, and each entry must equal so_nbr + so_nbr_step, so
				// "A102,A103" returns two lines. When keyList and id are both set, a key that
				// appears in both lists yields no row.
				sb.AppendFormat(" AND sub_sof.so_nbr + sub_sof.so_nbr_step in ({0}) ", AddListParameters(db, id.Trim(), "@id"));
			}
            sb.Append(" order by sub_sof.so_nbr desc, sub_sof.so_nbr_step ");
			return db.DBExecuteDataTable(sb.ToString());
		}

		private static string AddListParameters(SybaseAccess db, string list, string prefix)
		{
			StringBuilder names = new StringBuilder();
			int n = 0;
			int i = 0;
			list = list ?? "";
			while (i < list.Length)
			{
				char c = list[i];
				// Commas and whitespace between values are skipped, so an entry like ",," produces
				// no parameter and a bare value never starts with whitespace.
				if (c == ',' || char.IsWhiteSpace(c))
				{
					i++;
					continue;
				}
				StringBuilder value = new StringBuilder();
				// A quoted value runs to its closing quote and keeps any commas and spaces inside
				// it.
				if (c == '\'')
				{
					i++;
					while (true)
					{
						if (i >= list.Length)
						{
							// Reached when the input ends before a closing quote, as in "'A1".
							// Nothing is bound for that value, but any earlier values have already
							// been added to db.
							throw new ArgumentException("Unterminated value in list.", "list");
						}
						if (list[i] == '\'')
						{
							// Two quotes in a row are an escaped quote, so one is appended and
							// both are stepped over. A single quote closes the value, and text
							// that follows it directly, with no comma, starts a new bare value.
							if (i + 1 < list.Length && list[i + 1] == '\'')
							{
								value.Append('\'');
								i += 2;
								continue;
							}
							i++;
							break;
						}
						value.Append(list[i++]);
					}
				}
				else
				{
					// A bare value runs to the next comma or the end of the list; any quotes
					// inside it are kept literally.
					while (i < list.Length && list[i] != ',')
					{
						value.Append(list[i++]);
					}
				}
				string name = prefix + n.ToString();
				n++;
				// c still holds the value's first character, so only bare values are trimmed; a
				// quoted value like ' A ' keeps its spaces.
				db.AddParameter(name, c == '\'' ? value.ToString() : value.ToString().Trim());
				if (names.Length > 0)
				{
					names.Append(",");
				}
				names.Append(name);
			}
			return names.ToString();
		}

        /// <summary>
        /// Returns finish_yn for the naj_pps_pad rows whose bar_code equals the given code; an
        /// unknown code gives an empty table.
        /// </summary>
        public static DataTable checkBarcode(string Barcode)
        {
            SybaseAccess db = new SybaseAccess();
            string sqlCmd;
            sqlCmd = @"select naj_pps_pad.finish_yn  
                                           from naj_pps_pad
                                          where naj_pps_pad.bar_code = @bar_code";
            db.AddParameter("@bar_code", Barcode);
            return db.DBExecuteDataTable(sqlCmd);
        }

		/// <summary>
		/// Reads the noissue_inv_yn and noissue_extend_qty settings from every row of sub_ctl, with
		/// no filter.
		/// </summary>
		public static DataTable sub_ctl()
		{
			SybaseAccess db = new SybaseAccess();
			db.ClearParameter();
			return db.DBExecuteDataTable("select noissue_inv_yn,noissue_extend_qty from sub_ctl");
		}

		/// <summary>
		/// Lists the components (sub_soi) of one order line with their issued quantity, the BOM
		/// quantity per assembly and the component's issure_type. The so_qty column is the
		/// component's order quantity divided by the line's, i.e. the amount per finished unit: 200
		/// components for 50 units gives 4.
		/// </summary>
		public static DataTable check_bom(string so_nbr,string so_nbr_step) 
		{
			SybaseAccess db = new SybaseAccess();
			// *= is the older outer-join syntax, so every sub_soi row of the line is kept. qty_per
			// and issure_type come back null when inv_bom or bas_item_planned has no matching row.
			string sqlCmd = @"select  sub_sof.item_no
                                                ,sub_sof.rec_qty
                                                ,sub_sof.rec_reject_qty
                                                ,sub_soi.item_no as item_nos
                                                ,sub_soi.issue_qty
                                                ,sub_soi.pack_item_yn
                                                ,inv_bom.qty_per
                                                ,(sub_soi.so_qty/sub_sof.so_qty) so_qty
		                                        ,bas_item_planned.issure_type
                                           from  sub_sof 
                                                ,sub_soi
                                                ,inv_bom
			                                    ,bas_item_planned
                                         where  sub_sof.so_nbr = sub_soi.so_nbr   
		                                    and  sub_sof.so_nbr_step = sub_soi.so_nbr_step
                                            and  sub_sof.item_no *= inv_bom.assy_no    
                                            and  sub_soi.item_no *= inv_bom.item_no 
		                                    and  sub_soi.item_no *= bas_item_planned.item_no 
                                            and  sub_sof.so_nbr = @so_nbr
                                            and  sub_sof.so_nbr_step = @so_nbr_step";
			db.ClearParameter();
			db.AddParameter("@so_nbr", so_nbr);
			db.AddParameter("@so_nbr_step", so_nbr_step);
			return db.DBExecuteDataTable(sqlCmd);
		}
		#region
		/// <summary>
		/// Deletes a receipt's header from sub_recm and all its details from sub_recd in one
		/// transaction; any failure rolls both back and rethrows. Returns true when either
		/// statement removed at least one row, and false when the number matched nothing.
		/// </summary>
		public static bool DeleteRec(string orderNo)
		{
			DBAccess db=new DBAccess();
			int result=0;
			string sqlCmd=string.Empty;
			try
			{
				db.BeginTransaction();
				sqlCmd="DELETE FROM  sub_recm  WHERE rec_nbr = @rec_nbr";
				db.ClearParameter();
				db.AddParameter("@rec_nbr",orderNo);
				result+=db.ExecuteNonQuery(sqlCmd);
				
				sqlCmd="DELETE FROM sub_recd WHERE rec_nbr = @rec_nbr";
				db.ClearParameter();
				db.AddParameter("@rec_nbr",orderNo);
				result+=db.ExecuteNonQuery(sqlCmd);
				
				db.Commit();
			}
			catch (Exception e)
			{
				db.Rollback();
				throw(e);
			}
			if (result>0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

        /// <summary>
        /// 新增一筆委外驗收資料
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="vendorId"></param>
        /// <param name="vendorName"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
		public static string SaveRec(DataTable dt, string vendorId, string vendorName, string userId)
		{
            // Creates a receipt of kind SV14 with a new number, one sub_recm header and one
            // sub_recd row per row of dt, committed together or rolled back together, and returns
            // the new number. dt must have every column read below; a missing one makes the
            // DataRow indexer throw, which rolls back the header too. An empty dt saves a header
            // with no details.
            string sqlCmd;

            // The header and every detail row share this one timestamp as modify_date.
            DateTime dtTime = DateTime.Now;
            DBAccess db=new DBAccess();
            string orderNo = string.Empty;
            try
            {
                // The next number is read inside the transaction, under a lock that it holds
                // until Commit or Rollback, so two saves on the same day take turns.
                db.BeginTransaction();
                db.ExecuteNonQuery("EXEC sp_getapplock 'sub_recm', 'Exclusive'");
                int nSeq = GetMstSeq();
                nSeq++;

                // GetMstSeq returns the highest sequence already used today, or 0. The new number
                // is "A", today's date as yyyyMMdd, and that sequence plus one padded to three
                // digits. If today's last number ends in 041, the new one ends in 042; the day's
                // first receipt ends in 001, and the thousandth ends in 1000, since padding never
                // shortens.
                orderNo = string.Format("A{0}{1}", DateTime.Now.ToString("yyyyMMdd"), nSeq.ToString().PadLeft(3, '0'));

                sqlCmd = @"INSERT INTO sub_recm
                               (
                                 kind
                                ,rec_nbr
                                ,keyin_date
                                ,document_ctl
                                ,vendor_id
                                ,vendor_name
                                ,modifier
                                ,modify_date
                               )
                               VALUES
                               (
                                 @kind
                                ,@rec_nbr
                                ,@keyin_date
                                ,@document_ctl
                                ,@vendor_id
                                ,@vendor_name
                                ,@modifier
                                ,@modify_date
                               )";
                // The SV14 kind is what GetNotoERPOrder's kind filter and UpdateRec's detail
                // delete match on. keyin_date keeps only the date part, while modify_date keeps
                // the time.
                db.AddParameter("@kind", "SV14");
		        db.AddParameter("@rec_nbr", orderNo);
		        db.AddParameter("@keyin_date", DateTime.Now.Date);
		        db.AddParameter("@document_ctl", "Y");
		        db.AddParameter("@vendor_id", vendorId);
		        db.AddParameter("@vendor_name", vendorName);
		        db.AddParameter("@modifier", userId);
		        db.AddParameter("@modify_date", dtTime);
		        db.ExecuteNonQuery(sqlCmd);
                
                sqlCmd = @"INSERT INTO sub_recd
                            (
                             kind
                            ,rec_nbr
                            ,rec_seq
                            ,Barcode
                            ,so_nbr
                            ,so_seq
                            ,doc_nbr
                            ,doc_seq
                            ,item_no
                            ,item_name
                            ,item_spk
                            ,stockroom
                            ,loc_no
                            ,lot_nbr
                            ,rec_unit
                            ,rec_qty
                            ,so_qty
                            ,wait_qty
                            ,modifier
                            ,modify_date
                            )
                            VALUES
                            (
                             @kind
                            ,@rec_nbr
                            ,@rec_seq
                            ,@Barcode
                            ,@so_nbr
                            ,@so_seq
                            ,@doc_nbr
                            ,@doc_seq
                            ,@item_no
                            ,@item_name
                            ,@item_spk
                            ,@stockroom
                            ,@loc_no
                            ,@lot_nbr
                            ,@rec_unit
                            ,@rec_qty
                            ,@so_qty
                            ,@wait_qty
                            ,@modifier
                            ,@modify_date
                           )";
				// The insert text is built once; for each row the parameters are cleared and
				// rebound, and every string value is converted to text and trimmed.
				foreach (DataRow dr in dt.Rows)
				{
					db.ClearParameter();
                    db.AddParameter("@kind", "SV14");
                    db.AddParameter("@rec_nbr", orderNo.Trim());

		            // rec_seq is "00" followed by the row's index, e.g. index 5 gives "005".
		            // getOrderDetailOrderSV14 reads the characters from position 3 on back as Index,
		            // so the round trip holds for indexes of up to eight digits.
		            db.AddParameter("@rec_seq", "00" + dr["index"].ToString().Trim());
		            db.AddParameter("@Barcode", dr["BarCode"].ToString().Trim());
		            db.AddParameter("@so_nbr", dr["so_nbr"].ToString().Trim());
		            db.AddParameter("@so_seq", dr["so_nbr_step"].ToString().Trim());
		  	        // doc_nbr and doc_seq are saved as empty strings here.
		  	        db.AddParameter("@doc_nbr","");
		            db.AddParameter("@doc_seq", "");
		            db.AddParameter("@item_no", dr["item_no"].ToString().Trim());
		            db.AddParameter("@item_name", dr["item_name"].ToString().Trim());
		            db.AddParameter("@item_spk", dr["item_spk"].ToString().Trim());
		            db.AddParameter("@stockroom", dr["fin_ware"].ToString().Trim());
		            db.AddParameter("@loc_no", dr["loc_no"].ToString().Trim());
		            db.AddParameter("@lot_nbr", dr["lot_nbr"].ToString().Trim());
		            db.AddParameter("@rec_unit", dr["rec_unit"].ToString().Trim());
		            // The received quantity the caller set in cde_wait_qty goes into rec_qty,
		            // beside the so_qty and wait_qty copied from the order line.
		            db.AddParameter("@rec_qty", dr["cde_wait_qty"].ToString().Trim());
		            db.AddParameter("@so_qty", dr["so_qty"].ToString().Trim());
		            db.AddParameter("@wait_qty", dr["wait_qty"].ToString().Trim());

		            db.AddParameter("@modifier", userId.Trim());
		            db.AddParameter("@modify_date", dtTime);
					db.ExecuteNonQuery(sqlCmd);
				}
               
                
                // Committing also releases the application lock taken above.
                db.Commit();
            }
            catch (Exception e)
            {
                // Rolling back discards the header and any detail rows written so far, and
                // releases the lock, before the exception goes back to the caller.
                db.Rollback();
                throw(e);
            }

			return orderNo;
		}

        /// <summary>
        /// 更新一筆委外驗收資料
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="vendorId"></param>
        /// <param name="vendorName"></param>
        /// <param name="userId"></param>
        /// <param name="orderNo"></param>
        /// <returns></returns>
		public static bool UpdateRec(DataTable dt, string vendorId, string vendorName, string userId, string orderNo) 
		{		
            // Replaces an existing receipt's details in one transaction. The header gets only a
            // new modifier and modify_date, every SV14 detail row of the number is deleted, and
            // dt's rows are inserted afresh. The header's other fields stay as they were saved.
            DateTime dtTime = DateTime.Now;
            DBAccess db=new DBAccess();
            int result = 0;
            try
            {
                db.BeginTransaction();
                string sqlCmd;

                //update master table
                sqlCmd = @"UPDATE sub_recm
                                  SET modifier = @modifier
                                     ,modify_date = @modify_date
                                WHERE rec_nbr = @rec_nbr";
		        db.AddParameter("@rec_nbr", orderNo);
		        db.AddParameter("@modifier", userId);
		        db.AddParameter("@modify_date", dtTime);

		        result += db.ExecuteNonQuery(sqlCmd);

                //delete子表格
				sqlCmd="DELETE FROM sub_recd WHERE kind = @kind and rec_nbr = @rec_nbr";
				db.ClearParameter();
                db.AddParameter("@kind", "SV14");
				db.AddParameter("@rec_nbr",orderNo);
				result+=db.ExecuteNonQuery(sqlCmd);
                //insert 子表格
				foreach(DataRow dr in dt.Rows)
				{
					sqlCmd=@"INSERT INTO sub_recd
                            (
                             kind
                            ,rec_nbr
                            ,rec_seq
                            ,Barcode
                            ,so_nbr
                            ,so_seq
                            ,doc_nbr
                            ,doc_seq
                            ,item_no
                            ,item_name
                            ,item_spk
                            ,stockroom
                            ,loc_no
                            ,lot_nbr
                            ,rec_unit
                            ,rec_qty
                            ,so_qty
                            ,wait_qty
                            ,modifier
                            ,modify_date
                            )
                            VALUES
                            (
                             @kind
                            ,@rec_nbr
                            ,@rec_seq
                            ,@Barcode
                            ,@so_nbr
                            ,@so_seq
                            ,@doc_nbr
                            ,@doc_seq
                            ,@item_no
                            ,@item_name
                            ,@item_spk
                            ,@stockroom
                            ,@loc_no
                            ,@lot_nbr
                            ,@rec_unit
                            ,@rec_qty
                            ,@so_qty
                            ,@wait_qty
                            ,@modifier
                            ,@modify_date
                           )";
					// Unlike SaveRec, values here are bound as the row's raw objects without
					// conversion or trimming, except BarCode; rec_seq is still "00" followed by
					// the index.
					db.ClearParameter();
                    db.AddParameter("@kind", "SV14");
                    db.AddParameter("@rec_nbr", orderNo);
                    db.AddParameter("@rec_seq", "00" + dr["index"]);
                    db.AddParameter("@Barcode", dr["BarCode"].ToString().Trim());
                    db.AddParameter("@so_nbr", dr["so_nbr"]);
                    db.AddParameter("@so_seq", dr["so_nbr_step"]);
                    db.AddParameter("@doc_nbr", "");
                    db.AddParameter("@doc_seq", "");
                    db.AddParameter("@item_no", dr["item_no"]);
                    db.AddParameter("@item_name", dr["item_name"]);
                    db.AddParameter("@item_spk", dr["item_spk"]);
                    db.AddParameter("@stockroom", dr["fin_ware"]);
                    db.AddParameter("@loc_no", dr["loc_no"]);
                    db.AddParameter("@lot_nbr", dr["lot_nbr"]);
                    db.AddParameter("@rec_unit", dr["rec_unit"]);
                    db.AddParameter("@rec_qty", dr["cde_wait_qty"]);
                    db.AddParameter("@so_qty", dr["so_qty"]);
                    db.AddParameter("@wait_qty", dr["wait_qty"]);
                    db.AddParameter("@modifier", userId);
                    db.AddParameter("@modify_date", dtTime);

                    result += db.ExecuteNonQuery(sqlCmd);
				}

                db.Commit();
            }
            catch (Exception e)
            {
                db.Rollback();
                throw(e);
            }
			// result sums the rows updated, deleted and inserted, so this is false only when the
			// header is missing, no details existed and dt is empty.
			if (result>0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}


        /// <summary>
        /// Returns the largest sequence used by today's receipt numbers, or 0 when there are none.
        /// Ordering by length first makes a longer suffix win, so ...1000 ranks above ...999, which
        /// plain text order would put below it; set rowcount 1 keeps only that top row. The prefix
        /// is stripped and the rest parsed as an int, so a non-numeric suffix makes int.Parse
        /// throw.
        /// </summary>
        public static int GetMstSeq()
        {
            string prefix = string.Format("A{0}", DateTime.Now.ToString("yyyyMMdd"));
            DBAccess db = new DBAccess();
            string sqlCmd = @"set rowcount 1 SELECT rec_nbr FROM sub_recm
                           WHERE rec_nbr like @rec_nbr
                           ORDER BY len(rec_nbr) DESC, rec_nbr DESC";
            db.AddParameter("@rec_nbr", string.Format("{0}%", prefix));
            DataTable dt = db.DBExecuteDataTable(sqlCmd);
            if (dt != null && dt.Rows.Count > 0)
            {
                return int.Parse(dt.Rows[0][0].ToString().Replace(prefix, ""));
            }
            else
            {
                return 0;
            }
        }


		#endregion

		/// <summary>
		/// 使用語音庫時，讀取未傳過erp的單據,SV14,sub_recm
		/// </summary>
		/// <returns></returns>
		public static DataTable GetNotoERPOrder(string ordertype)
		{
			// Lists headers of the given kind not yet marked posted, oldest keyin_date first. The
			// is null test is needed because posted_flag <> 'P' is not true for a null flag, so
			// unflagged rows would be dropped without it.
			DBAccess db=new DBAccess();
			string sqlCmd=@"select rec_nbr,keyin_date,vendor_id,vendor_name,modifier,modify_date from sub_recm
                           where (posted_flag <> 'P' or  posted_flag is null) and kind = @kind order by keyin_date";
			db.AddParameter("@kind", ordertype);
			return db.DBExecuteDataTable(sqlCmd);
		}


		/// <summary>
		/// 讀取單據資訊與單據內容(語音庫)
		/// </summary>
		/// <param name="rec_nbr"></param>
		/// <returns></returns>
		public static DataTable getOrderDetailOrderSV14(string rec_nbr)
		{
			// Reads a receipt's detail rows back in the shape GetRec returns, plus Index, renaming
			// so_seq, stockroom and rec_qty to so_nbr_step, fin_ware and cde_wait_qty. lot_ctl and
			// stockroom_loc_ctl are set from whether a lot or location was saved, not read from
			// the item or stockroom tables, and vendor_id comes from the header. With no ORDER BY,
			// row order is left to the database.
			DBAccess db=new DBAccess();
			// BatchNo is the four characters of the barcode starting at position 15, and is empty
			// when the row has no barcode.
			string sqlCmd=@"select so_nbr   --委外單號
                                 ,so_seq as so_nbr_step  --委外項次
                                 ,item_no   --料品代號
                                 ,item_name   --料品名稱
                                 ,item_spk   --料品規格
                                 ,so_qty   --委外量
                                 ,rec_unit   --單位
                                 ,stockroom as fin_ware   --廠庫
                                 ,wait_qty --待入量
                                 ,rec_qty as cde_wait_qty --驗收量
                                 ,case isnull(lot_nbr,'') when '' then 'N' else 'Y' end as  lot_ctl-- 判斷是否需要輸入批號
		                         ,lot_nbr --批號
                                 ,case isnull(loc_no,'') when '' then 'N' else 'Y' end as  stockroom_loc_ctl--判斷是否要輸入儲位
	                             ,loc_no   --儲位
                                 ,isnull(Barcode,'') as BarCode --條碼
                                 ,isnull(SUBSTRING(Barcode,15,4),'') as BatchNo --籠號
                                 ,SUBSTRING(rec_seq,3,8) as 'Index'   --序號
                                 ,(select vendor_id from sub_recm where sub_recm.rec_nbr = sub_recd.rec_nbr) as vendor_id
                          from sub_recd 
                          where rec_nbr = @rec_nbr";
			db.ClearParameter();
			db.AddParameter("@rec_nbr",rec_nbr);
			return db.DBExecuteDataTable(sqlCmd);
		}
	}
}
