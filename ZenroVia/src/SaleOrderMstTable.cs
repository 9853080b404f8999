/*
 * Saves sales order master rows to the sale_ord_m table. Each write builds its SQL text by
 * appending column values through the Database helpers, runs it with ExecuteNonQuerySilent, and on
 * success writes the new key or timestamps back into the DataRow before calling AcceptChanges.
 * InsertRow, UpdateField and UpdateConsignee each run IsValidInput first unless the caller passes
 * true to say validation already happened. The public isOldCreated flag must be set before
 * InsertRow, because it decides whether data_created comes from the row or from the database
 * clock. DeleteEmptyMaster is separate from DeleteRow and removes a master only when sale_ord_d
 * holds no detail rows for it.
 */
using System;
using System.Text;
using System.Data;
using MjLib.DB;

namespace ZenroVia
{
    class SaleOrderMstTable : TableBase
    {
        readonly string TABLE_NAME;     // 마스터 테이블명
        readonly string TABLE_DET_NAME; // 디테일 테이블명
        /// <summary>
        /// Both arrays are indexed by (int)BizMode, so a master name and its detail name must stay
        /// at the same position; the constructor reads only the SALE slot.
        /// </summary>
        private static string[] TABLE_NAMES = new string[] { "buy_ord_m", "sale_ord_m" }; //0 : 구매주문 1 : 판매주문
        private static string[] TABLE_DET_NAMES = new string[] { "buy_ord_d", "sale_ord_d" };

        private const string CODE_FIELD = "midx";
        /// <summary>
        /// When true, InsertRow sends the row's own data_created instead of NOW() and leaves that
        /// column untouched in the row afterwards.
        /// </summary>
        public bool isOldCreated = false;

        /// <summary>
        /// The same master table name goes to TableBase with midx as the key field; TABLE_NAME
        /// keeps a copy for the SQL built in this class.
        /// </summary>
        public SaleOrderMstTable(Database _db)
            : base(_db, TABLE_NAMES[(int)BizMode.SALE], CODE_FIELD, true)
        {
            TABLE_NAME = TABLE_NAMES[(int)BizMode.SALE];
            TABLE_DET_NAME = TABLE_DET_NAMES[(int)BizMode.SALE];
        }

        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // With _isCheckedValidity true the IsValidInput check is skipped entirely.
            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
            {
                return false;
            }

            string sQuery;
            StringBuilder sb = new StringBuilder();
            sQuery = string.Format("INSERT INTO {0}", TABLE_NAME);
            // The column list and the InsertAppend calls below must stay in the same order and
            // count, because each call adds exactly one value to the VALUES list.
            sQuery += " (orddate, deliverydate, route, ordstate, ccode, ocode, charge_code, input_type, remarks, gcode, consignee_name, consignee_zipcode, consignee_addr_m, consignee_addr_d, consignee_telno, consignee_hpno, transport_msg, freight_term, tracking_number, data_created, data_creator, data_updater"
                    + ", attachment_moto, invoiceno_moto"
                    + ", addfield1_moto, addfield2_moto"
                    + ") VALUES (";
            // The D helper is used for the two date columns, N for numeric codes and for the raw
            // NOW() expression, and A for free-text columns.
            m_db.InsertAppendD(sb, _dtRow["orddate"]);
            m_db.InsertAppendD(sb, _dtRow["deliverydate"]);
            m_db.InsertAppendN(sb, _dtRow["route"]);
            m_db.InsertAppendN(sb, _dtRow["ordstate"]);
            m_db.InsertAppendN(sb, _dtRow["ccode"]);
            m_db.InsertAppendN(sb, _dtRow["ocode"]);
            m_db.InsertAppendN(sb, _dtRow["charge_code"]);
            m_db.InsertAppendN(sb, _dtRow["input_type"]);
            m_db.InsertAppendA(sb, _dtRow["remarks"]);
            m_db.InsertAppendN(sb, _dtRow["gcode"]);
            m_db.InsertAppendA(sb, _dtRow["consignee_name"]);
            m_db.InsertAppendA(sb, _dtRow["consignee_zipcode"]);
            m_db.InsertAppendA(sb, _dtRow["consignee_addr_m"]);
            m_db.InsertAppendA(sb, _dtRow["consignee_addr_d"]);
            m_db.InsertAppendA(sb, _dtRow["consignee_telno"]);
            m_db.InsertAppendA(sb, _dtRow["consignee_hpno"]);
            m_db.InsertAppendA(sb, _dtRow["transport_msg"]);
            m_db.InsertAppendN(sb, _dtRow["freight_term"]);
            m_db.InsertAppendA(sb, _dtRow["tracking_number"]);
            if (isOldCreated)   //프로그램 이전건
            {
                // The stored value is reparsed from its string form, so an empty or DBNull
                // data_created makes Convert.ToDateTime throw a FormatException before any SQL
                // runs.
                m_db.InsertAppendA(sb, Convert.ToDateTime(_dtRow["data_created"].ToString()).ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else
            {
                // NOW() is appended through the unquoted N helper, so the database server's clock
                // stamps the creation time.
                m_db.InsertAppendN(sb, "NOW()");
            }
            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);
            m_db.InsertAppendA(sb, _dtRow["attachment_moto"]);
            m_db.InsertAppendA(sb, _dtRow["invoiceno_moto"]);
            m_db.InsertAppendA(sb, _dtRow["addfield1_moto"]);
            m_db.InsertAppendA(sb, _dtRow["addfield2_moto"]);
            sb.Append(")");
            sQuery += sb.ToString();

            // A result of zero or less counts as failure; the row keeps its Added state and gets
            // no key.
            if (m_db.ExecuteNonQuerySilent(sQuery) <= 0)
            {
                return false;
            }

            // The generated midx is stored into KeyField so that later UpdateField or
            // UpdateConsignee calls on this row can target it in their WHERE clause.
            int iLastID = m_db.GetLastInsertID(); ;
            _dtRow[KeyField] = iLastID;
            // These timestamps come from the local clock and can differ slightly from the server's
            // NOW() used in SQL.
            DateTime dtCur = DateTime.Now;
            if (!isOldCreated)    //프로그램 이전건
            {
                _dtRow["data_created"] = dtCur;
            }
            _dtRow["data_updated"] = dtCur;
            // AcceptChanges clears the Added or Modified state, so the row will not be treated as
            // pending again.
            _dtRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Update 단일 필드 변경사항 1건을 업데이트한다.
        /// </summary>
        /// <param name="_dtRow">업데이트할 필드만 변경된 상태</param>
        public bool UpdateField(DataRow _dtRow, string _fieldName, bool _isCheckedValidity = false)
        {
            //주의!!!!! 신규추가 필드는 반드시 검토합시다//
            if (!_isCheckedValidity && !IsValidInput(SaveMode.EDIT, _dtRow))
            {
                // Returning false here leaves the row's changes pending.
                return false;
            }

            string sQuery;
            StringBuilder sb = new StringBuilder();
            sQuery = string.Format("UPDATE {0} SET ", TABLE_NAME);

            // The switch chooses how the value is written; any field not listed falls to the
            // quoted-text default, which is also what the attachment_moto and invoiceno_moto cases
            // do.
            switch (_fieldName)
            {
                case "orddate":
                case "deliverydate":
                    m_db.UpdateAppendD(sb, _dtRow, _fieldName);
                    break;
                case "freight_term":
                case "route":
                case "ccode":
                case "gcode":
                case "ordstate":
                case "charge_code":
                case "charge_code_delivery":
                    m_db.UpdateAppendN(sb, _dtRow, _fieldName);
                    break;
                // Setting tools_returned also writes tools_return_user from the same row, so the
                // caller must have set both values.
                case "tools_returned":
                    m_db.UpdateAppendN(sb, _dtRow, _fieldName);
                    m_db.UpdateAppendN(sb, _dtRow, "tools_return_user");
                    break;
                case "data_updated"://DB에 NOW() 처리 부분
                    // This case ignores the row's value and writes the server's NOW().
                    m_db.UpdateAppendN(sb, "data_updated", "NOW()");
                    break;
                case "attachment_moto":
                    m_db.UpdateAppendA(sb, _dtRow, _fieldName);
                    break;
                case "invoiceno_moto":
                    m_db.UpdateAppendA(sb, _dtRow, _fieldName);
                    break;
                default:
                    m_db.UpdateAppendA(sb, _dtRow, _fieldName);
                    break;
            }

            // A ccode change also writes the row's current gcode, so the caller clears or sets
            // gcode in the row before calling. For example, moving an order from ccode 10 to 20
            // with gcode emptied in the row sends both columns in one statement.
            if (_fieldName == "ccode")
            {
                m_db.UpdateAppendN(sb, _dtRow, "gcode");    //거래처변경시 담당자코드 초기화
            }
            // data_updater is added to every statement, so each update also records who made it.
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");

            // The WHERE clause uses the key value already held in the row, normally the one
            // InsertRow stored.
            sb.AppendFormat(" WHERE {0}={1}", KeyField, _dtRow[KeyField]);
            sQuery += sb.ToString();

            if (m_db.ExecuteNonQuerySilent(sQuery) <= 0)
            {
                return false;
            }

            // When data_updated was itself the field, the server has just set it, so the local
            // clock is not copied over it.
            if (_fieldName != "data_updated")
            {
                _dtRow["data_updated"] = DateTime.Now;
            }
            _dtRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Writes all eight shipping and consignee text fields, including tracking_number, plus
        /// data_updater in a single UPDATE keyed by midx.
        /// </summary>
        public bool UpdateConsignee(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            //주의!!!!! 신규추가 필드는 반드시 검토합시다//
            if (!_isCheckedValidity && !IsValidInput(SaveMode.EDIT, _dtRow))
            {
                return false;
            }

            string sQuery;
            StringBuilder sb = new StringBuilder();
            sQuery = string.Format("UPDATE {0} SET ", TABLE_NAME);

            m_db.UpdateAppendA(sb, _dtRow, "consignee_name");
            m_db.UpdateAppendA(sb, _dtRow, "tracking_number");
            m_db.UpdateAppendA(sb, _dtRow, "consignee_telno");
            m_db.UpdateAppendA(sb, _dtRow, "consignee_hpno");
            m_db.UpdateAppendA(sb, _dtRow, "consignee_zipcode");
            m_db.UpdateAppendA(sb, _dtRow, "consignee_addr_m");
            m_db.UpdateAppendA(sb, _dtRow, "consignee_addr_d");
            m_db.UpdateAppendA(sb, _dtRow, "transport_msg");
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");

            sb.AppendFormat(" WHERE {0}={1}", KeyField, _dtRow[KeyField]);
            sQuery += sb.ToString();

            if (m_db.ExecuteNonQuerySilent(sQuery) <= 0)
            {
                return false;
            }

            _dtRow["data_updated"] = DateTime.Now;
            _dtRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Deletes only the master row by key; detail rows are not touched here.
        /// </summary>
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidDelete(_code))
            {
                return false;
            }

            if (m_db.ExecuteDeleteN(TableName, KeyField, _code) <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds no checks of its own and returns whatever the TableBase check decides.
        /// </summary>
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (!base.IsValidInput(_saveMode, _dtRow))
            {
                return false;
            }

            return true;
        }

        public override bool IsValidDelete(string _code)
        {
            if (!base.IsValidDelete(_code))
            {
                return false;
            }

            return true;
        }

        public override DataRow GetNewRow(DataTable _dtTable)
        {
            DataRow dr = base.GetNewRow(_dtTable);

            return dr;
        }

        /// <summary>
        /// midx가 비워져있는 master는 비워준다
        /// </summary>
        public void DeleteEmptyMaster(int _midx)
        {
            // The correlated NOT EXISTS keeps the master when any sale_ord_d row shares its midx.
            // For example, midx 57 with two detail rows stays, while midx 57 with none is deleted.
            // The result of the statement is not checked.
            string sQuery = string.Format("DELETE a FROM {0} AS a WHERE a.midx = {1} AND NOT EXISTS (SELECT 1 FROM {2} AS b WHERE a.midx = b.midx)"
                                                , TABLE_NAME
                                                , _midx
                                                , TABLE_DET_NAME
                                                );
            m_db.ExecuteNonQuerySilent(sQuery);
        }
    }
}
