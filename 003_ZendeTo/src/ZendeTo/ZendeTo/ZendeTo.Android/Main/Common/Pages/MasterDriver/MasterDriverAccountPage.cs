/*
 * Shows a master driver's sub-accounts: the constructor refreshes them on a background task, then
 * on the main thread either builds the list or shows an error alert. Each row puts phone above
 * name, with the balance on the right, and tapping a row opens that sub-account in a modal page.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZendeTo
{
	public class MasterDriverAccountPage : CustomContentDetailPage
	{
		public MasterDriverAccountPage()
		{
			Task.Run(async () =>
			{
				bool ok = await AccountInfo.UpdateSubAccounts();
				// The refresh finishes on a thread-pool thread, so the UI changes are marshalled
				// back to the main thread.
				Device.BeginInvokeOnMainThread(() =>
				{
					if (ok)
					{
						ShowDriverList();
						return;
					}
					// On failure ShowDriverList is skipped, so the list is never built for this
					// page instance.
					OtherExtensions.DoNotAwait(DisplayErrorAlert(Trx.Error_UnableToCompleteRequest));
				});
			});
		}

		private void ShowDriverList()
		{
			// Rows bind to Phone, Name and FormattedBalance on each item of SubAccounts.
			var list = new ListView()
			{
				ItemsSource = AccountInfo.SubAccounts,
				ItemTemplate = new DataTemplate(() =>
				{
					var phone = new Label()
					{
						VerticalOptions = LayoutOptions.FillAndExpand,
						VerticalTextAlignment = TextAlignment.Center
					};
					phone.SetBinding(Label.TextProperty, "Phone");

					var name = new Label()
					{
						VerticalOptions = LayoutOptions.FillAndExpand,
						VerticalTextAlignment = TextAlignment.Center,
						FontSize = DeviceDependent.FontSize(12)
					};
					name.SetBinding(Label.TextProperty, "Name");

					var balance = new Label()
					{
						VerticalOptions = LayoutOptions.FillAndExpand,
						VerticalTextAlignment = TextAlignment.Center,
						HorizontalTextAlignment = TextAlignment.End
					};
					balance.SetBinding(Label.TextProperty, "FormattedBalance");

					return new ViewCell()
					{
						View = new StackLayout()
						{
							Orientation = StackOrientation.Horizontal,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.FillAndExpand,
							Margin = new Thickness(15, 0, 10, 0),
							Children =
							{
								new StackLayout()
								{
									HorizontalOptions = LayoutOptions.FillAndExpand,
									VerticalOptions = LayoutOptions.FillAndExpand,
									Spacing = 0,
									Children =
									{
										phone,
										name
									}
								},
								balance
							}
						}
					};
				})
			};

			// The cast means each tapped item must be a Driver, and the modal page is opened
			// without awaiting it.
			list.ItemTapped += (sender, e) =>
			{
				OtherExtensions.DoNotAwait(BaseApp.ShowModalPage(new SubAccountPage((Driver)e.Item), true));
			};

			Content = new StackLayout()
			{
				Children =
				{
					GetNavStack(),
					list
				}
			};
		}
	}
}
