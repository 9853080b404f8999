/*
 * Stores purchase or sale detail lines, chosen by the BizMode given at construction, and keeps the
 * data that depends on them in step: customer balances and points, current stock through
 * StockCurrentTable, product-set component rows, the master's account book, the repair list and
 * expiration lots. Inserts and updates build SQL text from DataRow values with the m_db append
 * helpers, run it, and usually call AcceptChanges so the row's Original version matches what was
 * written. UpdateRow and WriteUpdatedLog depend on that, because they compare Original with
 * Current values to find stock, balance and point differences and to decide whether to log. The
 * private InsertRow overload, InsertProductSet, UpdateProductSet and DeleteProductSet carry the
 * stock side effects for new, changed and removed lines.
 */
using System;
using System.Data;
using System.Text;
using MjLib.DB;

namespace ZenroVia
{
    /// <summary>
    /// TableBase subclass whose key is midx plus seq. Most SQL below targets the table names fixed
    /// by the constructor, so one instance works either on the buy_ tables or on the sale_ tables.
    /// A few expiration queries name sale_m, sale_d or sale_d_expriation directly in either mode.
    /// </summary>
    class SaleDetTable : TableBase
    {
        #region < 플래그 - IsSkipLog >

        /// <summary>
        /// 로그 기록을 생략한다.
        /// </summary>
        public bool IsSkipLog { get; set; }

        #endregion

        /// <summary>
        /// Set once in the constructor. The detail table comes from TABLE_NAMES by the mode's
        /// integer value. The master, log and set-detail names come from comparing the mode with
        /// BizMode.BUY: buy_ names when equal, sale_ names otherwise.
        /// </summary>
        readonly string TABLE_NAME;         // 테이블 이름
        readonly string MST_TABLE_NAME;     // 마스터 테이블 이름
        readonly string LOG_TABLE_NAME;     // 사입/판매 로그 테이블 이름
        readonly string PSET_TABLE_NAME;    // 사입/판매-세트구성상세 테이블 이름

        /// <summary>
        /// Column names of the detail key. They are passed to the base constructor and also written
        /// directly into the SQL text and DataRow lookups below.
        /// </summary>
        const string MAST_CODE = "midx";
        const string DET_SEQ = "seq";

        /// <summary>
        /// Mode of this instance. It sets the sign of stock movements: applying a line adds its
        /// quantity in BUY and subtracts it otherwise, and reversing does the opposite. It also
        /// gates the point, cost_self, origin_slip_type and most expiration branches.
        /// </summary>
        TableBase.BizMode m_bizMode;
        /// <summary>
        /// Set only by the public InsertRow. It becomes false when the master row for the line's
        /// midx was not found and the insert was refused, and true once the master exists. Callers
        /// can read it after a false return to tell that case from other failures.
        /// </summary>
        public bool m_bChkNewRow = true;

        /// <summary>
        /// Index 0 is buy_d and index 1 is sale_d. The constructor indexes this array with
        /// (int)BizMode, so a mode value outside 0..1 throws IndexOutOfRangeException before the
        /// constructor body runs.
        /// </summary>
        static string[] TABLE_NAMES = new string[] { "buy_d", "sale_d" };

        /// <summary>
        /// 행 처리 이벤트 인자
        /// </summary>
        public class DataRowEvent : EventArgs
        {
            /// <summary>
            /// Carries no data, so handlers of DataEvent only learn that a row was processed, not
            /// which one.
            /// </summary>
            public DataRowEvent()
            {
            }
        }

        /// <summary>
        /// 판매 상세 테이블을 다룸
        /// </summary>
        /// <param name="_db">연결된 DB 객체</param>
        public SaleDetTable(Database _db, BizMode _bizMode)
            : base(_db, TABLE_NAMES[(int)_bizMode], MAST_CODE, true, DET_SEQ, true)
        {
            // The base class received the same TABLE_NAMES lookup together with MAST_CODE and
            // DET_SEQ as key fields, so TABLE_NAME matches the base table. Logging starts enabled
            // because IsSkipLog is false.
            m_bizMode = _bizMode;

            TABLE_NAME = TABLE_NAMES[(int)m_bizMode];
            MST_TABLE_NAME = (m_bizMode == BizMode.BUY) ? "buy_m" : "sale_m";
            LOG_TABLE_NAME = (m_bizMode == BizMode.BUY) ? "buy_log" : "sale_log";
            PSET_TABLE_NAME = (m_bizMode == BizMode.BUY) ? "buy_d_set" : "sale_d_set";
            IsSkipLog = false;
        }

        #region < override >

        /// <summary>
        /// 자료를 기초로 행을 추가합니다.
        /// </summary>
        /// <param name="_dt">추가할 자료</param>
        /// <param name="_parm">마스터 데이터 행 (DataRow)</param>
        /// <param name="_isCheckedValidity">유효성 체크 했는지</param>
        /// <returns>행추가 성공 여부</returns>
        public override bool InsertTable(DataTable _dt, object _parm, bool _isCheckedValidity = false)
        {
            // InsertTable validates every row before anything is written, so one invalid row
            // returns false with nothing sent to the database. Passing _isCheckedValidity true
            // skips this check. The rows are then written in one multi-row INSERT, and the
            // customer balance is moved once by the summed tot_amt. After that, per-row stock, set
            // and expiration work runs through the private InsertRow overload with bTableInsert
            // set.
            foreach (DataRow _dtRow in _dt.Rows)
            {
                if (!_isCheckedValidity)
                    if (IsValidInput(SaveMode.ADDNEW, _dtRow) == false)
                        return false;
            }

            bool bPointUse      = false;    // 포인트 사용여부
            int iPointType      = 0;        // 포인트 타입
            double dSavepoint   = 0;        // 세부 적립금
            double dTotSavepoint= 0;        // 전체 적립금
            double dTotAmt      = 0;        // 합계
            int iNewSeq         = 0;        // 새순번
            DataRow _dtMstRow = _parm as DataRow;
            StringBuilder sb    = new StringBuilder();
            string _qry         = string.Empty;

            // The point type is looked up only when the point add-on is on; otherwise it stays 0
            // and no savepoint is computed. Savepoints apply only when the type is 2 and the mode
            // is SALE. _parm must be the master DataRow with an int ccode, because ccode is read
            // here and again for the balance update.
            if (Program.G_AddonPointManage)
                iPointType = GetPointType(GVar.Db, (int)_dtMstRow["ccode"]);
            if (iPointType == 2 && m_bizMode == BizMode.SALE)
                bPointUse = true;

            // The column list is assembled once for all rows, so the value order in the loop must
            // follow it exactly. The order is: fixed columns, then delivery, box_price, WMS,
            // expiration, pricetype and cost_self, each gated by the same test on both sides.
            // Unlike the single-row InsertRow, this list has no taxno, origin_slip_type, unit_det
            // or shop_type.
            _qry = string.Format("INSERT INTO {0} (midx, seq, slip_type, pcode, pname, pnorm, qty, price, sup_amt, vat, dc, tot_amt, tax_type, scode, charge_code, box_qty, bowl_qty, pce_qty, cost_amt, gcode, remarks, input_type, origin_midx, origin_seq, savepoint, data_created, data_creator, data_updater", TABLE_NAME);
            if (Program.G_AddonSaleDelivery)
            {
                _qry += ", consignee_name, consignee_zipcode, consignee_addr_m, consignee_addr_d, consignee_telno, consignee_hpno, transport_msg, freight_term, tracking_number";
            }
            if (Program.G_AddonBoxPrice)
            {
                _qry += ", box_price";
            }

            if (Program.G_AddonWms)
            {
                _qry += ", rcode";
                _qry += ", rccode";
            }

            if (Program.G_AddonExpriation)
            {
                _qry += ", expriation_date";
            }

            // pricetype is always listed, and it comes after every add-on column.
            _qry += ", pricetype";

            // cost_self is listed only when the incoming table has that column. The value loop
            // checks the same table through _dtRow.Table, so both sides agree.
            if (m_bizMode == BizMode.SALE)
            {
                if (_dt.Columns.Contains("cost_self"))
                {
                    _qry += ", cost_self";
                }
            }

            _qry += ") VALUES ";

            // Counts tuples written so far. A comma goes before every tuple except the first,
            // giving VALUES (...),(...),(...).
            int iAutoExCnt = 0;
            foreach (DataRow _dtRow in _dt.Rows)
            {
                // Each row gets its sequence before the statement runs. A non-positive value
                // aborts the whole call before the INSERT. Rows already visited keep their
                // assigned seq and timestamps, and those values have already been accepted in
                // memory.
                iNewSeq = GetNewDtlSeq(_dtRow, "", "");
                if (iNewSeq <= 0)
                    return false;

                // KeyField2 in the row receives the new seq, and the same number is written to the
                // seq column below.
                _dtRow[KeyField2] = iNewSeq;
                DateTime dtnow = DateTime.Now;
                _dtRow["data_created"] = dtnow;
                _dtRow["data_updated"] = dtnow;
                // AcceptChanges takes the row out of the Added state with the new seq and
                // timestamps as its Original values. A later UpdateRow on the row reads those
                // Original values as its baseline.
                _dtRow.AcceptChanges();

                if (iAutoExCnt > 0)
                    _qry += ",";

                _qry += "(";

                sb.Clear();
                // Text columns (pname, pnorm, remarks, pricetype and the consignee fields) go
                // through InsertAppendA. The numeric columns and the NOW() expression go through
                // InsertAppendN.
                m_db.InsertAppendN(sb, _dtRow[MAST_CODE]);
                m_db.InsertAppendN(sb, iNewSeq);
                m_db.InsertAppendN(sb, _dtRow["slip_type"]);
                m_db.InsertAppendN(sb, _dtRow["pcode"]);
                m_db.InsertAppendA(sb, _dtRow["pname"]);
                m_db.InsertAppendA(sb, _dtRow["pnorm"]);
                m_db.InsertAppendN(sb, _dtRow["qty"]);
                m_db.InsertAppendN(sb, _dtRow["price"]);
                m_db.InsertAppendN(sb, _dtRow["sup_amt"]);
                m_db.InsertAppendN(sb, _dtRow["vat"]);
                m_db.InsertAppendN(sb, _dtRow["dc"]);
                m_db.InsertAppendN(sb, _dtRow["tot_amt"]);
                m_db.InsertAppendN(sb, _dtRow["tax_type"]);
                m_db.InsertAppendN(sb, _dtRow["scode"]);
                m_db.InsertAppendN(sb, _dtRow["charge_code"]);
                m_db.InsertAppendN(sb, _dtRow["box_qty"]);
                m_db.InsertAppendN(sb, _dtRow["bowl_qty"]);
                m_db.InsertAppendN(sb, _dtRow["pce_qty"]);
                m_db.InsertAppendN(sb, _dtRow["cost_amt"]);
                m_db.InsertAppendN(sb, _dtRow["gcode"]);
                m_db.InsertAppendA(sb, _dtRow["remarks"]);
                m_db.InsertAppendN(sb, _dtRow["input_type"]);
                m_db.InsertAppendN(sb, _dtRow["origin_midx"]);
                m_db.InsertAppendN(sb, _dtRow["origin_seq"]);

                // The savepoint is tot_amt times the product's point rate for the master's ocode,
                // rounded with Math.Round, which rounds exact halves to even. Example: tot_amt
                // 12,345 with pointrate 1.5 gives 12,345 × 0.015 = 185.175, written as 185; a raw
                // 62.5 would become 62. The value is also stored in the row and added to
                // dTotSavepoint for the balance call.
                if (bPointUse)
                {
                    // 포인트 반올림
                    dSavepoint = Math.Round((double)_dtRow["tot_amt"] * GetProdtPointRate(GVar.Db, (int)_dtRow["pcode"], (int)_dtMstRow["ocode"]));
                    _dtRow["savepoint"] = dSavepoint;

                    m_db.InsertAppendN(sb, _dtRow["savepoint"]);
                    dTotSavepoint += dSavepoint;
                }
                else
                {
                    // Without points the column gets 0 and the row's own savepoint value is left
                    // as it was. The private InsertRow reads that value later but, with
                    // bTableInsert set, does not use it for balances.
                    m_db.InsertAppendN(sb, "0");
                }

                // data_created in the database is the server clock via NOW(), while the in-memory
                // row got the client's DateTime.Now above, so the two can differ.
                m_db.InsertAppendN(sb, "NOW()");
                m_db.InsertAppendN(sb, _dtRow["data_creator"]);
                m_db.InsertAppendN(sb, _dtRow["data_updater"]);
                if (Program.G_AddonSaleDelivery)
                {
                    m_db.InsertAppendA(sb, _dtRow["consignee_name"]);
                    m_db.InsertAppendA(sb, _dtRow["consignee_zipcode"]);
                    m_db.InsertAppendA(sb, _dtRow["consignee_addr_m"]);
                    m_db.InsertAppendA(sb, _dtRow["consignee_addr_d"]);
                    m_db.InsertAppendA(sb, _dtRow["consignee_telno"]);
                    m_db.InsertAppendA(sb, _dtRow["consignee_hpno"]);
                    m_db.InsertAppendA(sb, _dtRow["transport_msg"]);
                    m_db.InsertAppendN(sb, _dtRow["freight_term"]);
                    m_db.InsertAppendA(sb, _dtRow["tracking_number"]);
                }
                if (Program.G_AddonBoxPrice)
                {
                    m_db.InsertAppendN(sb, _dtRow["box_price"]);
                }
                if (Program.G_AddonWms)
                {
                    m_db.InsertAppendN(sb, _dtRow["rcode"]);
                    m_db.InsertAppendN(sb, _dtRow["rccode"]);
                }

                // Expiration text is parsed with Convert.ToDateTime, which throws FormatException
                // on text it cannot read, and then rewritten as yyyy-MM-dd, dropping any time
                // part. DBNull or empty text is written as null. InsertRow and UpdateRow apply the
                // same normalisation.
                if (Program.G_AddonExpriation)
                {
                    DateTime chkDt = DateTime.MinValue;
                    string _sDate = string.Empty;
                    if (_dtRow["expriation_date"].ToString() != string.Empty)
                    {
                        _sDate = _dtRow["expriation_date"].ToString();
                        chkDt = Convert.ToDateTime(_sDate);
                        if (chkDt != DateTime.MinValue)
                        {
                            _sDate = chkDt.ToString("yyyy-MM-dd");
                        }

                        m_db.InsertAppendA(sb, _sDate);
                    }
                    else
                    {
                        m_db.InsertAppendA(sb, null);
                    }
                }

                m_db.InsertAppendA(sb, _dtRow["pricetype"]);

                if (m_bizMode == BizMode.SALE)
                {
                    if (_dtRow.Table.Columns.Contains("cost_self"))
                    {
                        // DBNull prints as an empty string, so a missing cost_self becomes 0 in
                        // the row itself before being written.
                        if (String.IsNullOrEmpty(_dtRow["cost_self"].ToString()))
                            _dtRow["cost_self"] = 0;

                        m_db.InsertAppendN(sb, _dtRow["cost_self"]);
                    }
                }

                _qry += sb.ToString();
                _qry += ")";

                // Sum of tot_amt over all rows. It is later applied as a single balance change for
                // the master's ccode.
                dTotAmt += GMod.ConvertToDouble(_dtRow["tot_amt"].ToString());

                iAutoExCnt++;
            }

            // A failed or zero-row statement returns false before any balance, stock or event
            // work, so nothing downstream changes.
            if (m_db.ExecuteNonQuerySilent(_qry) <= 0)
                return false;

            // The balance moves once by the total instead of once per row. For that reason the
            // loop below calls the private InsertRow with bTableInsert true, which skips its own
            // balance update and account book refresh. InsertTable never refreshes the account
            // book itself. Example: rows of 1,000 and 2,500 give one call with 3,500 and, with
            // points, the summed savepoints.
            if (bPointUse)
                CustomersTable.UpdateCurrentBalance(m_db, (int)_dtMstRow["ccode"], dTotAmt, m_bizMode, dTotSavepoint);
            else
                CustomersTable.UpdateCurrentBalance(m_db, (int)_dtMstRow["ccode"], dTotAmt, m_bizMode, 0);
            
            // 행추가 이벤트 발생 (행추가)
            iAutoExCnt = 0;
            // DataEvent fires once per row here and again once per row in the next loop. A handler
            // therefore sees 2N events for N rows, for example 6 for 3 rows.
            foreach (DataRow _dtRow in _dt.Rows)
            {
                if (DataEvent != null)
                    DataEvent(this, new DataRowEvent());

                iAutoExCnt++;
            }

            // 행추가 이벤트 발생 (재고 갱신)
            iAutoExCnt = 0;
            foreach (DataRow _dtRow in _dt.Rows)
            {
                // Stock, product-set, repair-list and expiration work runs per row, in table
                // order, only after the INSERT has succeeded. Unless an exception is thrown, the
                // method returns true after this loop.
                InsertRow(_dtRow, _dtMstRow, bPointUse, true);

                // 행추가 이벤트 발생 (재고 갱신)
                if (DataEvent != null)
                    DataEvent(this, new DataRowEvent());

                iAutoExCnt++;
            }


            return true;
        }

        /// <summary>
        /// Raised only by InsertTable. The single-row InsertRow, UpdateRow and DeleteRow do not
        /// raise it.
        /// </summary>
        public event EventHandler<DataRowEvent> DataEvent;
        /// <summary>
        /// Applies the side effects for one detail line that is already in the database. Values are
        /// unboxed with direct casts, so pcode, scode, seq and the master's ccode and ocode must
        /// hold int, and qty and savepoint must hold double, or an InvalidCastException is thrown.
        /// bTableInsert true (the InsertTable path) skips the balance update and the account book
        /// refresh. _bAfterYn is only passed through to StockCurrentTable.UpdateQty.
        /// </summary>
        private void InsertRow(DataRow dtrow, DataRow mstRow, bool bPointUse, bool bTableInsert = false, bool _bAfterYn = false)
        {
            int iCcode = (int)mstRow["ccode"];
            int iPcode = (int)dtrow["pcode"];
            int iScode = (int)dtrow["scode"];
            int iOcode = (int)mstRow["ocode"];
            double dQty = (double)dtrow["qty"];
            int iSeq = (int)dtrow["seq"];
            double dSavepoint = (double)dtrow["savepoint"];

            // Without the WMS add-on both location codes stay -1, and that value is what UpdateQty
            // receives.
            int iRcode = -1, iRccode = -1;
            if (Program.G_AddonWms)
            {
                iRcode = (int)dtrow["rcode"];
                iRccode = (int)dtrow["rccode"];
            }

            // slip_type is narrowed with Convert.ToSByte before the enum cast, so a value outside
            // the sbyte range throws OverflowException.
            SaleType slipType = (SaleType)(Convert.ToSByte(dtrow["slip_type"]));

            // Only the single-row path reaches this step. The balance moves by this line's
            // tot_amt, together with the line's savepoint when points are in use.
            if (!bTableInsert)
            {
                // 미수금 처리
                /////////////////////////////////////////////////////////////////
                if (bPointUse)
                    CustomersTable.UpdateCurrentBalance(m_db, iCcode, (double)dtrow["tot_amt"], m_bizMode, dSavepoint);
                else
                    CustomersTable.UpdateCurrentBalance(m_db, iCcode, (double)dtrow["tot_amt"], m_bizMode, 0);
            }

            // 재고c 처리
            /////////////////////////////////////////////////////////////////
            bool bSetYN = false;
            // A product counts as a set only when the BoxManage2 add-on is on, or in SALE mode
            // with the product-set add-on. Otherwise even a product with set_yn set is moved in
            // stock as a plain item.
            if (Program.G_AddonBoxManage2 || (m_bizMode == BizMode.SALE && Program.G_AddonProductSet))
                bSetYN = (GetSetYn(iPcode, m_db) != 0) ? true : false;

            if (bSetYN)
            {
                // For a set, stock moves on the components inside InsertProductSet and the parent
                // product's own stock is left alone. InsertProductSet also records the component
                // rows and skips stock itself for Discard slips.
                InsertProductSet((int)dtrow["midx"], iSeq, iPcode, dQty,
                    iScode, iOcode, (double)dtrow["tot_amt"], slipType, m_db, false, iRcode, iRccode);
            }
            else if (slipType != SaleType.Discard)
            {
                bool stockAlertOff = false;

                // A plain item moves stock by the line quantity at the line's scode: BUY adds it
                // and SALE subtracts it, so qty 5 gives +5 or −5. Discard lines never reach this
                // point and leave stock unchanged.
                if (m_bizMode == BizMode.BUY)
                    StockCurrentTable.UpdateQty(m_db, iPcode, dQty, iScode, iOcode, stockAlertOff, _bAfterYn, iRcode, iRccode);
                else
                    StockCurrentTable.UpdateQty(m_db, iPcode, dQty * -1, iScode, iOcode, stockAlertOff, _bAfterYn, iRcode, iRccode);
            }

            // The account book is refreshed only on the single-row path. It also requires that the
            // master either has no acnt_stat column or has acnt_stat equal to DATA_SAVED.
            if (!bTableInsert)
            {
                // 미마감 자료는 이 함수를 통해서 매출원장 생성할 수 없다.
                if (!mstRow.Table.Columns.Contains("acnt_stat") || ((Convert.ToSByte(mstRow["acnt_stat"]) == (sbyte)AccountbookSATE.DATA_SAVED)))
                {
                    SaleMstTable mstTableObj = new SaleMstTable(m_db, m_bizMode);
                    mstTableObj.UpdateAccountbook((int)dtrow["midx"]);
                }
            }

            // Runs on both paths and registers the line's pcode and the master's dealdate for
            // recalculation.
            RepairInsert(mstRow, dtrow, m_db);

            // Expiration lots are handled as follows. A BUY line with a date creates a stock lot.
            // A SALE line that is not a set either copies lots back from its origin line (Return)
            // or draws lots for the quantity sold. Set components are handled inside
            // InsertProductSet.
            if (Program.G_AddonExpriation)
            {
                if (m_bizMode == BizMode.BUY)
                {
                    if (dtrow["expriation_date"].ToString() != string.Empty)
                    {
                        ExpriationStockTable.DBInsertMain(m_db, 1, dtrow);
                    }
                }
                else
                {
                    if (!bSetYN)
                    {
                        if (slipType == SaleType.Return)
                        {
                            SetExpriationReturn(dtrow);
                        }
                        else
                        {
                            InsertProduct_Expriation(m_db, dtrow);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Single-row insert, in this order: validate, draw a new seq, and shift origin references
        /// for a mid-list insert. Then build the INSERT, refuse it if the master row is gone, and
        /// run it. Finally update the in-memory row and apply balance, stock, account book and
        /// expiration effects through the private overload. The first failing step returns false.
        /// </summary>
        public override bool InsertRow(DataRow _dtRow, object _parm, bool _isCheckedValidity = false, bool _isCreatedTime = false)
        {

            if(!_isCheckedValidity)
                if (IsValidInput(SaveMode.ADDNEW, _dtRow) == false)
                    return false;

            DataRow _dtRowMst = _parm as DataRow;
            StringBuilder sb = new StringBuilder();
            string _qry;
            // Both the mid-insert test and the new sequence come from the base class and are
            // decided before any SQL runs.
            bool mid = IsMidInsertedRow(_dtRow);
            int newSeq = GetNewDtlSeq(_dtRow, "", "");

            if (newSeq <= 0)
                return false;

            bool bPointUse = false;     // 포인트 사용여부
            int iPointType = 0;
            double dSavepoint = 0;      // 세부 적립금

            // Same point rule as InsertTable. With the point add-on on, _parm must be the master
            // DataRow with an int ccode.
            if (Program.G_AddonPointManage)
                iPointType = GetPointType(GVar.Db, (int)_dtRowMst["ccode"]);

            if (iPointType == 2 && m_bizMode == BizMode.SALE)
                bPointUse = true;

            // 중간에 삽입되는 경우
            if (mid)
            {
                // In SALE mode, lines whose origin_midx is this slip and whose origin_seq is at or
                // above the new seq get origin_seq raised by one. Example: newSeq 3 turns
                // references to seq 3 and 4 into 4 and 5. This step and InsertMidRow run before
                // the master check and the INSERT, so their changes remain if either of those
                // later returns false.
                InsertMidRow(newSeq, _dtRow, 1);
                if (m_bizMode == BizMode.SALE)
                {
                    sb.Clear();
                    _qry = string.Format("UPDATE {0} SET ", TableName);
                    m_db.UpdateAppendN(sb, "origin_seq", "origin_seq + 1");
                    sb.AppendFormat(" WHERE {0}={1} AND {2}>={3}"
                        , "origin_midx", _dtRow[KeyField], "origin_seq", newSeq);
                    _qry += sb.ToString();
                    // Only a negative result counts as failure here, because finding no
                    // referencing lines updates zero rows and is normal.
                    if (m_db.ExecuteNonQuerySilent(_qry) < 0)
                        return false;
                }
            }

            sb.Clear();
            // The column order differs from InsertTable: taxno follows savepoint, and the SALE
            // columns come before the expiration column. The value side below repeats exactly this
            // order.
            _qry = string.Format("INSERT INTO {0} ", TABLE_NAME);
            _qry += "(";
            _qry += "midx, seq, slip_type, pcode, pname, pnorm, qty, price, sup_amt, vat, dc, tot_amt, tax_type, scode, charge_code, box_qty, bowl_qty";
            _qry += ", pce_qty, cost_amt, gcode, remarks, input_type, origin_midx, origin_seq, savepoint";

            // taxno is written only when it is non-null and positive, and the value side repeats
            // the same test so columns and values stay aligned. GetNewRow sets taxno to DBNull, so
            // new rows leave it out unless a caller fills it.
            if (_dtRow["taxno"] != System.DBNull.Value && (int)_dtRow["taxno"] > 0)
            {
                _qry += ", taxno";
            }

            _qry += ", data_created, data_creator, data_updater";

            if (Program.G_AddonSaleDelivery)
            {
                _qry += ", consignee_name, consignee_zipcode, consignee_addr_m, consignee_addr_d, consignee_telno, consignee_hpno, transport_msg, freight_term, tracking_number";
            }
            if (Program.G_AddonBoxPrice)
            {
                _qry += ", box_price";
            }
            if (Program.G_AddonWms)
            {
                _qry += ", rcode";
                _qry += ", rccode";
            }
            // SALE always lists cost_self and origin_slip_type, whether or not the row's table has
            // a cost_self column.
            if (m_bizMode == BizMode.SALE)
            {
                _qry += ", cost_self";
                _qry += ", origin_slip_type";
            }

            if (Program.G_AddonExpriation)
            {
                _qry += ", expriation_date";
            }
            _qry += ", pricetype";
            _qry += ", unit_det";

            // shop_type is included only when the row's table carries the column, and the value
            // side checks it the same way.
            if (_dtRow.Table.Columns.Contains("shop_type"))
            {
                _qry += ", shop_type";
            }

            _qry += ") VALUES (";

            m_db.InsertAppendN(sb, _dtRow[KeyField]);
            m_db.InsertAppendN(sb, newSeq);
            m_db.InsertAppendN(sb, _dtRow["slip_type"]);
            m_db.InsertAppendN(sb, _dtRow["pcode"]);
            m_db.InsertAppendA(sb, _dtRow["pname"]);
            m_db.InsertAppendA(sb, _dtRow["pnorm"]);
            m_db.InsertAppendN(sb, _dtRow["qty"]);
            m_db.InsertAppendN(sb, _dtRow["price"]);
            m_db.InsertAppendN(sb, _dtRow["sup_amt"]);
            m_db.InsertAppendN(sb, _dtRow["vat"]);
            m_db.InsertAppendN(sb, _dtRow["dc"]);
            m_db.InsertAppendN(sb, _dtRow["tot_amt"]);
            m_db.InsertAppendN(sb, _dtRow["tax_type"]);
            m_db.InsertAppendN(sb, _dtRow["scode"]);
            m_db.InsertAppendN(sb, _dtRow["charge_code"]);
            m_db.InsertAppendN(sb, _dtRow["box_qty"]);
            m_db.InsertAppendN(sb, _dtRow["bowl_qty"]);
            m_db.InsertAppendN(sb, _dtRow["pce_qty"]);
            m_db.InsertAppendN(sb, _dtRow["cost_amt"]);
            m_db.InsertAppendN(sb, _dtRow["gcode"]);
            m_db.InsertAppendA(sb, _dtRow["remarks"]);
            m_db.InsertAppendN(sb, _dtRow["input_type"]);
            m_db.InsertAppendN(sb, _dtRow["origin_midx"]);
            m_db.InsertAppendN(sb, _dtRow["origin_seq"]);

            if (bPointUse)
            {
                // 포인트 반올림
                dSavepoint = (double)_dtRow["tot_amt"] * GetProdtPointRate(GVar.Db, (int)_dtRow["pcode"], (int)_dtRowMst["ocode"]);
                // Same formula as InsertTable, with rounding applied to the product: tot_amt 8,000
                // with pointrate 2.5 gives 200.
                _dtRow["savepoint"] = Math.Round(dSavepoint);

                m_db.InsertAppendN(sb, _dtRow["savepoint"]);
            }
            else
            {
                m_db.InsertAppendN(sb, "0");
            }

            if (_dtRow["taxno"] != System.DBNull.Value && (int)_dtRow["taxno"] > 0)
            {
                m_db.InsertAppendN(sb, _dtRow["taxno"]);
            }

            // With _isCreatedTime set, the row's own data_created is kept, reformatted to
            // yyyy-MM-dd HH:mm:ss. Otherwise the server's NOW() is used.
            if (_isCreatedTime)
                m_db.InsertAppendA(sb, Convert.ToDateTime(_dtRow["data_created"].ToString()).ToString("yyyy-MM-dd HH:mm:ss"));
            else
                m_db.InsertAppendN(sb, "NOW()");

            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);
            if (Program.G_AddonSaleDelivery)
            {
                m_db.InsertAppendA(sb, _dtRow["consignee_name"]);
                m_db.InsertAppendA(sb, _dtRow["consignee_zipcode"]);
                m_db.InsertAppendA(sb, _dtRow["consignee_addr_m"]);
                m_db.InsertAppendA(sb, _dtRow["consignee_addr_d"]);
                m_db.InsertAppendA(sb, _dtRow["consignee_telno"]);
                m_db.InsertAppendA(sb, _dtRow["consignee_hpno"]);
                m_db.InsertAppendA(sb, _dtRow["transport_msg"]);
                m_db.InsertAppendN(sb, _dtRow["freight_term"]);
                m_db.InsertAppendA(sb, _dtRow["tracking_number"]);
            }
            if (Program.G_AddonBoxPrice)
            {
                m_db.InsertAppendN(sb, _dtRow["box_price"]);
            }
            if (Program.G_AddonWms)
            {
                m_db.InsertAppendN(sb, _dtRow["rcode"]);
                m_db.InsertAppendN(sb, _dtRow["rccode"]);
            }

            // cost_self comes from the row, with an empty value turned into 0. It is 0 when the
            // table has no such column, so the always-listed column always gets a value.
            if (m_bizMode == BizMode.SALE)
            {
                if (_dtRow.Table.Columns.Contains("cost_self"))
                {
                    if (String.IsNullOrEmpty(_dtRow["cost_self"].ToString()))
                        _dtRow["cost_self"] = 0;

                    m_db.InsertAppendN(sb, _dtRow["cost_self"]);
                }
                else
                    m_db.InsertAppendN(sb, 0);

                // origin_slip_type starts as a copy of the line's own slip_type.
                m_db.InsertAppendN(sb, _dtRow["slip_type"]);
            }

            if (Program.G_AddonExpriation)
            {
                DateTime chkDt = DateTime.MinValue;
                string _sDate = string.Empty;
                if (_dtRow["expriation_date"].ToString() != string.Empty)
                {
                    _sDate = _dtRow["expriation_date"].ToString();
                    chkDt = Convert.ToDateTime(_sDate);
                    if (chkDt != DateTime.MinValue)
                    {
                        _sDate = chkDt.ToString("yyyy-MM-dd");
                    }

                    m_db.InsertAppendA(sb, _sDate);
                }
                else
                {
                    m_db.InsertAppendA(sb, null);
                }
            }

            // An empty or DBNull pricetype is replaced with "" so that a text value, not DBNull,
            // is passed to InsertAppendA.
            if (string.IsNullOrEmpty(_dtRow["pricetype"].ToString()))
                _dtRow["pricetype"] = "";

            m_db.InsertAppendA(sb, _dtRow["pricetype"]);
            m_db.InsertAppendA(sb, _dtRow["unit_det"]);

            if (_dtRow.Table.Columns.Contains("shop_type"))
            {
                m_db.InsertAppendN(sb, _dtRow["shop_type"]);
            }

            sb.Append(")");
            _qry += sb.ToString();

            // 상신시 master 삭제 여부체크
            string checkmaster = string.Empty;
            // Picks the same master table as MST_TABLE_NAME by comparing the detail table name.
            if (TABLE_NAME == "buy_d")
            {
                checkmaster = "buy_m";
            }
            else
            {
                checkmaster = "sale_m";
            }

            // A count of zero means the master slip no longer exists. The flag is cleared and
            // false is returned without inserting, so no detail line is written without its
            // master. This count runs through GVar.Db, not m_db.
            if (Convert.ToInt32(GVar.Db.ExecuteScalar(string.Format("SELECT COUNT(*) FROM {0} WHERE midx = {1}", checkmaster, _dtRow["midx"]), false)) <= 0)
            {
                m_bChkNewRow = false;
                return false;
            }
            else
                m_bChkNewRow = true;

            // A failed or zero-row INSERT returns false before the row's seq is set, so the
            // in-memory row keeps its previous values.
            if (m_db.ExecuteNonQuerySilent(_qry) <= 0)
                return false;

            _dtRow[KeyField2] = newSeq;
            DateTime dtnow = DateTime.Now;
            // data_created and data_updated in memory get the client's clock, even when
            // _isCreatedTime kept the row's own creation time in the database.
            _dtRow["data_created"] = dtnow;
            _dtRow["data_updated"] = dtnow;
            _dtRow.AcceptChanges();

            // bTableInsert is left false, so the overload moves the balance by this line's tot_amt
            // and may refresh the account book.
            InsertRow(_dtRow, _dtRowMst, bPointUse);
            
            return true;
        }

        /// <summary>
        /// 세트 구성상품 자료를 넣는다 (사입-엑셀, 사입-출고전송, 사입-반품전송)
        /// </summary>
        private bool InsertProductSet(int _midx, int _seq, int _parentPcode, double _parentQty, 
            int _scode, int _ocode, double _totAmount, SaleType _slipType, Database _db, 
            bool _isStockAlertOff = false, int _rcode= -1, int _rccode = -1, DataRow _dtrow = null)
        {
			
            // Component rows are written only for a detail line that already exists in TABLE_NAME;
            // otherwise false is returned with nothing written.
            if (!_db.IsExistRow(TABLE_NAME, "midx = " + _midx.ToString() + " AND seq = " + _seq.ToString()))
                return false;

            string qry = string.Empty;

            // With the expiration add-on, the component list also carries each child's
            // expriation_yn from product_m, which the loop reads only when that add-on is on.
            if (Program.G_AddonExpriation)
            {
                qry = string.Format("SELECT a.child_pcode, a.child_qty, p.expriation_yn", _parentPcode);
                qry += string.Format(" FROM product_set AS a INNER JOIN product_m AS p ON a.child_pcode = p.code WHERE a.parent_pcode = {0}", _parentPcode);
            }
            else
            {
                qry = string.Format("SELECT child_pcode, child_qty FROM product_set WHERE parent_pcode = {0}", _parentPcode);
            }

            DataTable dt = _db.GetDataTable(qry);
            // A parent with no components counts as success with nothing written.
            if (dt == null || dt.Rows.Count == 0)
                return true;

            // One builder is reused for every component and cleared after each statement, so
            // values from the previous component are not carried into the next INSERT.
            StringBuilder sb = new StringBuilder();
            double dTempAmt;
            int cPcode;
            foreach (DataRow _dtRow in dt.Rows)
            {
                cPcode = (int)_dtRow["child_pcode"];
                // The component quantity is child_qty times the parent quantity: child_qty 2 with
                // parent qty 3 gives 6. That result is stored as qty, and child_qty is kept as
                // unitqty. UpdateProductSet later multiplies the stored unitqty by a new parent
                // quantity.
                dTempAmt = (double)_dtRow["child_qty"] * _parentQty;

                // Only BUY records cost_amt, and every component row gets the parent line's whole
                // tot_amt rather than a share of it.
                if (m_bizMode == BizMode.BUY)
                    qry = string.Format("INSERT INTO {0} (midx, seq, pcode, qty, unitqty, cost_amt, data_created) VALUES (", PSET_TABLE_NAME);
                else
                    qry = string.Format("INSERT INTO {0} (midx, seq, pcode, qty, unitqty, data_created) VALUES (", PSET_TABLE_NAME);

                _db.InsertAppendN(sb, _midx);
                _db.InsertAppendN(sb, _seq);
                _db.InsertAppendN(sb, cPcode);
                _db.InsertAppendN(sb, dTempAmt);
                _db.InsertAppendN(sb, _dtRow["child_qty"]);
                if (m_bizMode == BizMode.BUY)
                    _db.InsertAppendN(sb, _totAmount);
                _db.InsertAppendN(sb, "NOW()");
                sb.Append(")");
                qry += sb.ToString();
                sb.Clear();

                // Components are inserted and moved one at a time. A failed INSERT returns false
                // with earlier components already written and their stock already moved.
                if (_db.ExecuteNonQuerySilent(qry) <= 0)
                    return false;

                // Component stock follows the same sign rule as plain items: +6 in BUY and −6 in
                // SALE for the example above, and nothing for Discard.
                if (_slipType != SaleType.Discard)
                {
                    if (m_bizMode == BizMode.BUY)
                    {
                        StockCurrentTable.UpdateQty(_db, cPcode, dTempAmt, _scode, _ocode, _isStockAlertOff, false, _rcode, _rccode);
                    }
                    else
                    {
                        StockCurrentTable.UpdateQty(_db, cPcode, dTempAmt * -1, _scode, _ocode, _isStockAlertOff, false, _rcode, _rccode);
                    }
                }

                // In SALE, components flagged for expiration draw lots for their own quantity,
                // except on Return and Discard slips.
                if (Program.G_AddonExpriation)
                {
                    if (m_bizMode == BizMode.SALE)
                    {
                        if (_slipType != SaleType.Return && _slipType != SaleType.Discard)
                        {
                            if (Convert.ToSByte(_dtRow["expriation_yn"]) == 1)
                            {
                                InsertProduct_Expriation_SetProd(m_db, _midx, _seq, cPcode, dTempAmt, _scode, _ocode, _rcode, _rccode);
                            }
                        }
                    }
                }
            }

            // A SALE return of a set copies back the lots recorded for the origin line once, after
            // all components are written.
            if (Program.G_AddonExpriation)
            {
                if (m_bizMode == BizMode.SALE && _slipType == SaleType.Return)
                {
                    SetExpriationSetReturn(_midx, _seq);
                }
            }

            return true;
        }

        /// <summary>
        /// The row must be Modified so that its Original version exists; reading Original on an
        /// Added row throws VersionNotFoundException. Old pcode, scode, qty, tot_amt, vat,
        /// slip_type and WMS codes are captured before the UPDATE, because AcceptChanges below
        /// discards them. The rest of the method compares old and new values to adjust balance,
        /// points, stock, set rows, the account book and expiration lots.
        /// </summary>
        public override bool UpdateRow(DataRow _dtRow, object _parm, bool _isCheckedValidity = false, DataInputPath _dataInputPath = DataInputPath.NONE)
        {
            bool bExpSave = true;
            if (!_isCheckedValidity)
                if (IsValidInput(SaveMode.EDIT, _dtRow) == false)
                    return false;

            DataRow _dtRowMst = _parm as DataRow;

            int iPcode = (int)_dtRow["pcode", DataRowVersion.Original];
            int iScode = (int)_dtRow["scode", DataRowVersion.Original];
            double dQty = (double)_dtRow["qty", DataRowVersion.Original];
            double dTotAmt = (double)_dtRow["tot_amt", DataRowVersion.Original];
            double dTotVat = (double)_dtRow["vat", DataRowVersion.Original];

            SaleType slipTypeOld = (SaleType)Convert.ToSByte(_dtRow["slip_type", DataRowVersion.Original]);

            // The UPDATE is keyed by the current midx and seq; in this class, UpdateMidx is the
            // method that rewrites midx and seq.
            int mastCode = (int)_dtRow[KeyField];

            int iRcode_old = -1, iRccode_old = -1;
            int iRcode_new = -1, iRccode_new = -1;
            if (Program.G_AddonWms)
            {
                iRcode_old = (int)_dtRow["rcode", DataRowVersion.Original];
                iRccode_old = (int)_dtRow["rccode", DataRowVersion.Original];
            }

            // 쿼리문 생성
            //////////////////////////////////////////////////////////////////////////////
            string qry;
            StringBuilder sb = new StringBuilder();
            qry = string.Format("UPDATE {0} SET ", TABLE_NAME);
            m_db.UpdateAppendN(sb, _dtRow, "slip_type");
            m_db.UpdateAppendN(sb, _dtRow, "pcode");
            m_db.UpdateAppendA(sb, _dtRow, "pname");
            m_db.UpdateAppendA(sb, _dtRow, "pnorm");
            m_db.UpdateAppendN(sb, _dtRow, "qty");
            m_db.UpdateAppendN(sb, _dtRow, "price");
            m_db.UpdateAppendN(sb, _dtRow, "sup_amt");
            m_db.UpdateAppendN(sb, _dtRow, "vat");
            m_db.UpdateAppendN(sb, _dtRow, "dc");
            m_db.UpdateAppendN(sb, _dtRow, "tot_amt");
            m_db.UpdateAppendN(sb, _dtRow, "tax_type");
            m_db.UpdateAppendN(sb, _dtRow, "scode");
            m_db.UpdateAppendN(sb, _dtRow, "charge_code");
            m_db.UpdateAppendN(sb, _dtRow, "box_qty");
            m_db.UpdateAppendN(sb, _dtRow, "bowl_qty");
            m_db.UpdateAppendN(sb, _dtRow, "pce_qty");
            m_db.UpdateAppendN(sb, _dtRow, "gcode");
            m_db.UpdateAppendA(sb, _dtRow, "remarks");
            m_db.UpdateAppendN(sb, _dtRow, "origin_midx");
            m_db.UpdateAppendN(sb, _dtRow, "origin_seq");
            // data_updated is set to the server time here, and to the client time in the row after
            // success.
            m_db.UpdateAppendN(sb, "data_updated", "NOW()");
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");
            if (Program.G_AddonSaleDelivery)
            {
                m_db.UpdateAppendA(sb, _dtRow, "consignee_name");
                m_db.UpdateAppendA(sb, _dtRow, "consignee_zipcode");
                m_db.UpdateAppendA(sb, _dtRow, "consignee_addr_m");
                m_db.UpdateAppendA(sb, _dtRow, "consignee_addr_d");
                m_db.UpdateAppendA(sb, _dtRow, "consignee_telno");
                m_db.UpdateAppendA(sb, _dtRow, "consignee_hpno");
                m_db.UpdateAppendA(sb, _dtRow, "transport_msg");
                m_db.UpdateAppendN(sb, _dtRow, "freight_term");
                m_db.UpdateAppendA(sb, _dtRow, "tracking_number");
            }
            if (Program.G_AddonBoxPrice)
            {
                m_db.UpdateAppendN(sb, _dtRow, "box_price");
            }
            if (Program.G_AddonWms)
            {
                m_db.UpdateAppendN(sb, _dtRow, "rcode");
                m_db.UpdateAppendN(sb, _dtRow, "rccode");
            }

            if (m_bizMode == BizMode.SALE)
            {
                if (_dtRow.Table.Columns.Contains("cost_self"))
                {
                    if (String.IsNullOrEmpty(_dtRow["cost_self"].ToString()))
                        _dtRow["cost_self"] = 0;

                    m_db.UpdateAppendN(sb, _dtRow, "cost_self");
                }

                // SALE requires an origin_slip_type column in the row's table, or the lookup
                // throws. An empty value is stored as "" instead of DBNull.
                if (String.IsNullOrEmpty(_dtRow["origin_slip_type"].ToString()))
                    _dtRow["origin_slip_type"] = "";

                m_db.UpdateAppendA(sb, _dtRow, "origin_slip_type");
            }

            m_db.UpdateAppendA(sb, _dtRow, "unit_det");

            if (Program.G_AddonExpriation)
            {
                DateTime chkDt = DateTime.MinValue;
                string _sDate = string.Empty;
                if (_dtRow["expriation_date"].ToString() != string.Empty)
                {
                    _sDate = _dtRow["expriation_date"].ToString();
                    chkDt = Convert.ToDateTime(_sDate);
                    if (chkDt != DateTime.MinValue)
                    {
                        _sDate = chkDt.ToString("yyyy-MM-dd");
                    }

                    m_db.UpdateAppendA(sb, "expriation_date", _sDate);
                }
                else
                {
                    // A cleared date writes null. In BUY it also clears expriation_midx, which
                    // matches the lot deletion further down.
                    m_db.UpdateAppendA(sb, "expriation_date", null);

                    if (m_bizMode == BizMode.BUY)
                    {
                        m_db.UpdateAppendN(sb, "expriation_midx", null);
                    }
                }
            }

            if (string.IsNullOrEmpty(_dtRow["pricetype"].ToString()))
                _dtRow["pricetype"] = "";

            m_db.UpdateAppendA(sb, _dtRow, "pricetype");

            if (_dtRow.Table.Columns.Contains("office_copy_count"))
            {
                m_db.UpdateAppendN(sb, _dtRow, "office_copy_count");
            }

            if (_dtRow.Table.Columns.Contains("viewreturnslip"))
            {
                m_db.UpdateAppendN(sb, _dtRow, "viewreturnslip");
            }

            sb.AppendFormat(" WHERE {0}={1} AND {2}={3}",
                KeyField, mastCode,
                KeyField2, _dtRow[KeyField2]);
            qry += sb.ToString();
            
            // A failed or zero-row UPDATE returns before logging and AcceptChanges. The row keeps
            // its Original values, and no balance or stock change is made.
            if (m_db.ExecuteNonQuerySilent(qry) <= 0)
                return false;

            _dtRow["data_updated"] = DateTime.Now;
            // The log must be written before AcceptChanges. WriteUpdatedLog compares Current with
            // Original values; after AcceptChanges they would be equal and nothing would be
            // logged.
            WriteUpdatedLog(_dtRowMst, _dtRow, -1, _dataInputPath);
            _dtRow.AcceptChanges();

            // 키까지 변경되어, qry 세팅하는 부분 빼고 모두 변경됨.
            // 상세한 미수금 위치 고려
            /////////////////////////////////////////////////////////////////
            int iCcode = (int)_dtRowMst["ccode"];
            // From here the row holds only current values; the old values live in the locals
            // captured at the top.
            int iPcode_new = (int)_dtRow["pcode"];
            int iScode_new = (int)_dtRow["scode"];

            if (Program.G_AddonWms)
            {
                iRcode_new = (int)_dtRow["rcode"];
                iRccode_new = (int)_dtRow["rccode"];
            }

            int iOcode_new = (int)_dtRowMst["ocode"];
            double dQty_new = (double)_dtRow["qty"];
            // This quantity change is used when product, scode and location stay the same. Old 10
            // and new 7 give −3, which removes 3 from stock in BUY and puts 3 back in SALE.
            double dQtyDiff = dQty_new - dQty;
            double dTotVat_new = (double)_dtRow["vat"];

            bool parentSetYn = false, childSetYn = false;
            SaleType slipType = (SaleType)Convert.ToSByte(_dtRow["slip_type"]);
            double dTotAmtDiff = (double)_dtRow["tot_amt"] - dTotAmt;
            // The balance moves by the tot_amt difference only, so 10,000 changed to 12,000 adds
            // 2,000. Points are passed as 0 here and handled separately below.
            CustomersTable.UpdateCurrentBalance(m_db, iCcode, dTotAmtDiff, m_bizMode, 0);
            
            int iPointType = 0;
            double dSavepoint = 0, dCurPoint = 0;      // 세부 적립금, 전체 적립금
            if (Program.G_AddonPointManage)
                iPointType = GetPointType(GVar.Db, iCcode);

            // The savepoint is recomputed from the full new tot_amt, while the customer's points
            // move by the rounded difference times the rate for the new pcode and the master
            // ocode. Example: 10,000 changed to 12,000 at pointrate 1.0 stores savepoint 120 and
            // adds 20 points. UpdateRowPoint writes the savepoint.
            if (iPointType == 2 && m_bizMode == BizMode.SALE)
            {
                // 포인트 반올림
                dSavepoint = (double)_dtRow["tot_amt"] * GetProdtPointRate(GVar.Db, iPcode_new, iOcode_new);
                dCurPoint = Math.Round(dTotAmtDiff * GetProdtPointRate(GVar.Db, iPcode_new, iOcode_new));
                _dtRow["savepoint"] = Math.Round(dSavepoint);
                _dtRow.AcceptChanges();
                UpdateRowPoint(_dtRowMst, _dtRow);
                CustomersTable.UpdateCurnPoint(m_db, iCcode, dCurPoint);
            }
            

            // 재고c 세팅
            // diff set -> set 과의 구분   -> 수정
            // diff set 수정 형식인 경우, set 을 먼저 삭제, 그 다음 새로운 정보 넣어줌.
            // same set 은 set 구분 없이, updateProductSet 사용. -> 수량 및 비용만 변경하면 됨.
            ////////////////////////////////////////////////////////////////
            if (iPcode_new == iPcode && iScode_new == iScode)
            {
                // Case where pcode and scode are unchanged. A set parent hands component rows and
                // stock to UpdateProductSet and skips the later expiration step. Otherwise stock
                // follows the slip_type transition, and Discard both before and after means no
                // change. Every stock call in this method passes the master's current ocode,
                // reversals included.
                if (Program.G_AddonBoxManage2 || (m_bizMode == BizMode.SALE && Program.G_AddonProductSet))
                    parentSetYn = (GetSetYn(iPcode, null) != 0) ? true : false;

                if (parentSetYn)
                {
                    UpdateProductSet((int)_dtRow["midx"], GMod.ConvertToInt(_dtRow["seq"].ToString()), dQty_new, iScode, iScode_new
                        , iOcode_new, (double)_dtRow["tot_amt"], slipTypeOld, slipType, iRcode_old, iRcode_new, iRccode_old, iRccode_new);
                    bExpSave = false;
                }

                // 수량 변경
                else if (slipTypeOld != SaleType.Discard && slipType != SaleType.Discard)
                {
                    // Neither slip is Discard. With WMS and unchanged rcode and rccode, only the
                    // quantity difference moves. With a changed location, the whole old quantity
                    // is reversed at the old location and the whole new quantity applied at the
                    // new one. Without WMS, the difference moves at scode.
                    if (Program.G_AddonWms)
                    {
                        if (iRcode_old == iRcode_new && iRccode_old == iRccode_new)
                        {
                            if (m_bizMode == BizMode.BUY)
                            {
                                StockCurrentTable.UpdateQty(m_db, iPcode_new, dQtyDiff, iScode, iOcode_new, false, false, iRcode_old, iRccode_old);
                            }
                            else
                            {
                                StockCurrentTable.UpdateQty(m_db, iPcode_new, dQtyDiff * -1, iScode_new, iOcode_new, false, false, iRcode_new, iRccode_new);
                            }
                        }
                        else
                        {
                            if (m_bizMode == BizMode.BUY)
                            {
                                StockCurrentTable.UpdateQty(m_db, iPcode, dQty * -1, iScode, iOcode_new, false, false, iRcode_old, iRccode_old);
                                StockCurrentTable.UpdateQty(m_db, iPcode_new, dQty_new, iScode_new, iOcode_new, false, false, iRcode_new, iRccode_new);
                            }
                            else
                            {
                                StockCurrentTable.UpdateQty(m_db, iPcode, dQty, iScode, iOcode_new, false, false, iRcode_old, iRccode_old);
                                StockCurrentTable.UpdateQty(m_db, iPcode_new, dQty_new * -1, iScode_new, iOcode_new, false, false, iRcode_new, iRccode_new);
                            }
                        }
                    }
                    else
                    {
                        
                        if (m_bizMode == BizMode.BUY)
                        {
                            StockCurrentTable.UpdateQty(m_db, iPcode_new, dQtyDiff, iScode, iOcode_new, false, false);
                        }
                        else
                        {
                            StockCurrentTable.UpdateQty(m_db, iPcode_new, dQtyDiff * -1, iScode, iOcode_new, false, false);
                        }
                    }
                }
                // 증가
                else if (slipTypeOld == SaleType.Discard && slipType != SaleType.Discard)
                {
                    // Moving from Discard to a stocked type applies the full new quantity, because
                    // the Discard line never moved stock.
                    if (Program.G_AddonWms)
                    {
                        if (m_bizMode == BizMode.BUY)
                        {
                            StockCurrentTable.UpdateQty(m_db, iPcode_new, dQty_new, iScode_new, iOcode_new, false, false, iRcode_new, iRccode_new);
                        }
                        else
                        {
                            StockCurrentTable.UpdateQty(m_db, iPcode_new, dQty_new * -1, iScode_new, iOcode_new, false, false, iRcode_new, iRccode_new);
                        }
                    }
                    else
                    {
                        if (m_bizMode == BizMode.BUY)
                        {
                            StockCurrentTable.UpdateQty(m_db, iPcode_new, dQty_new, iScode_new, iOcode_new, false, false);
                        }
                        else
                        {
                            StockCurrentTable.UpdateQty(m_db, iPcode_new, dQty_new * -1, iScode_new, iOcode_new, false, false);
                        }
                    }
                }
                // 감소
                else if (slipTypeOld != SaleType.Discard && slipType == SaleType.Discard)
                {
                    // Moving from a stocked type to Discard reverses the full old quantity at the
                    // old product and location.
                    if (Program.G_AddonWms)
                    {
                        if (m_bizMode == BizMode.BUY)
                        {
                            StockCurrentTable.UpdateQty(m_db, iPcode, dQty * -1, iScode, iOcode_new, false, false, iRcode_old, iRccode_old);
                        }
                        else
                        {
                            StockCurrentTable.UpdateQty(m_db, iPcode, dQty, iScode, iOcode_new, false, false, iRcode_old, iRccode_old);
                        }
                    }
                    else
                    {
                        if (m_bizMode == BizMode.BUY)
                        {
                            StockCurrentTable.UpdateQty(m_db, iPcode, dQty * -1, iScode, iOcode_new);
                        }
                        else
                        {
                            StockCurrentTable.UpdateQty(m_db, iPcode, dQty, iScode, iOcode_new);
                        }
                    }
                }
            }
            else // 상품 또는 창고 변경
            {
                
                // pcode or scode changed. Set status is looked up for both the old and the new
                // product, under the same add-on rule as inserts.
                if (Program.G_AddonBoxManage2 || (m_bizMode == BizMode.SALE && Program.G_AddonProductSet))
                {
                    parentSetYn = (GetSetYn(iPcode, null) != 0) ? true : false;
                    childSetYn = (GetSetYn(iPcode_new, null) != 0) ? true : false;
                }

                // Neither product is a set. The same three slip_type transitions apply as above,
                // but always as a full reversal at the old pcode and scode and a full application
                // at the new ones. Example in BUY: pcode 11 qty 4 changed to pcode 12 qty 6 takes
                // 4 from 11 and adds 6 to 12.
                if (!parentSetYn && !childSetYn)
                {
                    if (slipTypeOld != SaleType.Discard && slipType != SaleType.Discard)
                    {
                        if (Program.G_AddonWms)
                        {
                            if (m_bizMode == BizMode.BUY)
                            {
                                StockCurrentTable.UpdateQty(m_db, iPcode, dQty * -1, iScode, iOcode_new, false, false, iRcode_old, iRccode_old);
                                StockCurrentTable.UpdateQty(m_db, iPcode_new, dQty_new, iScode_new, iOcode_new, false, false, iRcode_new, iRccode_new);
                            }
                            else
                            {
                                StockCurrentTable.UpdateQty(m_db, iPcode, dQty, iScode, iOcode_new, false, false, iRcode_old, iRccode_old);
                                StockCurrentTable.UpdateQty(m_db, iPcode_new, dQty_new * -1, iScode_new, iOcode_new, false, false, iRcode_new, iRccode_new);
                            }
                        }
                        else
                        {
                            if (m_bizMode == BizMode.BUY)
                            {
                                StockCurrentTable.UpdateQty(m_db, iPcode, dQty * -1, iScode, iOcode_new);
                                StockCurrentTable.UpdateQty(m_db, iPcode_new, dQty_new, iScode_new, iOcode_new);
                            }
                            else
                            {
                                StockCurrentTable.UpdateQty(m_db, iPcode, dQty, iScode, iOcode_new);
                                StockCurrentTable.UpdateQty(m_db, iPcode_new, dQty_new * -1, iScode_new, iOcode_new);
                            }
                        }
                    }
                    else if (slipTypeOld == SaleType.Discard && slipType != SaleType.Discard)
                    {
                        if (Program.G_AddonWms)
                        {
                            if (m_bizMode == BizMode.BUY)
                            {
                                StockCurrentTable.UpdateQty(m_db, iPcode_new, dQty_new, iScode_new, iOcode_new, false, false, iRcode_new, iRccode_new);
                            }
                            else
                            {
                                StockCurrentTable.UpdateQty(m_db, iPcode_new, dQty_new * -1, iScode_new, iOcode_new, false, false, iRcode_new, iRccode_new);
                            }
                        }
                        else
                        {
                            if (m_bizMode == BizMode.BUY)
                            {
                                StockCurrentTable.UpdateQty(m_db, iPcode_new, dQty_new, iScode_new, iOcode_new);
                            }
                            else
                            {
                                StockCurrentTable.UpdateQty(m_db, iPcode_new, dQty_new * -1, iScode_new, iOcode_new);
                            }
                        }
                    }
                    else if (slipTypeOld != SaleType.Discard && slipType == SaleType.Discard)
                    {
                        if (Program.G_AddonWms)
                        {
                            if (m_bizMode == BizMode.BUY)
                            {
                                StockCurrentTable.UpdateQty(m_db, iPcode, dQty * -1, iScode, iOcode_new, false, false, iRcode_old, iRccode_old);
                            }
                            else
                            {
                                StockCurrentTable.UpdateQty(m_db, iPcode, dQty, iScode, iOcode_new, false, false, iRcode_old, iRccode_old);
                            }
                        }
                        else
                        {
                            if (m_bizMode == BizMode.BUY)
                            {
                                StockCurrentTable.UpdateQty(m_db, iPcode, dQty * -1, iScode, iOcode_new);
                            }
                            else
                            {
                                StockCurrentTable.UpdateQty(m_db, iPcode, dQty, iScode, iOcode_new);
                            }
                        }
                    }
                }
                else if (iPcode == iPcode_new)
                {
                    // Same pcode, so only scode changed and the product is a set. UpdateProductSet
                    // moves each component from the old scode to the new one.
                    UpdateProductSet((int)_dtRow["midx"], (int)_dtRow["seq"], dQty_new, iScode, iScode_new
                        , iOcode_new, (double)_dtRow["tot_amt"], slipTypeOld, slipType, iRcode_old, iRcode_new, iRccode_old, iRccode_new);
                    bExpSave = false;
                }
                else
                {
                    // pcode changed and at least one side is a set. The old side is undone first:
                    // DeleteProductSet removes component rows and reverses their stock, or a plain
                    // old line is reversed unless it was Discard. Then the new side is applied:
                    // InsertProductSet for a set, otherwise a plain movement unless Discard.
                    if (parentSetYn)
                    {
                        DeleteProductSet((int)_dtRow["midx"], (int)_dtRow["seq"], iScode, iOcode_new, slipTypeOld, iRcode_old, iRccode_old);
                    }
                    else
                    {
                        if (slipTypeOld != SaleType.Discard)
                        {
                            if (m_bizMode == BizMode.BUY)
                            {
                                StockCurrentTable.UpdateQty(m_db, iPcode, dQty * -1, iScode, iOcode_new, false, false, iRcode_old, iRccode_old);
                            }
                            else
                            {
                                StockCurrentTable.UpdateQty(m_db, iPcode, dQty, iScode, iOcode_new, false, false, iRcode_old, iRccode_old);
                            }
                        }
                    }

                    if (childSetYn)
                    {
                        InsertProductSet((int)_dtRow["midx"], (int)_dtRow["seq"], iPcode_new, dQty_new
                            , iScode_new, iOcode_new, (double)_dtRow["tot_amt"], slipType, m_db, false, iRcode_new, iRccode_new);
                        bExpSave = false;
                    }
                    else if (slipType != SaleType.Discard)
                    {
                        if (Program.G_AddonWms)
                        {
                            if (m_bizMode == BizMode.BUY)
                            {
                                StockCurrentTable.UpdateQty(m_db, iPcode_new, dQty_new, iScode_new, iOcode_new, false, false, iRcode_new, iRccode_new);
                            }
                            else
                            {
                                StockCurrentTable.UpdateQty(m_db, iPcode_new, dQty_new * -1, iScode_new, iOcode_new, false, false, iRcode_new, iRccode_new);
                            }
                        }
                        else
                        {
                            if (m_bizMode == BizMode.BUY)
                            {
                                StockCurrentTable.UpdateQty(m_db, iPcode_new, dQty_new, iScode_new, iOcode_new);
                            }
                            else
                            {
                                StockCurrentTable.UpdateQty(m_db, iPcode_new, dQty_new * -1, iScode_new, iOcode_new);
                            }
                        }
                    }
                }
            }

            // 매출원장 갱신 - 미마감 자료는 이 함수를 통해서 매출원장 갱신할 수 없다.
            // 상품, 부가세 합계나 매출액 합계가 다를 때만 재계산하도록 함.
            if (!_dtRowMst.Table.Columns.Contains("acnt_stat") || (Convert.ToSByte(_dtRowMst["acnt_stat"]) == (sbyte)AccountbookSATE.DATA_SAVED))
            {
                // Same account book rule as inserts, applied only when pcode, vat or tot_amt
                // changed. A change in qty or price alone that leaves tot_amt and vat equal does
                // not trigger a refresh.
                if ((iPcode != iPcode_new) || !dTotVat.Equals(dTotVat_new) || dTotAmtDiff != 0)
                {
                    SaleMstTable mstTableObj = new SaleMstTable(m_db, m_bizMode);
                    mstTableObj.UpdateAccountbook(mastCode);
                }
            }

            // Registers the current pcode with the master's dealdate.
            RepairInsert(_dtRowMst, _dtRow, m_db);

            if (Program.G_AddonExpriation)
            {
                if (m_bizMode == BizMode.BUY)
                {
                    DataRow dtrowExist = null;

                    // BUY with an existing lot for the line: the lot is deleted when the date was
                    // cleared, and the row's expriation_midx is cleared too. Otherwise the lot is
                    // updated, passing the existing lot's dealdate as yyyy-MM-dd. A line without a
                    // lot goes to DBInsertMain.
                    if (ExpriationStockTable.GetExpStockRow(m_db, 1, _dtRow, out dtrowExist))
                    {
                        if (_dtRow["expriation_date"].ToString() == "")
                        {
                            ExpriationStockTable.DBDeleteMain(m_db, int.Parse(dtrowExist["midx"].ToString()));
                            _dtRow["expriation_midx"] = System.DBNull.Value;
                            _dtRow.AcceptChanges();
                        }
                        else
                        {
                            string oldDealDate = ((DateTime)dtrowExist["dealdate"]).ToString("yyyy-MM-dd");
                            ExpriationStockTable.DBUpdateMain(m_db, 1, _dtRow, dtrowExist, oldDealDate);
                        }
                    }
                    else
                    {
                        ExpriationStockTable.DBInsertMain(m_db, 1, _dtRow);
                    }
                }
                else
                {
                    // In SALE, lots are drawn again for the whole line unless a set path already
                    // handled them.
                    if (bExpSave)
                    {
                        InsertProduct_Expriation(m_db, _dtRow);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Moves a detail line to the midx now in the row, matching it by its Original midx and
        /// seq. A _toSeq of zero or less draws the next seq under the target midx and hands it back
        /// through the ref parameter; a positive _toSeq is used as given. No stock, balance or
        /// account book change is made.
        /// </summary>
        public bool UpdateMidx(DataRow _dtRowMstlog, DataRow _dtRowDet, ref int _toSeq, DataInputPath _dataInputPath = DataInputPath.NONE)
        {
            int fromMidx = (int)_dtRowDet[MAST_CODE, DataRowVersion.Original];
            int fromSeq = (int)_dtRowDet[DET_SEQ, DataRowVersion.Original];
            int toMidx = (int)_dtRowDet[MAST_CODE];

            //구버전의 키값으로 조회하여 신규번호 채번을 안하도록 처리
            bool bNewYn = false;

            // 신규번호 채번
            if (_toSeq <= 0)
            {
                string strWhere = string.Format("{0} = {1}", KeyField, toMidx);
                _toSeq = m_db.GetNextSeq(TableName, KeyField2, strWhere, -1);
                bNewYn = true;
            }


            // 쿼리문 생성
            //////////////////////////////////////////////////////////////////////////////
            StringBuilder sb = new StringBuilder();
            string qry = string.Format("UPDATE {0} SET ", TABLE_NAME);
            m_db.UpdateAppendN(sb, MAST_CODE, toMidx);
            m_db.UpdateAppendN(sb, DET_SEQ, _toSeq);
            m_db.UpdateAppendN(sb, _dtRowDet, "data_updater");
            sb.AppendFormat(" WHERE {0}={1} AND {2}={3}",
                KeyField, fromMidx,
                KeyField2, fromSeq);
            qry += sb.ToString();

            // Uses ExecuteNonQuery rather than the silent variant. Zero rows returns false before
            // the row or the log is touched.
            if (m_db.ExecuteNonQuery(qry) <= 0)
                return false;

            // 갱신자료 반영
            _dtRowDet["data_updated"] = DateTime.Now;
            if (bNewYn || (int)_dtRowDet[DET_SEQ] != _toSeq)
            {
                _dtRowDet[DET_SEQ] = _toSeq;
            }

            // The log pair is written only when a master row is supplied. _toSeq is passed as the
            // new seq so the after-record shows the line's destination. This runs before
            // AcceptChanges for the same reason as in UpdateRow.
            if (_dtRowMstlog != null)
            {
                WriteUpdatedLog(_dtRowMstlog, _dtRowDet, _toSeq, _dataInputPath);
            }

            _dtRowDet.AcceptChanges();

            return true;
        }

        /// <summary>
        /// 모든자료가 자료가 동일한 일괄변경
        /// </summary>
        public bool UpdateAllRows(int midx, string fieldName, DataRow _dtRow)
        {
            // Sets one column to the row's value on every line of midx. gcode goes through
            // UpdateAppendN and any other column through UpdateAppendA. Zero matching lines
            // returns false. AcceptChanges is not called here, so the row keeps its Original
            // values.
            string qry;

            // 쿼리문 생성
            //////////////////////////////////////////////////////////////////////////////
            StringBuilder sb = new StringBuilder();
            qry = string.Format("UPDATE {0} SET ", TABLE_NAME);
            if (fieldName == "gcode")
            {
				m_db.UpdateAppendN(sb, _dtRow, fieldName);
            }
            else
            {
				m_db.UpdateAppendA(sb, _dtRow, fieldName);
            }
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");
            sb.AppendFormat(" WHERE {0}={1}", KeyField, midx);
            qry += sb.ToString();

            if (m_db.ExecuteNonQuerySilent(qry) <= 0)
                return false;

            _dtRow["data_updated"] = DateTime.Now;

            return true;
        }

        /// <summary>
        /// Writes only data_updater for the row's midx and seq, then records the client time and
        /// accepts the row.
        /// </summary>
        public bool UpdateRowUpdater(DataRow _dtRowDet)
        {
            string qry;

            // 쿼리문 생성
            //////////////////////////////////////////////////////////////////////////////
            StringBuilder sb = new StringBuilder();
            qry = string.Format("UPDATE {0} SET ", TABLE_NAME);
            m_db.UpdateAppendN(sb, _dtRowDet, "data_updater");
            sb.AppendFormat(" WHERE {0}={1} AND {2}={3}",
                KeyField, _dtRowDet[KeyField],
                KeyField2, _dtRowDet[KeyField2]);
            qry += sb.ToString();

            if (m_db.ExecuteNonQuerySilent(qry) <= 0)
                return false;

            _dtRowDet["data_updated"] = DateTime.Now;
            _dtRowDet.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Touches only data_updated, using the server's NOW(); the in-memory value gets the
        /// client's time.
        /// </summary>
        public bool UpdateRowUpdated(DataRow _dtRowDet)
        {
            string qry;

            // 쿼리문 생성
            //////////////////////////////////////////////////////////////////////////////
            StringBuilder sb = new StringBuilder();
            qry = string.Format("UPDATE {0} SET ", TABLE_NAME);
            m_db.UpdateAppendN(sb, "data_updated", "NOW()");
            sb.AppendFormat(" WHERE {0}={1} AND {2}={3}",
                KeyField, _dtRowDet[KeyField],
                KeyField2, _dtRowDet[KeyField2]);
            qry += sb.ToString();

            if (m_db.ExecuteNonQuerySilent(qry) <= 0)
                return false;

            _dtRowDet["data_updated"] = DateTime.Now;
            _dtRowDet.AcceptChanges();

            return true;
        }

        /// <summary>
        /// 세트 구성상품 정보 갱신
        /// </summary>
        private bool UpdateProductSet(int _midx, int _seq, double _parentQty, int _scode_old, int _scode_new
            , int _ocode, double _totAmount, SaleType _slipTypeOld, SaleType _slipTypeNew
            , int _rcode_old = -1, int _rcode_new = -1, int _rccode_old = -1, int _rccode_new = -1, DataRow _dtrow = null)
        {
            // Reads the stored component rows of the line from the set-detail table, not the
            // current product_set definition. Each component is resized to its stored unitqty
            // times the new parent quantity. Example: unitqty 2, old qty 6 and new parent qty 5
            // give 10, a difference of 4. With no stored components the method returns true and
            // changes nothing.
            string qry = string.Empty;
            if (Program.G_AddonExpriation)
            {
                qry = string.Format("SELECT a.pcode, a.qty, a.unitqty, a.cost_amt, p.expriation_yn");
                qry += string.Format(" FROM {0} as a INNER JOIN product_m AS p ON a.pcode = p.code WHERE a.midx = {1} AND a.seq = {2}", PSET_TABLE_NAME, _midx, _seq);
            }
            else
            {
                qry = string.Format("SELECT pcode, qty, unitqty, cost_amt FROM {0} WHERE midx = {1} AND seq = {2}", PSET_TABLE_NAME, _midx, _seq);
            }

            DataTable dt = m_db.GetDataTable(qry);
            if (dt == null || dt.Rows.Count == 0)
                return true;

            if (Program.G_AddonExpriation)
            {
                // Existing lot allocations of the line are removed up front. The check always uses
                // sale_d_expriation, and in SALE, flagged components draw them again at the end of
                // the loop.
                if (m_db.IsExistRow("sale_d_expriation", "midx = " + _midx.ToString() + " AND seq = " + _seq.ToString()))
                {
                    ExpriationStockTable.DeleteSaleExpriation(m_db, _midx.ToString(), _seq.ToString(), "");
                }
            }

            StringBuilder sb = new StringBuilder();
            int cPcode;
            double dTempAmt_new, dTempAmt_old, dTempAmt;
            foreach (DataRow _dtRow in dt.Rows)
            {
                cPcode = (int)_dtRow["pcode"];
                dTempAmt_old = (double)_dtRow["qty"];
                dTempAmt_new = (double)_dtRow["unitqty"] * _parentQty;

                dTempAmt = dTempAmt_new - dTempAmt_old;

                // When the quantity changed, qty is rewritten, and in BUY cost_amt is set to the
                // parent's new tot_amt. When the quantity is unchanged, BUY still refreshes
                // cost_amt if it differs. Either UPDATE affecting no rows returns false, with
                // earlier components already changed.
                if (dTempAmt != 0)
                {
                    qry = string.Format("UPDATE {0} SET ", PSET_TABLE_NAME);
                    m_db.UpdateAppendN(sb, "qty", dTempAmt_new);
                    if (m_bizMode == BizMode.BUY)
                    {
                        m_db.UpdateAppendN(sb, "cost_amt", _totAmount);
                    }
                    sb.AppendFormat(" WHERE midx={0} AND seq={1} AND pcode={2}", _midx, _seq, cPcode);
                    qry += sb.ToString();
                    sb.Clear();

                    if (m_db.ExecuteNonQuery(qry) <= 0)
                        return false;
                }
                else
                {
                    if (m_bizMode == BizMode.BUY && (double)_dtRow["cost_amt"] != _totAmount)
                    {
                        qry = string.Format("UPDATE {0} SET ", PSET_TABLE_NAME);
                        m_db.UpdateAppendN(sb, "cost_amt", _totAmount);
                        sb.AppendFormat(" WHERE midx={0} AND seq={1} AND pcode={2}", _midx, _seq, cPcode);
                        qry += sb.ToString();
                        sb.Clear();
                        
                        if (m_db.ExecuteNonQuery(qry) <= 0)
                            return false;
                    }
                }

                // 재고c 처리
                if (_slipTypeOld != SaleType.Discard && _slipTypeNew != SaleType.Discard)
                {
                    // Both slips stocked. Same scode with WMS and unchanged rcode and rccode moves
                    // only the difference: +4 in BUY and −4 in SALE for the example. Any location
                    // change reverses the old component quantity and applies the new one in full.
                    // Without WMS the difference moves at the old scode, and a different scode
                    // always reverses and reapplies in full.
                    if (_scode_old == _scode_new)
                    {
                        if (Program.G_AddonWms)
                        {
                            if (_rcode_old == _rcode_new)
                            {
                                if (_rccode_old == _rccode_new)
                                {
                                    if (m_bizMode == BizMode.BUY)
                                    {
                                        StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt, _scode_old, _ocode, false, false, _rcode_old, _rccode_old);
                                    }
                                    else
                                    {
                                        StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt * -1, _scode_old, _ocode, false, false, _rcode_old, _rccode_old);
                                    }
                                }
                                else
                                {
                                    if (m_bizMode == BizMode.BUY)
                                    {
                                        StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_old * -1, _scode_old, _ocode, false, false, _rcode_old, _rccode_old);
                                        StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_new, _scode_new, _ocode, false, false, _rcode_new, _rccode_new);
                                    }
                                    else
                                    {
                                        StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_old, _scode_old, _ocode, false, false, _rcode_old, _rccode_old);
                                        StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_new * -1, _scode_new, _ocode, false, false, _rcode_new, _rccode_new);
                                    }
                                }
                            }
                            else
                            {
                                if (m_bizMode == BizMode.BUY)
                                {
                                    StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_old * -1, _scode_old, _ocode, false, false, _rcode_old, _rccode_old);
                                    StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_new, _scode_new, _ocode, false, false, _rcode_new, _rccode_new);
                                }
                                else
                                {
                                    StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_old, _scode_old, _ocode, false, false, _rcode_old, _rccode_old);
                                    StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_new * -1, _scode_new, _ocode, false, false, _rcode_new, _rccode_new);
                                }
                            }
                        }
                        else
                        {
                            if (m_bizMode == BizMode.BUY)
                                StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt, _scode_old, _ocode);
                            else
                                StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt * -1, _scode_old, _ocode);
                        }
                    }
                    else
                    {
                        if (Program.G_AddonWms)
                        {
                            if (m_bizMode == BizMode.BUY)
                            {
                                StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_old * -1, _scode_old, _ocode, false, false, _rcode_old, _rccode_old);
                                StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_new, _scode_new, _ocode, false, false, _rcode_new, _rccode_new);
                            }
                            else
                            {
                                StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_old, _scode_old, _ocode, false, false, _rcode_old, _rccode_old);
                                StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_new * -1, _scode_new, _ocode, false, false, _rcode_new, _rccode_new);
                            }
                        }
                        else
                        {
                            if (m_bizMode == BizMode.BUY)
                            {
                                StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_old * -1, _scode_old, _ocode);
                                StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_new, _scode_new, _ocode);
                            }
                            else
                            {
                                StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_old, _scode_old, _ocode);
                                StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_new * -1, _scode_new, _ocode);
                            }
                        }
                    }
                }
                else if (_slipTypeOld == SaleType.Discard && _slipTypeNew != SaleType.Discard)
                {
                    // Leaving Discard applies the new component quantity at the new location;
                    // entering Discard, handled below, reverses the old quantity at the old
                    // location.
                    if (Program.G_AddonWms)
                    {
                        if (m_bizMode == BizMode.BUY)
                        {
                            StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_new, _scode_new, _ocode, false, false, _rcode_new, _rccode_new);
                        }
                        else
                        {
                            StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_new * -1, _scode_new, _ocode, false, false, _rcode_new, _rccode_new);
                        }
                    }
                    else
                    {
                        if (m_bizMode == BizMode.BUY)
                            StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_new, _scode_new, _ocode);
                        else
                            StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_new * -1, _scode_new, _ocode);
                    }
                }
                else if (_slipTypeOld != SaleType.Discard && _slipTypeNew == SaleType.Discard)
                {
                    if (Program.G_AddonWms)
                    {
                        if (m_bizMode == BizMode.BUY)
                        {
                            StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_old * -1, _scode_old, _ocode, false, false, _rcode_old, _rccode_old);
                        }
                        else
                        {
                            StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_old, _scode_old, _ocode, false, false, _rcode_old, _rccode_old);
                        }
                    }
                    else
                    {
                        if (m_bizMode == BizMode.BUY)
                        {
                            StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_old * -1, _scode_old, _ocode);
                        }
                        else
                        {
                            StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt_old, _scode_old, _ocode);
                        }
                    }
                    
                }

                // In SALE, every component flagged for expiration draws lots again for its new
                // quantity, whatever the slip types.
                if (Program.G_AddonExpriation)
                {
                    if (m_bizMode == BizMode.SALE)
                    {
                        if (Convert.ToSByte(_dtRow["expriation_yn"]) == 1)
                        {
                            InsertProduct_Expriation_SetProd(m_db, _midx, _seq, cPcode, dTempAmt_new, _scode_new, _ocode, _rcode_new, _rccode_new);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 자료를 삭제합니다.
        /// </summary>
        /// <param name="_mastCode">삭제할 마스터 코드</param>
        /// <param name="_detSeq">삭제할 상세 순번</param>
        /// <param name="_isCheckedValidity">유효성을 이미 체크 했는지 여부</param>
        /// <returns></returns>
        public override bool DeleteRow(string _mastCode, string _detSeq, bool _isCheckedValidity = false)
        {
            // Keys are parsed as integers and rewritten in plain form, so " 007" becomes "7", and
            // non-numeric text returns false before validation. The stored line and its master are
            // then read back, so the reversals use database values rather than caller data.
            int iMastCode, iDetSeq;
            if (!int.TryParse(_mastCode, out iMastCode) || !int.TryParse(_detSeq, out iDetSeq))
                return false;

            _mastCode = iMastCode.ToString();
            _detSeq = iDetSeq.ToString();

            if (!_isCheckedValidity)
                if (IsValidDelete(_mastCode, _detSeq) == false)
                    return false;

            int _ccode = 0;
            int _ocode = 0;
            int _pcode = 0;
            double _qty = 0;
            double _totAmt = 0;
            int _scode = 0;
            int _rcode = -1, _rccode = -1;
            double _savepoint = 0;      // 포인트 세부적립금액
            bool _setYN = false;
            SaleType _slipType = SaleType.Normal;
            sbyte _slipStatus = 0;
            string _expMidx = string.Empty;

            StringBuilder sb = new StringBuilder();
            // One query reads the master's ccode, ocode and acnt_stat, the line's values and the
            // product's set_yn. savepoint is read only in SALE, and expriation_midx only in BUY
            // with the expiration add-on.
            sb.Append("SELECT m.ccode, m.ocode, m.acnt_stat");
            sb.Append(", d.slip_type, d.pcode, d.qty, d.tot_amt, d.scode");
            sb.Append(", p.set_yn");
            if (Program.G_AddonWms)
            {
                sb.Append(", d.rcode");
                sb.Append(", d.rccode");
            }
            if (m_bizMode == BizMode.SALE)
            {
                // The savepoint column name is quoted with backticks in this query.
                sb.Append(", d.`savepoint`");
            }
            if (Program.G_AddonExpriation)
            {
                if (m_bizMode == BizMode.BUY)
                {
                    sb.Append(", d.expriation_midx");
                }
            }
            sb.AppendFormat(" FROM {0} m", MST_TABLE_NAME);
            sb.AppendFormat(" INNER JOIN {0} d ON m.{1} = d.{1}", TABLE_NAME, KeyField);
            sb.AppendFormat(" INNER JOIN product_m p ON d.pcode = p.code", TABLE_NAME, KeyField);
            sb.AppendFormat(" WHERE d.{0} = {1} AND d.{2} = {3}",
                KeyField,
                iMastCode,
                KeyField2,
                iDetSeq);

            // When no row matches, the defaults stay: not a set, slip type Normal, quantity and
            // amount 0, acnt_stat 0, and no point reversal.
            DataRow dr = m_db.GetDataRow(sb.ToString());
            if (dr != null)
            {
                _ccode = (int)dr["ccode"];
                _ocode = (int)dr["ocode"];
                _pcode = (int)dr["pcode"];
                _qty = (double)dr["qty"];
                _totAmt = (double)dr["tot_amt"];
                _scode = (int)dr["scode"];

                _rcode = -1;
                _rccode = -1;
                if (Program.G_AddonWms)
                {
                    _rcode = (int)dr["rcode"];
                    _rccode = (int)dr["rccode"];
                }

                if (m_bizMode == BizMode.SALE)
                {
                    _savepoint = (double)dr["savepoint"];
                }

                // set_yn from product_m decides whether stock is reversed through the component
                // rows or on the product itself. Unlike inserts and updates, no add-on flag is
                // checked here.
                if (Convert.ToSByte(dr["set_yn"]) != 0)
                    _setYN = true;
                else
                    _setYN = false;

                _slipType = (SaleType)(Convert.ToSByte(dr["slip_type"]));
                _slipStatus = Convert.ToSByte(dr["acnt_stat"]);
                if (Program.G_AddonExpriation)
                {
                    if (m_bizMode == BizMode.BUY)
                    {
                        _expMidx = dr["expriation_midx"].ToString();
                    }
                }
            }

            // 적립금 처리
            if (dr != null)
            {
                // Points, set components and SALE lot allocations are undone before the detail row
                // is deleted. If the delete then affects no row, false is returned and those steps
                // remain applied.
                if (m_bizMode == BizMode.SALE)
                {
                    CustomersTable.UpdateCurnPoint(m_db, _ccode, (_savepoint * -1));
                }
            }

            // 재고c 처리
            if (_setYN)
                DeleteProductSet(int.Parse(_mastCode), int.Parse(_detSeq), _scode, _ocode, _slipType, _rcode, _rccode);

            if (Program.G_AddonExpriation)
            {
                if (m_bizMode == BizMode.SALE)
                {
                    ExpriationStockTable.DeleteSaleExpriation(m_db, _mastCode, _detSeq, "");
                }
            }

            // Balance and plain stock are reversed only after the row is gone. tot_amt is
            // subtracted from the customer balance, and a non-Discard plain line takes qty out of
            // stock in BUY or returns it in SALE.
            if (m_db.ExecuteDeleteN(TableName, KeyField, _mastCode, KeyField2, _detSeq) <= 0)
                return false;

            CustomersTable.UpdateCurrentBalance(m_db, _ccode, _totAmt * -1, m_bizMode, 0);

            // 재고c 처리
            if (!_setYN)
            {
                if (_slipType != SaleType.Discard)
                {
                    if (m_bizMode == BizMode.BUY)
                    {
                        StockCurrentTable.UpdateQty(m_db, _pcode, _qty * -1, _scode, _ocode, false, false, _rcode, _rccode);
                    }
                    else
                    {
                        StockCurrentTable.UpdateQty(m_db, _pcode, _qty, _scode, _ocode, false, false, _rcode, _rccode);
                    }
                }
            }

            // 미마감 자료는 이 함수를 통해서 매출원장 갱신할 수 없다.
            if (_slipStatus == (sbyte)AccountbookSATE.DATA_SAVED)
            {
                // Refreshed only when the master's acnt_stat equals DATA_SAVED.
                SaleMstTable mstTableObj = new SaleMstTable(m_db, m_bizMode);
                mstTableObj.UpdateAccountbook(int.Parse(_mastCode));
            }

            // 유통기한 처리
            if (Program.G_AddonExpriation)
            {
                // BUY removes the lot linked by expriation_midx, passed as text. A SALE return
                // removes the lots it had copied back.
                if (m_bizMode == BizMode.BUY)
                {
                    ExpriationStockTable.DBDeleteMidxKey(m_db, 1, _expMidx);
                }
                else
                {
                    if (_slipType == SaleType.Return)
                    {
                        ExpriationStockTable.DBDeleteReturn(m_db, _mastCode, _detSeq);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the stored component rows of a line and deletes each one by midx, seq and pcode.
        /// It then reverses that row's stored qty unless the slip is Discard, subtracting in BUY
        /// and adding back in SALE. A failed delete returns false with earlier components already
        /// removed. In SALE, any lot allocation of the line is deleted afterwards.
        /// </summary>
        private bool DeleteProductSet(int _midx, int _seq, int _scode, int _ocode, SaleType _slipType, int _rcode = -1, int _rccode = -1)
        {
            string qry = string.Empty;
            // parentpcode is the constant -1 in every row, and SALE passes it to UpdateQty as an
            // extra argument.
            qry = string.Format("SELECT pcode, qty, unitqty, -1 as parentpcode FROM {0} WHERE midx = {1} AND seq = {2}", PSET_TABLE_NAME, _midx, _seq);

            DataTable dt = m_db.GetDataTable(qry, true, false);
            if (dt == null || dt.Rows.Count == 0)
                return true;


            int cPcode;
            double dTempAmt;
            foreach (DataRow _dtRow in dt.Rows)
            {
                cPcode = (int)_dtRow["pcode"];
                dTempAmt = (double)_dtRow["qty"];

                if (m_db.ExecuteDeleteN(PSET_TABLE_NAME, MAST_CODE, _midx, DET_SEQ, _seq, "pcode", cPcode) <= 0)
                    return false;

                // 재고c 처리
                if (_slipType != SaleType.Discard)
                {
                    if (m_bizMode == BizMode.BUY)
                    {
                        StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt * -1, _scode, _ocode, false, false, _rcode, _rccode);
                    }
                    else
                    {
                        StockCurrentTable.UpdateQty(m_db, cPcode, dTempAmt, _scode, _ocode, false, false, _rcode, _rccode, GMod.ConvertToInt(_dtRow["parentpcode"]));
                    }
                }
            }

            if (Program.G_AddonExpriation)
            {
                if (m_bizMode == BizMode.SALE)
                {
                    if (m_db.IsExistRow("sale_d_expriation", "midx = " + _midx.ToString() + " AND seq = " + _seq.ToString()))
                    {
                        ExpriationStockTable.DeleteSaleExpriation(m_db, _midx.ToString(), _seq.ToString(), "");
                    }
                }
            }

            return true;
        }

        #endregion

        #region < method >

        /// <summary>
        /// 유효성을 체크한다.
        /// </summary>
        /// <param name="_saveMode">저장모드 (INSERT/UPDATE)</param>
        /// <param name="_dtRow">체크할 데이터 행</param>
        /// <returns>유효성 통과여부</returns>
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            // Adds no rule of its own; the result is whatever the base check returns.
            if (!base.IsValidInput(_saveMode, _dtRow)) //정합성 체크 함수 호출
                return false;

            return true;
        }

        /// <summary>
        /// 자료의 삭제 유효성을 체크합니다.
        /// </summary>
        /// <param name="_mastCode">체크할 마스터 코드</param>
        /// <param name="_detCode">체크할 순번</param>
        /// <param name="updateMode">수정상태</param>
        /// <returns>유효성 통과여부</returns>
        public override bool IsValidDelete(string _mastCode, string _detCode, int updateMode = 0)
        {
            // After the base check on the master, a SALE line referenced by another line's
            // origin_midx and origin_seq is blocked. The block is lifted only when updateMode is
            // non-zero and the change-return-date add-on is on. DeleteRow, when it validates,
            // passes the default 0, so deletes of referenced lines are refused. The error code and
            // a message naming the referencing slip and seq are left in LastInvalidErrCode and
            // LastInvalidErrMessage.
            if (!base.IsValidDelete(_mastCode))
                return false;

            // 판매에 해당할때 출고 원본(사입)에 참조데이터(반품)유무를 체크
            if (m_bizMode == BizMode.SALE)
            {
                int iMastCode, iDetCode;
                if (!int.TryParse(_mastCode, out iMastCode) || !int.TryParse(_detCode, out iDetCode))
                    return false;

                DataRow _dtRow = m_db.GetDataRow(string.Format("SELECT midx, seq FROM {0} WHERE origin_midx = {1} AND origin_seq = {2}", TABLE_NAME, iMastCode, iDetCode));

                //반품 참조가 있을 시, 원본데이터 변경제한
                if (_dtRow != null)
                {
                    if (updateMode == 0 || Program.G_AddonChangeReturnDate == false)
                    {
                        LastInvalidErrCode = InvalidErrorType.BUSINESS_RULE_ERR;
                        LastInvalidErrMessage = string.Format("반품과 연결된 자료이므로 삭제 또는 수정을 할 수 없습니다.\n(반품 전표번호:{0} 순번:{1})", _dtRow[MAST_CODE], _dtRow[DET_SEQ]);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 기본값이 설정 된 새로운 행객체를 반환합니다.
        /// </summary>
        public override DataRow GetNewRow(DataTable _dtTable)
        {
            // Delegates with insert position -1.
            return GetNewRow(_dtTable, -1);
        }

        /// <summary>
        /// 기본값이 설정된 새로운 행객체를 생성합니다. (중간삽입 가능)
        /// </summary>
        /// <param name="_dtTable">생성할 행이 속하는 테이블객체</param>
        /// <param name="_insertPos">삽입될 위치 (-1 이면 마지막에 삽입됨)</param>
        public override DataRow GetNewRow(DataTable _dtTable, int _insertPos)
        {
            // taxno and tax_type start as DBNull, so InsertRow leaves taxno out of its column
            // list. cost_amt starts at -1 and is written as is unless the caller sets it.
            DataRow _dr = base.GetNewRow(_dtTable, _insertPos);

            _dr["taxno"] = System.DBNull.Value;         // 세금계산서 번호
            _dr["tax_type"] = System.DBNull.Value;      // 계산구분
            _dr["cost_amt"] = -1;                   // 원가

            return _dr;
        }

        /// <summary>
        /// 로그테이블에 삭제된 자료의 로그를 기록합니다.
        /// </summary>
        public bool WriteDeletedLog(DataRow _dtRowMst, DataRow _dtRowDet, bool _bAutoYn = false, DataInputPath _dataInputPath = DataInputPath.NONE)
        {

            // Writes one log row with part 2 for a deleted line. It carries master and line
            // values, this PC's MAC, IP and name, and the app version. IsSkipLog returns true
            // without writing. The master's data_created must be a DateTime or the cast throws,
            // and a zero-row insert returns false.
            if (IsSkipLog)
                return true;

            sbyte iAutoYn = 0;
            if (_bAutoYn == true)
                iAutoYn = 1;

            // sql 생성
            /////////////////////////////////////////////////
            string qry;
            StringBuilder sb = new StringBuilder();
            qry = string.Format("INSERT INTO {0} (part, midx, seq, dealdate, ocode, scode, ccode, pcode, qty, price, sup_amt, vat, dc, tot_amt, pc_mac, pc_ip, pc_name, app_ver, app_code, data_created, data_creator, autodelyn, slip_data_created, slip_data_creator, remarks, pnorm, input_type) VALUES (", LOG_TABLE_NAME);
            m_db.InsertAppendN(sb, 2);
            m_db.InsertAppendN(sb, _dtRowMst[MAST_CODE]);
            m_db.InsertAppendN(sb, _dtRowDet[DET_SEQ]);
            m_db.InsertAppendD(sb, _dtRowMst["dealdate"]);
            m_db.InsertAppendN(sb, _dtRowMst["ocode"]);
            m_db.InsertAppendN(sb, _dtRowDet["scode"]);
            m_db.InsertAppendN(sb, _dtRowMst["ccode"]);
            m_db.InsertAppendN(sb, _dtRowDet["pcode"]);
            m_db.InsertAppendN(sb, _dtRowDet["qty"]);
            m_db.InsertAppendN(sb, _dtRowDet["price"]);
            m_db.InsertAppendN(sb, _dtRowDet["sup_amt"]);
            m_db.InsertAppendN(sb, _dtRowDet["vat"]);
            m_db.InsertAppendN(sb, _dtRowDet["dc"]);
            m_db.InsertAppendN(sb, _dtRowDet["tot_amt"]);
            m_db.InsertAppendA(sb, GVar.MyPC.MacAddress);             // 수정PC정보-MAC
            m_db.InsertAppendA(sb, GVar.MyPC.ExternalIPAddress);             // 수정PC정보-IP
            m_db.InsertAppendA(sb, GVar.MyPC.MyComputerName);             // 수정PC정보-컴퓨터명
            m_db.InsertAppendA(sb, GVar.AppVer);                  // 푸름-S 버젼
            m_db.InsertAppendN(sb, 0);                  // 푸름-S 버젼코드
            m_db.InsertAppendN(sb, "NOW()");            // 작업일시
            m_db.InsertAppendN(sb, 0);                  // 작업자
            m_db.InsertAppendN(sb, iAutoYn);                // 자동삭제여부
            m_db.InsertAppendA(sb, ((DateTime)_dtRowMst["data_created"]).ToString("yyyy-MM-dd HH:mm:ss"));
            m_db.InsertAppendN(sb, _dtRowDet["data_creator"]);
            m_db.InsertAppendA(sb, _dtRowDet["remarks"]);
            m_db.InsertAppendA(sb, _dtRowDet["pnorm"]);
            m_db.InsertAppendN(sb, Convert.ToInt32(_dataInputPath));
            sb.Append(")");
            qry += sb.ToString();
            /////////////////////////////////////////////////

            if (m_db.ExecuteNonQuerySilent(qry) <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// 로그테이블에 수정된 자료의 로그를 기록합니다.
        /// </summary>
        public bool WriteUpdatedLog(DataRow _dtRowMst, DataRow _dtRowDet, int _newSeq = -1, DataInputPath _dataInputPath = DataInputPath.NONE)
        {
            // Writes nothing and returns true when IsSkipLog is set. Otherwise it writes only when
            // something differs between Original and Current: the master's midx, dealdate, ocode
            // or ccode, or one of the listed line fields. Each row is tested only when its
            // RowState is Modified, and unchanged rows return true with nothing written.
            bool isPackQty = false;         // 팩수량 컬럼 존재유무

            if (IsSkipLog)
                return true;

            // 수정을 하지 않았을 시, 일지 미기록
            ///////////////////////////////////
            bool isChanged = false;
            // 마스터자료 변경여부
            if (_dtRowMst.RowState == DataRowState.Modified)
            {
                string[] _fieldName = { MAST_CODE, "dealdate", "ocode", "ccode" };
                for (int i = 0; i < _fieldName.Length; i++)
                {
                    if (!_dtRowMst[_fieldName[i], DataRowVersion.Current].Equals(_dtRowMst[_fieldName[i], DataRowVersion.Original]))
                    {
                        isChanged = true;
                        break;
                    }
                }
            }
            // 상세자료 변경여부
            if (!isChanged && _dtRowDet.RowState == DataRowState.Modified)
            {
                string[] _fieldName = { "scode", "pcode", "qty", "price", "sup_amt", "vat", "dc", "tot_amt", "remarks", "pnorm" };
                for (int i = 0; i < _fieldName.Length; i++)
                {
                    if (!_dtRowDet[_fieldName[i], DataRowVersion.Current].Equals(_dtRowDet[_fieldName[i], DataRowVersion.Original]))
                    {
                        isChanged = true;
                        break;
                    }
                }
            }
            if (!isChanged)
                return true;
            ///////////////////////////////////

            // sql 생성
            /////////////////////////////////////////////////
            StringBuilder sb = new StringBuilder();
            // Two rows are written. Part 0 holds the Original values with blank PC details. Part 1
            // holds the Current values and this PC's details, and its logno is the id of the part
            // 0 row, read with GetLastInsertID, which links the before and after records.
            int iBeforeLogNo = 0;
            string qry;
            DataRowVersion _curVer;
            string _logno;
            int _seq;
            // 원본, 변경된 버전 데이터에 대한 2개의 로그를 기록
            for (int i = 0; i < 2; i++)
            {
                if (i == 0) //원본
                {
                    _curVer = DataRowVersion.Original;
                    _logno = string.Empty;
                    _seq = GMod.ConvertToInt(_dtRowDet[DET_SEQ, DataRowVersion.Original]);    //원본순번
                }
                else //변경본
                {
                    _curVer = DataRowVersion.Current;
                    _logno = "logno, ";
                    // The after-record uses _newSeq when one is given (UpdateMidx passes the
                    // target seq), otherwise the row's current seq. The before-record always uses
                    // the Original seq.
                    if (_newSeq == -1)
                        _seq = GMod.ConvertToInt(_dtRowDet[DET_SEQ]);
                    else
                        _seq = _newSeq;

                }

                // 쿼리문 생성
                //////////////////////////////////////////////////////////////////////////////
                qry = "INSERT INTO " + LOG_TABLE_NAME + "(" + _logno + "part, midx, seq, dealdate, ocode, scode, ccode, pcode, qty, price, sup_amt, vat, dc, tot_amt, pc_mac, pc_ip, pc_name, app_ver, app_code, data_created, data_creator";
                if (isPackQty)
                {
                    if (i == 0)
                        qry += ", packqty, packsqn ";
                    else
                        qry += ", packqty";
                }
                qry += ", slip_data_created";
                qry += ", slip_data_creator";
                qry += ", remarks";
                qry += ", pnorm";
                qry += ", input_type";
                qry += " ) VALUES(";

                if (i == 1)
                    m_db.InsertAppendN(sb, iBeforeLogNo);
                m_db.InsertAppendN(sb, i);//1 or 2
                m_db.InsertAppendN(sb, _dtRowMst[MAST_CODE, _curVer]);
                m_db.InsertAppendN(sb, _seq);
                m_db.InsertAppendD(sb, _dtRowMst["dealdate", _curVer]);
                m_db.InsertAppendN(sb, _dtRowMst["ocode", _curVer]);
                m_db.InsertAppendN(sb, _dtRowDet["scode", _curVer]);
                m_db.InsertAppendN(sb, _dtRowMst["ccode", _curVer]);
                m_db.InsertAppendN(sb, _dtRowDet["pcode", _curVer]);
                m_db.InsertAppendN(sb, _dtRowDet["qty", _curVer]);
                m_db.InsertAppendN(sb, _dtRowDet["price", _curVer]);
                m_db.InsertAppendN(sb, _dtRowDet["sup_amt", _curVer]);
                m_db.InsertAppendN(sb, _dtRowDet["vat", _curVer]);
                m_db.InsertAppendN(sb, _dtRowDet["dc", _curVer]);
                m_db.InsertAppendN(sb, _dtRowDet["tot_amt", _curVer]);
                if (i == 0)
                {
                    m_db.InsertAppendA(sb, "");             // 수정PC-MAC(원본은 체크x)
                    m_db.InsertAppendA(sb, "");             // 수정PC-IP(원본은 체크x)
                    m_db.InsertAppendA(sb, "");             // 수정PC-컴퓨터명(원본은 체크x)
                    m_db.InsertAppendA(sb, "");                     // 푸름-S 버젼(원본은 체크x)
                }
                else
                {
                    m_db.InsertAppendA(sb, GVar.MyPC.MacAddress);             // 수정PC-MAC
                    m_db.InsertAppendA(sb, GVar.MyPC.ExternalIPAddress);             // 수정PC-IP
                    m_db.InsertAppendA(sb, GVar.MyPC.MyComputerName);             // 수정PC-컴퓨터명
                    m_db.InsertAppendA(sb, GVar.AppVer);                     // 푸름-S 버젼
                }
                m_db.InsertAppendN(sb, 0);                  // 푸름-S 버젼코드(포스는 3)
                if (isPackQty)
                {
                    m_db.InsertAppendA(sb, _dtRowDet["dtnow"]);  // DateTime.Now 로 넣지 않으면 원본과 변경된 버전 DateTime이 다름- 나중에 DateTime이 달라서 일으킬 오류 미연에 방지
                }
                else
                {
                    m_db.InsertAppendN(sb, "NOW()");            // 작업일시
                }
                m_db.InsertAppendN(sb, 0);                  // 작업자
                if (isPackQty)
                {
                    if (i == 0)
                    {
                        m_db.InsertAppendN(sb, _dtRowDet["bfpackqty"]); // 팩수량
                        m_db.InsertAppendN(sb, _dtRowDet["packsqn"]); // 원본순번
                    }
                    else
                        m_db.InsertAppendN(sb, _dtRowDet["afpackqty"]); // 팩수량
                }
                m_db.InsertAppendA(sb, ((DateTime)_dtRowMst["data_created"]).ToString("yyyy-MM-dd HH:mm:ss"));
                m_db.InsertAppendN(sb, _dtRowDet["data_creator"]);
                m_db.InsertAppendA(sb, _dtRowDet["remarks", _curVer]);
                m_db.InsertAppendA(sb, _dtRowDet["pnorm", _curVer]);
                m_db.InsertAppendN(sb, Convert.ToInt32(_dataInputPath));
                sb.Append(")");
                qry += sb.ToString();
                /////////////////////////////////////////////////

                if (m_db.ExecuteNonQuerySilent(qry) <= 0)
                    return false;

                if (i == 0)
                    iBeforeLogNo = m_db.GetLastInsertID();

                sb.Clear();
            }
            return true;
        }

        /// <summary>
        /// Writes the line's savepoint and data_updater, keyed by the master's key value and the
        /// line's seq, then records the client time and accepts the row.
        /// </summary>
        private bool UpdateRowPoint(DataRow _dtRowMst, DataRow _dtRowDet)
        {
            string qry;

            // 쿼리문 생성
            //////////////////////////////////////////////////////////////////////////////
            StringBuilder sb = new StringBuilder();
            qry = string.Format("UPDATE {0} SET ", TABLE_NAME);
            m_db.UpdateAppendN(sb, _dtRowDet, "savepoint");
            m_db.UpdateAppendN(sb, _dtRowDet, "data_updater");
            sb.AppendFormat(" WHERE {0}={1} AND {2}={3}",
                KeyField, _dtRowMst[KeyField],
                KeyField2, _dtRowDet[KeyField2]);
            qry += sb.ToString();

            if (m_db.ExecuteNonQuerySilent(qry) <= 0)
                return false;

            _dtRowDet["data_updated"] = DateTime.Now;
            _dtRowDet.AcceptChanges();

            return true;
        }

        #endregion method

        #region < addition >

        /// <summary>
        /// 해당 상품과 거래일자를 재계산 대상 목록에 등록한다.
        /// </summary>
        private void RepairInsert(DataRow _dtRowMst, DataRow _dtRowDet, Database _db)
        {
            // Registers the line's pcode and the master's dealdate, formatted as yyyy-MM-dd, under
            // RepairType.SaleDayPcnt. dealdate must be a DateTime or the cast throws.
            int _pcode = (int)_dtRowDet["pcode"];
            string _dealDate = ((DateTime)_dtRowMst["dealdate"]).ToString("yyyy-MM-dd");
            RepairListTable.InsertList(_db, (int)RepairListTable.RepairType.SaleDayPcnt, _pcode, _dealDate, false);
        }

        #region [해당 중점상품의 고객에 대한 가장 최근 출고가]
        /// <summary>
        ///  해당 중점상품의 고객에 대한 가장 최근 출고가 반환함.
        ///  -> 이 전표 출고시, 반품간 사용됨.
        /// </summary>
        /// <param name="_ccode">거래처코드</param>
        /// <param name="_pcode">상품코드</param>
        public double GetLastQty(int _ccode, int _pcode)
        {
            // 일반상품(1)은 반품 참조 안함.
            if (_pcode == 1 || _ccode == 0)
                return 0;

            // Returns the qty of the latest line with positive qty for this ccode and pcode,
            // latest by dealdate and then midx, trimmed to one row by MakeSqlLimit. No row or a
            // DBNull result gives 0. The cast requires the driver to return qty as a double.
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("SELECT d.qty FROM {0} m", MST_TABLE_NAME);                         // sale_m m
            sb.AppendFormat(" INNER JOIN {0} d ON m.midx = d.midx", TABLE_NAME);                // sale_d d
            sb.AppendFormat(" WHERE m.ccode = {0}", _ccode);                                    // where m.ccode            = 사입전표의 거래처
            sb.AppendFormat(" AND d.pcode = {0}", _pcode);                                      //      and d.pcode            = 사입전표의 상품(중점상품)
            sb.Append(" AND d.qty > 0");                                                        //      and d.qty > 0
            sb.Append(" ORDER BY m.dealdate DESC, m.midx DESC");                                // order by m.dealdate

            string sql = sb.ToString();
            sql = GVar.Db.MakeSqlLimit(sql, 1); // limit 1

            object ret = m_db.ExecuteScalarObject(sql);
            if (ret == null || ret == System.DBNull.Value)
                return 0;

            return (double)ret;
        }
        #endregion

        public double selectBuyprice(int pcode, int ocode)
        {
            string qry = string.Empty;

            qry = "SELECT buyprice FROM product_d AS d WHERE d.pcode = " + pcode.ToString() + " AND d.ocode = " + ocode.ToString();

            return Convert.ToDouble(GVar.Db.ExecuteScalarObject(qry));
        }

        /// <summary>
        /// Allocates a SALE line's quantity to expiration lots in expriation_stock. Any earlier
        /// allocation for the line is deleted first, so calling this again replaces the allocation.
        /// With the auto-issue option off, it stops right after that deletion and returns true. A
        /// product not flagged for expiration, or a qty of zero or less, returns false with nothing
        /// drawn.
        /// </summary>
        private bool InsertProduct_Expriation(Database _db, DataRow _nRow)
        {
            if (!Program.G_AddonExpriation)
            {
                return true;
            }

            string _qry = string.Empty;

            string pcode = string.Empty;
            string ocode = string.Empty;
            string scode = string.Empty;
            string rcode = string.Empty;
            string rccode = string.Empty;

            // 매출 데이터 확인
            if (!_db.IsExistRow(TABLE_NAME, "midx = " + _nRow[MAST_CODE].ToString() + " AND seq = " + _nRow[DET_SEQ].ToString()))
            {
                return false;
            }

            // 기존데이터 삭제
            if (_db.IsExistRow("sale_d_expriation", "midx = " + _nRow[MAST_CODE].ToString() + " AND seq = " + _nRow[DET_SEQ].ToString()))
            {
                ExpriationStockTable.DeleteSaleExpriation(_db, _nRow[MAST_CODE].ToString(), _nRow[DET_SEQ].ToString(), "");
            }

            if (OptionGetValue("소비기한_자동출고", "0").ToString() == "0")
            {
                return true;
            }

            // The expiration flag and location codes come from the row when it has an
            // expriation_yn column. Otherwise they are read back from sale_m, sale_d and product_m
            // by the line's midx and seq.
            if (_nRow.Table.Columns.IndexOf("expriation_yn") == -1)
            {
                // 주어진 midx, seq로 상품 정보 가져옴
                _qry = "SELECT";
                _qry += " d.pcode, s.ocode, d.scode, p.expriation_yn";
                if (Program.G_AddonWms)
                {
                    _qry += " , d.rcode, d.rccode";
                }
                _qry += " FROM sale_m AS s";
                _qry += " INNER JOIN sale_d AS d ON s.midx = d.midx";
                _qry += " INNER JOIN product_m AS p ON d.pcode = p.code";
                _qry += " WHERE";
                _qry += " d.midx = " + _nRow[MAST_CODE];
                _qry += " AND d.seq = " + _nRow[DET_SEQ];
                DataRow dtrow = _db.GetDataRow(_qry);
                if (dtrow == null)
                {
                    return false;
                }
                if (Convert.ToSByte(dtrow["expriation_yn"]) == 0)
                {
                    return false;
                }

                pcode = dtrow["pcode"].ToString();
                ocode = dtrow["ocode"].ToString();
                scode = dtrow["scode"].ToString();
                if (Program.G_AddonWms)
                {
                    rcode = dtrow["rcode"].ToString();
                    rccode = dtrow["rccode"].ToString();
                }
            }
            else
            {
                if (Convert.ToSByte(_nRow["expriation_yn"]) == 0)
                {
                    return false;
                }

                pcode = _nRow["pcode"].ToString();
                ocode = _nRow["ocode"].ToString();
                scode = _nRow["scode"].ToString();
                if (Program.G_AddonWms)
                {
                    rcode = _nRow["rcode"].ToString();
                    rccode = _nRow["rccode"].ToString();
                }
            }

            if (double.Parse(_nRow["qty"].ToString()) <= 0)
            {
                return false;
            }

            double dQty = (double)_nRow["qty"];
            double dRcQty = 0;

            // Candidate lots share the line's pcode, ocode and scode (plus rcode and rccode with
            // WMS) and have c_qty above zero. The ORDER BY here is superseded by the Select sort
            // below.
            _qry = "SELECT a.* FROM expriation_stock AS a";
            _qry += " WHERE";
            _qry += " a.pcode = " + pcode;
            _qry += " AND a.ocode = " + ocode;
            _qry += " AND a.scode = " + scode;
            if (Program.G_AddonWms)
            {
                _qry += " AND a.rcode = " + rcode;
                _qry += " AND a.rccode = " + rccode;
            }
            _qry += " AND a.c_qty > 0";
            _qry += " ORDER BY a.expriation_date DESC, a.in_type, a.midx";

            DataTable dt = null;

            dt = _db.GetDataTable(_qry);

            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    string filter = string.Empty;

                    filter = " c_qty > 0";
                    DataRow[] dr = null;
                    // DataTable.Select re-sorts by pcode, then ascending expriation_date, then
                    // midx, so the lot that expires first is drawn first.
                    dr = dt.Select(filter, "pcode, expriation_date ASC, midx");
                    if (dr.Length == 0)
                    {
                        return false;
                    }

                    dRcQty = 0;
                    // Greedy draw: each lot gives the smaller of its c_qty and the quantity still
                    // needed. Example: 7 needed from lots of 3 and 10 takes 3, then 4, and stops
                    // at 0. If all lots together hold less, the loop ends with the rest
                    // unallocated and the method still returns true.
                    for (int k = 0; k < dr.Length; k++)
                    {
                        dRcQty = (double)dr[k]["c_qty"];

                        if (dQty <= dRcQty)
                        {
                            dRcQty = dQty;
                        }

                        // 유통기한 출고데이터 입력
                        if (ExpriationStockTable.DBUpdateJego(_db, dr[k]["midx"].ToString(), dRcQty))
                        {
                            // DBUpdateJego reduces the lot first, then the allocation row is
                            // recorded in sale_d_expriation. If recording fails, the lot is given
                            // back with the negated quantity.
                            if (!ExpriationStockTable.InsertSaleProduct(_db, _nRow, dr[k], dRcQty, "sale_d_expriation"))
                            {
                                ExpriationStockTable.DBUpdateJego(_db, dr[k]["midx"].ToString(), -1 * dRcQty);
                            }
                        }

                        dr[k]["c_qty"] = (double)dr[k]["c_qty"] - dRcQty;
                        dt.AcceptChanges();

                        dQty = dQty - dRcQty;
                        if (dQty == 0)
                        {
                            break;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Same greedy earliest-expiry draw as InsertProduct_Expriation, for one set component and
        /// an explicit quantity. It does not delete earlier allocations itself; UpdateProductSet
        /// does that before calling it. The option check comes before the line-existence check
        /// here.
        /// </summary>
        private bool InsertProduct_Expriation_SetProd(Database _db, int _midx, int _seq, int _iPcode,
            double _dQty, int _scode, int _ocode, int _rcode = -1, int _rccode = -1)
        {
            if (!Program.G_AddonExpriation)
            {
                return true;
            }

            if (OptionGetValue("소비기한_자동출고", "0").ToString() == "0")
            {
                return true;
            }

            string _qry = string.Empty;

            // 매출 데이터 확인
            if (!_db.IsExistRow(TABLE_NAME, "midx = " + _midx.ToString() + " AND seq = " + _seq.ToString()))
            {
                return false;
            }

            if (_dQty <= 0)
            {
                return false;
            }

            double dQty = _dQty;
            double dRcQty = 0.0;

            _qry = "SELECT a.* FROM expriation_stock AS a";
            _qry += " WHERE";
            _qry = _qry + " a.pcode = " + _iPcode.ToString();
            _qry = _qry + " AND a.ocode = " + _ocode.ToString();
            _qry = _qry + " AND a.scode = " + _scode.ToString();
            if (Program.G_AddonWms)
            {
                _qry = _qry + " AND a.rcode = " + _rcode.ToString();
                _qry = _qry + " AND a.rccode = " + _rccode.ToString();
            }
            _qry += " AND a.c_qty > 0";
            _qry += " ORDER BY a.expriation_date DESC, a.in_type, a.midx";

            DataTable dt = null;

            dt = _db.GetDataTable(_qry);

            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    string filter = string.Empty;

                    filter = " c_qty > 0";
                    DataRow[] dr = null;
                    dr = dt.Select(filter, "pcode, expriation_date ASC, midx");

                    if (dr.Length == 0)
                    {
                        return false;
                    }

                    dRcQty = 0;
                    for (int k = 0; k < dr.Length; k++)
                    {
                        dRcQty = (double)dr[k]["c_qty"];

                        if (dQty <= dRcQty)
                        {
                            dRcQty = dQty;
                        }

                        // 유통기한 출고데이터 입력
                        if (ExpriationStockTable.DBUpdateJego(_db, dr[k]["midx"].ToString(), dRcQty))
                        {
                            if (!ExpriationStockTable.InsertSaleProduct(_db, _midx, _seq, _iPcode, dr[k], dRcQty))
                            {
                                ExpriationStockTable.DBUpdateJego(_db, dr[k]["midx"].ToString(), -1 * dRcQty);
                            }
                        }

                        dr[k]["c_qty"] = (double)dr[k]["c_qty"] - dRcQty;
                        dt.AcceptChanges();

                        dQty = dQty - dRcQty;
                        if (dQty == 0)
                        {
                            break;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// For a return line, copies the lot allocations of its origin line (origin_midx,
        /// origin_seq and the same pcode) into expiration stock. Each allocation goes through
        /// DBInsert with type 4, in expriation_seq order. An empty origin_midx returns without
        /// work, and allocations without an expriation_midx are excluded by the query.
        /// </summary>
        private void SetExpriationReturn(DataRow _nRow)
        {
            // 로트데이터 리턴
            if (!Program.G_AddonExpriation)
            {
                return;
            }
            DataTable dt = null;
            string qry = string.Empty;
            string omidx = string.Empty;
            string oseq = string.Empty;
            string opcode = string.Empty;

            omidx = _nRow["origin_midx"].ToString();
            oseq = _nRow["origin_seq"].ToString();
            opcode = _nRow["pcode"].ToString();

            if (omidx == "")
                return;

            qry = "SELECT a.midx, a.seq, a.pcode, a.expriation_date, a.qty FROM sale_d_expriation AS a";
            qry += " WHERE";
            qry = qry + " a.midx = " + omidx;
            qry = qry + " AND a.seq = " + oseq;
            qry = qry + " AND a.pcode = " + opcode;
            qry += " AND a.expriation_midx IS NOT NULL";       // 유통기한 미관리 제외
            qry += " ORDER BY a.expriation_seq";

            dt = m_db.GetDataTable(qry);
            if (dt == null)
            {
                return;
            }

            if (dt.Rows.Count == 0)
            {
                return;
            }

            foreach (DataRow dr in dt.Rows)
            {
                ExpriationStockTable.DBInsert(m_db, 4, _nRow, dr);
            }

            return;
        }

        /// <summary>
        /// Reads the return line itself to get its origin. It then copies every allocation recorded
        /// for the origin line, across all components since no pcode filter is applied, passing the
        /// return line's row to each DBInsert call.
        /// </summary>
        private void SetExpriationSetReturn(int _iMidx, int _iSeq)
        {
            if (!Program.G_AddonExpriation)
            {
                return;
            }
            DataTable dt = null;
            DataTable dt2 = null;
            string qry = string.Empty;
            string omidx = string.Empty;
            string oseq = string.Empty;

            qry = "SELECT";
            qry += " d.origin_midx, d.origin_seq, d.midx, d.seq, s.dealdate, d.pcode, s.ocode, d.scode, p.expriation_yn";
            if (Program.G_AddonWms)
            {
                qry += ", d.rcode, d.rccode";
            }
            qry += " FROM sale_m AS s";
            qry += " INNER JOIN sale_d AS d ON s.midx = d.midx";
            qry += " INNER JOIN product_m AS p ON d.pcode = p.code";
            qry += " WHERE";
            qry = qry + " d.midx = " + _iMidx.ToString();
            qry = qry + " AND d.seq = " + _iSeq.ToString();

            dt = m_db.GetDataTable(qry);
            if (dt == null)
            {
                return;
            }

            if (dt.Rows.Count == 0)
            {
                return;
            }

            omidx = dt.Rows[0]["origin_midx"].ToString();
            oseq = dt.Rows[0]["origin_seq"].ToString();

            if (omidx == "")
                return;

            qry = "SELECT a.midx, a.seq, a.pcode, a.expriation_date, a.qty FROM sale_d_expriation AS a";
            qry += " WHERE";
            qry = qry + " a.midx = " + omidx;
            qry = qry + " AND a.seq = " + oseq;
            qry += " AND a.expriation_midx IS NOT NULL";       // 유통기한 미관리 제외
            qry += " ORDER BY a.expriation_seq";

            dt2 = m_db.GetDataTable(qry);
            if (dt2 == null)
            {
                return;
            }

            if (dt2.Rows.Count == 0)
            {
                return;
            }

            foreach (DataRow dr in dt2.Rows)
            {
                ExpriationStockTable.DBInsert(m_db, 4, dt.Rows[0], dr);
            }

            return;
        }
        #region < 정렬Demo >

        /// <summary>
        /// Moves a line to the top of its slip's display order by giving it a seq_line one below
        /// the slip's current minimum; IFNULL makes the result 0 when no seq_line is set. Example:
        /// a minimum of 1 gives 0, and a second call gives -1. data_updated is assigned to itself,
        /// so the statement leaves its value as it was. Only a negative result counts as failure.
        /// </summary>
        public bool DetUpdateUp(DataRow _nRow)
        {
            int iMinLine = 0;

            string _qry = string.Empty;

            // 주어진 midx의 가장 앞 seq_line 계산
            _qry = "SELECT IFNULL(MIN(a.seq_line) - 1 , 0) AS maxline FROM " + TABLE_NAME + " AS a";
            _qry += " WHERE";
            _qry = _qry + " a.midx = " + _nRow[MAST_CODE];
            iMinLine = int.Parse(GVar.Db.ExecuteScalar(_qry, true));


            _qry = "UPDATE " + TABLE_NAME + " AS a SET";
            _qry = _qry + " a.seq_line = " + iMinLine;
            _qry += " , a.data_updated = a.data_updated";
            _qry += " WHERE";
            _qry = _qry + " a.midx = " + _nRow[MAST_CODE];
            _qry = _qry + " AND a.seq = " + _nRow[DET_SEQ];

            if (GVar.Db.ExecuteNonQuerySilent(_qry) < 0)
                return false;

            return true;
        }

        #endregion


        #region < 포인트 >

        /// <summary> 
        /// 사입/판매에서만 사용된다. 
        /// </summary> 
        /// <param name="_db">DB객체</param> 
        /// <param name="_ccode">거래처코드</param> 
        public int GetPointType(Database _db, int _ccode)
        {
            // Reads pt_index for the customer. No row gives 0, while an empty pt_index makes
            // int.Parse throw FormatException.
            int iPointType = 0;
            string qry = string.Format("SELECT pt_index FROM customers WHERE code = {0}", _ccode);

            DataTable dt = _db.GetDataTable(qry);
            if (dt == null || dt.Rows.Count == 0)
                return iPointType;

            iPointType = int.Parse(dt.Rows[0]["pt_index"].ToString());

            return iPointType;
        }

        /// <summary>
        /// 사입/판매에서만 사용된다.
        /// </summary> 
        /// <param name="_db">DB객체</param> 
        /// <param name="_pcode">상품코드</param> 
        /// <param name="_ocode">입/출고처코드</param> 
        public double GetProdtPointRate(Database _db, int _pcode, int _ocode)
        {
            // pointrate is stored as a percentage, so 1.5 becomes 0.015. A missing row or an empty
            // value gives 0, and then no points accrue.
            double dRetDouble = 0;
            string qry = string.Format("SELECT pointrate FROM product_d WHERE pcode = {0} and  ocode = {1}", _pcode, _ocode);

            DataTable dt = _db.GetDataTable(qry);
            if (dt == null || dt.Rows.Count == 0)
                return dRetDouble;


            dRetDouble = double.Parse((string.IsNullOrEmpty(dt.Rows[0]["pointrate"].ToString())) ? "0" : dt.Rows[0]["pointrate"].ToString()) / 100;


            return dRetDouble;
        }

        /// <summary>
        /// Uses GVar.Db when no database is passed. A null result gives 0. The value is narrowed
        /// with Convert.ToSByte, and callers in this class only test it for non-zero.
        /// </summary>
        public int GetSetYn(int _pcode, Database _db = null)
        {
            if (_db == null)
                _db = GVar.Db;

            string qry = string.Format("SELECT set_yn FROM product_m WHERE code = {0}", _pcode);
            object retVal = _db.ExecuteScalarObject(qry);
            if (retVal == null)
                return 0;
            else
                return Convert.ToSByte(retVal);
        }

        /// <summary>
        /// Looks up optvalue for the given optname in options through GetMaxData. An empty result
        /// falls back to the supplied default.
        /// </summary>
        private string OptionGetValue(string _key, string _defaultValue)
        {
            string _ret = GVar.Db.GetMaxData("options", "optvalue", "optname = '" + _key + "'", true);
            if (_ret == string.Empty)
                return _defaultValue;
            else
                return _ret;
        }
        #endregion
        #endregion
    }
}
