/*
 * Shows the sales and receipts of the picked date in two grids with total lines. It runs the same
 * load when the date changes and when the search button is clicked.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using MELSAVIA.DbObject;

namespace MELSAVIA.Modules
{
	/// <summary>
	/// 일일보고: 고른 날짜의 매출과 수금
	/// </summary>
	public partial class DailyReportUC : MdiChildCommon
	{
		public DailyReportUC()
		{
			InitializeComponent();

			Title = "일일보고";
			dtpDate.SelectedDate = DateTime.Today;
		}

		private void dtpDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
		{
			LoadReport();
		}

		private void btnSearch_Click(object sender, RoutedEventArgs e)
		{
			LoadReport();
		}

		private void LoadReport()
		{
			// A cleared picker refreshes nothing, and the grids keep their previous contents.
			if (dtpDate.SelectedDate == null)
				return;

			// .Date drops any time part, so the day literal matches dealdate.
			DateTime date = dtpDate.SelectedDate.Value.Date;
			var report = new DailyReportTable(GVar.Db);

			DataTable dtSale = report.GetSales(date);
			DataTable dtRecv = report.GetReceipts(date);

			// After a query error the grid is emptied instead of showing stale rows.
			grdSale.ItemsSource = dtSale == null ? null : dtSale.DefaultView;
			grdRecv.ItemsSource = dtRecv == null ? null : dtRecv.DefaultView;

			// Sum needs the column aliases from DailyReportTable. N0 rounds to whole numbers with
			// current-culture grouping, e.g. 1234567 shows as 1,234,567.
			txtSaleTotal.Text = dtSale == null ? "매출 (조회 오류)"
				: string.Format("매출  공급가 {0:N0}  부가세 {1:N0}  합계 {2:N0}",
					DailyReportTable.Sum(dtSale, "공급가"), DailyReportTable.Sum(dtSale, "부가세"), DailyReportTable.Sum(dtSale, "합계"));
			txtRecvTotal.Text = dtRecv == null ? "수금 (조회 오류)"
				: string.Format("수금  {0:N0}건  합계 {1:N0}", dtRecv.Rows.Count, DailyReportTable.Sum(dtRecv, "합계"));
		}
	}
}
