/*
 * A popup that asks which family members belong to an association. It shows one switch per member,
 * the user first, and a switch starts on when that member's ID is among the association's Users.
 * Save rebuilds Users from the switches that are on, reusing existing entries and creating new
 * ones from member data, then hands the association to the listener. Cancel pops the popup; save
 * leaves popping to the listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using Associazioni_PCL;

namespace Associazioni
{
	public class ChildrenPopupPage : PopupPage
	{
		public ChildrenPopupPage(ISalvaComponentiAssociazione listener, bool salvata, FigliListItem utente, AssociazioniListItem associazione, List<FigliListItem> componenti)
		{
			Title = "COMPONENTI FAMIGLIA";
			var membri = new List<FigliListItem> { utente };
			// Components with the user's ID, compared ignoring case, are dropped, so the user is
			// listed once; duplicates among the components themselves are kept.
			membri.AddRange(componenti.Where(c => !string.Equals(c.ID, utente.ID, StringComparison.OrdinalIgnoreCase)));
			// A null Users list is treated as empty, so every switch starts off.
			var iscritti = associazione.Users ?? new List<UserAssociazioni>();

			var listaLayout = new StackLayout { Spacing = 8 };
			// The switches stay parallel to membri by index, which the save loop relies on.
			var interruttori = new List<Switch>();
			foreach (var membro in membri)
			{
				var interruttore = new Switch { IsToggled = iscritti.Any(u => string.Equals(u.ID, membro.ID, StringComparison.OrdinalIgnoreCase)) };
				interruttori.Add(interruttore);
				listaLayout.Children.Add(new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Children =
					{
						new Label
						{
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.Center,
							FontSize = 14,
							TextColor = Color.FromRgb(0, 59, 70),
							FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
							Text = membro.FirstName + " " + membro.LastName
						},
						interruttore
					}
				});
			}

			var salvaButton = new Button
			{
				BackgroundColor = Color.FromRgb(255, 192, 51),
				HeightRequest = 46,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.FromRgb(0, 59, 70),
				Text = salvata ? "SALVA" : "AGGIUNGI",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
				BorderRadius = 23,
				FontSize = 12
			};
			salvaButton.Clicked += (sender, e) =>
			{
				var utenti = new List<UserAssociazioni>();
				for (int i = 0; i < membri.Count; i++)
				{
					if (!interruttori[i].IsToggled)
					{
						continue;
					}
					var membro = membri[i];
					// An existing entry is kept as it is; a new member gets only ID, names and
					// email. For example, with the user on and a child off, Users ends up holding
					// only the user.
					var iscritto = iscritti.FirstOrDefault(u => string.Equals(u.ID, membro.ID, StringComparison.OrdinalIgnoreCase));
					utenti.Add(iscritto ?? new UserAssociazioni { ID = membro.ID, FirstName = membro.FirstName, LastName = membro.LastName, CustomEmail = membro.Email });
				}
				// The whole list is replaced, so a member whose switch was turned off is removed.
				associazione.Users = utenti;
				listener.salvaAssociazione(associazione);
			};

			var annullaButton = new Button
			{
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.FromRgb(0, 59, 70),
				Text = "ANNULLA",
				FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
				FontSize = 12
			};
			annullaButton.Clicked += (sender, e) =>
			{
				Navigation.PopPopupAsync();
			};

			Content = new StackLayout
			{
				Padding = new Thickness(16, 16, 16, 16),
				VerticalOptions = LayoutOptions.Center,
				Children =
				{
					new StackLayout
					{
						BackgroundColor = Color.White,
						Padding = new Thickness(32, 32, 32, 32),
						Spacing = 24,
						Children =
						{
							new Label
							{
								FontSize = 18,
								HorizontalTextAlignment = TextAlignment.Center,
								TextColor = Color.FromRgb(0, 59, 70),
								FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
								Text = associazione.Name
							},
							new Label
							{
								FontSize = 13,
								HorizontalTextAlignment = TextAlignment.Center,
								TextColor = Color.FromRgb(0, 59, 70),
								FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
								Text = "Chi della tua famiglia è iscritto a questa associazione?"
							},
							listaLayout,
							salvaButton,
							annullaButton
						}
					}
				}
			};
		}
	}
}
