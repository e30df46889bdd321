/*
 * Edits a promotion's name, order type, delivery size, discount, added charge and active time
 * ranges, then sends them all to the server in one request. The constructor builds the table from
 * the given Promotion. It then loads the existing time ranges in the background and adds a row for
 * each one on the main thread. Time changes are held in two pending lists until Save: removing a
 * loaded range records its id, and adding one through the dialog stores the new range. Save checks
 * the entries, writes them back into the same Promotion object, posts them with both lists, and
 * closes the page only on success.
 */
using ZendeTo;
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Dynamic;
using System.Collections;

namespace ZendeTo
{
	public class PromotionDetailPage : CustomContentDetailPage
	{
		Promotion promotion;

		/// <summary>
		/// Ids of time ranges loaded from the server and removed on this page. Save sends them as
		/// delete0, delete1 and so on.
		/// </summary>
		List<long> DeleteTime = new List<long>();
		/// <summary>
		/// Ranges created on this page but not yet saved. Removing one before saving takes it out
		/// of this list, so it is never sent.
		/// </summary>
		List<PromotionTime> AddTime = new List<PromotionTime>();
		TableSection GeneralSection;
		TableSection TimesSection;
		EntryCell DiscountCell;
		EntryCell DiscountPercentCell;
		EntryCell FeeCell;
		EntryCell FeePercentCell;
		EntryCell FeeNameCell;
		EntryCell NameCell;
		OrderTypePicker OrderTypePicker;
		DeliveryAutoTypePicker DeliveryAutoTypePicker;

		public PromotionDetailPage(Promotion promo)
		{
			promotion = promo;

			menuType = MenuType.Back;
			TerminationMethod = PageTerminationMethod.ModalPop;
			TopMenuButtons.Add(new Button { Text = "  Save  ", BackgroundColor = Color.Blue, TextColor = Color.White, Command = new Command(Save) });

			DiscountCell = new EntryCell { Label = "Discount (CFA)", HorizontalTextAlignment = TextAlignment.End, Text = promo.Discount.ToString()};
			// Percentages are kept as fractions and shown multiplied by 100, so 0.15 is shown as
			// 15. Save divides by 100 again.
			DiscountPercentCell = new EntryCell { Label = "Discount Percent (%)", HorizontalTextAlignment = TextAlignment.End, Text = (promo.DiscountPercent * 100).ToString() };
			TableSection discount = new TableSection("Discount")
			{
				 DiscountCell, DiscountPercentCell
			};

			FeeCell = new EntryCell { Label = "Charge (CFA)", HorizontalTextAlignment = TextAlignment.End, Text = promo.Fee.ToString()};
			FeePercentCell = new EntryCell { Label = "Charge Percent (%)", HorizontalTextAlignment = TextAlignment.End, Text = (promo.FeePercent * 100).ToString() };
			FeeNameCell = new EntryCell { Label = "Charge Name", HorizontalTextAlignment = TextAlignment.End, Text = promo.FeeName};

			TableSection charge = new TableSection("Added Charge")
			{
				FeeCell, FeePercentCell, FeeNameCell
			};
			OrderTypePicker = new OrderTypePicker();

			DeliveryAutoTypePicker = new DeliveryAutoTypePicker();
			DeliveryAutoTypePicker.SetSelectedItem(promo.Param1);

			PickerCell DeliveryAutoTypePickerCell = new PickerCell { Label = Translation.GetText(Trx.General_Size), Picker = DeliveryAutoTypePicker };
			// The size cell belongs in the general section only while Delivery is selected. Any
			// other order type removes it if it is present.
			OrderTypePicker.SelectedIndexChanged += (sender, e) =>
			{
				if (((OrderTypePickerItem)OrderTypePicker.SelectedItem).orderType == OrderType.Delivery)
				{
					GeneralSection.Add(DeliveryAutoTypePickerCell);
				}
				else
				{
					if (GeneralSection.Contains(DeliveryAutoTypePickerCell))
					{
						GeneralSection.Remove(DeliveryAutoTypePickerCell);
					}
				}
			};

			PickerCell orderTypePickerCell = new PickerCell { Label = Translation.GetText(Trx.General_Type), Picker = OrderTypePicker };
			
			NameCell = new EntryCell { Label = Translation.GetText(Trx.General_Name), Text =  promo.Name};
			
			GeneralSection = new TableSection{NameCell, orderTypePickerCell};
			
			// This must come after GeneralSection is assigned, because setting the selection can
			// fire the handler above. For a delivery promotion, that handler adds the size cell.
			OrderTypePicker.SetSelectedItem(promo.orderType);

			TimesSection = new TableSection("Time");

			Content = new StackLayout
			{
				Children = {
					GetNavStack(),
					new TableView {
						Root ={GeneralSection, discount, charge, TimesSection }
					}
				}
			};

			// The request runs off the UI thread. Every change to the cells is posted back to the
			// main thread.
			Task.Run(async () =>
			{
				var json = await APICall.CallAndWaitAsync("GetPromos", "&id=" + promotion.Id, true);
				Device.BeginInvokeOnMainThread(() =>
				{
					// Only msg_no 200 counts as success. On any other value the Time section stays
					// empty and has no Add button.
					if (json.getInt("msg_no", 0) == 200)
					{
						ViewCell pcell = new ViewCell();
						pcell.View = new StackLayout
						{
							Orientation = StackOrientation.Horizontal,
							Margin = new Thickness(20, 3, 15, 3),
							Children ={

								new Button
								{
									Text = "  Add  ",
									BackgroundColor = Color.Blue,
									TextColor = Color.White,
									FontAttributes = FontAttributes.Bold,
									Command = new Command(DoAddTime)
								}
							}
						};
						TimesSection.Add(pcell);
						ArrayList list = json.getArray("promoTimes");
						foreach (JsonObj pt in list)
						{
							ViewCell ptcell = new ViewCell();
							ptcell.View = new StackLayout
							{
								Orientation = StackOrientation.Horizontal,
								Margin = new Thickness(20, 3, 20, 3),
								Children ={

								new Label
								{
									// Substring(0, 16) keeps the first 16 characters of each
									// DBTime string. It throws if a string is shorter than that.
									Text = pt.GetDateTime("start").DBTime().Substring(0, 16) + " - " + pt.GetDateTime("end").DBTime().Substring(0, 16),
										HorizontalOptions = LayoutOptions.FillAndExpand,
										HorizontalTextAlignment = TextAlignment.Start,
										VerticalOptions = LayoutOptions.FillAndExpand,
										VerticalTextAlignment = TextAlignment.Center,
								},
								new Button
								{
									Text = "  -  ",
									BackgroundColor = Color.Red,
									TextColor = Color.White,
									FontAttributes = FontAttributes.Bold,

									Command = new Command(() =>
									{
										// Each button captures its own pt and row, so it records
										// the right id. A missing id is recorded as 0.
										DeleteTime.Add(pt.getLong("id", 0));
										TimesSection.Remove(ptcell);
									})
								}
								}
							};

							TimesSection.Add(ptcell);
						}
					}
					else
					{
						OtherExtensions.DoNotAwait(DisplayErrorAlert(Trx.Error_UnableToCompleteRequest));
					}
				});
			});


		}

		void DoAddTime(object obj)
		{
			// The dialog is opened and awaited on the main thread, and the new row is added there
			// too.
			Device.BeginInvokeOnMainThread(async () =>
			{
				PromotionTime newPromoTime = await PromotionTimeView.OpenDialog(Translation.GetText(Trx.General_Promotions), Trx.General_Save, Trx.General_Cancel);
				
				Logger.Log(LogLevel.Info, "Returned from new Time");

				// A null result means the dialog was dismissed without a range, so nothing is
				// added.
				if (newPromoTime == null) return;

				Logger.Log(LogLevel.Info, "Adding new Time");
				AddTime.Add(newPromoTime);

				ViewCell pcell = new ViewCell();
				pcell.View = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Margin = new Thickness(20, 3, 20, 3),
					Children ={

						new Label
						{
							Text = newPromoTime.Start.DBTime().Substring(0,16)+" - "+newPromoTime.End.DBTime().Substring(0,16),
							HorizontalOptions = LayoutOptions.FillAndExpand,
							HorizontalTextAlignment = TextAlignment.Start,
							VerticalOptions = LayoutOptions.FillAndExpand,
							VerticalTextAlignment = TextAlignment.Center,
						},
						new Button
						{
							Text = "  -  ",
							BackgroundColor = Color.Red,
							TextColor = Color.White,
							FontAttributes = FontAttributes.Bold,

							Command = new Command(() => {
								// Taking the range out of AddTime here keeps the list matched to
								// the rows still shown.
								AddTime.Remove(newPromoTime);
								TimesSection.Remove(pcell);
							})
						}
					}
				};

				TimesSection.Add(pcell);
			});
		}

		void Save(object obj)
		{
			Device.BeginInvokeOnMainThread(async () => {

				double dis = -1;
				// Text that cannot be parsed, including an empty cell, becomes -1 and is rejected
				// by the check below.
				if (!double.TryParse(DiscountCell.Text, out dis)) dis = -1;

				if (dis < 0)
				{
					OtherExtensions.DoNotAwait(DisplayErrorAlert(Trx.AppActivation_InvalidCode));
					return;
				}
				double disp = -1;
				// The parse result is not checked here. A failed double.TryParse sets disp to 0,
				// so blank or unparsable percent text passes as 0. FeePercentCell is handled the
				// same way.
				double.TryParse(DiscountPercentCell.Text, out disp);

				if (disp < 0)
				{
					OtherExtensions.DoNotAwait(DisplayErrorAlert(Trx.AppActivation_InvalidCode));
					return;
				}
				double fee = -1;
				if (!double.TryParse(FeeCell.Text, out fee)) fee = -1;

				if (fee < 0)
				{
					OtherExtensions.DoNotAwait(DisplayErrorAlert(Trx.AppActivation_InvalidCode));
					return;
				}
				double feep = -1;
				double.TryParse(FeePercentCell.Text, out feep);

				if (feep < 0)
				{
					OtherExtensions.DoNotAwait(DisplayErrorAlert(Trx.AppActivation_InvalidCode));
					return;
				}

				if (OrderTypePicker.SelectedItem == null)
				{
					OtherExtensions.DoNotAwait(DisplayErrorAlert(Trx.AppActivation_InvalidCode));
					return;
				}
				// No size is selected when the picker was never set, so Param1 is stored as 0.
				if(DeliveryAutoTypePicker.SelectedItem== null){
					promotion.Param1 = 0;
				}
				else
				{
					promotion.Param1 = ((DeliveryAutoType)DeliveryAutoTypePicker.SelectedItem).Size;
				}
				promotion.Fee = fee;
				// Entered percentages become fractions. For example, "15" is saved as 0.15.
				promotion.FeePercent = feep/100;
				promotion.Discount = dis;
				promotion.DiscountPercent = disp/100;
				promotion.FeeName = FeeNameCell.Text;
				promotion.Name = NameCell.Text;
				promotion.orderType = ((OrderTypePickerItem)OrderTypePicker.SelectedItem).orderType;

				// The interface stays blocked until the server answers. It is unblocked on the
				// main thread for both success and failure.
				await BaseApp.BlockInterface();

				// The counts tell the server how many indexed delete and start/end parameters
				// follow.
				string sparam = "&nAdd=" + AddTime.Count + "&nDelete=" + DeleteTime.Count;
				sparam += "&id=" + promotion.Id + "&name=" + APICall.UrlEncode(NameCell.Text);
				sparam += "&orderType=" + (int)((OrderTypePickerItem)OrderTypePicker.SelectedItem).orderType;
				sparam += "&param1=" + promotion.Param1;
				// Invariant culture keeps a dot as the decimal separator whatever the device
				// locale is. The fixed discount and fee are sent as the URL-encoded cell text
				// instead.
				sparam += "&discountPercent=" + (disp / 100).ToString(System.Globalization.CultureInfo.InvariantCulture);
				sparam += "&discount=" + APICall.UrlEncode(DiscountCell.Text);
				sparam += "&feePercent=" + (feep / 100).ToString(System.Globalization.CultureInfo.InvariantCulture);
				sparam += "&fee=" + APICall.UrlEncode(FeeCell.Text);
				sparam += "&feeName=" + APICall.UrlEncode(FeeNameCell.Text);

				int i = 0;
				foreach (long s in DeleteTime)
				{
					sparam += "&delete" + i + "=" + s;
					i++;
				}

				i = 0;
				foreach (PromotionTime s in AddTime)
				{
					// Each added range sends startN and endN with the same index N, starting at 0.
					sparam += "&start" + i + "=" + APICall.UrlEncode(s.Start.DBTime()) + "&end" + i + "=" + APICall.UrlEncode(s.End.DBTime());
					i++;
				}

				OtherExtensions.DoNotAwait(Task.Run(async () =>
				{
					var json = await APICall.CallAndWaitAsync("SavePromo", sparam, true);

					Device.BeginInvokeOnMainThread(async () => {
						await BaseApp.UnblockInterface();

						if (json.getInt("msg_no", 0) == 200)
						{
							// An Id of 0 marks a new promotion. The id the server returns is
							// written into the shared Promotion object, which the caller also
							// holds.
							if(promotion.Id == 0)
							{
								promotion.Id = json.getLong("id", 0);
							}

							// On failure the page stays open with the edits and both pending lists
							// intact, so Save can be tried again.
							ClosePage();
						}
						else
						{
							OtherExtensions.DoNotAwait(DisplayErrorAlert(Trx.Error_UnableToCompleteRequest));
						}
					});

				}
				));
			});
		}

	}



}
