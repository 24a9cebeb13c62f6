/*
 * Shows a login modal on every page derived from BaseContentPage while App.IsLoggedIn is false.
 * LoginFBPage covers the screen with a loading overlay and closes itself the second time it
 * appears, or when a "FBModalDismissed" message with a LoginFBPage sender arrives.
 */
using System;
using Xamarin.Forms;

namespace Associazioni
{
	public class BaseContentPage : ContentPage
	{
		protected override void OnAppearing()
		{
			base.OnAppearing();

			if (!App.IsLoggedIn)
			{
				Navigation.PushModalAsync(new LoginFBPage());
			}
		}
	}

	public class LoginFBPage : BaseContentPage
	{
		/// <summary>
		/// Cleared by the first OnAppearing, so only a later reappearance closes the modal.
		/// </summary>
		public bool firstRun = true;

		public LoginFBPage()
		{
			RelativeLayout relativeLayout = new RelativeLayout();

			ActivityIndicator loadingIndicator = new ActivityIndicator
			{
				Color = Color.White,
				HeightRequest = 36,
				WidthRequest = 36,
				VerticalOptions = LayoutOptions.EndAndExpand
			};

			StackLayout loadingPage = new StackLayout
			{
				BackgroundColor = Color.FromHex("#111111"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				Children = {
					loadingIndicator,
					new Label
					{
						TextColor = Color.White,
						FontSize = 16,
						VerticalOptions = LayoutOptions.StartAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						HorizontalTextAlignment = TextAlignment.Center,
						Text = "Caricamento...",
						FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
					}
				}
			};

			// The loading overlay is pinned at the origin and sized to the parent's full width and
			// height.
			relativeLayout.Children.Add(loadingPage,
										Constraint.Constant(0),
										Constraint.Constant(0),
										Constraint.RelativeToParent((parent) =>
															{ return parent.Width; }),
														  Constraint.RelativeToParent((parent) =>
															{ return parent.Height; }));
			Content = relativeLayout;

			loadingIndicator.IsEnabled = true;
			loadingIndicator.IsRunning = true;

			// Only messages published with LoginFBPage as the sender type reach this handler.
			MessagingCenter.Subscribe<LoginFBPage>(this, "FBModalDismissed", (sender) => { forceDismiss(); });
		}

		/// <summary>
		/// Does not call the base override, so this page never pushes another LoginFBPage over
		/// itself. The first appearance is skipped; any later one pops the modal.
		/// </summary>
		protected override void OnAppearing()
		{
			if (firstRun)
			{
				firstRun = false;
				return;
			}
			Navigation.PopModalAsync(App.needAnimation());
		}

		public void forceDismiss()
		{
			Navigation.PopModalAsync(App.needAnimation());
		}
	}
}
