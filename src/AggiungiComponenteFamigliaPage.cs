/*
 * Builds a scrollable form for one family member's email, first name, last name and CodiceFiscale,
 * used both to create a new FigliListItem and to edit an existing one. The constructor lays out
 * the rows, wires every entry to Entry_TextChanged and, when editing, prefills the entries. The
 * save toolbar item is only added once some entry's text changes. Saving validates the entries,
 * writes them into componenteDaAggiornare, hands that object to the IGestisciFigli parent through
 * removeChildren and then addChildren, and pops the page off the navigation stack.
 */
using System;

using Xamarin.Forms;
using Associazioni_PCL;
using System.Text.RegularExpressions;

namespace Associazioni
{
	public class AggiungiComponenteFamigliaPage : ContentPage
	{

        /// <summary>
        /// Created in the constructor but kept out of ToolbarItems until Entry_TextChanged adds it,
        /// so saving is only offered after some text has changed.
        /// </summary>
        ToolbarItem saveItem;

        /// <summary>
        /// Receives the saved item: saveComponente calls removeChildren and then addChildren on it.
        /// </summary>
        IGestisciFigli parentView;

        /// <summary>
        /// The item being edited, or a fresh FigliListItem for a new member; the constructor
        /// guarantees it is non-null, and saveComponente mutates this same object in place.
        /// </summary>
        FigliListItem componenteDaAggiornare;

        Entry userEmailEntry;
        Entry userNameEntry;
        Entry userSurnameEntry;
        Entry userFiscalEntry;

        /// <summary>
        /// Matched case-insensitively with a 250 ms limit; the local part is either quoted or
        /// starts and ends with a letter or digit, and the domain is either a bracketed dotted
        /// numeric literal or dot-separated labels.
        /// </summary>
        const string emailRegex = @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
            @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";

        /// <summary>
        /// Accepts exactly 16 characters in the order 6 letters, 2 digits, 1 letter, 2 digits, 1
        /// letter, 3 digits, 1 letter; for example ABCDEF12G34H567I matches, while any 15-character
        /// value fails.
        /// </summary>
        const string codiceFiscaleRegex = @"^[A-Za-z]{6}[0-9]{2}[A-Za-z]{1}[0-9]{2}[A-Za-z]{1}[0-9]{3}[A-Za-z]{1}$";

        /// <summary>
        /// A null componente means adding a new member; a non-null one is edited in place, and its
        /// values are copied into the entries near the end of the constructor.
        /// </summary>
        public AggiungiComponenteFamigliaPage(FigliListItem componente, IGestisciFigli parentVC)
		{
            componenteDaAggiornare = componente;
            parentView = parentVC;
            if (componente != null)
            {
                Title = "MODIFICA COMPONENTE";
            }
            else
            {
                componenteDaAggiornare = new FigliListItem();
                Title = "AGGIUNGI COMPONENTE";
            }
            BackgroundColor = Color.White;

            // The command runs saveComponente, but the item is deliberately not added to
            // ToolbarItems here.
            saveItem = new ToolbarItem
            {
                Text = "salva",
                Order = ToolbarItemOrder.Primary,
                Command = new Command(() => saveComponente())
            };

            // The placeholder is added to the container first and the mask afterwards, so the mask
            // draws on top of it.
            Image placeholderImage = new Image { Aspect = Aspect.AspectFill, Source = "ic_user_yellow" };
            Image userImage = new Image { Aspect = Aspect.AspectFit, Source = "profile_mask" };

            RelativeLayout imageContainer = new RelativeLayout
            {
                Padding = new Thickness(0, 20, 0, 0),
                BackgroundColor = Color.FromRgb(240, 242, 243),
                HeightRequest = 116,
                WidthRequest = 100,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Centered horizontally: with a parent 360 wide the 90-wide placeholder starts at 360
            // * 0.5 - 45 = 135 and spans 135 to 225, and its y of 21 and height of 114 keep it one
            // point inside the mask at top and bottom.
            imageContainer.Children.Add(placeholderImage,
                xConstraint: Constraint.RelativeToParent((parent) => parent.Width * .5 - 45),
                yConstraint: Constraint.Constant(21),
                widthConstraint: Constraint.Constant(90),
                heightConstraint: Constraint.Constant(116 - 2));

            // Also centered: at width 360 the 100-wide mask starts at 130 and spans 130 to 230,
            // covering y 20 to 136.
            imageContainer.Children.Add(userImage,
                xConstraint: Constraint.RelativeToParent((parent) => parent.Width * .5 - 50),
                yConstraint: Constraint.Constant(20),
                widthConstraint: Constraint.Constant(100),
                heightConstraint: Constraint.Constant(116));

            Label userNameTitle = new Label
            {
                WidthRequest = 100,
                FontSize = 12,
                TextColor = Color.FromRgb(0, 59, 70),
                VerticalTextAlignment = TextAlignment.Center,
                Text = "NOME",
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
            };


            userNameEntry = new Entry
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Text,
                TextColor = Color.FromRgb(136, 136, 136),
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)

            };

            // Each entry uses this same handler, so typing in any field reveals the save item.
            userNameEntry.TextChanged += Entry_TextChanged;

            StackLayout firstNameStackLyt = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(20, 0, 20, 0),
                HeightRequest = 40,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    userNameTitle,
                    userNameEntry
                }
            };

            StackLayout dividerSeparatorView = new StackLayout
            {
                BackgroundColor = Color.FromRgb(240, 242, 243),
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            Label userSurnameTitle = new Label
            {
                WidthRequest = 100,
                FontSize = 12,
                TextColor = Color.FromRgb(0, 59, 70),
                VerticalTextAlignment = TextAlignment.Center,
                Text = "COGNOME",
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)

            };


            userSurnameEntry = new Entry
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Text,
                TextColor = Color.FromRgb(136, 136, 136),
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)

            };

            userSurnameEntry.TextChanged += Entry_TextChanged;

            StackLayout surnameStackLyt = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(20, 0, 20, 0),
                HeightRequest = 40,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    userSurnameTitle,
                    userSurnameEntry
                }
            };

            StackLayout dividerSeparatorView2 = new StackLayout
            {
                BackgroundColor = Color.FromRgb(240, 242, 243),
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            Label userFiscalTitle = new Label
            {
                WidthRequest = 100,
                FontSize = 12,
                TextColor = Color.FromRgb(0, 59, 70),
                VerticalTextAlignment = TextAlignment.Center,
                Text = "C. FISCALE",
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)

            };


            // This keyboard only capitalizes sentence starts, so lower-case letters can still be
            // typed; the pattern check is case-insensitive and the text is saved as typed.
            userFiscalEntry = new Entry
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence),
                TextColor = Color.FromRgb(136, 136, 136),
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)

            };

            userFiscalEntry.TextChanged += Entry_TextChanged;

            Image information = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 22,
                WidthRequest = 22,
                Source = "ic_question",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            TapGestureRecognizer informationTap = new TapGestureRecognizer();
            informationTap.Tapped += (s, e) => { };
            information.GestureRecognizers.Add(informationTap);

            StackLayout fiscalCodeStackLyt = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(20, 0, 10, 0),
                HeightRequest = 40,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    userFiscalTitle,
                    userFiscalEntry,
                    information
                }
            };

            StackLayout dividerSeparatorView3 = new StackLayout
            {
                BackgroundColor = Color.FromRgb(240, 242, 243),
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            Label userEmailTitle = new Label
            {
                WidthRequest = 100,
                FontSize = 12,
                TextColor = Color.FromRgb(0, 59, 70),
                VerticalTextAlignment = TextAlignment.Center,
                Text = "EMAIL",
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)

            };


            userEmailEntry = new Entry
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Email,
                TextColor = Color.FromRgb(136, 136, 136),
                FontFamily = Device.OnPlatform<string>("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)

            };

            userEmailEntry.TextChanged += Entry_TextChanged;

            // The 50-point top padding separates the email row from the image, because it is the
            // first row in the stack even though its entry is built last.
            StackLayout emailStackLyt = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(20, 50, 20, 0),
                HeightRequest = 40,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    userEmailTitle,
                    userEmailEntry
                }
            };

            StackLayout dividerSeparatorView4 = new StackLayout
            {
                BackgroundColor = Color.FromRgb(240, 242, 243),
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Rows are stacked with zero spacing so the 1-point dividers sit flush between them;
            // the order of this list, not the order of construction, decides what the user sees.
            StackLayout stackLyt = new StackLayout
            {
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Children = {
                    imageContainer,
                    emailStackLyt,
                    dividerSeparatorView4,
                    firstNameStackLyt,
                    dividerSeparatorView,
                    surnameStackLyt,
                    dividerSeparatorView2,
                    fiscalCodeStackLyt,
                    dividerSeparatorView3
                }
            };

            ScrollView mainContainer = new ScrollView
            {
                Content = stackLyt
            };

            // The handlers are already attached, so assigning non-empty values here raises
            // TextChanged and shows the save item as soon as an existing member is opened;
            // CodiceFiscale is upper-cased only for display.
            if (componente != null) {
                userEmailEntry.Text = componente.Email;
                userNameEntry.Text = componente.FirstName;
                userSurnameEntry.Text = componente.LastName;
                userFiscalEntry.Text = componente.CodiceFiscale.ToUpper();
            }

			Content = mainContainer;
		}

        /// <summary>
        /// Adds saveItem at most once, because the Contains check skips it on every later
        /// keystroke.
        /// </summary>
        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!ToolbarItems.Contains(saveItem))
            {
                ToolbarItems.Add(saveItem);
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, showing an alert without awaiting it:
        /// first the required name, surname and CodiceFiscale, then the email only when one is
        /// given, then the CodiceFiscale pattern.
        /// </summary>
        private void saveComponente()
        {
            if (string.IsNullOrEmpty(userNameEntry.Text) || string.IsNullOrEmpty(userSurnameEntry.Text) || string.IsNullOrEmpty(userFiscalEntry.Text))
            {
                DisplayAlert("Attenzione", "Alcuni campi richiesti sono vuoti", "Ok");
                return;
            }
            if (!string.IsNullOrEmpty(userEmailEntry.Text))
            {
                // The 250 ms timeout bounds regex backtracking; exceeding it makes IsMatch throw
                // RegexMatchTimeoutException rather than return false.
                if (!Regex.IsMatch(userEmailEntry.Text, emailRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)))
                {
                    DisplayAlert("Attenzione", "Email non valida. Inserire un'email valida.", "OK");
                    return;
                }
            }
            if (!Regex.IsMatch(userFiscalEntry.Text, codiceFiscaleRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)))
            {
                DisplayAlert("Attenzione", "Il codice fiscale inserito non è valido.", "OK");
                return;
            }
            // The constructor never leaves componenteDaAggiornare null, so removeChildren is
            // called before every add, new items included; the same object is then updated and
            // passed back to addChildren.
            if (componenteDaAggiornare != null)
            {
                parentView.removeChildren(componenteDaAggiornare);
            }
            // An empty email field is stored as null rather than as an empty string, which clears
            // any previous email when editing.
            if (!string.IsNullOrEmpty(userEmailEntry.Text))
            {
                componenteDaAggiornare.Email = userEmailEntry.Text;
            }
            else
            {
                componenteDaAggiornare.Email = null;
            }
            componenteDaAggiornare.FirstName = userNameEntry.Text;
            componenteDaAggiornare.LastName = userSurnameEntry.Text;
            // Stored exactly as typed, so lower-case letters accepted by the case-insensitive
            // match are kept.
            componenteDaAggiornare.CodiceFiscale = userFiscalEntry.Text;

            parentView.addChildren(componenteDaAggiornare);

            // Returns to the previous page without awaiting the navigation.
            Navigation.PopAsync();
        }
	}
}
