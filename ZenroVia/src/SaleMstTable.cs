/*
 * Records buy or sale deals as master rows and keeps customer balances, points, payment links and
 * accounting vouchers in step with them. The mode given to the constructor picks the master,
 * detail and payment table names by its integer value. Inserts first give the row a per-day
 * sequence and a deal number, then write it with hand-built SQL. Single-field updates can rewrite
 * the receipt fields, move balances, points and payment rows to a new customer, and rebuild the
 * voucher. Vouchers are made from detail rows grouped by account code through AccountBookCreate,
 * and acnt_stat and accountbook_code on the master record the link.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using MjLib.DB;

namespace ZenroVia
{
	/// <summary>
	/// 판매 관련테이블
	/// </summary>
	class SaleMstTable : TableBase
	{
		/// <summary>
		/// The integer value of BizMode is the index into this array and into TABLE_DET_NAMES and
		/// TABLE_PAY_NAMES, so all three must list their tables in the same order; a mode value
		/// outside 0..1 throws IndexOutOfRangeException here in the base constructor call.
		/// </summary>
		private static string[] TABLE_NAMES = new string[] { "buy_m", "sale_m" };

		/// <summary>
		/// 사용할 테이블 명
		/// </summary>
		private readonly string TABLE_NAME;
		/// <summary>
		/// 상세내용 테이블 이름
		/// </summary>
		private readonly string TABLE_DET_NAME;
		/// <summary>
		/// 지불수금 테이블 이름
		/// </summary>
		private readonly string TABLE_PAY_NAME;
		/// <summary>
		/// 고유번호 필드명
		/// </summary>
		private const string CODE_FIELD = "midx";

		/// <summary>
		/// 상세내역 테이블 목록
		/// </summary>
		private string[] TABLE_DET_NAMES = new String[] { "buy_d", "sale_d" };
		/// <summary>
		/// 지불수금 테이블 목록
		/// </summary>
		private string[] TABLE_PAY_NAMES = new string[] { "payment", "receive" };


		/// <summary>
		/// (매입/매출) 처리모드
		/// </summary>
		private BizMode m_bizMode;


		/// <summary>
		/// 생성자
		/// </summary>
		/// <param name="_db"></param>
		/// <param name="_bizMode"></param>
		public SaleMstTable(Database _db, BizMode _bizMode)
			: base(_db, TABLE_NAMES[(int)_bizMode], CODE_FIELD, true)
		{
			m_bizMode = _bizMode;

			// The same index as in the base call is used, so TABLE_NAME always names the table the
			// base class was given, and the detail and payment names belong to the same mode.
			this.TABLE_NAME = TABLE_NAMES[(int)m_bizMode];
			this.TABLE_DET_NAME = TABLE_DET_NAMES[(int)m_bizMode];
			this.TABLE_PAY_NAME = TABLE_PAY_NAMES[(int)m_bizMode];
		}

		/// <summary>
		/// Validation runs only when the caller has not already done it. Deal numbering has to
		/// happen before the VALUES list is built, because dealseq and dealnum are read back from
		/// the row.
		/// </summary>
		public override bool InsertRow(System.Data.DataRow _dtRow, bool _isCheckedValidity = false)
		{
			if (_isCheckedValidity == false)
			{
				if (IsValidInput(TableBase.SaveMode.ADDNEW, _dtRow) == false)
				{
					return false;
				}
			}

			// 거래번호 처리
			AssignDealNum(_dtRow);

			// The 13 column names must stay in the same order as the 13 InsertAppend calls below;
			// data_updated is not in the list.
			string strSql = null;

			StringBuilder sbValue = new StringBuilder();

			// 테이블 필드값 부분 만들기
			strSql = string.Format(@"INSERT INTO {0} (dealdate, dealseq, dealnum, ccode, ocode, input_type, receipt_yn, receipt_date, remarks, signup_ing, data_created, data_creator, data_updater", TABLE_NAME);
			strSql += ") VALUES (";

			m_db.InsertAppendD(sbValue, _dtRow["dealdate"]);
			m_db.InsertAppendN(sbValue, _dtRow["dealseq"]);
			m_db.InsertAppendA(sbValue, _dtRow["dealnum"]);
			m_db.InsertAppendN(sbValue, _dtRow["ccode"]);
			m_db.InsertAppendN(sbValue, _dtRow["ocode"]);
			m_db.InsertAppendN(sbValue, _dtRow["input_type"]);
			m_db.InsertAppendN(sbValue, _dtRow["receipt_yn"]);
			m_db.InsertAppendD(sbValue, _dtRow["receipt_date"]);
			m_db.InsertAppendA(sbValue, _dtRow["remarks"]);
			m_db.InsertAppendN(sbValue, _dtRow["signup_ing"]);
			// The server's NOW() fills the data_created slot, so the stored value can differ
			// slightly from the local DateTime.Now written to the row after the insert.
			m_db.InsertAppendN(sbValue, "NOW()");
			m_db.InsertAppendN(sbValue, _dtRow["data_creator"]);
			m_db.InsertAppendN(sbValue, _dtRow["data_updater"]);
			// 실제 값 부분 만들기
			sbValue.Append(")");

			strSql += sbValue.ToString();

			int nAffectRow = m_db.ExecuteNonQuerySilent(strSql);

			// If nothing was inserted, the row keeps its new dealseq and dealnum but gets no key.
			if (nAffectRow <= 0)
			{
				return false;
			}

			// The generated key is read on the same m_db right after the insert and stored in
			// KeyField, so the row can later be found by midx.
			int newMidx = m_db.GetLastInsertID();
			_dtRow[KeyField] = newMidx;

			// Data_Created, Data_Updated
			DateTime now = DateTime.Now;

			_dtRow["data_created"] = now;
			_dtRow["data_updated"] = now;

			// 체크 표시
			_dtRow.AcceptChanges();

			return true;
		}

		/// <summary>
		/// 거래번호 배치
		/// </summary>
		/// <param name="_dtRow"></param>
		private void AssignDealNum(DataRow _dtRow)
		{
			// Both casts throw if dealdate or ocode is DBNull or of another type, so callers must
			// fill these fields before InsertRow or a dealdate change.
			int nDealSeq = 0;
			string strDealNum = String.Empty;

			DateTime dealDate = (DateTime)_dtRow["dealdate"];
			int ocode = (int)_dtRow["ocode"];

			// dealseq(거래순번) 배치
			string strWhere = string.Format("dealdate = '{0}'", dealDate.ToString("yyyy-MM-dd"));
			strWhere += string.Format(" AND ocode = {0}", ocode);

			// Numbering restarts for each date and ocode pair: GetNextSeq looks only at rows of
			// this table with the same day and ocode.
			nDealSeq = m_db.GetNextSeq(TABLE_NAME, "dealseq", strWhere);
			_dtRow["dealseq"] = nDealSeq;

			// dealnum(거래번호) 배치
			strDealNum = dealDate.ToString("yyMMdd") + nDealSeq.ToString("D4") + string.Format("{0:D2}", _dtRow["data_creator"]); ;
			_dtRow["dealnum"] = strDealNum;
		}

		/// <summary>
		/// DataRow 데이터 갱신
		/// </summary>
		/// <param name="_dtRow"></param>
		/// <param name="_isCheckedValidity">유효성 검사. true일 때 유효하지 않으면 함수 종료</param>
		/// <returns></returns>
		public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
		{
			// Whole-row updates are not handled. Changes to a saved master go through UpdateField
			// or UpdateDataTimeOnly.
			throw new NotImplementedException();
		}

		/// <summary>
		/// Row 일부 필드 수정
		/// </summary>
		/// <param name="_dtRow"></param>
		/// <param name="_fieldName"></param>
		/// <param name="_isCheckedValidity"></param>
		/// <param name="_isChangePayCustomer">거래처 변경 시 지불수금 거래처도 변경할지 여부</param>
		/// <returns></returns>
		public bool UpdateField(DataRow _dtRow, string _fieldName, bool _isCheckedValidity = false, bool _isChangePayCustomer = false)
		{
			if (_isCheckedValidity == false)
			{
				if (IsValidInput(TableBase.SaveMode.EDIT, _dtRow) == false)
				{
					return false;
				}
			}

			// The key must already be set, as InsertRow does, because the UPDATE is limited to
			// this midx.
			int nMidx = (int)_dtRow[KeyField];
			int nOldCcode = 0;
			bool isUpdatePayBalance = false;

			string strSql = null;

			StringBuilder sbValue = new StringBuilder();

			// 테이블 필드값 부분 만들기
			strSql = string.Format(@"UPDATE {0} SET ", TABLE_NAME);
			// The switch decides which columns join the SET list. Changes to date, receipt and
			// customer also rewrite receipt_yn and receipt_date below.
			switch (_fieldName)
			{
				case "dealdate":	// 거래일자
					// A new date means a new per-day sequence, so dealseq and dealnum are
					// recomputed from the current ocode and data_creator and written together with
					// the date.
					isUpdatePayBalance = true;
					m_db.UpdateAppendD(sbValue, _dtRow, _fieldName);
					AssignDealNum(_dtRow);
					m_db.UpdateAppendN(sbValue, _dtRow, "dealseq");
					m_db.UpdateAppendA(sbValue, _dtRow, "dealnum");

					break;
				// Nothing is appended here; receipt_yn itself is written by the isUpdatePayBalance
				// block below.
				case "receipt_yn":	// 미수거래
					isUpdatePayBalance = true;
					break;
				case "ccode":		// 거래처
					isUpdatePayBalance = true;
					m_db.UpdateAppendN(sbValue, _dtRow, _fieldName);
					// The original version has to be read before AcceptChanges; after that it
					// equals the current value, and the balance move in UpdateCCodeAfter would see
					// no change.
					nOldCcode = (int)_dtRow[_fieldName, DataRowVersion.Original];
					break;
				case "data_updated":
					// The server time is stored, not the value held in the row.
					m_db.UpdateAppendN(sbValue, "data_updated", "NOW()");
					break;
				default:
					// Any other field name is written from the row as given, so _fieldName must be
					// a real column of this table.
					m_db.UpdateAppendA(sbValue, _dtRow, _fieldName);
					break;
			}

			if (isUpdatePayBalance)
			{
				m_db.UpdateAppendN(sbValue, _dtRow, "receipt_yn");
				m_db.UpdateAppendD(sbValue, _dtRow, "receipt_date");
			}

			// data_updater is written on every path, so the row must carry it even when only one
			// field changed.
			m_db.UpdateAppendN(sbValue, _dtRow, "data_updater");

			// 실제 값 부분 만들기
			sbValue.AppendFormat(" WHERE {0}={1}", KeyField, nMidx);

			strSql += sbValue.ToString();

			int nAffectRow = m_db.ExecuteNonQuerySilent(strSql);

			if (nAffectRow <= 0)
			{
				return false;
			}

			// When data_updated itself was the field, the row keeps the value the caller gave; in
			// all other cases the local clock stands in for the server's NOW().
			if (_fieldName != "data_updated")
			{
				// Data_Created, Data_Updated
				_dtRow["data_updated"] = System.DateTime.Now;
			}

			// 체크 표시
			_dtRow.AcceptChanges();


			// 지불수금 정리
			if (_fieldName == "ccode")
			{
				// This runs after the master UPDATE has succeeded, so balances and payment rows
				// move only when the customer change is actually stored.
				UpdateCCodeAfter(nMidx, nOldCcode, (int)_dtRow["ccode"], _isChangePayCustomer);
			}

			// ==========================
			// 회계처리
			// ==========================
			if ((_dtRow.Table.Columns.Contains("acnt_stat") == false)
				|| (Convert.ToSByte(_dtRow["acnt_stat"]) == (sbyte)AccountbookSATE.DATA_SAVED))
			{
				// Only changes to these fields affect the voucher header or the customer code on
				// its lines. ocode is written through the default branch above. A row without an
				// acnt_stat column is treated as having a voucher, and UpdateAccountbook then
				// checks the stored state itself.
				string[] fldList = new string[] { "dealdate", "ocode", "ccode" };
				if (fldList.Contains(_fieldName))
				{
					// 자동분개 상태라면 회계정보도 갱신해 준다
					UpdateAccountbook(nMidx);
				}
			}

			return true;
		}

		/// <summary>
		/// CCodeAfter 정리
		/// </summary>
		/// <param name="_midx"></param>
		/// <param name="_oldCcode"></param>
		/// <param name="_newCcode"></param>
		/// <param name="_isChangePayCustomer"></param>
		/// <returns></returns>
		private bool UpdateCCodeAfter(int _midx, int _oldCcode, int _newCcode, bool _isChangePayCustomer)
		{
			// An unchanged customer needs no balance or payment moves.
			if (_oldCcode == _newCcode) return true;

			double totPoint = 0;
			// The totals come from the detail table, so the amount moved is the whole deal total,
			// not what was changed in this call.
			double totalTot = this.GetTotal(_midx, out totPoint);

			// 현잔액 변경
			CustomersTable.UpdateCurrentBalance(m_db, _oldCcode, totalTot * -1.0, m_bizMode, 0);
			CustomersTable.UpdateCurrentBalance(m_db, _newCcode, totalTot, m_bizMode, 0);

			// Point
			if (m_bizMode == BizMode.SALE && totPoint != 0)
			{
				CustomersTable.UpdateCurnPoint(m_db, _oldCcode, totPoint * -1.0);
				CustomersTable.UpdateCurnPoint(m_db, _newCcode, totPoint);
			}

			// 지불수금처리
			if (_isChangePayCustomer && m_bizMode == BizMode.SALE)
			{
				// 지불수금 거래처 변경
				this.ChangePayCustomer(_midx, _oldCcode, _newCcode);
			}
			else
			{
				// 지불수금 dealidx 초기화
				StringBuilder sbSql = new StringBuilder();
				// Payment rows for the old customer that point at this master are detached
				// (dealidx null, dealidx2 zero) and stay with the old customer. This runs on
				// GVar.Db rather than m_db.
				sbSql.AppendFormat("UPDATE {0} SET", TABLE_PAY_NAME);
				sbSql.Append(" dealidx = null");
				sbSql.Append(", dealidx2 = 0");
				sbSql.Append(", data_updated = data_updated");
				sbSql.AppendFormat(" WHERE dealidx = {0}", _midx);
				sbSql.AppendFormat(" AND ccode = {0}", _oldCcode);

				GVar.Db.ExecuteNonQuery(sbSql.ToString());
			}

			return true;
		}

		/// <summary>
		/// Moves a sale's payment rows from the old customer to the new one and corrects both
		/// balances. Together with UpdateCCodeAfter, a sale of 50000 with 30000 paid leaves the old
		/// customer at -50000+30000 and the new one at +50000-30000. Returns the number of payment
		/// rows updated, or 0 when there is nothing to move.
		/// </summary>
		private int ChangePayCustomer(int _saleMidx, int _oldCcode, int _newCcode)
		{
			string sql = null;
			string newCode = null;
			double totMoney = 0;
			double totSavePoint = 0;

			if (_saleMidx == 0) return 0;

			// Payments are summed for each voucher they belong to, so that each linked
			// accountbook_d line can get the new customer code once.
			sql = "select a.accountbook_code, SUM(a.total) AS total, SUM(a.savepoint) AS savepoint";
			sql += string.Format(" from {0} as a", TABLE_PAY_NAME);
			sql += string.Format(" where a.dealidx = {0}", _saleMidx);
			sql += string.Format(" and a.ccode = {0}", _oldCcode);
			sql += " GROUP BY a.accountbook_code";

			DataTable ptb = GVar.Db.GetDataTable(sql, true, true);
			if (ptb == null || ptb.Rows.Count == 0) return 0;

			// when newCode == null, update accountbook_code to null
			newCode = ZenroVia.SaleMstTable.GetCodeByOriginCode(_newCcode.ToString(), AccountCustType.Normal, GVar.Db);

			for (int i = 0; i < ptb.Rows.Count; i++)
			{
				DataRow row = ptb.Rows[i];
				// The sums are unboxed straight to double, so the database must return double for
				// SUM of these columns.
				totMoney += (double)row["total"];
				// Point
				totSavePoint += (double)row["savepoint"];

				// 회계데이터 삭제 시 처리(삭제는 트리거에서)
				if (newCode != null && (row["accountbook_code"] != System.DBNull.Value))
				{
					// The accountbook_d row whose midx equals the group's accountbook_code gets
					// the new customer's account code.
					sql = "update accountbook_d set";
					sql += " ac_ccode = '" + newCode + "'";
					sql += " , data_updater = " + "0";
					sql += " where midx = " + row["accountbook_code"].ToString();
					GVar.Db.ExecuteNonQuery(sql);
				}
			}

			ptb.Dispose();

			// The payment rows themselves move to the new customer; their savepoint is zeroed and
			// dealidx2 cleared.
			sql = string.Format("update {0} set", TABLE_PAY_NAME);
			sql = sql + " ccode = " + _newCcode;
			// Point
			sql += ",`savepoint` = 0";
			sql += ", dealidx2 = 0";
			sql += ", data_updater = " + "0";
			sql += string.Format(" where dealidx = {0}", _saleMidx);
			sql += string.Format(" and ccode = {0}", _oldCcode);

			int result = GVar.Db.ExecuteNonQuery(sql);

			// The balance correction is skipped when the payments total zero, even if they carried
			// points. The old customer gets the money back with the points passed as a negative
			// last argument, and the new one takes on the money.
			if (totMoney != 0)
			{
				CustomersTable.UpdateCurrentBalance(GVar.Db, _oldCcode, totMoney, m_bizMode, totSavePoint * -1);
				CustomersTable.UpdateCurrentBalance(GVar.Db, _newCcode, totMoney * -1, m_bizMode, 0);
			}

			return result;
		}

		/// <summary>
		/// Marks a master as touched by a user without loading a DataRow. Returns false when no row
		/// has this midx.
		/// </summary>
		public bool UpdateDataTimeOnly(int _midx, int _updateUser)
		{
			string strSql = null;

			StringBuilder sbValue = new StringBuilder();

			// 테이블 필드값 부분 만들기
			strSql = string.Format(@"UPDATE {0} SET ", TABLE_NAME);
			m_db.UpdateAppendN(sbValue, "data_updated", "NOW()");
			m_db.UpdateAppendN(sbValue, "data_updater", _updateUser);

			// 실제 값 부분 만들기
			sbValue.AppendFormat(" WHERE {0}={1}", KeyField, _midx);

			strSql += sbValue.ToString();

			int nAffectRow = m_db.ExecuteNonQuerySilent(strSql);

			if (nAffectRow <= 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Row 삭제
		/// </summary>
		/// <param name="_code"></param>
		/// <param name="_isCheckedValidity"></param>
		/// <returns></returns>
		public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
		{
			// Only the master row is deleted here. This method sends nothing to the detail,
			// payment or accounting tables; DeleteEmptyMaster does that cleanup.
			if (_isCheckedValidity == false)
			{
				if (IsValidDelete(_code) == false)
				{
					return false;
				}
			}

			if (m_db.ExecuteDeleteN(TableName, KeyField, _code) <= 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// DataRow를 Table에 저장하기 전에 유효성 검사
		/// </summary>
		/// <param name="_saveMode"></param>
		/// <param name="_dtRow"></param>
		/// <returns></returns>
		public override bool IsValidInput(TableBase.SaveMode _saveMode, DataRow _dtRow)
		{
			// No checks of its own; the result is the base class result.
			if (base.IsValidInput(_saveMode, _dtRow) == false)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// 삭제하기 전에 유효성 검사
		/// </summary>
		/// <param name="_code"></param>
		/// <returns></returns>
		public override bool IsValidDelete(string _code)
		{
			// No checks of its own; the result is the base class result.
			if (base.IsValidDelete(_code) == false)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// 테이블에 새 레코드를 추가할때 DataTable의 기본값을 지정
		/// </summary>
		/// <param name="_dtTable"></param>
		/// <returns></returns>
		public override DataRow GetNewRow(DataTable _dtTable)
		{
			// No defaults of its own; new rows get only what the base class sets, so dealseq and
			// dealnum are filled later by InsertRow.
			DataRow dr = base.GetNewRow(_dtTable);

			return dr;
		}
		/// <summary>
		/// 상세내용이 없는 마스터 삭제
		/// </summary>
		/// <param name="_midx"></param>
		/// <returns></returns>
		public bool DeleteEmptyMaster(int _midx)
		{
			// The NOT EXISTS clause makes the query return a row only when this master has no
			// detail rows, so a master that still has details, or does not exist, gives false.
			string sql = string.Format("SELECT a.acnt_stat, a.accountbook_code FROM {0} AS a WHERE a.midx = {1} AND NOT EXISTS (SELECT 1 FROM {2} AS b WHERE a.midx = b.midx)", TABLE_NAME, _midx, TABLE_DET_NAME);
			DataRow rowMst = m_db.GetDataRow(sql);
			if (rowMst == null) return false;

			// The voucher is removed without resetting acnt_stat, because the master row itself is
			// deleted next.
			if (Convert.ToSByte(rowMst["acnt_stat"]) == (sbyte)AccountbookSATE.DATA_SAVED)
			{
				// 회계데이터 삭제
				this.DeleteAccountbook(_midx, rowMst, false);
			}

			// The payment cleanup runs only when the master delete affected a row.
			sql = string.Format("DELETE FROM {0} WHERE midx = {1}", TABLE_NAME, _midx);
			if (m_db.ExecuteNonQuerySilent(sql) <= 0)
				return false;

			StringBuilder sbSql = new StringBuilder();
			// Payment rows can point at the master through dealidx or dealidx2; both links are
			// cleared so that none refers to the deleted midx.
			sbSql.AppendFormat("UPDATE {0}", TABLE_PAY_NAME);
			sbSql.Append(" SET dealidx = NULL");
			sbSql.AppendFormat(" WHERE dealidx = {0}", _midx);
			m_db.ExecuteNonQuery(sbSql.ToString());

			sbSql.Clear();
			sbSql.AppendFormat("UPDATE {0}", TABLE_PAY_NAME);
			sbSql.Append(" SET dealidx2 = 0");
			sbSql.AppendFormat(" WHERE dealidx2 = {0}", _midx);
			m_db.ExecuteNonQuery(sbSql.ToString());

			return true;
		}

		/// <summary>
		/// 판매금액 총합
		/// </summary>
		/// <param name="_midx"></param>
		/// <returns></returns>
		public double GetTotalAmount(int _midx)
		{
			StringBuilder sbSql = new StringBuilder();
			sbSql.AppendFormat("SELECT SUM(tot_amt) FROM {0}", TABLE_DET_NAME);
			sbSql.AppendFormat(" WHERE midx={0}", _midx);
			// SUM gives NULL when the master has no detail rows, and that is reported as 0.
			object objValue = m_db.ExecuteScalarObject(sbSql.ToString());
			if (objValue == null || objValue == System.DBNull.Value)
			{
				return 0;
			}
			return (double)objValue;
		}

		/// <summary>
		/// 판매포인트 총합
		/// </summary>
		/// <param name="_midx"></param>
		/// <returns></returns>
		public double GetTotalPoint(int _midx)
		{
			StringBuilder sbSql = new StringBuilder();
			sbSql.AppendFormat("SELECT SUM(savepoint) FROM {0}", TABLE_DET_NAME);
			sbSql.AppendFormat(" WHERE midx={0}", _midx);
			// Same pattern as GetTotalAmount, summing savepoint; no detail rows gives 0.
			object objValue = m_db.ExecuteScalarObject(sbSql.ToString());
			if (objValue == null || objValue == System.DBNull.Value)
			{
				return 0;
			}
			return (double)objValue;
		}

		/// <summary>
		/// 판매 총액(금액/포인트)
		/// </summary>
		/// <param name="_midx"></param>
		/// <param name="totPoint"></param>
		/// <returns></returns>
		public double GetTotal(int _midx, out double totPoint)
		{
			// totPoint is set to 0 first, so it is defined on the early return.
			totPoint = 0;
			StringBuilder sbSql = new StringBuilder();
			sbSql.AppendFormat("SELECT SUM(tot_amt), SUM(savepoint) FROM {0}", TABLE_DET_NAME);
			sbSql.AppendFormat(" WHERE midx={0}", _midx);
			DataRow rowSale = m_db.GetDataRow(sbSql.ToString());
			// Only the amount sum is tested for NULL; when there are no details, both results are
			// 0.
			if (rowSale == null || rowSale[0] == System.DBNull.Value)
			{
				return 0;
			}
			totPoint = (double)rowSale[1];
			return (double)rowSale[0];
		}

		/// <summary>
		/// Returns the highest midx for the given day, customer and ocode, or 0 when there is none.
		/// </summary>
		public int GetDayMidx(DateTime _dealDate, int _ccode, int _ocode)
		{
			StringBuilder sbSql = new StringBuilder();
			sbSql.AppendFormat("SELECT MAX(midx) FROM {0}", TABLE_NAME);
			sbSql.AppendFormat(" WHERE dealdate = '{0}'", _dealDate.ToString("yyyy-MM-dd"));
			sbSql.AppendFormat(" AND ccode = {0}", _ccode);
			sbSql.AppendFormat(" AND ocode = {0}", _ocode);
			object objValue = m_db.ExecuteScalarObject(sbSql.ToString());
			if (objValue == null || objValue == System.DBNull.Value)
			{
				return 0;
			}
			return (int)objValue;
		}

		public DataRow GetAcntSaleMaster(int _saleMidx)
		{
			// The customer's account column depends on the mode and becomes acnt_code, the counter
			// account on every voucher line. code1 becomes the customer code on the lines.
			string acntCodeName = (m_bizMode == BizMode.BUY) ? "acnt_code_buy" : "acnt_code_sale";

			string sql = string.Format(@"SELECT a.dealdate, c.code1, c.{2} AS acnt_code, a.ocode, a.acnt_stat, a.accountbook_code FROM {0} a INNER JOIN customers c ON a.ccode = c.code WHERE a.midx = {1}", TABLE_NAME, _saleMidx, acntCodeName);
			return m_db.GetDataRow(sql);
		}

		/// <summary>
		/// Builds or rewrites the voucher for a buy master and returns its midx, or -1 when nothing
		/// was written. ORDER BY puts rows with the same account code and tax-free flag next to
		/// each other, and the do-while loop relies on that to make one group of lines per run.
		/// </summary>
		private int SaveAccountbookBuy(SaveMode _savemode, DataRow _saleRowMst, int _saleMidx)
		{
			AccountBookCreate acntBook = new AccountBookCreate(m_db);
			int resultMidx = 0;

			int arrayCount = 0;
			StringBuilder sbSql = new StringBuilder();
			sbSql.Append("SELECT a.pname, a.pnorm, a.sup_amt, a.vat, a.tot_amt");
			sbSql.Append(", pd.acnt_code_buy, pd.acnt_tax_non");
			sbSql.AppendFormat(" FROM {0} a", TABLE_DET_NAME);
			sbSql.AppendFormat(" INNER JOIN product_d pd ON (a.pcode = pd.pcode AND pd.ocode = {0})", _saleRowMst["ocode"]);
			sbSql.AppendFormat(" WHERE a.midx = {0}", _saleMidx);
			sbSql.Append(" ORDER BY pd.acnt_code_buy, pd.acnt_tax_non, a.seq");
			string sql = sbSql.ToString();

			DataTable dtDet = m_db.GetDataTable(sql, true, true);
			// A master with no details cannot have a voucher. In EDIT mode the existing voucher's
			// lines are removed and the master reset through DeleteAccountbook with a true flag;
			// both modes return -1.
			if (dtDet == null || dtDet.Rows.Count == 0)
			{
				if (_savemode == SaveMode.EDIT)
				{
					resultMidx = (int)_saleRowMst["accountbook_code"];
					arrayCount = acntBook.LoadAccountBook(resultMidx);
					if (arrayCount > 0)
					{
						acntBook.DeleteAllDetails();
						DeleteAccountbook(_saleMidx, true);
					}
				}

				return -1;
			}
			// 거래처 코드
			string customerCode = _saleRowMst["code1"].ToString();

			// 회계전표
			if (_savemode == SaveMode.ADDNEW)
			{
				// ADDNEW creates a voucher header; EDIT loads the existing one, and arrayCount
				// becomes its current number of lines, used to overwrite them in order.
				resultMidx = acntBook.CreateMaster((DateTime)_saleRowMst["dealdate"], (int)_saleRowMst["ocode"], DataInputPath.ACNT_AUTO_BUY);
			}
			else if (_savemode == SaveMode.EDIT)
			{
				resultMidx = (int)_saleRowMst["accountbook_code"];
				arrayCount = acntBook.LoadAccountBook(resultMidx);
				// A voucher that loads with no lines is treated as missing, and nothing is
				// rewritten.
				if (arrayCount <= 0) return -1;
				acntBook.UpdateMaster((DateTime)_saleRowMst["dealdate"], (int)_saleRowMst["ocode"]);
			}

			// index is the first row of the current group and endIndex its last. detailCurrPos
			// counts the voucher lines written so far in EDIT mode.
			int index = 0;
			int endIndex = -1;
			int detailCurrPos = 0;
			do
			{
				string wAcCode = dtDet.Rows[index]["acnt_code_buy"].ToString();
				sbyte wAcTaxNon = Convert.ToSByte(dtDet.Rows[index]["acnt_tax_non"]);
				string wPName = dtDet.Rows[index]["pname"].ToString();
				string wPNorm = dtDet.Rows[index]["pnorm"].ToString();
				if (wPNorm != String.Empty) wPName += string.Format("({0})", wPNorm);
				endIndex = -1;
				double wSupAmt = 0;
				double wVat = 0;
				double wSumAmt = 0;
				// Sums rows from index on until the account code or tax-free flag changes. For
				// example, with account codes A, A, B the first group covers rows 0 and 1 and the
				// next starts at row 2.
				for (int j = index; j < dtDet.Rows.Count; j++)
				{
					if (j > index)
					{
						if ((wAcCode != dtDet.Rows[j]["acnt_code_buy"].ToString())
							|| (wAcTaxNon != Convert.ToSByte(dtDet.Rows[j]["acnt_tax_non"])))
						{
							endIndex = j - 1;
							break;
						}
					}
					wSupAmt += (double)dtDet.Rows[j]["sup_amt"];
					wVat += (double)dtDet.Rows[j]["vat"];
					wSumAmt += (double)dtDet.Rows[j]["tot_amt"];
				}
				// No break means the group ran to the last row.
				if (endIndex == -1)
				{
					endIndex = dtDet.Rows.Count - 1;
				}

				// A group of several rows is labelled with the first product name plus the count
				// of the others; rows 0..2 add " 외 2건".
				if (index < endIndex)
				{
					wPName += string.Format(" 외 {0}건", endIndex - index);
				}

				if (_savemode == SaveMode.ADDNEW)
				{
					// A flag of 0 books the supply amount and a separate VAT line (only when VAT
					// is non-zero) as debits. Any other flag books supply plus VAT as one debit.
					// Both credit the counter account with the total.
					if (wAcTaxNon == 0)
					{
						// 과세 구매일 때
						acntBook.AddDetail(AccountBookType.Debit, wAcCode, wSupAmt, 0, wPName, customerCode);
						if (wVat != 0)
						{
							acntBook.AddDetail(AccountBookType.Debit, "13500", wVat, 0, wPName, customerCode);
						}
						// 상환금액
						acntBook.AddDetail(AccountBookType.Credit, _saleRowMst["acnt_code"].ToString(), wSumAmt, 0, wPName, customerCode);
					}
					else
					{
						// 면세 구매일 때
						acntBook.AddDetail(AccountBookType.Debit, wAcCode, (wSupAmt + wVat), 0, wPName, customerCode);
						// 상환금액
						acntBook.AddDetail(AccountBookType.Credit, _saleRowMst["acnt_code"].ToString(), wSumAmt, 0, wPName, customerCode);
					}
				}
				else if (_savemode == SaveMode.EDIT)
				{
					// The same lines as ADDNEW, but written over existing positions in order, so
					// the number and order of lines must match what the grouping produces.
					if (wAcTaxNon == 0)
					{
						// 과세 구매일 때
						acntBook.UpdateDetail(detailCurrPos++, AccountBookType.Debit, wAcCode, wSupAmt, 0, wPName, customerCode);
						if (wVat != 0)
						{
							acntBook.UpdateDetail(detailCurrPos++, AccountBookType.Debit, "13500", wVat, 0, wPName, customerCode);
						}
						// 상환금액
						acntBook.UpdateDetail(detailCurrPos++, AccountBookType.Credit, _saleRowMst["acnt_code"].ToString(), wSumAmt, 0, wPName, customerCode);
					}
					else
					{
						// 면세 구매일 때
						acntBook.UpdateDetail(detailCurrPos++, AccountBookType.Debit, wAcCode, (wSupAmt + wVat), 0, wPName, customerCode);
						// 상환금액
						acntBook.UpdateDetail(detailCurrPos++, AccountBookType.Credit, _saleRowMst["acnt_code"].ToString(), wSumAmt, 0, wPName, customerCode);
					}
				}


				index = endIndex + 1;
			} while (index <= dtDet.Rows.Count - 1);

			// Surplus old lines are removed. For example, 6 existing lines with 4 rewritten gives
			// 2 calls, both at position 4. If more lines were written than existed, deleteCount is
			// negative and nothing is deleted.
			if (_savemode == SaveMode.EDIT)
			{
				int deleteCount = arrayCount - detailCurrPos;
				for (int i = 0; i < deleteCount; i++)
				{
					acntBook.DeleteDetail(detailCurrPos);
				}
			}

			return resultMidx;
		}

		/// <summary>
		/// The sale version of SaveAccountbookBuy. Rows are grouped by the product sale account
		/// only, and each group gives a debit to the counter account for the total, a credit to the
		/// product account for the supply amount, and a credit VAT line when VAT is non-zero.
		/// </summary>
		private int SaveAccountbookSale(SaveMode _savemode, DataRow _saleRowMst, int _saleMidx)
		{
			AccountBookCreate acntBook = new AccountBookCreate(m_db);
			int resultMidx = 0;

			int arrayCount = 0;
			StringBuilder sbSql = new StringBuilder();
			sbSql.Append("SELECT a.pname, a.pnorm, a.sup_amt, a.vat, a.tot_amt");
			sbSql.Append(", pd.acnt_code_sale");
			sbSql.AppendFormat(" FROM {0} a", TABLE_DET_NAME);
			sbSql.AppendFormat(" INNER JOIN product_d pd ON (a.pcode = pd.pcode AND pd.ocode = {0})", _saleRowMst["ocode"]);
			sbSql.AppendFormat(" WHERE a.midx = {0}", _saleMidx);
			sbSql.Append(" ORDER BY pd.acnt_code_sale, a.seq");
			string sql = sbSql.ToString();

			DataTable dtDet = m_db.GetDataTable(sql, true, true);
			if (dtDet == null || dtDet.Rows.Count == 0)
			{
				if (_savemode == SaveMode.EDIT)
				{
					resultMidx = (int)_saleRowMst["accountbook_code"];
					arrayCount = acntBook.LoadAccountBook(resultMidx);
					if (arrayCount > 0)
					{
						acntBook.DeleteAllDetails();
						DeleteAccountbook(_saleMidx, true);
					}
				}

				return -1;
			}
			// 거래처 코드
			string customerCode = _saleRowMst["code1"].ToString();

			// 회계전표
			if (_savemode == SaveMode.ADDNEW)
			{
				resultMidx = acntBook.CreateMaster((DateTime)_saleRowMst["dealdate"], (int)_saleRowMst["ocode"], DataInputPath.ACNT_AUTO_SALE);
			}
			else if (_savemode == SaveMode.EDIT)
			{
				resultMidx = (int)_saleRowMst["accountbook_code"];
				arrayCount = acntBook.LoadAccountBook(resultMidx);
				// Unlike the buy version, a voucher that loads with zero lines still goes on, and
				// all its lines are written as updates from position 0.
				if (arrayCount < 0) return -1;
				acntBook.UpdateMaster((DateTime)_saleRowMst["dealdate"], (int)_saleRowMst["ocode"]);
			}


			int index = 0;
			int endIndex = -1;
			int detailCurrPos = 0;
			do
			{
				string wAcCode = dtDet.Rows[index]["acnt_code_sale"].ToString();
				string wPName = dtDet.Rows[index]["pname"].ToString();
				string wPNorm = dtDet.Rows[index]["pnorm"].ToString();
				if (wPNorm != String.Empty) wPName += string.Format("({0})", wPNorm);
				endIndex = -1;
				double wSupAmt = 0;
				double wVat = 0;
				double wSumAmt = 0;
				for (int j = index; j < dtDet.Rows.Count; j++)
				{
					if (j > index)
					{
						// Only a change of sale account ends a group; there is no tax-free flag
						// here.
						if (wAcCode != dtDet.Rows[j]["acnt_code_sale"].ToString())
						{
							endIndex = j - 1;
							break;
						}
					}
					wSupAmt += (double)dtDet.Rows[j]["sup_amt"];
					wVat += (double)dtDet.Rows[j]["vat"];
					wSumAmt += (double)dtDet.Rows[j]["tot_amt"];
				}
				if (endIndex == -1)
				{
					endIndex = dtDet.Rows.Count - 1;
				}

				if (index < endIndex)
				{
					wPName += string.Format(" 외 {0}건", endIndex - index);
				}

				if (_savemode == SaveMode.ADDNEW)
				{
					// 외상매출금 => 매출금
					acntBook.AddDetail(AccountBookType.Debit, _saleRowMst["acnt_code"].ToString(), wSumAmt, 0, wPName, customerCode);
					// 매출(상품)
					acntBook.AddDetail(AccountBookType.Credit, wAcCode, wSupAmt, 0, wPName, customerCode);
					// 가수금 => 미지급부가세
					if (wVat != 0)
					{
						acntBook.AddDetail(AccountBookType.Credit, "25500", wVat, 0, wPName, customerCode);
					}
				}
				else if (_savemode == SaveMode.EDIT)
				{
					// 외상매출금 => 매출금
					acntBook.UpdateDetail(detailCurrPos++, AccountBookType.Debit, _saleRowMst["acnt_code"].ToString(), wSumAmt, 0, wPName, customerCode);
					// 매출(상품)
					acntBook.UpdateDetail(detailCurrPos++, AccountBookType.Credit, wAcCode, wSupAmt, 0, wPName, customerCode);
					// 가수금 => 미지급부가세
					if (wVat != 0)
					{
						acntBook.UpdateDetail(detailCurrPos++, AccountBookType.Credit, "25500", wVat, 0, wPName, customerCode);
					}
				}

				index = endIndex + 1;
			} while (index <= dtDet.Rows.Count - 1);

			if (_savemode == SaveMode.EDIT)
			{
				// Same cleanup as in the buy version: extra old lines are deleted one by one at
				// the first unused position.
				int deleteCount = arrayCount - detailCurrPos;
				for (int i = 0; i < deleteCount; i++)
				{
					acntBook.DeleteDetail(detailCurrPos);
				}
			}

			return resultMidx;
		}

		/// <summary>
		/// Creates a voucher only for a master whose acnt_stat is not above NO_DATA_SAVED. On
		/// success it records DATA_SAVED and the new voucher midx on the master; -1 means nothing
		/// was linked.
		/// </summary>
		public int CreateAccountbook(int _saleMidx)
		{
			if (_saleMidx <= 0) return -1;

			DataRow rowMst = GetAcntSaleMaster(_saleMidx);
			if (rowMst == null) return -1;
			if (Convert.ToSByte(rowMst["acnt_stat"]) > (sbyte)AccountbookSATE.NO_DATA_SAVED) return -1;

			int resultMidx = -1;
			if (m_bizMode == BizMode.BUY)
			{
				// 매입일때
				resultMidx = this.SaveAccountbookBuy(SaveMode.ADDNEW, rowMst, _saleMidx);
			}
			else
			{
				// 매출일때
				resultMidx = this.SaveAccountbookSale(SaveMode.ADDNEW, rowMst, _saleMidx);
			}

			if (resultMidx == -1) return -1;

			StringBuilder sbSql = new StringBuilder();
			sbSql.AppendFormat("UPDATE {0} SET ", TABLE_NAME);
			sbSql.AppendFormat("acnt_stat = {0}", (sbyte)AccountbookSATE.DATA_SAVED);
			sbSql.AppendFormat(", accountbook_code = {0}", resultMidx);
			sbSql.AppendFormat(", data_updater = {0}", 0);
			sbSql.AppendFormat(" WHERE midx = {0}", _saleMidx);
			m_db.ExecuteNonQuery(sbSql.ToString());

			return resultMidx;
		}

		/// <summary>
		/// A master without a saved voucher needs no sync and counts as success; a DATA_SAVED
		/// master with no voucher code counts as failure.
		/// </summary>
		public bool UpdateAccountbook(int _saleMidx)
		{
			if (_saleMidx <= 0) return false;

			DataRow rowMst = GetAcntSaleMaster(_saleMidx);
			if (rowMst == null) return false;
			if (Convert.ToSByte(rowMst["acnt_stat"]) != (sbyte)AccountbookSATE.DATA_SAVED) return true;
			if (rowMst["accountbook_code"] == System.DBNull.Value) return false;


			int resultMidx = -1;
			if (m_bizMode == BizMode.BUY)
			{
				// 매입일때
				resultMidx = this.SaveAccountbookBuy(SaveMode.EDIT, rowMst, _saleMidx);
			}
			else
			{
				// 매출일때
				resultMidx = this.SaveAccountbookSale(SaveMode.EDIT, rowMst, _saleMidx);
			}

			// -1 also covers the case where the details are gone and SaveAccountbook* has already
			// deleted the voucher.
			if (resultMidx == -1) return false;

			return true;
		}

		/// <summary>
		/// Reads the master's state and then delegates. A missing master gives false.
		/// </summary>
		public bool DeleteAccountbook(int _saleMidx, bool _isUpdateAcntState)
		{
			if (_saleMidx <= 0) return false;

			string sql = string.Format("SELECT a.acnt_stat, a.accountbook_code FROM {0} a WHERE a.midx = {1}", TABLE_NAME, _saleMidx);
			DataRow rowMst = m_db.GetDataRow(sql);
			if (rowMst == null) return false;

			return this.DeleteAccountbook(_saleMidx, rowMst, _isUpdateAcntState);
		}

		/// <summary>
		/// Only a DATA_SAVED-style state with a non-zero voucher code is deleted; ALREADY_READ and
		/// NO_DATA_SAVED are refused. The master is reset (acnt_stat 0, accountbook_code NULL) only
		/// when asked and only after DeleteMaster succeeds.
		/// </summary>
		public bool DeleteAccountbook(int _saleMidx, DataRow rowMst, bool _isUpdateAcntState)
		{
			sbyte acntState = Convert.ToSByte(rowMst["acnt_stat"]);
			if (acntState == (sbyte)AccountbookSATE.ALREADY_READ) return false;
			if (acntState == (sbyte)AccountbookSATE.NO_DATA_SAVED) return false;
			if (rowMst["accountbook_code"] == System.DBNull.Value || (int)rowMst["accountbook_code"] == 0) return false;

			int accountbookMidx = (int)rowMst["accountbook_code"];

			AccountBookCreate acntBook = new AccountBookCreate(m_db);
			if (acntBook.DeleteMaster(accountbookMidx) == false) return false;

			if (_isUpdateAcntState)
			{
				StringBuilder sbSql = new StringBuilder();

				sbSql.AppendFormat("UPDATE {0} SET ", TABLE_NAME);
				sbSql.Append("acnt_stat = 0");
				sbSql.Append(", accountbook_code = NULL");
				sbSql.AppendFormat(", data_updater = {0}", 0);
				sbSql.AppendFormat(" WHERE midx = {0}", _saleMidx);
				m_db.ExecuteNonQuery(sbSql.ToString());
			}

			return true;
		}

		/// <summary>
		/// Maps a customer, bankbook or card code to its account_cust code. Returns null for None
		/// or an unknown type, for an origin that is not an integer, and when the query returns
		/// nothing.
		/// </summary>
		public static string GetCodeByOriginCode(string _originCode, AccountCustType _custType, MjLib.DB.Database _db)
		{
			string fieldName = String.Empty;
			switch (_custType)
			{
				case AccountCustType.Normal:
					fieldName = "ccode";
					break;
				case AccountCustType.Bankbook:
					fieldName = "bankbook_code";
					break;
				case AccountCustType.CreditCard:
					fieldName = "card_code";
					break;
				case AccountCustType.None:
					break;
				default:
					break;
			}

			if (fieldName == String.Empty) return null;

			long originCode;
			// Parsing to long before putting the value into the SQL means only digits (with an
			// optional sign) reach the WHERE clause.
			if (long.TryParse(_originCode, out originCode) == false) return null;

			string sql = string.Format("SELECT code FROM {0} WHERE {1} = {2}", "account_cust", fieldName, originCode);
			object obj = _db.ExecuteScalarObject(sql);
			if (obj == null)
				return null;

			return obj.ToString();
		}
	}
}
