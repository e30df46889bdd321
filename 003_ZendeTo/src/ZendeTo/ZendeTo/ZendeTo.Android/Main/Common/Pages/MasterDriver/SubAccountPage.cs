/*
 * Shows one sub-account driver's sales summary. The constructor first displays a loading label,
 * then fetches the summary on a background task. Back on the main thread, it merges the SaleCredit
 * and Cash arrays into one row per date and replaces the page content with a sortable three-column
 * grid. When the request does not succeed, it shows an error alert instead. SaleHistoryList adds a
 * new row or updates the existing row whose date matches exactly.
 */
using System;
using System.Threading.Tasks;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;

namespace ZendeTo
{
	public class SubAccountPage : CustomContentDetailPage
	{
		Driver SubAccount;

		public SubAccountPage(Driver driver)
		{
			this.menuType = MenuType.Back;
			this.TerminationMethod = PageTerminationMethod.ModalPop;
			SubAccount = driver;

			Content = new StackLayout()
			{
				Children =
				{
					GetNavStack(),
					new Label()
					{
						Text = Translation.GetText(Trx.General_Loading) + " ...",
						HorizontalOptions = LayoutOptions.FillAndExpand,
						HorizontalTextAlignment = TextAlignment.Center,
						VerticalOptions = LayoutOptions.FillAndExpand,
						VerticalTextAlignment = TextAlignment.Center,
						TextColor = Color.White
					}
				}
			};

			// The request runs off the UI thread, and its results are passed back with
			// BeginInvokeOnMainThread because Xamarin.Forms views are updated on the main thread.
			Task.Run(async () =>
			{
				JsonObj json = await APICall.CallAndWaitAsync("GetSubAccountSummary", "&id=" + SubAccount.Id, true);
				Device.BeginInvokeOnMainThread(async () =>
				{
					// A msg_no of 200 means success; a missing key defaults to 0 and takes the
					// error branch.
					if (json.getInt("msg_no", 0) == 200)
					{
						var credit = json.getArray("SaleCredit");
						var cash = json.getArray("Cash");

						var items = new SaleHistoryList();
						// Every credit entry becomes its own row, so repeated dates in SaleCredit
						// produce separate rows.
						foreach (JsonObj jCredit in credit)
						{
							items.Add(new SaleHistoryItem
							{
								Date = jCredit.GetDateTime("date"),
								Credit = jCredit.getDouble("tot")
							});
						}
						foreach (JsonObj jCash in cash)
						{
							// Cash is merged by date: a credit entry on date D with tot 50 plus a
							// cash entry on D with tot 20 give one row with Credit 50 and Cash 20.
							// A cash date that has no credit row gets a new row with Credit 0.
							items.SetCash(jCash.GetDateTime("date"), jCash.getDouble("tot"));
						}

						var grid = new Syncfusion.SfDataGrid.XForms.SfDataGrid() { HorizontalOptions = LayoutOptions.FillAndExpand, AllowSorting = true, ColumnSizer = ColumnSizer.Star };
						grid.ItemsSource = items;
        // With column generation off, only the three columns below appear, and the date column
        // binds to the formatted sDate text.
        grid.AutoGenerateColumns = false;
        var dateColumn = new Syncfusion.SfDataGrid.XForms.GridTextColumn();
        dateColumn.MappingName = "sDate";
        dateColumn.HeaderText = "Date";
        var creditColumn = new Syncfusion.SfDataGrid.XForms.GridTextColumn();
        creditColumn.MappingName = "Credit";
        creditColumn.HeaderText = "Credit";
        var cashColumn = new Syncfusion.SfDataGrid.XForms.GridTextColumn();
        cashColumn.MappingName = "Cash";
        cashColumn.HeaderText = "Cash";
        grid.Columns.Add(dateColumn);
        grid.Columns.Add(creditColumn);
        grid.Columns.Add(cashColumn);
						
						// Replacing Content swaps the loading label for the grid, and GetNavStack
						// is called again to rebuild the navigation bar.
						Content = new StackLayout()
						{
							Children =
							{
								GetNavStack(),
								grid
							}
						};
					}
					else
					{
						await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
					}
				});
			});

		}

	}

	public class SaleHistoryItem
	{
		public DateTime Date { get; set; }
		public double Credit { get; set; }
		public double Cash { get; set; }

		/// <summary>
		/// Formats Date with the current culture's short date pattern.
		/// </summary>
		public string sDate { get { return Date.ToShortDateString(); } }
	}

	public class SaleHistoryList : System.Collections.ObjectModel.ObservableCollection<SaleHistoryItem>
	{
		public void SetCash(DateTime date, double amount)
		{
			foreach(SaleHistoryItem item in this)
			{
				// Exact DateTime equality is required, so the same day with a different time
				// component adds a separate row.
				if (item.Date == date)
				{
					item.Cash = amount;
					return;
				}
			}
			Add(new SaleHistoryItem { Date = date, Cash = amount });
		}

		public void SetCredit(DateTime date, double amount)
		{
			foreach (SaleHistoryItem item in this)
			{
				if (item.Date == date)
				{
					item.Credit = amount;
					return;
				}
			}
			Add(new SaleHistoryItem { Date = date, Credit = amount });
		}

	}
}
