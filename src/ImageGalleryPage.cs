/*
 * A gallery page that stacks the given images in a scroll view, each one preceded by a "Foto i di
 * n" caption, so three images get captions "Foto 1 di 3" to "Foto 3 di 3".
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Associazioni
{
    public class ImageGalleryPage : ContentPage
    {
        public ImageGalleryPage(List<Image> images)
        {
            Title = "Galleria";
            BackgroundColor = Color.Black;

            var imagesLayout = new StackLayout { Spacing = 8, Padding = new Thickness(0, 8, 0, 8) };
            for (int i = 0; i < images.Count; i++)
            {
                imagesLayout.Children.Add(new Label { TextColor = Color.White, FontSize = 13, Margin = new Thickness(16, 0, 16, 0), Text = "Foto " + (i + 1) + " di " + images.Count });
                // The images passed in are changed in place and set to a height of 250.
                images[i].HeightRequest = 250;
                imagesLayout.Children.Add(images[i]);
            }

            Content = new ScrollView { Content = imagesLayout };
        }
    }
}
