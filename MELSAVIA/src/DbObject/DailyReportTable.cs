/*
 * Reads one day's sales lines and receipts through the given Database as DataTables whose columns
 * carry the Korean aliases written in the queries. Sum totals one of those aliased columns. The
 * date is inserted into the SQL text as a 'yyyy-MM-dd' literal built by the Database's own
 * formatter.
 */
using System;
using System.Data;
using System.Text;
using MjLib.DB;

namespace MELSAVIA.DbObject
{
	/// <summary>
	/// 일일보고: 하루의 매출(sale_m, sale_d)과 수금(receive)
	/// </summary>
	public class DailyReportTable
	{
		private readonly Database m_db;

		public DailyReportTable(Database _db)
		{
			m_db = _db;
		}

		/// <summary>그날 매출 내역 (전표 줄 단위). 오류이면 null.</summary>
		public DataTable GetSales(DateTime _date)
		{
			// The INNER JOIN leaves out slip headers that have no detail lines, and the LEFT JOIN
			// keeps sales without a matching customer, with an empty name.
			string strSQL = "SELECT m.dealnum AS `전표번호`, IFNULL(c.comp_name, '') AS `거래처`, d.pname AS `품명`, d.pnorm AS `규격`,"
				+ " d.qty AS `수량`, d.price AS `단가`, d.sup_amt AS `공급가`, d.vat AS `부가세`, d.tot_amt AS `합계`"
				+ " FROM sale_m AS m"
				+ " INNER JOIN sale_d AS d ON d.midx = m.midx"
				+ " LEFT JOIN customers AS c ON c.code = m.ccode"
				+ " WHERE m.dealdate = " + DateText(_date)
				+ " ORDER BY m.dealseq, m.midx, d.seq";

			// Returns null on a query error and a table with no rows when the day has no sales.
			return m_db.GetDataTable(strSQL);
		}

		/// <summary>그날 수금 내역. 오류이면 null.</summary>
		public DataTable GetReceipts(DateTime _date)
		{
			string strSQL = "SELECT IFNULL(c.comp_name, '') AS `거래처`, r.amount AS `금액`, r.dc AS `할인`, r.total AS `합계`, r.remarks AS `적요`"
				+ " FROM receive AS r"
				+ " LEFT JOIN customers AS c ON c.code = r.ccode"
				+ " WHERE r.dealdate = " + DateText(_date)
				+ " ORDER BY r.nidx";

			return m_db.GetDataTable(strSQL);
		}

		/// <summary>열의 합계</summary>
		public static double Sum(DataTable _dt, string _column)
		{
			double dSum = 0;
			// The column name must be one of the aliases, e.g. "합계". NULL cells are skipped, so
			// values 1000, NULL and 2500 sum to 3500, and an empty table gives 0.
			foreach (DataRow row in _dt.Rows)
			{
				if (row[_column] != DBNull.Value)
					dSum += Convert.ToDouble(row[_column]);
			}
			return dSum;
		}

		private string DateText(DateTime _date)
		{
			// The builder starts empty, so InsertAppendD adds no leading comma and the result is
			// only the quoted date.
			var sb = new StringBuilder();
			m_db.InsertAppendD(sb, _date);
			return sb.ToString();
		}
	}
}
