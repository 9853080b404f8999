/*
 * Keeps the expriation_stock lot table in step with sales, stock moves, receipts, returns and
 * production releases, and records which lot each outgoing line drew from. Each lot row has a
 * received quantity f_qty, a current quantity c_qty, and an in_type code. It also has
 * link_key_mast/link_key_det values pointing back at the document that created it; receipts
 * (in_type 3) are addressed by their own midx instead. Most outgoing lines go to
 * sale_d_expriation, makelist_d_expriation or stock_move_expriation with the lot's midx in
 * expriation_midx, and deleting them returns the quantity to that lot through DBUpdateJego. The
 * check methods treat a lot whose f_qty differs from c_qty as already drawn from, so it cannot be
 * edited or deleted. Every statement is built as text and run on the passed Database, and most
 * methods turn an affected-row count of zero or less into false.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MjLib.DB;

namespace ZenroVia
{
    /// <summary>
    ///.Net 버전        : 4.0
    ///프로그램명		: 소비기한제품입고(ExpriationStockTable)
    ///목적			: 소비기한제품 재고 DB 입력 / 수정 / 삭제 처리
    /// </summary>
    /// 

    class ExpriationStockTable
    {
        /// <summary>
        /// Name of the lot table used by most queries below. DBUpdateJego and
        /// DBCheckSaleReturnFunctionYn spell the same name out literally, so a rename must touch
        /// them as well.
        /// </summary>
        private static string TABLE_NAME = "expriation_stock";

        /// <summary>
        /// Key column of the lot table; GetNewRow_Base seeds it with -1 so an unsaved row can be
        /// told apart from one that has a database key.
        /// </summary>
        private const string CODE_FIELD = "midx";

        ///=======================================================================
        /// <summary>
        /// 새 Row를 생성하여 Table에 추가함
        /// </summary>
        /// <param name="_dtTable">대상 Table</param>
        /// <returns></returns>
        public static DataRow GetNewRow_Each(DataTable _dtTable)
        {          
            // Passing -1 as the position is what makes GetNewRow_Base attach the new row to the
            // table as well as create it.
            return GetNewRow(_dtTable, -1);
        }

        ///=======================================================================
        /// <summary>
        /// Row를 추가 처리
        /// </summary>
        private static DataRow GetNewRow(DataTable _dtTable, int _insertPos)
        {
            return GetNewRow_Base(_dtTable, _insertPos);           
        }

        /// <summary>
        /// Builds a row whose columns hold neutral values instead of DBNull, so grids and later
        /// ToString checks see 0 or "" rather than null. Only numeric types from the list, bool and
        /// string are filled. Columns of any other type (DateTime, decimal and so on) keep whatever
        /// the table's default gives them.
        /// </summary>
        private static DataRow GetNewRow_Base(DataTable _dtTable, int _insertPos)
        {
            DataRow newRow = _dtTable.NewRow();
            Type[] arrDigits = { typeof(Int64), typeof(Int32), typeof(Int16), typeof(SByte), typeof(bool), typeof(Double), typeof(Byte) };
            Type strType = typeof(String);

            foreach (DataColumn dc in _dtTable.Columns)
            {
                // Numeric and bool columns all start at 0, so a new lot row begins with f_qty =
                // c_qty = 0 and counts as untouched by the checks below.
                if (arrDigits.Contains(dc.DataType))
                {
                    newRow[dc.ColumnName] = 0;
                }
                else if (dc.DataType == strType)
                {
                    // Strings start empty; this matters because DBInsertMain and GetExpStockRow
                    // test for an empty string to decide whether a lot is set.
                    newRow[dc.ColumnName] = string.Empty;
                }
            }

            // -1 marks the row as not yet saved; for a receipt, DBInsert later overwrites midx
            // with the key the database generated.
            newRow[CODE_FIELD] = -1;

            // Any other position returns the row without adding it, leaving the caller to place
            // it.
            if (_insertPos == -1)
            {
                _dtTable.Rows.Add(newRow);
            }
            return newRow;
        }

        /// <summary>
        /// 소비기한제품 기본 Insert
        /// </summary>
        /// <returns></returns>
        public static bool DBInsertMain(MjLib.DB.Database _db, int _iType, DataRow _nRow)
        {
            bool _bResult = true;
            // An empty expiration date means the line carries no lot, so nothing is inserted and
            // the call still reports success. DBNull also prints as "", so a null date is skipped
            // the same way.
            if (_nRow["expriation_date"].ToString() != string.Empty)
                _bResult = DBInsert(_db, _iType, _nRow);
            return _bResult;
        }

        /// <summary>
        /// 소비기한제품 Insert
        /// </summary>
        /// <returns></returns>
        public static bool DBInsert(MjLib.DB.Database _db, int _iType, DataRow _nRow)
        {
            //_iType : 1. 판매 2.재고이동 3.입고 4. 반품 5. 생산출고
            bool _bSetDateYn = false;
            DataRow _nRow_R = null; //dealdate,ocode 원본에서 가져오기
            StringBuilder sbQuery = new StringBuilder(); ;
            string _sQuery = string.Empty;

            // When the caller's row has no dealdate column, the date and ocode are read from the
            // document header instead. The header is looked up with the row's midx, so that header
            // row must exist, or the reads further down find no row to index.
            if (_nRow.Table.Columns.IndexOf("dealdate") == -1)
            {
                _bSetDateYn = true;

                // Production release (5) reads makelist_m. Sales (1) and every other type read
                // buy_m.
                string _sTable = "buy_m";
                switch (_iType)
                {
                    case 1: _sTable = "buy_m"; break;
                    case 5: _sTable = "makelist_m"; break;
                }

                // Only dealdate and ocode come from the header; every other value still comes from
                // _nRow.
                _nRow_R = _db.GetDataRow(string.Format(
                                 "SELECT ocode, dealdate FROM {0} WHERE midx = {1}"
                                 , _sTable
                                 , _nRow["midx"].ToString()
                                 ));
            }

            // Column names and the appended values below must stay in the same order and count.
            // Both lists grow by rcode, rccode when the WMS add-on flag is on, and by the link
            // keys depending on the type.
            _sQuery = "INSERT INTO " + TABLE_NAME + " (dealdate, ocode, pcode, scode";
            if (Program.G_AddonWms == true)
                _sQuery += ", rcode, rccode";
            _sQuery += ", expriation_date, f_qty, c_qty, in_type";
            // Receipts have no source document, so they get no link keys. Sales store midx and
            // seq, while all other non-receipt types store only midx in link_key_mast.
            if (_iType != 3)   //입고가 아닌 경우
            {
                _sQuery += " , link_key_mast";
                if (_iType == 1)
                    _sQuery += ", link_key_det";
            }
            _sQuery += " ) VALUES (";

            // Uses the header row fetched above when dealdate was missing, otherwise the caller's
            // own row.
            if (_bSetDateYn == true)
            {
                _db.InsertAppendA(sbQuery, _nRow_R["dealdate"]);
                _db.InsertAppendN(sbQuery, _nRow_R["ocode"]);
            }
            else
            {
                _db.InsertAppendA(sbQuery, _nRow["dealdate"]);
                _db.InsertAppendN(sbQuery, _nRow["ocode"]);
            }
            _db.InsertAppendN(sbQuery, _nRow["pcode"]);
            _db.InsertAppendN(sbQuery, _nRow["scode"]);
            if (Program.G_AddonWms == true)
            {
                _db.InsertAppendN(sbQuery, _nRow["rcode"]);
                _db.InsertAppendN(sbQuery, _nRow["rccode"]);
            }
            _db.InsertAppendA(sbQuery, _nRow["expriation_date"]);
            // A receipt's quantity comes from f_qty and any other type's from qty. In both cases
            // the same value fills f_qty and c_qty, so a new lot starts with nothing drawn from
            // it.
            if (_iType == 3)
            {
                _db.InsertAppendN(sbQuery, _nRow["f_qty"]);
                _db.InsertAppendN(sbQuery, _nRow["f_qty"]);
            }
            else
            {
                _db.InsertAppendN(sbQuery, _nRow["qty"]);
                _db.InsertAppendN(sbQuery, _nRow["qty"]);
            }
            // The type number becomes in_type, which later lookups (GetExpStockRow, the checks,
            // the deletes) filter on.
            _db.InsertAppendN(sbQuery, _iType);
            if (_iType != 3)   //입고가 아닌 경우
            {
                _db.InsertAppendA(sbQuery, _nRow["midx"]);
                if (_iType == 1)
                    _db.InsertAppendA(sbQuery, _nRow["seq"]);
            }
            sbQuery.Append(")");
            _sQuery += sbQuery.ToString();

            // Zero affected rows counts as failure, and in that case neither the row nor any
            // document is changed.
            if (_db.ExecuteNonQuerySilent(_sQuery) <= 0)
                return false;

            // The generated key of the new lot row, used both as a receipt's own midx and as the
            // back-link written into the source document.
            int iLastIdNum = GVar.Db.GetLastInsertID();
            // For a receipt, the caller's row becomes the lot row itself: it takes the new key,
            // and c_qty is set from f_qty. AcceptChanges then clears the row's modified state so
            // these edits are not saved again.
            if (_iType == 3)  //입고
            {
                _nRow["midx"] = iLastIdNum;
                _nRow["c_qty"] = _nRow["f_qty"];    //생성시 현재고를 입고수량으로 설정
                _nRow.AcceptChanges();
            }
            // For a sale, the buy_d line (midx, seq) gets the lot key; UpdateBuyorStockMoveSink is
            // left on its default BizMode.BUY here. The caller's row only receives expriation_midx
            // if that update succeeds.
            if (_iType == 1)
            {
                if (UpdateBuyorStockMoveSink(_db, _iType, iLastIdNum, int.Parse(_nRow["midx"].ToString()), int.Parse(_nRow["seq"].ToString())))
                {
                    _nRow["expriation_midx"] = iLastIdNum;
                    _nRow.AcceptChanges();
                }
            }
            else if (_iType == 5)   //생산출고
            {
                if (UpdateBuyorStockMoveSink(_db, _iType, iLastIdNum, int.Parse(_nRow["midx"].ToString())))
                {
                    _nRow["expriation_midx"] = iLastIdNum;
                    _nRow.AcceptChanges();
                }
            }

            // Returns true once the lot row is inserted, even if the back-link update above
            // affected no rows. Types 2 and 4 get no back-link at all.
            return true;
        }
        /// <summary>
        /// Insert used for returns. Date, ocode, scode and the link keys come from the returned
        /// document line _nRow, while pcode, expiration date and quantity come from the original
        /// lot row _nRowR. DBDeleteReturn and DBCheckSaleReturnFunctionYn look these rows up with
        /// in_type 4 and the same midx/seq keys, so they only find rows inserted with _iType 4.
        /// </summary>
        public static bool DBInsert(MjLib.DB.Database _db, int _iType, DataRow _nRow, DataRow _nRowR)
        {
            //반품용
            StringBuilder sbQuery = new StringBuilder(); ;
            string _sQuery = string.Empty;

            _sQuery = "INSERT INTO " + TABLE_NAME + " (dealdate, pcode, ocode, scode";
            if (Program.G_AddonWms == true)
                _sQuery += ", rcode, rccode";
            _sQuery += ", expriation_date, f_qty, c_qty, in_type";
            _sQuery += ", link_key_mast";
            _sQuery += ", link_key_det";            
            _sQuery += " ) VALUES (";

            _db.InsertAppendA(sbQuery, _nRow["dealdate"]);

            _db.InsertAppendN(sbQuery, _nRowR["pcode"]);
            _db.InsertAppendN(sbQuery, _nRow["ocode"]);
            _db.InsertAppendN(sbQuery, _nRow["scode"]);
            if (Program.G_AddonWms == true)
            {
                _db.InsertAppendN(sbQuery, _nRow["rcode"]);
                _db.InsertAppendN(sbQuery, _nRow["rccode"]);
            }
            _db.InsertAppendA(sbQuery, _nRowR["expriation_date"]);
           
            // The lot is recreated with the original row's full qty as both received and current
            // quantity.
            _db.InsertAppendN(sbQuery, _nRowR["qty"]);
            _db.InsertAppendN(sbQuery, _nRowR["qty"]);
            
            _db.InsertAppendN(sbQuery, _iType);
           
            // midx and seq of the returned line become link_key_mast and link_key_det, the pair
            // used to find this row again.
            _db.InsertAppendA(sbQuery, _nRow["midx"]);
            _db.InsertAppendA(sbQuery, _nRow["seq"]);
            sbQuery.Append(")");
            _sQuery += sbQuery.ToString();

            if (_db.ExecuteNonQuerySilent(_sQuery) <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// a.expriation_midx update
        /// </summary>
        private static bool UpdateBuyorStockMoveSink(MjLib.DB.Database _db, int _iType, int _iKey, int _imidx, int _iseq = -1, BizMode _bizMode = BizMode.BUY)
        {
            // Writes the new lot key into the document that produced it: sales into buy_d, or
            // sale_d when a non-BUY mode is passed, matched on midx and seq; stock moves into
            // stock_move by nidx; production into makelist_m by midx. Returns false when no row
            // matched.
            string _sQuery = string.Empty;

            if (_iType == 1)    //판매
            {

                if (_bizMode == BizMode.BUY)
                {
                    _sQuery = "UPDATE buy_d AS a SET";
                }
                else
                {
                    _sQuery = "UPDATE sale_d AS a SET";
                }
                _sQuery += " a.expriation_midx = " + _iKey.ToString();
                _sQuery += " WHERE";
                _sQuery += " a.midx = " + _imidx.ToString();
                // _iseq defaults to -1, so a sale call that omits seq matches no line and the
                // method returns false.
                _sQuery += " AND a.seq =  " + _iseq.ToString();
            }
            else if (_iType == 2)    //재고이동
            {
                _sQuery = "UPDATE stock_move  AS a SET";
                _sQuery += " a.expriation_midx = " + _iKey.ToString();
                _sQuery += " WHERE";
                // Stock moves are keyed by nidx, and the caller's midx argument is compared
                // against it.
                _sQuery += " a.nidx = " + _imidx.ToString();
            }
            else if (_iType == 5)    //생산출고
            {
                _sQuery = "UPDATE makelist_m AS a SET";
                _sQuery += " a.expriation_midx = " + _iKey.ToString();
                _sQuery += " WHERE";
                _sQuery += " a.midx = " + _imidx.ToString();
            }

            if (_db.ExecuteNonQuerySilent(_sQuery) <= 0)
                return false;

            return true;

        }

        /// <summary>
        /// 소비기한제품 원본 가져오기
        /// </summary>
        /// <returns></returns>
        public static bool GetExpStockRow(MjLib.DB.Database _db, int _iType, DataRow _nRow, out DataRow _nRow_R)
        {
            string _sSQL = string.Empty;
            DataTable _dt = null;
            _nRow_R = null;
            // An empty or null expriation_midx means no lot was assigned, so there is nothing to
            // fetch and _nRow_R stays null.
            if (_nRow["expriation_midx"].ToString() == "")    //소비기한 셋팅 하지 않는건은 확인 할 필요 없음
                return false;
            _sSQL = "SELECT a.* FROM " + TABLE_NAME + " AS a";
            _sSQL += " WHERE";
            _sSQL += " a.in_type = " + _iType.ToString();
            // The lot is matched on both in_type and its key, so a key with the wrong type code
            // finds nothing.
            _sSQL += " AND a.midx = " + _nRow["expriation_midx"].ToString();

            _dt = _db.GetDataTable(_sSQL, true, true);
            if (_dt == null)
                return false;
            else
            {
                if (_dt.Rows.Count == 0)
                    return false;
                else
                {
                    // Only the first row is returned; midx is the lot key, so at most one row is
                    // expected.
                    _nRow_R = _dt.Rows[0];
                }
            }

            return true;

        }

        /// <summary>
        /// 소비기한 그리드에서 소비기한 수정
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_iType"></param>
        /// <param name="_nRowNew"></param>
        /// <param name="_nRowOld"></param>
        /// <returns></returns>
        public static bool DBUpdateMain(MjLib.DB.Database _db, int _iType, DataRow _nRowNew, DataRow _nRowOld, string _dealdate = "")
        {
            // Leaves a lot alone once anything has been drawn from it (f_qty ≠ c_qty) and still
            // returns true, so callers see no error. Both columns must hold boxed doubles, since
            // the direct cast throws on any other type.
            if ((double)_nRowOld["f_qty"] != (double)_nRowOld["c_qty"])
                return true;    //출고된 내역이 있으면 수정하지 않음
            StringBuilder sbQuery = new StringBuilder();
            string _sQuery = string.Empty;

            // Replaces every descriptive field of the lot with the new row's values. A non-empty
            // _dealdate overrides the row's own date.
            _sQuery = string.Format("UPDATE {0} SET ", TABLE_NAME);
            //UPDATE dealdate, pcode, ocode, scode 
            if (_dealdate == "")
                _db.UpdateAppendA(sbQuery, "dealdate", _nRowNew["dealdate"]);
            else
                _db.UpdateAppendA(sbQuery, "dealdate", _dealdate);

            _db.UpdateAppendN(sbQuery, "pcode", _nRowNew["pcode"]);
            _db.UpdateAppendN(sbQuery, "ocode", _nRowNew["ocode"]);
            _db.UpdateAppendN(sbQuery, "scode", _nRowNew["scode"]);
            if (Program.G_AddonWms == true)
            {
                _db.UpdateAppendN(sbQuery, "rcode", _nRowNew["rcode"]);
                _db.UpdateAppendN(sbQuery, "rccode", _nRowNew["rccode"]);
            }
            _db.UpdateAppendA(sbQuery, "expriation_date", _nRowNew["expriation_date"]);
            // f_qty and c_qty are both reset to the new qty. This is only sound because the guard
            // above ensured nothing was drawn yet; for example, old 10/10 edited to 8 becomes 8/8.
            _db.UpdateAppendN(sbQuery, "f_qty", _nRowNew["qty"]);
            _db.UpdateAppendN(sbQuery, "c_qty", _nRowNew["qty"]);
            _db.UpdateAppendN(sbQuery, "in_type", _iType);
                
            // The key comes from the old row, so the lot is found even if the new row's values
            // differ.
            sbQuery.AppendFormat(" WHERE midx = '{0}'", _nRowOld["midx"].ToString());
            _sQuery += sbQuery.ToString();

            if (_db.ExecuteNonQuerySilent(_sQuery) <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// _sField에 값을 Update
        /// </summary>
        ///<param name="_db">Database Object</param>
        ///<param name="_iType">1. 판매 2.재고이동 3.입고 4. 반품 5. 생산</param>
        ///<param name="_nRow">Data Row</param>
        ///<param name="_sField">업데이트할 필드 이름</param>
        /// <returns></returns>
        public static bool DBUpdateField(MjLib.DB.Database _db, int _iType, DataRow _nRow, string _sField)
        {
            StringBuilder sbQuery = new StringBuilder();
            string _sQuery = string.Empty;

            // Updates a single lot field from a grid edit. Only "expriation_date" and "f_qty" add
            // an assignment to the SET list.
            _sQuery = string.Format("UPDATE {0} SET ", TABLE_NAME);

            switch (_sField)
            {
                case "expriation_date":
                    _db.UpdateAppendA(sbQuery, "expriation_date", _nRow["expriation_date"]);
                    break;
                // Changing the received quantity also resets the current quantity to it, e.g.
                // f_qty 12 gives c_qty 12.
                case "f_qty":
                    _db.UpdateAppendN(sbQuery, "f_qty", _nRow["f_qty"]);
                    _db.UpdateAppendN(sbQuery, "c_qty", _nRow["f_qty"]);
                    break;
            }
            sbQuery.AppendFormat(" WHERE midx = '{0}'", _nRow["midx"].ToString());
            _sQuery += sbQuery.ToString();

            if (_db.ExecuteNonQuerySilent(_sQuery) <= 0)
                return false;

            // The caller's row is brought in line with what was written, then marked unchanged.
            if (_sField == "f_qty")
            {
                _nRow["c_qty"] = _nRow["f_qty"];        //현재고를 입고수량으로 설정
                _nRow.AcceptChanges();
            }


            return true;
        }

        /// <summary>
        /// 소비기한 입고내역 삭제
        /// </summary>
        /// <returns></returns>
        public static bool DBDeleteMain(Database _db, int _iMidx)
        {
            string _sQuery = string.Empty;
            // Removes one lot row by key; returns false when no row had that key.
            _sQuery = "DELETE FROM " + TABLE_NAME;
            _sQuery += " WHERE";
            _sQuery += " midx = " + _iMidx.ToString();


            if (_db.ExecuteNonQuerySilent(_sQuery) <= 0)
                return false;
            return true;
        }

        /// <summary>
        /// 소비기한 업데이트, 삭제시 출고된 건 유무 체크
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_iType">1. 판매 2.재고이동 3.입고 4. 반품 5. 생산</param>
        /// <param name="_sKey">키는 문자열일 수도 있음</param>
        /// <param name="_sMsg"></param>
        /// <returns></returns>
        public static bool DBCheckUpdateOrDeleteYn(Database _db, int _iType, out string _sMsg, string _sKey, bool _bFunctionYn = false)
        {
            string _sSQL = string.Empty;
            DataTable _dt = null;
            _sMsg = string.Empty;
            // Answers "may this document's lot be changed or deleted?". An empty key, a failed
            // query or no matching lot all answer yes with an empty message.
            if (_sKey == "")
                return true;
            _sSQL = "SELECT a.midx, a.f_qty, a.c_qty FROM " + TABLE_NAME + " AS a";
            _sSQL += " WHERE";
            _sSQL += " a.in_type = " + _iType.ToString();
            // Stock-move lots are found by link_key_mast compared as text; any other type uses the
            // key as the lot's midx.
            if (_iType == 2)
                _sSQL += " AND a.link_key_mast = '" + _sKey + "'";
            else
                _sSQL += " AND a.midx = " + _sKey;

            _dt = _db.GetDataTable(_sSQL, true, true);
            if (_dt == null)
                return true;
            else
            {
                if (_dt.Rows.Count == 0)
                    return true;
                else
                {
                    // With _bFunctionYn set, the mere existence of a lot answers no, without a
                    // message. Otherwise only the first row's quantities are compared.
                    if (_bFunctionYn == false)
                    {
                        DataRow _nRow = _dt.Rows[0];
                        // Quantities are compared after a string round-trip, so any stored numeric
                        // type works; f_qty 10 and c_qty 7 means 3 were drawn, and the answer is
                        // no.
                        if ((double.Parse(_nRow["f_qty"].ToString()) != double.Parse(_nRow["c_qty"].ToString())))
                        {
                            _sMsg = "해당 상품은 이미 출고된 내역이 있기때문에\n\n[수정/삭제]가 불가합니다.";
                            return false;
                        }
                    }
                    else
                        return false;
                }
            }
            return true;

        }
        public static bool DBCheckUpdateOrDeleteYn(Database _db, int _iType, out string _sMsg, int _iMidx = -1, int _iSeq = -1, bool _bFunctionYn = false)
        {
            string _sSQL = string.Empty;
            DataTable _dt = null;
            _sMsg = string.Empty;
            // The int overload treats -1 as "no document" and answers yes.
            if (_iMidx == -1)
                return true;
            _sSQL = "SELECT a.midx, a.f_qty, a.c_qty FROM " + TABLE_NAME + " AS a";
            _sSQL += " WHERE";
            _sSQL += " a.in_type = " + _iType.ToString();
            // Stock moves match on link_key_mast alone; every other type matches on both
            // link_key_mast and link_key_det, the columns DBInsert fills for sales.
            if (_iType == 2)
                _sSQL += " AND a.link_key_mast = '" + _iMidx.ToString() + "'";
            else
            {
                _sSQL += " AND a.link_key_mast = '" + _iMidx.ToString() + "'";
                _sSQL += " AND a.link_key_det = '" + _iSeq.ToString() + "'";
            }

            _dt = _db.GetDataTable(_sSQL, true, true);            
            if (_dt == null)
                return true;
            else
            {
                if (_dt.Rows.Count == 0)
                    return true;
                else
                {
                    if (_bFunctionYn == false)
                    {
                        // Unlike the string overload, every matching lot is checked, and the first
                        // one drawn from blocks the change.
                        foreach (DataRow _nRow in _dt.Rows)
                        {
                            if ((double.Parse(_nRow["f_qty"].ToString()) != double.Parse(_nRow["c_qty"].ToString())))
                            {
                                _sMsg = "해당 상품은 이미 출고된 내역이 있기때문에\n\n[수정/삭제]가 불가합니다.";
                                return false;
                            }
                        }
                    }
                    else
                        return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 소비기한 입출고 재고이동 삭제, 판매/입고 취소시 사용
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_iType">1. 판매 2.재고이동 3.입고 4. 반품 5. 생산</param>
        /// <param name="_sKey">키는 문자열일 수도 있음</param>        
        /// <returns></returns>
        public static bool DBDeleteMidxKey(Database _db, int _iType, string _sKey)
        {
            string _sQuery = string.Empty;
            // An empty key answers true without deleting anything. A key that matches no row
            // answers false.
            if (_sKey == "")
                return true;
            _sQuery = "DELETE FROM " + TABLE_NAME;
            _sQuery += " WHERE";
            _sQuery += " in_type = " + _iType.ToString();

            // The key rule is the same as in DBCheckUpdateOrDeleteYn: link_key_mast for stock
            // moves, the lot midx otherwise.
            if (_iType == 2)
                _sQuery += " AND link_key_mast = '" + _sKey + "'";
            else
                _sQuery += " AND midx = " + _sKey;

            if (_db.ExecuteNonQuerySilent(_sQuery) <= 0)
                return false;
            return true;
        }

        /// <summary>
        /// 소비기한 반품입고 삭제, 재입고 취소시 사용
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_sMidx">매입 midx</param>        
        /// <param name="_sSeq">매입 seq</param>        
        /// <returns></returns>
        public static bool DBDeleteReturn(Database _db, string _sMidx, string _sSeq)
        {
            string _sQuery = string.Empty;
            // Deletes the lot created by a return (in_type 4) for a purchase line, found by the
            // same link keys DBInsert's return overload wrote.
            _sQuery = "DELETE FROM " + TABLE_NAME;
            _sQuery += " WHERE";
            _sQuery += " in_type = 4";
            _sQuery += " AND link_key_mast = '" + _sMidx + "'";
            _sQuery += " AND link_key_det = '" + _sSeq + "'";

            if (_db.ExecuteNonQuerySilent(_sQuery) <= 0)
                return false;
            return true;
        }

        /// <summary>
        /// 매출 소비기한제품 출고내역 유무 체크
        /// </summary>
        /// <param name="_db"></param>        
        /// <param name="_sMidx">midx</param>        
        /// <param name="_sSeq">seq</param>        
        /// <returns></returns>
        public static bool DBCheckSaleFunctionYn(Database _db, out string _sMsg, string _sMidx, string _sSeq)
        {
            string _sQuery = string.Empty;
            _sMsg = string.Empty;
            if (_sMidx == "")
                return true;
            // Counts the lot allocations recorded for a sale line. Any count above zero blocks the
            // change and sets the message.
            _sQuery = "SELECT COUNT(*) AS cnt FROM sale_d_expriation AS a";
            _sQuery += " WHERE";
            _sQuery += " a.midx = " + _sMidx;
            _sQuery += " AND a.seq = " + _sSeq;

            // ExecuteScalar's result is parsed as a number, so the COUNT must come back as numeric
            // text.
            double dExpCnt = double.Parse(_db.ExecuteScalar(_sQuery, false));
            if (dExpCnt == 0)
                return true;

            _sMsg = "[소비기한제품] 출고내역이 있습니다.";
            return false;
        }

        public static bool DeleteSaleExpriation(Database _db, string _sMidx, string _sSeq, string _sExpSeq = "")
        {
            string _sSQL = string.Empty;
            DataTable _dt = null;

            // Undoes a sale line's lot allocations: each allocated quantity is handed back to its
            // lot first, then the allocation rows are deleted. A non-empty _sExpSeq limits both
            // steps to that one allocation.
            _sSQL = "SELECT a.expriation_midx, a.qty FROM sale_d_expriation AS a";
            _sSQL += " WHERE";
            _sSQL += " a.midx = " + _sMidx;
            _sSQL += " AND a.seq = " + _sSeq;
            if (_sExpSeq != "")
                _sSQL += " AND a.expriation_seq = " + _sExpSeq;
            _sSQL += " ORDER BY a.expriation_date DESC, a.expriation_seq DESC";

            _dt = _db.GetDataTable(_sSQL, true, true);
            if (_dt == null)
                return false;
            else
            {
                // With no allocation rows the method returns false and deletes nothing.
                if (_dt.Rows.Count == 0)
                    return false;
                else
                {
                    foreach (DataRow _nRow in _dt.Rows)
                    {
                        // Rows without a lot key (manual entries from InsertSaleOrMoveManual) have
                        // no lot to refill and are skipped.
                        if (_nRow["expriation_midx"].ToString() != "")
                            DBUpdateJego(_db, _nRow["expriation_midx"].ToString(), (-1d) * ((double)_nRow["qty"]));
                    }
                }
            }

            _sSQL = "DELETE FROM sale_d_expriation";
            _sSQL += " WHERE";
            _sSQL += " midx = " + _sMidx;
            _sSQL += " AND seq = " + _sSeq;
            if (_sExpSeq != "")
                _sSQL += " AND expriation_seq = " + _sExpSeq;

            // Unlike most deletes here, zero affected rows is still success; only a negative
            // result fails.
            if (_db.ExecuteNonQuerySilent(_sSQL) < 0)
                return false;

            return true;
        }

        public static bool DeleteMakeExpriation(Database _db, string _sMidx, string _sSeq, string _sExpSeq = "")
        {
            string _sSQL = string.Empty;
            DataTable _dt = null;

            // Same undo as DeleteSaleExpriation, applied to production-release allocations in
            // makelist_d_expriation.
            _sSQL = "SELECT a.expriation_midx, a.qty FROM makelist_d_expriation AS a";
            _sSQL += " WHERE";
            _sSQL += " a.midx = " + _sMidx;
            _sSQL += " AND a.seq = " + _sSeq;
            if (_sExpSeq != "")
                _sSQL += " AND a.expriation_seq = " + _sExpSeq;
            _sSQL += " ORDER BY a.expriation_date DESC, a.expriation_seq DESC";

            _dt = _db.GetDataTable(_sSQL, true, true);
            if (_dt == null)
                return false;
            else
            {
                if (_dt.Rows.Count == 0)
                    return false;
                else
                {
                    foreach (DataRow _nRow in _dt.Rows)
                    {
                        if (_nRow["expriation_midx"].ToString() != "")
                            DBUpdateJego(_db, _nRow["expriation_midx"].ToString(), (-1d) * ((double)_nRow["qty"]));
                    }
                }
            }

            _sSQL = "DELETE FROM makelist_d_expriation";
            _sSQL += " WHERE";
            _sSQL += " midx = " + _sMidx;
            _sSQL += " AND seq = " + _sSeq;
            if (_sExpSeq != "")
                _sSQL += " AND expriation_seq = " + _sExpSeq;

            if (_db.ExecuteNonQuerySilent(_sSQL) < 0)
                return false;

            return true;
        }

        public static bool DBUpdateJego(Database _db, string _sMidx, double _dQty)
        {
            string _sQuery = string.Empty;
            // Subtracts _dQty from a lot's current quantity, so callers pass a negative value to
            // give stock back. For example, c_qty 7 with _dQty -3 becomes 7 - -3 = 10.
            _sQuery = "UPDATE expriation_stock AS a";
            _sQuery += " SET";
            _sQuery += " a.c_qty = a.c_qty - " + _dQty.ToString();
            _sQuery += " WHERE";
            _sQuery += " a.midx  = " + _sMidx;
            if (_db.ExecuteNonQuerySilent(_sQuery) <= 0)
                return false;
            return true;
        }

        /// <summary>
        /// 매출 Line Insert
        /// </summary>
        /// <returns></returns>
        public static bool InsertSaleProduct(Database _db, DataRow _nRow, DataRow _nRow_Exp, double _dQty, string _sTable = "sale_d_expriation")
        {
            string _sQuery = string.Empty;
            int _iTotalNum = 0;     //구분번호

            // expriation_seq numbers the allocations within one sale line (midx, seq). The next
            // number is taken from the rows already stored under that line.
            _iTotalNum = _db.GetNextSeq(_sTable, "expriation_seq", " midx = " + _nRow["midx"].ToString() + " AND seq = " + _nRow["seq"].ToString(), -1);

            StringBuilder sbQuery = new StringBuilder();
            // Records that _dQty of this line came from lot _nRow_Exp, whose midx goes into
            // expriation_midx for later undo. The lot's c_qty is not reduced here.
            _sQuery = string.Format("INSERT INTO {0} (midx, seq, pcode, expriation_seq, expriation_date, qty, expriation_midx", _sTable);
            _sQuery += " , data_created";
            _sQuery += " ) VALUES( ";
            _db.InsertAppendN(sbQuery, _nRow["midx"].ToString());
            _db.InsertAppendN(sbQuery, _nRow["seq"].ToString());
            _db.InsertAppendN(sbQuery, _nRow["pcode"].ToString());
            _db.InsertAppendN(sbQuery, _iTotalNum);

            _db.InsertAppendA(sbQuery, _nRow_Exp["expriation_date"]);
            _db.InsertAppendN(sbQuery, _dQty);
            _db.InsertAppendN(sbQuery, _nRow_Exp["midx"].ToString());
            // The creation time is supplied as the NOW() expression.
            _db.InsertAppendN(sbQuery, "NOW()");
            sbQuery.Append(")");
            _sQuery += sbQuery.ToString();
            sbQuery.Clear();
            if (_db.ExecuteNonQuerySilent(_sQuery) <= 0)
                return false;
            return true;
        }

        public static bool InsertSaleProduct(Database _db, int _midx, int _seq, int _iPcode, DataRow _nRow_Exp, double _dQty)
        {
            string _sQuery = string.Empty;
            int _iTotalNum = 0;     //구분번호

            // Same insert with the sale line given as separate numbers; it always writes to
            // sale_d_expriation.
            _iTotalNum = _db.GetNextSeq("sale_d_expriation", "expriation_seq", " midx = " + _midx.ToString() + " AND seq = " + _seq.ToString(), -1);

            StringBuilder sbQuery = new StringBuilder();
            _sQuery = "INSERT INTO sale_d_expriation (midx, seq, pcode, expriation_seq, expriation_date, qty, expriation_midx";
            _sQuery += " , data_created";
            _sQuery += " ) VALUES( ";
            _db.InsertAppendN(sbQuery, _midx.ToString());
            _db.InsertAppendN(sbQuery, _seq.ToString());
            _db.InsertAppendN(sbQuery, _iPcode.ToString());
            _db.InsertAppendN(sbQuery, _iTotalNum);

            _db.InsertAppendA(sbQuery, _nRow_Exp["expriation_date"]);
            _db.InsertAppendN(sbQuery, _dQty);
            _db.InsertAppendN(sbQuery, _nRow_Exp["midx"].ToString());
            _db.InsertAppendN(sbQuery, "NOW()");
            sbQuery.Append(")");
            _sQuery += sbQuery.ToString();
            sbQuery.Clear();

            if (_db.ExecuteNonQuerySilent(_sQuery) <= 0)
                return false;
            return true;
        }
        /// <summary>
        /// 재고이동 수정/삭제시
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_nRow"></param>
        public static void DeleteMoveExpriation(Database _db, DataRow _nRow)
        {
            string _sSQL = string.Empty;
            DataTable _dt = null;

            // A stock move's rows are keyed by the move's nidx. Every moved line is handed back to
            // its source lot, and the destination lots the move created (in_type 2) are deleted by
            // that nidx.
            _sSQL = "SELECT a.midx, a.expriation_midx, a.qty FROM stock_move_expriation AS a";
            _sSQL += " WHERE";
            _sSQL += " a.midx = " + _nRow["nidx"].ToString();
            _sSQL += " ORDER BY a.expriation_date DESC, a.expriation_seq DESC";

            _dt = _db.GetDataTable(_sSQL, true, true);
            // A failed query or a move with no lines returns without touching anything.
            if (_dt == null)
                return;
            else
            {
                if (_dt.Rows.Count == 0)
                    return;
                else
                {
                    foreach (DataRow _nDr in _dt.Rows)
                    {
                        DBUpdateJego(_db, _nDr["expriation_midx"].ToString(), (-1d) * ((double)_nDr["qty"]));
                        DBDeleteMidxKey(_db, 2, _nRow["nidx"].ToString());
                    }
                }
            }

            // The move's allocation rows are removed last; this overload ignores the delete's
            // result.
            _sSQL = "DELETE FROM stock_move_expriation";
            _sSQL += " WHERE";
            _sSQL += " midx = " + _nRow["nidx"].ToString();
            _db.ExecuteNonQuerySilent(_sSQL);
        }

        /// <summary>
        /// 소비기한 재고 이동 삭제
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_sMidx"></param>
        /// <param name="_sExpSeq"></param>
        public static bool DeleteMoveExpriation(Database _db, string _sMidx, string _sExpSeq)
        {
            string _sSQL = string.Empty;
            DataTable _dt = null;

            // Undoes one line of a stock move: the quantity goes back to the source lot, one
            // destination lot created for it is removed, and then the line itself is deleted.
            _sSQL = "SELECT a.midx, a.expriation_midx, a.qty FROM stock_move_expriation AS a";
            _sSQL += " WHERE";
            _sSQL += " a.midx = " + _sMidx;
            _sSQL += " AND a.expriation_seq = " + _sExpSeq;
            _sSQL += " ORDER BY a.expriation_date DESC, a.expriation_seq DESC";

            _dt = _db.GetDataTable(_sSQL, true, true);
            if (_dt == null)
                return false;
            else
            {
                if (_dt.Rows.Count == 0)
                    return false;
                else
                {
                    foreach (DataRow _nDr in _dt.Rows)
                    {
                        if (_nDr["expriation_midx"].ToString() != "")
                        {
                            // The destination lot is matched by the move key plus the line's
                            // expiration date and quantity, and LIMIT 1 removes just one. That
                            // statement reads the line through a subquery, so it has to run before
                            // the line is deleted below.
                            DBUpdateJego(_db, _nDr["expriation_midx"].ToString(), (-1d) * ((double)_nDr["qty"]));
                            //이 줄로 옮겨진 입고 한 건만 삭제 (같은 이동의 다른 줄은 남김)
                            _db.ExecuteNonQuerySilent("DELETE FROM " + TABLE_NAME + " WHERE in_type = 2 AND link_key_mast = '" + _sMidx + "'"
                                + " AND (expriation_date, f_qty) = (SELECT expriation_date, qty FROM stock_move_expriation WHERE midx = " + _sMidx + " AND expriation_seq = " + _sExpSeq + ")"
                                + " LIMIT 1");
                        }
                    }
                }
            }

            // As with the sales delete, zero affected rows still counts as success.
            _sSQL = "DELETE FROM stock_move_expriation";
            _sSQL += " WHERE";
            _sSQL += " midx = " + _sMidx;
            _sSQL += " AND expriation_seq = " + _sExpSeq;
            if (_db.ExecuteNonQuerySilent(_sSQL) < 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// 재고이동 Line Insert
        /// </summary>
        /// <returns></returns>
        public static bool InsertMoveProduct(Database _db, DataRow _nRow, DataRow _nRow_Exp, double _dQty)
        {
            string _sQuery = string.Empty;
            int _iTotalNum = 0;     //구분번호

            // Move lines are numbered per move (nidx).
            _iTotalNum = _db.GetNextSeq("stock_move_expriation", "expriation_seq", " midx = " + _nRow["nidx"].ToString(), -1);

            StringBuilder sbQuery = new StringBuilder();
            _sQuery = "INSERT INTO stock_move_expriation (midx, pcode, expriation_seq, expriation_date, qty, expriation_midx";
            _sQuery += " , data_created";
            _sQuery += " ) VALUES( ";
            _db.InsertAppendN(sbQuery, _nRow["nidx"].ToString());
            _db.InsertAppendN(sbQuery, _nRow["pcode"].ToString());
            _db.InsertAppendN(sbQuery, _iTotalNum);

            _db.InsertAppendA(sbQuery, _nRow_Exp["expriation_date"]);
            _db.InsertAppendN(sbQuery, _dQty);
            _db.InsertAppendN(sbQuery, _nRow_Exp["midx"].ToString());
            _db.InsertAppendN(sbQuery, "NOW()");
            sbQuery.Append(")");
            _sQuery += sbQuery.ToString();
            if (_db.ExecuteNonQuerySilent(_sQuery) <= 0)
                return false;

            sbQuery.Clear();

            // Each moved line needs a matching lot at the destination. If that insert fails, the
            // line just written is removed again by its move key and sequence, so no line is left
            // without its destination lot.
            if (DBInsertMove(_db, _nRow, _nRow_Exp, _dQty) == false)
            {
                _sQuery = "DELETE FROM stock_move_expriation where midx = " + _nRow["nidx"].ToString() + " AND expriation_seq = " + _iTotalNum.ToString();
                _db.ExecuteNonQuerySilent(_sQuery);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 재고 입출고 Insert Into
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_nRow"></param>
        /// <param name="_nRow_Exp"></param>
        /// <param name="_dQty"></param>
        /// <returns></returns>
        public static bool DBInsertMove(Database _db, DataRow _nRow, DataRow _nRow_Exp, double _dQty)
        {
            StringBuilder sbQuery = new StringBuilder(); ;
            string _sQuery = string.Empty;

            // Creates the destination-side lot of a stock move: location fields come from the
            // move's _i columns, the expiration date comes from the source lot, and received and
            // current quantities are both the moved amount.
            _sQuery = "INSERT INTO " + TABLE_NAME + " (dealdate, pcode, ocode, scode";
            if (Program.G_AddonWms == true)
                _sQuery += ", rcode, rccode";
            _sQuery += ", expriation_date, f_qty, c_qty, in_type, link_key_mast";
            _sQuery += " ) VALUES (";

            _db.InsertAppendA(sbQuery, _nRow["dealdate"]);
            _db.InsertAppendN(sbQuery, _nRow["pcode"]);
            _db.InsertAppendN(sbQuery, _nRow["ocode_i"]);
            _db.InsertAppendN(sbQuery, _nRow["scode_i"]);
            if (Program.G_AddonWms == true)
            {
                _db.InsertAppendN(sbQuery, _nRow["rcode_i"]);
                _db.InsertAppendN(sbQuery, _nRow["rccode_i"]);
            }
            _db.InsertAppendA(sbQuery, _nRow_Exp["expriation_date"]);

            _db.InsertAppendN(sbQuery, _dQty);
            _db.InsertAppendN(sbQuery, _dQty);

            // Type 2 with link_key_mast = nidx is the key that DBDeleteMidxKey, the checks and
            // DeleteMoveExpriation use to find these lots.
            _db.InsertAppendN(sbQuery, 2);
            _db.InsertAppendA(sbQuery, _nRow["nidx"]);
            sbQuery.Append(")");
            _sQuery += sbQuery.ToString();

            if (_db.ExecuteNonQuerySilent(_sQuery) <= 0)
                return false;
            else
                return true;
        }

        ///<summary>
        /// 매출 반품 소비기한제품 입고내역 유무 체크
        /// </summary>
        /// <param name="_db"></param>        
        /// <param name="_sMidx">midx</param>        
        /// <param name="_sSeq">seq</param>        
        /// <returns></returns>
        public static bool DBCheckSaleReturnFunctionYn(Database _db, out string _sMsg, string _sMidx, string _sSeq)
        {
            string _sQuery = string.Empty;
            _sMsg = string.Empty;
            if (_sMidx == "")
                return true;
            // Counts return-created lots (in_type 4) for a purchase line. Any count above zero
            // blocks the change and sets the message.
            _sQuery = "SELECT COUNT(*) FROM expriation_stock AS a";
            _sQuery += " WHERE";
            _sQuery += " a.in_type = 4";
            _sQuery += " AND a.link_key_mast = '" + _sMidx + "'";
            _sQuery += " AND a.link_key_det = '" + _sSeq + "'";

            double dExpCnt = double.Parse(_db.ExecuteScalar(_sQuery, false));
            if (dExpCnt == 0)
                return true;

            _sMsg = "[소비기한제품] 입고내역이 있습니다.";
            return false;
        }

        /// <summary>
        /// 소비기한 직접입력(출고/재고)
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_nRow"></param>
        /// <param name="_iType">1.출고 2. 재고이동</param>
        /// <returns></returns>
        public static bool InsertSaleOrMoveManual(Database _db, DataRow _nRow, int _iType)
        {
            string _sQuery = string.Empty;
            int _iTotalNum = 0;     //구분번호
            // A manual entry is numbered like the other allocations: per sale line for type 1, per
            // move for type 2, with the move keyed here by the row's midx.
            if (_iType == 1)
                _iTotalNum = _db.GetNextSeq("sale_d_expriation", "expriation_seq", " midx = " + _nRow["midx"].ToString() + " AND seq = " + _nRow["seq"].ToString(), -1);
            else
                _iTotalNum = _db.GetNextSeq("stock_move_expriation", "expriation_seq", " midx = " + _nRow["midx"].ToString(), -1);

            StringBuilder sbQuery = new StringBuilder();
            if (_iType == 1)
            {
                // No expriation_midx is written, so the entry is linked to no lot, and the delete
                // methods skip it when handing back stock.
                _sQuery = "INSERT INTO sale_d_expriation (midx, seq, pcode, expriation_seq, expriation_date, qty";
                _sQuery += " , data_created";
                _sQuery += " ) VALUES( ";
                _db.InsertAppendN(sbQuery, _nRow["midx"].ToString());
                _db.InsertAppendN(sbQuery, _nRow["seq"].ToString());
                _db.InsertAppendN(sbQuery, _nRow["pcode"].ToString());
                _db.InsertAppendN(sbQuery, _iTotalNum);

                _db.InsertAppendA(sbQuery, _nRow["expriation_date"]);
                _db.InsertAppendN(sbQuery, _nRow["qty"]);
                _db.InsertAppendN(sbQuery, "NOW()");
                sbQuery.Append(")");
                _sQuery += sbQuery.ToString();
                sbQuery.Clear();
            }
            else
            {
                _sQuery = "INSERT INTO stock_move_expriation (midx, pcode, expriation_seq, expriation_date, qty";
                _sQuery += " , data_created";
                _sQuery += " ) VALUES( ";
                _db.InsertAppendN(sbQuery, _nRow["midx"].ToString());
                _db.InsertAppendN(sbQuery, _nRow["pcode"].ToString());
                _db.InsertAppendN(sbQuery, _iTotalNum);

                _db.InsertAppendA(sbQuery, _nRow["expriation_date"]);
                _db.InsertAppendN(sbQuery, _nRow["qty"]);
                _db.InsertAppendN(sbQuery, "NOW()");
                sbQuery.Append(")");
                _sQuery += sbQuery.ToString();
                sbQuery.Clear();
            }
            if (_db.ExecuteNonQuerySilent(_sQuery) <= 0)
                return false;

            // The sequence number is copied onto the caller's row so it can later be passed as
            // _sExpSeq to delete just this entry.
            _nRow["expriation_seq"] = _iTotalNum;
            _nRow.AcceptChanges();

            return true;
        }
    }
}
