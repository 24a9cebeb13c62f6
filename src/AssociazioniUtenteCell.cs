/*
 * Renders one followed association as a list row and keeps its push-notification switch matched to
 * the signed-in user's stored setting. The constructor builds the whole layout once.
 * OnBindingContextChanged then refills the picture, the category label and the switch each time
 * the row gets an AssociazioniListItem, while the title reaches the row through a binding on Name.
 * Tapping the delete icon or flipping the switch calls the server through Services. On a non-null
 * reply, the handler rewrites the data collection of the parent AssociazioniUtenteListView in
 * place, so the rows are rebuilt from that reply and the cell must be hosted directly by that list
 * view.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Associazioni_PCL;

namespace Associazioni
{
    public class AssociazioniUtenteCell : ViewCell
    {
        /// <summary>
        /// Server root that image paths are appended to; it is assigned asynchronously by
        /// getBaseUrl.
        /// </summary>
        String baseUrl;

        Image associazioneImage;

        /// <summary>
        /// The public fields are styled per row by AssociazioniUtenteListView.SetupContent, which
        /// alternates the mask and sets mode-specific icons and delete visibility.
        /// </summary>
        public Image associazioneImageMask;

        public Label topLabel;

        public Image checkImage;

        public Image deleteImage;
        

        Switch switcher;

        /// <summary>
        /// Holds the current user's notification setting for the bound item; it is reset to false
        /// on every rebind so a reused row never keeps the previous item's value.
        /// </summary>
        bool isNotificationsEnabled = false;

        protected override void OnBindingContextChanged()
        {
            getBaseUrl();

            // A null or differently typed context leaves every view in the row as it was and only
            // runs the base handler.
            var item = BindingContext as AssociazioniListItem;
            if (item == null)
            {
                base.OnBindingContextChanged();
                return;
            }

            var userId = "";
            // With no stored user_id, userId stays empty, the lookup below is skipped, and the
            // switch shows off.
            if(Application.Current.Properties.ContainsKey("user_id"))
            {
                userId = Convert.ToString(Application.Current.Properties["user_id"]);
            }

            isNotificationsEnabled = false;
            if (!string.IsNullOrEmpty(userId))
            {
                // IDs are compared after upper-casing both sides, so user "ab12" matches an entry
                // with ID "AB12"; FirstOrDefault gives null when the user is not among the item's
                // users, keeping false.
                var currentUser = item.Users.Where(arg => arg.ID.ToUpper() == userId.ToUpper()).FirstOrDefault();
                if (currentUser != null)
                {
                    isNotificationsEnabled = currentUser.EnableNotifications;
                }
            }

            // Setting IsToggled in code raises Toggled, so the handler is detached first;
            // otherwise every rebind would send a notification request. Reattaching afterwards
            // keeps exactly one subscription however often the cell is reused.
            switcher.Toggled -= switcher_Toggled;
            switcher.IsToggled = isNotificationsEnabled;
            switcher.Toggled += switcher_Toggled;

            // For example, item.Image "logo.png" yields baseUrl + "/logo.png?w=128&h=142&f=0".
            associazioneImage.Source = baseUrl + "/" + item.Image + "?w=128&h=142&f=0";

            // An unknown category ID gives null, which blanks the label instead of leaving the
            // previous item's text.
            var category = Utils.getAssociazioneCategory(item.CategoryID);
            if (category != null)
            {
                topLabel.Text = category.Name.ToUpper();
            }
            else
            {
                topLabel.Text = "";
            }

            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Layout from the outside in: a 64x71 image stack beside a column that holds the category
        /// label and delete icon above the title and arrow, with the notification label and switch
        /// on a row below.
        /// </summary>
        public AssociazioniUtenteCell()
        {
            associazioneImageMask = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 71,
                WidthRequest = 64,
            };

            associazioneImage = new Image
            {
                Aspect = Aspect.AspectFill,
                HeightRequest = 69,
                WidthRequest = 62,
            };

            checkImage = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 24,
                WidthRequest = 24
            };

            RelativeLayout imageContainer = new RelativeLayout
            {
                HeightRequest = 71,
                WidthRequest = 64,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            // The photo sits 1 unit inside the 64x71 mask on every side (1+62+1 = 64, 1+69+1 =
            // 71); the mask is added after it so it is drawn over the photo's edges.
            imageContainer.Children.Add(associazioneImage,
                Constraint.Constant(1),
                Constraint.Constant(1),
                Constraint.Constant(62),
                Constraint.Constant(69));

            imageContainer.Children.Add(associazioneImageMask,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.Constant(64),
                Constraint.Constant(71));

            // At x=40 with width 24, the badge ends at 64, the container's right edge, which pins
            // it to the top-right corner above both images.
            imageContainer.Children.Add(checkImage,
               Constraint.Constant(40),
               Constraint.Constant(0),
               Constraint.Constant(24),
               Constraint.Constant(24));

            // OnPlatform picks the iOS font name, the Android font-file path, or null on Windows
            // Phone.
            topLabel = new Label
            {
                FontSize = 13,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Fill,
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };


            deleteImage = new Image
            {
                Aspect = Aspect.AspectFit,
                Source = "ic_delete_gray",
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };
            ContentView deleteView = new ContentView {
                Padding = new Thickness(0, 0, 0, 16),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Content = deleteImage
            };
            // The recognizer goes on the image, not its padded ContentView, so only the icon
            // itself reacts to taps.
            var tapG = new TapGestureRecognizer();
			tapG.Tapped += ((s, e) =>
			{
                this.unfollow();
            });
			deleteImage.GestureRecognizers.Add(tapG);

            StackLayout titleStackLayout = new StackLayout
            {
                Spacing = 8,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Children =
                {
                    topLabel,
                    deleteView
                }
            };

            Label TitleLabel = new Label
            {
                FontSize = 18,
                TextColor = Color.FromRgb(0, 59, 70),
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };
            // The title follows the item's Name through the binding and does not depend on
            // OnBindingContextChanged.
            TitleLabel.SetBinding(Label.TextProperty, "Name");

            Image disclosureImage = new Image
            {
                Aspect = Aspect.AspectFit,
                Source = "ic_arrow",
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };

            StackLayout nameAndDisclosureStack = new StackLayout
            {
                Spacing = 8,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    TitleLabel,
                    disclosureImage
                }
            };

            StackLayout topStack = new StackLayout {
                Padding = new Thickness(20, 0, 0, 0),
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { titleStackLayout, 
                    nameAndDisclosureStack
                }
            };

            StackLayout labelStack = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { imageContainer,
                    topStack
                }
            };

            Label notificationLabel = new Label
            {
                FontSize = 13,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromRgb(0, 59, 70),
                Text = "ABILITA NOTIFICHE PUSH",
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };

            switcher = new Switch
            {
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            StackLayout switchStackLayout = new StackLayout
            {
                Padding = new Thickness(8,0,0,0),
                Spacing = 8,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    notificationLabel,
                    switcher
                }
            };

            StackLayout stackLayout = new StackLayout
            {
                Padding = new Thickness(10, 20, 20, 20),
                Spacing = 20,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    labelStack,
                    switchStackLayout
                }
            };
            View = stackLayout;
        }

        /// <summary>
        /// Sends the bound item's ID to enablePushNotifications; a null reply leaves the list
        /// untouched. The handler needs the context to be an AssociazioniListItem and Parent to be
        /// an AssociazioniUtenteListView, or the dereference throws.
        /// </summary>
        async void switcher_Toggled(System.Object sender, ToggledEventArgs e)
        {
            var pushResponse = await Services.enablePushNotifications((BindingContext as AssociazioniListItem).ID.ToString(), false.ToString());
            if (pushResponse != null)
            {
                var followedAssociazioniList = (Parent as AssociazioniUtenteListView).data;

                // Clearing and refilling the same ObservableCollection keeps it the list view's
                // ItemsSource, so the view redraws its rows from the server's followed list.
                followedAssociazioniList.Clear();

                foreach (var item in pushResponse.followed)
                {
                    followedAssociazioniList.Add(item);
                }
            }
        }

        /// <summary>
        /// Runs from the delete icon's tap. It unfollows the bound item's association, and on a
        /// non-null reply it rewrites the parent's collection the same way the toggle handler does.
        /// </summary>
        async void unfollow()
        {
            var unfollowResponse = await Services.unfollowAssociazione((BindingContext as AssociazioniListItem).ID, true);
            if (unfollowResponse != null)
            {
                // The app-wide needToUpdateAssociazioni flag is raised before the list is
                // rewritten.
                App.needToUpdateAssociazioni = true;

                var followedAssociazioniList = (Parent as AssociazioniUtenteListView).data;

                followedAssociazioniList.Clear();

                foreach (var item in unfollowResponse.followed)
                {
                    followedAssociazioniList.Add(item);
                }
            }
        }

        /// <summary>
        /// As an async void method, its caller does not wait, so baseUrl changes only once the
        /// Services call completes.
        /// </summary>
        async void getBaseUrl()
        {
            baseUrl = await Services.getBaseUrl();
        }
    }
}
