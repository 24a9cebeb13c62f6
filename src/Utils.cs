/*
 * Holds app-wide static state and helpers: cached device coordinates, the server base URL, and
 * cached association and event category lists, and it turns server content blocks into
 * Xamarin.Forms layouts. initializeGeolocator starts both the base URL fetch and the first
 * location fix without waiting for either. getBlock later reads baseUrl to build image addresses,
 * so the URL fetch should have finished before blocks are built. The coordinate getters and
 * category lookups read values cached by earlier calls and fetch again only in the cases their own
 * checks allow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Associazioni_PCL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Xamarin.Forms;
using static System.Net.WebRequestMethods;

namespace Associazioni
{
	public static class Utils
    {
        public static IReminderService Reminder { get; set; }
        public static IPlatformUtils PlatformUtils { get; set; }

        /// <summary>
        /// Set only by initializeGeolocator; the coordinate getters call it, so if initialization
        /// has not run, the call inside their try throws, is caught, and the coordinate stays null.
        /// </summary>
        private static IGeolocator geolocator;

        /// <summary>
        /// Stays null until readAssociazioniCategories runs, and returns to null if the service
        /// call yields null.
        /// </summary>
        private static List<AssociazioneCategory> associazioniCategories;
        /// <summary>
        /// async void, so callers cannot await it: it returns at the first await, and the
        /// coordinates and baseUrl fill in later. Both coordinates come from the same fix, obtained
        /// with an 8 second timeout.
        /// </summary>
        public static async void initializeGeolocator()
	    {
		    // Not awaited; baseUrl is assigned whenever the service call completes, possibly after
		    // this method has finished.
		    getBaseUrl();
		    geolocator = CrossGeolocator.Current;
		    geolocator.DesiredAccuracy = 100;

		    try
		    {
			    var position = await geolocator.GetPositionAsync(TimeSpan.FromSeconds(8));
			    // double.ToString uses the current culture, so under a comma-decimal culture a
			    // latitude of 45.1 is stored as "45,1".
			    latitude = position.Latitude.ToString();
			    longitude = position.Longitude.ToString();
            }
		    catch (Exception ex)
		    {
			    // On failure the fields keep their previous values, null on a first run, and the
			    // getters below try again.
			    Console.WriteLine("Unable to get location, may need to increase timeout: " + ex);
		    }
	    }

	    private static string latitude;
		/// <summary>
		/// Returns the cached latitude, querying the device only while it is still null and
		/// geolocation is enabled. Once set it is never refreshed, and the query here updates only
		/// latitude, so the two coordinates can come from different fixes.
		/// </summary>
		public static async Task<string> getDeviceLatitude()
		{
			// Checks the plugin's current instance rather than the field, so the enabled test
			// works even before initializeGeolocator has assigned the field.
			if (latitude == null && CrossGeolocator.Current.IsGeolocationEnabled)
			{
				try
				{
					var position = await geolocator.GetPositionAsync(TimeSpan.FromSeconds(8));
					latitude = position.Latitude.ToString();
				}
				catch (Exception ex)
				{
					Console.WriteLine("Unable to get location, may need to increase timeout: " + ex);
				}
			}

			return latitude;
		}

		private static string longitude;
		/// <summary>
		/// Mirrors getDeviceLatitude for the longitude field, with the same caching, retry and
		/// failure behaviour.
		/// </summary>
		public static async Task<string> getDeviceLongitude()
		{
            if (longitude == null && CrossGeolocator.Current.IsGeolocationEnabled)
			{
				try
				{
				    var position = await geolocator.GetPositionAsync(TimeSpan.FromSeconds(8));
			        longitude = position.Longitude.ToString();
				}
				catch (Exception ex)
				{
                    Console.WriteLine("Unable to get location, may need to increase timeout: " + ex);
				}
			}

			return longitude;
		}

        /// <summary>
        /// Picks the layout by an exact, case-sensitive match on block.type; an unmatched type
        /// yields an empty StackLayout. block.data is read as a JObject for text, link, photo,
        /// gallery and video, re-parsed as a list for contacts, and cast to a JArray for children.
        /// navi is needed only by gallery and children taps, and listenerEventi only by children
        /// taps.
        /// </summary>
        public static Layout<View> getBlock(Content block, INavigation navi, IGestisciEventi listenerEventi)
        {
            if (block.type.Equals("text"))
            {
                StackLayout textBlock = new StackLayout();
                textBlock.BackgroundColor = Color.White;
                textBlock.Padding = new Thickness(30, 30, 30, 30);
                textBlock.HorizontalOptions = LayoutOptions.FillAndExpand;
                textBlock.VerticalOptions = LayoutOptions.FillAndExpand;

                // The "html" value is passed to the label unchanged.
                var text = ((JObject)block.data)["html"].Value<string>();

                var label = new HtmlLabel()
                {
                    TextColor = Color.FromRgb(0, 59, 70),
                    FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null),
                    Text = text,
                };

                textBlock.Children.Add(label);
                return textBlock;
            }
            else if(block.type.Equals("link"))
            {
                RelativeLayout linkBlock = new RelativeLayout();
                linkBlock.BackgroundColor = Color.White;
                linkBlock.HeightRequest = 250;
                linkBlock.HorizontalOptions = LayoutOptions.FillAndExpand;

                // The display width goes into the image URL query so the server can size the
                // picture to the screen.
                var display = XLabs.Ioc.Resolver.Resolve<XLabs.Platform.Device.IDevice>().Display;

                var data = (JObject)block.data;

                var pic = data["pic"].Value<string>();
                var label = data["label"].Value<string>();
                var linkUrl = data["url"].Value<string>();

                if (!linkUrl.StartsWith("http://") && !linkUrl.StartsWith("https://"))
                    linkUrl = "http://" + linkUrl;

                var image = new Image();
                image.HeightRequest = 250;
                image.Aspect = Aspect.AspectFill;
                // With baseUrl "B", pic "img/a.jpg" and a display width of 1080, this yields
                // "B/img/a.jpg?w=1080&h=250&f=0"; the height matches the fixed 250 block height.
                image.Source = baseUrl + "/" + pic + "?w=" + display.Width.ToString() + "&h=" + 250.ToString() + "&f=0";

                RelativeLayout linkLabelBlock = new RelativeLayout();
                // Alpha 153 of 255 gives a white strip about 60% opaque over the picture.
                linkLabelBlock.BackgroundColor = Color.FromRgba(255, 255, 255, 153);
                linkLabelBlock.HeightRequest = 80;
                linkLabelBlock.HorizontalOptions = LayoutOptions.FillAndExpand;

                var imageLabel = new Label();
                imageLabel.HeightRequest = 80;
                imageLabel.VerticalTextAlignment = TextAlignment.Center;
                imageLabel.HorizontalTextAlignment = TextAlignment.Center;
                imageLabel.FontSize = 18;
                imageLabel.TextColor = Color.FromRgb(0, 59, 70);
                imageLabel.Text = label;
                imageLabel.FontFamily = Device.OnPlatform("Rubik-Medium", "Rubik-Medium.ttf#Rubik-Medium", null);

                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.NumberOfTapsRequired = 1;
                // The handler captures linkUrl after the scheme has been added, so the browser
                // always gets the normalized address.
                tapGestureRecognizer.Tapped += (s, e) =>
                {
                    CrossShare.Current.OpenBrowser(linkUrl);
                };

                // The recognizer is attached to both the strip and the label that covers it, so a
                // tap anywhere on the bottom strip opens the link. The picture above the strip has
                // no recognizer.
                linkLabelBlock.GestureRecognizers.Add(tapGestureRecognizer);
                imageLabel.GestureRecognizers.Add(tapGestureRecognizer);

                linkBlock.Children.Add(image, Constraint.Constant(0), Constraint.Constant(0),
                                        Constraint.RelativeToParent(parent => parent.Width),
                                        Constraint.RelativeToParent(parent => parent.Height));

                // The y offset of 250 - 80 = 170 puts the 80-high strip at the bottom of the
                // 250-high block. It is a constant, so it assumes the block is actually laid out
                // 250 high.
                linkBlock.Children.Add(linkLabelBlock, Constraint.Constant(0), Constraint.Constant(250 - 80),
                                        Constraint.RelativeToParent(parent => parent.Width),
                                        Constraint.Constant(80));

                // Added last, in the same rectangle as the strip, so the text is drawn above the
                // translucent strip.
                linkBlock.Children.Add(imageLabel, Constraint.Constant(0), Constraint.Constant(250 - 80),
                                        Constraint.RelativeToParent(parent => parent.Width),
                                        Constraint.Constant(80));

                return linkBlock;
            }
            else if(block.type.Equals("photo"))
            {
                StackLayout photoBlock = new StackLayout();
                photoBlock.BackgroundColor = Color.White;
                photoBlock.HeightRequest = 250;
                photoBlock.HorizontalOptions = LayoutOptions.Fill;

                var display = XLabs.Ioc.Resolver.Resolve<XLabs.Platform.Device.IDevice>().Display;

                var data = (JObject)block.data;

                // Same sizing query as the link block. AspectFit here shows the whole photo,
                // letterboxed if needed, while the link and gallery blocks use AspectFill and
                // crop.
                var url = baseUrl + "/" + data["url"].Value<string>() + "?w=" + display.Width.ToString() + "&h=" + 250.ToString() + "&f=0";

                Image image = new Image()
                {
                    HeightRequest = 250,
                    Aspect = Aspect.AspectFit,
                    Source = url
                };


                photoBlock.Children.Add(image);

                return photoBlock;
            }
            else if(block.type.Equals("gallery"))
            {
                RelativeLayout galleryBlock = new RelativeLayout();
                galleryBlock.BackgroundColor = Color.White;
                galleryBlock.HeightRequest = 250;
                galleryBlock.HorizontalOptions = LayoutOptions.FillAndExpand;

                var display = XLabs.Ioc.Resolver.Resolve<XLabs.Platform.Device.IDevice>().Display;

                var data = (JObject)block.data;

                // The photos array is re-serialized and deserialized into ContentImage objects. At
                // least one photo is required, because the cover reads images[0] and an empty list
                // throws ArgumentOutOfRangeException.
                IList<ContentImage> images = JsonConvert.DeserializeObject<IList<ContentImage>>(data["photos"].ToString());

                // The cover is the first photo, resized for the 250-high block.
                var url = baseUrl + "/" + images[0].url + "?w=" + display.Width.ToString() + "&h=" + 250.ToString() + "&f=0";

                Image galleryImage = new Image()
                {
                    HeightRequest = 250,
                    Aspect = Aspect.AspectFill,
                    Source = url
                };

                RelativeLayout galleryBtnBlock = new RelativeLayout();
                galleryBtnBlock.BackgroundColor = Color.FromRgba(255, 255, 255, 153);
                // The overlay spans the whole 250-high block, unlike the link strip, so a tap
                // anywhere on the gallery opens it.
                galleryBtnBlock.HeightRequest = 250;
                galleryBtnBlock.HorizontalOptions = LayoutOptions.FillAndExpand;

                Image galleryBtnImage = new Image()
                {
                    Aspect = Aspect.AspectFit,
                    Source = "ic_search"
                };

                // Full-size Image views are built once, from URLs without the sizing query. The
                // same instances are handed to the gallery page on every tap.
                List<Image> galleryImages = new List<Image>();

                foreach (ContentImage i in images)
                {
                    Image image = new Image()
                    {
                        Aspect = Aspect.AspectFill,
                        Source = baseUrl + "/" + i.url
                    };

                    galleryImages.Add(image);
                }

                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.NumberOfTapsRequired = 1;
                tapGestureRecognizer.Tapped += (s, e) =>
                {
                    ImageGalleryPage iPage = new ImageGalleryPage(galleryImages);

                    // The second argument of PushAsync is the animated flag.
                    navi.PushAsync(iPage, App.needAnimation());
                };

                galleryBtnBlock.GestureRecognizers.Add(tapGestureRecognizer);
                galleryBtnImage.GestureRecognizers.Add(tapGestureRecognizer);

                galleryBlock.Children.Add(galleryImage, Constraint.Constant(0), Constraint.Constant(0),
                                            Constraint.RelativeToParent(parent => parent.Width),
                                            Constraint.RelativeToParent(parent => parent.Height));

                galleryBlock.Children.Add(galleryBtnBlock, Constraint.Constant(0), Constraint.Constant(0),
                                            Constraint.RelativeToParent(parent => parent.Width),
                                            Constraint.RelativeToParent(parent => parent.Height));

                // Only x and y are constrained, so the icon takes its natural size. 45 / 4 is
                // integer division giving 11, so on a 360 by 250 block the icon's corner lands at
                // (169, 114).
                galleryBlock.Children.Add(galleryBtnImage, Constraint.RelativeToParent(parent => (parent.Width / 2) - (45 / 4)),
                                                            Constraint.RelativeToParent(parent => (parent.Height / 2) - (45 / 4)));
               
                return galleryBlock;
            }
            else if(block.type.Equals("video"))
            {
                RelativeLayout videoBlock = new RelativeLayout();
                videoBlock.BackgroundColor = Color.White;
                videoBlock.HeightRequest = 250;
                videoBlock.HorizontalOptions = LayoutOptions.FillAndExpand;

                var display = XLabs.Ioc.Resolver.Resolve<XLabs.Platform.Device.IDevice>().Display;

                var data = (JObject)block.data;

                // Unlike the other blocks, the preview is used as given, with no baseUrl prefix or
                // sizing query. The video itself is opened in the browser, not played in the
                // block.
                var previewUrl = data["preview"].Value<string>();
                var videoUrl = data["url"].Value<string>();

                Image previewImage = new Image()
                {
                    HeightRequest = 250,
                    Aspect = Aspect.AspectFill,
                    Source = previewUrl
                };

                RelativeLayout videoBtnBlock = new RelativeLayout();
                videoBtnBlock.BackgroundColor = Color.FromRgba(255, 255, 255, 153);
                videoBtnBlock.HeightRequest = 250;
                videoBtnBlock.HorizontalOptions = LayoutOptions.FillAndExpand;

                Image videoBtnImage = new Image()
                {
                    Aspect = Aspect.AspectFit,
                    Source = "ic_play"
                };


                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.NumberOfTapsRequired = 1;
                tapGestureRecognizer.Tapped += (s, e) =>
                {
                    CrossShare.Current.OpenBrowser(videoUrl);
                };

                videoBtnBlock.GestureRecognizers.Add(tapGestureRecognizer);
                videoBtnImage.GestureRecognizers.Add(tapGestureRecognizer);

                videoBlock.Children.Add(previewImage, Constraint.Constant(0), Constraint.Constant(0),
                                            Constraint.RelativeToParent(parent => parent.Width),
                                            Constraint.RelativeToParent(parent => parent.Height));

                videoBlock.Children.Add(videoBtnBlock, Constraint.Constant(0), Constraint.Constant(0),
                                            Constraint.RelativeToParent(parent => parent.Width),
                                            Constraint.RelativeToParent(parent => parent.Height));

                // 44 / 2 is 22, so on a 360 by 250 block the play icon's corner is at (158, 103),
                // which centres an icon 44 units wide.
                videoBlock.Children.Add(videoBtnImage, Constraint.RelativeToParent(parent => (parent.Width / 2) - (44 / 2)),
                                                        Constraint.RelativeToParent(parent => (parent.Height / 2) - (44 / 2)));

                return videoBlock;
            }
            else if(block.type.Equals("contacts"))
            {
                StackLayout mainContactsBlock = new StackLayout
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(0, 0, 0, 0),
                    Spacing = 0,
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };

                // The list view is bound to this collection, so items added in the loop below
                // appear in it.
                var contattiList = new ObservableCollection<ContattiListItem>();

                ContattiListView _contattiListView = new ContattiListView(ListViewCachingStrategy.RecycleElement, contattiList);

                _contattiListView.SeparatorVisibility = SeparatorVisibility.None;

                // Each entry produces at most one row, with email taking precedence over phone and
                // phone over website. An entry with none of these keys is skipped. For string
                // values, JToken.ToString returns the text without JSON quotes.
                var data = JsonConvert.DeserializeObject<IList<JObject>>(block.data.ToString());

                foreach (var d in data)
                {
                    if(d["email"] != null)
                    {
                        ContattiListItem item = new ContattiListItem();
                        // These mode strings are the keys the selection handler compares against,
                        // so the two places must stay in step.
                        item.ContactMode = "EMAIL";
                        item.ContactDetail = d["email"].ToString();
                        item.ContactImage = "ic_email";
                        contattiList.Add(item);
                    }
                    else if (d["phone"] != null)
                    {
                        ContattiListItem item = new ContattiListItem();
                        item.ContactMode = "TELEFONO";
                        item.ContactDetail = d["phone"].ToString();
                        item.ContactImage = "ic_telephone";
                        contattiList.Add(item);
                    }
                    else if (d["website"] != null)
                    {
                        ContattiListItem item = new ContattiListItem();
                        item.ContactMode = "SITO WEB";
                        item.ContactDetail = d["website"].ToString();
                        item.ContactImage = "ic_world";
                        contattiList.Add(item);
                    }
                }

                // Clearing SelectedItem at the end raises ItemSelected again with no selection,
                // and the null check makes that second call a no-op. Clearing it also lets the
                // same row be tapped twice in a row.
                _contattiListView.ItemSelected += (object sender, SelectedItemChangedEventArgs args) =>
                {
                    if (_contattiListView.SelectedItem != null)
                    {
                        ContattiListItem item = (sender as ContattiListView).SelectedItem as ContattiListItem;

                        // Email opens a mailto: URI and phone a tel: URI through the OS; the
                        // website goes to the browser as stored, with no scheme added.
                        if (item.ContactMode.Equals("EMAIL"))
                            Device.OpenUri(new Uri("mailto:" + item.ContactDetail));
                        else if (item.ContactMode.Equals("TELEFONO"))
                            Device.OpenUri(new Uri("tel:" + item.ContactDetail));
                        else if (item.ContactMode.Equals("SITO WEB"))
                            CrossShare.Current.OpenBrowser(item.ContactDetail);

                    }
                    _contattiListView.SelectedItem = null;
                };

                // A one-unit grey line acting as a divider above the list.
                StackLayout spaceBlock = new StackLayout
                {
                    BackgroundColor = Color.FromRgb(240, 242, 243),
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                mainContactsBlock.Children.Add(spaceBlock);
                mainContactsBlock.Children.Add(_contattiListView);

                return mainContactsBlock;
            }
            else if(block.type.Equals("children"))
            {
                StackLayout childrenBlock = new StackLayout()
                {
                    Padding = new Thickness(0, 20, 0, 20),
                    BackgroundColor = Color.White,
                };

                // Each element is an object whose Image, Subscribed, Date, Hour, Title and
                // Distance keys are optional. ID is read only when the row is tapped, and then it
                // is required.
                JArray jsonArray = ((JArray)block.data);

                int sottoeventiCount = jsonArray.Count;

                if (sottoeventiCount > 0)
                {
                    Label subEventLabel = new Label
                    {
                        BackgroundColor = Color.White,
                        FontSize = 26,
                        TextColor = Color.FromRgb(0, 59, 70),
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontFamily = Device.OnPlatform("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null)
                    };

                    // Chooses singular or plural heading text; a count of 3 gives "Scopri i 3
                    // sottoeventi". With no children the block is just padding.
                    if (sottoeventiCount == 1)
                        subEventLabel.Text = "Scopri il sottoevento";
                    else
                        subEventLabel.Text = "Scopri i " + sottoeventiCount + " sottoeventi";

                    childrenBlock.Children.Add(subEventLabel);
                }

                for (int i = 0; i < sottoeventiCount; i++)
                {
                    JToken single = jsonArray[i];

                    Image maskImage = new Image
                    {
                        Aspect = Aspect.AspectFit
                    };

                    // Alternates by index parity: row 0 gets "event_list_mask_alternate" on a grey
                    // background, and row 1 gets "event_list_mask" on white.
                    maskImage.Source = (i % 2 == 1) ? "event_list_mask" : "event_list_mask_alternate";

                    Image eventImage = new Image()
                    {
                        HeightRequest = 65,
                        WidthRequest = 60,
                        Aspect = Aspect.AspectFill
                    };

                    if (single["Image"] != null)
                    {
                        eventImage.Source = baseUrl + "/" + single["Image"].ToString();
                    }

                    RelativeLayout imageLayout = new RelativeLayout()
                    {
                        HeightRequest = 71,
                        WidthRequest = 64,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center
                    };

                    Image checkImage = new Image()
                    {
                        Aspect = Aspect.AspectFit,
                        Source = "eventscheckyes"
                    };

                    // The 60 by 65 picture sits at (2, 3) inside the 64 by 71 frame. The mask is
                    // added after it and covers the whole frame, so it is drawn on top with a
                    // 2-unit side margin and a 3-unit top and bottom margin.
                    imageLayout.Children.Add(eventImage,
                        Constraint.Constant(2),
                        Constraint.Constant(3),
                        Constraint.Constant(60),
                        Constraint.Constant(65));

                    imageLayout.Children.Add(maskImage,
                        Constraint.Constant(0),
                        Constraint.Constant(0),
                        Constraint.Constant(64),
                        Constraint.Constant(71));

                    // Subscribed must be a boolean token when present. The 24 by 24 check badge is
                    // pinned to the frame's top-right corner.
                    if (single["Subscribed"] != null && single["Subscribed"].Value<bool>())
                    {
                        imageLayout.Children.Add(checkImage,
                                                Constraint.RelativeToParent(parent => parent.Width - 24),
                                                Constraint.Constant(0),
                                                Constraint.Constant(24),
                                                Constraint.Constant(24));
                    }

                    Label dateLabel = new Label()
                    {
                        FontSize = 13,
                        TextColor = Color.FromRgb(0, 59, 70),
                        HorizontalOptions = LayoutOptions.Start,
                        FontFamily = Device.OnPlatform("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null)
                    };

                    if (single["Date"] != null)
                    {
                        dateLabel.Text = single["Date"].ToString();
                    }

                    Image clockImage = new Image
                    {
                        Aspect = Aspect.AspectFit,
                        Source = "ic_clock",
                        HorizontalOptions = LayoutOptions.EndAndExpand
                    };

                    Label hourLabel = new Label()
                    {
                        FontSize = 13,
                        TextColor = Color.FromRgba(0, 59, 70, 128),
                        FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
                    };

                    if (single["Hour"] != null)
                    {
                        hourLabel.Text = single["Hour"].ToString();
                    }

                    StackLayout dateLayout = new StackLayout()
                    {
                        Spacing = 4,
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };

                    dateLayout.Children.Add(dateLabel);
                    dateLayout.Children.Add(clockImage);
                    dateLayout.Children.Add(hourLabel);

                    Label eventLabel = new Label()
                    {
                        FontSize = 16,
                        TextColor = Color.FromRgb(0, 59, 70),
                        FontFamily = Device.OnPlatform("Rubik-Light", "Rubik-Light.ttf#Rubik-Light", null)
                    };

                    if (single["Title"] != null)
                    {
                        eventLabel.Text = single["Title"].ToString();
                    }

                    Image arrowImage = new Image
                    {
                        Aspect = Aspect.AspectFit,
                        Source = "ic_arrow",
                        HorizontalOptions = LayoutOptions.EndAndExpand
                    };

                    StackLayout titleLayout = new StackLayout()
                    {
                        Spacing = 8,
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };

                    titleLayout.Children.Add(eventLabel);
                    titleLayout.Children.Add(arrowImage);

                    Label distanceLabel = new Label()
                    {
                        FontSize = 13,
                        TextColor = Color.FromRgb(201, 144, 54),
                        FontFamily = Device.OnPlatform("Rubik-Regular", "Rubik-Regular.ttf#Rubik-Regular", null)
                    };

                    if (single["Distance"] != null)
                    {
                        // Keeps only the text before the first comma, so "12,57" is shown as "12
                        // km"; a value with no comma is shown whole.
                        distanceLabel.Text = single["Distance"].ToString().Split(',')[0] + " km";
                    }
                    else
                    {
                        // Fallback text shown when the entry has no Distance.
                        distanceLabel.Text = "Distanza n.d.";
                    }

                    StackLayout distanceLayout = new StackLayout()
                    {
                        Padding = new Thickness(0, 0, 0, 0),
                        Spacing = 8,
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };

                    distanceLayout.Children.Add(distanceLabel);

                    StackLayout textLayout = new StackLayout()
                    {

                        Padding = new Thickness(16, 0, 0, 0),
                        Spacing = 8,
                        Orientation = StackOrientation.Vertical,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };

                    textLayout.Children.Add(titleLayout);
                    textLayout.Children.Add(dateLayout);
                    textLayout.Children.Add(distanceLayout);

                    Color backgroundColor = Color.Transparent;
                    if (i % 2 == 1)
                        backgroundColor = Color.White;
                    else
                        backgroundColor = Color.FromRgb(240, 242, 243);

                    StackLayout outerLayout = new StackLayout()
                    {
                        Padding = new Thickness(16, 16, 16, 16),
                        Spacing = 0,
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };

                    outerLayout.Children.Add(imageLayout);
                    outerLayout.Children.Add(textLayout);

                    outerLayout.BackgroundColor = backgroundColor;

                    // The row index is stored on the row itself and read back from the sender in
                    // the tap handler. A lambda capturing the for-loop variable i would see its
                    // final value, so every row would resolve to the same index.
                    outerLayout.BindingContext = new Tag { tag = i };

                    childrenBlock.Children.Add(outerLayout);

                    TapGestureRecognizer outerLayoutTapRecognizer = new TapGestureRecognizer();
                    outerLayoutTapRecognizer.NumberOfTapsRequired = 1;

                    outerLayoutTapRecognizer.Tapped += (s, e) =>
                    {
                        var selectedItem = (Tag)((StackLayout)s).BindingContext;

                        // ID is converted through its string form, so a missing key or a
                        // non-numeric value throws here on tap. false.ToString() passes the string
                        // "False".
                        DettaglioEvento det_evento = new DettaglioEvento(Convert.ToInt32(((JObject)jsonArray[selectedItem.tag])["ID"].ToString()), false.ToString(), listenerEventi);

                        navi.PushAsync(det_evento, App.needAnimation());
                    };

                    outerLayout.GestureRecognizers.Add(outerLayoutTapRecognizer);
                }


                return childrenBlock;
            }

            return new StackLayout();
        }

        /// <summary>
        /// Returns whatever is cached: null before the first read, or while the last read returned
        /// null.
        /// </summary>
        public static List<AssociazioneCategory> getAssociazioniCategories()
        {
            return associazioniCategories;
        }

        public static async Task<bool> readAssociazioniCategories()
        {
            // While the service call is awaited, other callers see an empty list instead of null.
            // The result then replaces the list.
            associazioniCategories = new List<AssociazioneCategory>();

            associazioniCategories = await Services.readAssociazioniCategories(null);

            // True only when the service returned a list, even an empty one.
            return (associazioniCategories != null);
        }

        /// <summary>
        /// Loads the categories on first use, blocking the calling thread until the read finishes;
        /// an exception from the read surfaces from Wait wrapped in an AggregateException. If the
        /// list is still null afterwards, the lookup runs over an empty list and returns null, as
        /// it does for an unknown ID.
        /// </summary>
        public static AssociazioneCategory getAssociazioneCategory(int categoryID)
        {
            if(associazioniCategories == null)
            {
                Task.Run(async () =>
                {

                    await Utils.readAssociazioniCategories();

                }).Wait();
            }

            foreach (AssociazioneCategory c in associazioniCategories ?? new List<AssociazioneCategory>())
            {
                if (c.ID == categoryID)
                    return c;
            }

            return null;
        }

        /// <summary>
        /// Filled only by readEventiCategories; nothing here loads it on demand.
        /// </summary>
        private static List<EventoCategory> eventiCategories;
        
        public static List<EventoCategory> getEventiCategories()
        {
            return eventiCategories;
        }

        public static async Task<bool> readEventiCategories()
        {
            string ID = "00000000-0000-0000-0000-000000000000";

            // As with the association categories, callers see an empty list during the await,
            // which the service result then replaces.
            eventiCategories = new List<EventoCategory>();

            eventiCategories = await Services.readEventiCategories(ID);

            return (eventiCategories != null);
        }

        /// <summary>
        /// Unlike getAssociazioneCategory, this does not load on demand: it needs
        /// readEventiCategories to have completed with a non-null list, since enumerating null
        /// throws NullReferenceException. It returns the first category with a matching ID, or
        /// null.
        /// </summary>
        public static EventoCategory getEventoCategory(int categoryID)
        {
            foreach (EventoCategory c in eventiCategories)
            {
                if (c.ID == categoryID)
                    return c;
            }

            return null;
        }

        /// <summary>
        /// Prefix for every server image path built in getBlock. It stays null until getBaseUrl
        /// completes, and string concatenation treats null as empty.
        /// </summary>
        private static string baseUrl;

        /// <summary>
        /// async void, so the caller cannot await the fetch; baseUrl is assigned only when
        /// Services.getBaseUrl completes.
        /// </summary>
        private static async void getBaseUrl()
        {
            baseUrl = await Services.getBaseUrl();
        }
    }
}
