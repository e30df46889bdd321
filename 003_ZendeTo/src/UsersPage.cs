/*
 * Searches users by phone prefix, lists the matches and opens an edit page for a tapped user. The
 * Go button blocks the interface and runs User.GetUsersAsync on a background task. The results are
 * then copied on the main thread into the observable collection the ListView is bound to. User
 * builds itself from server JSON. Its static All list is a cache keyed by Id, and UpdateUsers
 * merges each server result into it. Repeated loads therefore reuse and refresh the same User
 * objects. GetUserAsync uses that cache before asking the server.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace ZendeTo {
	public class UsersPage : CustomContentDetailPage {
		Entry PrefixEntry;
		/// <summary>
		/// The ListView is bound to this collection, so clearing and refilling it updates the rows
		/// shown.
		/// </summary>
		ObservableCollection<User> UserList = new ObservableCollection<User>();
		ListView UserListView;
		public UsersPage() {
			PrefixEntry = new Entry { Placeholder = "Phone or Prefix", HorizontalOptions = LayoutOptions.FillAndExpand };
			PrefixEntry.Keyboard = Keyboard.Numeric;
			UserListView = new ListView();

			UserListView.ItemsSource = UserList;
			// Each row shows Phone above Name on the left and FormattedBalance on the right. The
			// bindings name User properties, which binding requires.
			UserListView.ItemTemplate = new DataTemplate(() => {
				var phone = new Label { VerticalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center };
				phone.SetBinding(Label.TextProperty, "Phone");
				var name = new Label { VerticalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = DeviceDependent.FontSize(12)};
				name.SetBinding(Label.TextProperty, "Name");
				var balance = new Label { VerticalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.End};
				balance.SetBinding(Label.TextProperty, "FormattedBalance");
				var content = new StackLayout {
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Margin = new Thickness(15, 0, 10, 0),
					Children = {
						new StackLayout {
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.FillAndExpand,
							Children = {
								phone, name
							},
							Spacing = 0
						},
						balance
					}
				};
				
				var cell = new ViewCell {
					View = content
				};
				return cell;
			});
			UserListView.ItemTapped += UserListView_ItemTapped;

			Button GoButton = new Button {
				Text = "    Go    ",
				BackgroundColor = Color.Blue,
				TextColor = Color.White,
				Command = new Command (async () => {
					await BaseApp.BlockInterface();
					// The fetch runs on a thread-pool task, and UserList is changed only inside
					// the main-thread callback.
					Task.Run(async () => {
						var users = await User.GetUsersAsync(PrefixEntry.Text);
						Device.BeginInvokeOnMainThread(async () => {
							// Null means the server did not answer msg_no 200; the current list
							// stays as it was. Both branches unblock the interface.
							if (users == null) {
								await BaseApp.UnblockInterface();
								await DisplayAlert("Error", "Unable to retrieve user list.", "OK");
							}
							else {
								UserList.Clear();
								foreach (User u in users)
									UserList.Add(u);
								await BaseApp.UnblockInterface();
							}
						});
					}).DoNotAwait();
				})
			};
			Content = new StackLayout {
				Children = {
					GetNavStack(),
					new StackLayout {
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Margin = new Thickness(5, 0, 5, 0),
						Children = {
							PrefixEntry,
							GoButton
						}
					},
					UserListView
				}
			};
		}

		void UserListView_ItemTapped(object sender, ItemTappedEventArgs e) {
			// The tapped item is the instance held in User.All, not a copy.
			BaseApp.ShowModalPage(new UserEditPage((User)e.Item), true).DoNotAwait();
		}

		protected override void OnAppearing() {
			PrefixEntry.Focus();
		}
	}

	public class User {
		/// <summary>
		/// Cache of every user loaded so far, searched linearly by Id.
		/// </summary>
		public static List<User> All = new List<User>();

		public long Id;
		/// <summary>
		/// A space is added only when both parts are non-empty. "Ann" and "" give "Ann"; "Ann" and
		/// "Lee" give "Ann Lee".
		/// </summary>
		public String Name { get {
				if (FirstName.Length > 0 && LastName.Length > 0)
					return FirstName + " " + LastName;
				return FirstName + LastName;
			}
		}
		public String Phone { get; set; }
		public double Balance { get; set; }
		public String FormattedBalance { get { return Balance.FormatAmount(); } }
		public String FirstName { get; set; } = "";
		public String LastName { get; set; } = "";
		public Country country;
		public bool IsDriver;
		public bool IsSeller;
		public bool IsTaxi;
		public bool IsPharmacy;
		public bool IsTow;
		public bool IsSeptic;
		public int AutoSize = 1;
		public long AccountImageId;
		public long AutoImageId;

		public User() {
		}

		public User(JsonObj user) {
			Id = user.getLong("id");
			UpdateUser(user);
		}

		/// <summary>
		/// Id is not touched here, so the same method serves newly built and cached users. Each
		/// flag is true only when its value is above 0.
		/// </summary>
		public virtual void UpdateUser(JsonObj user) {
			FirstName = user.getString("firstname", "");
			LastName = user.getString("lastname", "");
			Phone = user.getString("phone", "");
			Balance = user.getDouble("balance");
			IsDriver = (user.getInt("driver") > 0);
			IsSeller = (user.getInt("seller") > 0);
			IsTaxi = (user.getInt("taxi") > 0);
			IsPharmacy = (user.getInt("pharmacy") > 0);
			IsTow = (user.getInt("tow") > 0);
			IsSeptic = (user.getInt("septic") > 0);
			AutoSize = user.getInt("autoSize");
			AutoImageId = user.getLong("autoImage");
			AccountImageId = user.getLong("acctImage");
		}

		public User(long id) {
			Id = id;
		}

		public override string ToString() {
			return Phone + " - " + Name;
		}

		public async Task<bool> SaveAsync () {
			// Flags are sent as 1 or 0 and the names are URL-encoded; for example, IsDriver true
			// gives "&driver=1".
			var paramStr = "&uid=" + Id + "&firstname=" + APICall.UrlEncode(FirstName) + "&lastname=" + APICall.UrlEncode(LastName) + "&driver=" + (IsDriver ? 1 : 0) + "&autoSize=" + AutoSize +"&seller=" + (IsSeller ? 1 : 0) + "&&taxi=" + (IsTaxi ? 1 : 0) + "&pharmacy=" + (IsPharmacy ? 1 : 0) + "&&tow=" + (IsTow ? 1 : 0) + "&septic=" + (IsSeptic ? 1 : 0);
			var json = await APICall.CallAndWaitAsync("SaveUser", paramStr, true);
			return (json.getInt("msg_no") == 200);
		}

		public static async Task<User> GetUserAsync (long id) {
			// A cache hit skips the network, returning the user as last loaded.
			var user = GetUserFromList(id);
			if (user == null) {
				var json = await APICall.CallAndWaitAsync("GetUsers", "&id=" + id, true);
				if (json.getInt("msg_no") == 200) {
					// Merges the reply into All and returns the first user; an empty or non-200
					// reply gives null.
					var users = UpdateUsers(json);
					if (users == null)
						return null;
					if (users.Count > 0)
						return users[0];
				}
				return null;
			}
			return user;
		}

		public static async Task<List<User>> GetUsersAsync(string pfx) {
			var json = await APICall.CallAndWaitAsync("GetUsers", "&pfx=" + pfx, true);
			// Returns null on a non-200 reply, so callers can tell failure apart from an empty
			// match list.
			if (json.getInt("msg_no") == 200) {
				return UpdateUsers(json);
			}
			return null;
		}

		/// <summary>
		/// Existing users are updated in place; unknown ids become new User objects added to All.
		/// The result keeps server order and holds the cached instances.
		/// </summary>
		public static List<User> UpdateUsers(JsonObj json) {
			var users = new List<User>();
			var array = json.getArray("users");
			foreach (JsonObj u in array) {
				var id = u.getLong("id");
				var user = GetUserFromList(id);
				if (user == null) {
					user = new User(u);
					All.Add(user);
				}
				else {
					user.UpdateUser(u);
				}
				users.Add(user);
			}
			return users;
		}

		/// <summary>
		/// Returns the first user with this Id, or null if none is cached.
		/// </summary>
		public static User GetUserFromList(long id) {
			foreach (User u in All) {
				if (u.Id == id)
					return u;
			}
			return null;
		}
	}
}
