/*
 * A map page with one pin at an event's or an association's coordinates, labelled with its title
 * or name; both public constructors pass through to the private one.
 */
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Associazioni_PCL;

namespace Associazioni
{
    public class Mappa : ContentPage
    {
        public Mappa(EventiDetailItem evento) : this(evento.Title, evento.Position.Latitude, evento.Position.Longitude)
        {
        }

        public Mappa(AssociazioneDetailItem associazione) : this(associazione.Name, associazione.Position.Latitude, associazione.Position.Longitude)
        {
        }

        Mappa(string titolo, string latitudine, string longitudine)
        {
            Title = "Mappa";

            var map = new Map
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The coordinates arrive as strings; commas are turned into dots before an
            // invariant-culture parse, so "45,46" gives 45.46, and text that is not a number
            // throws.
            var posizione = new Xamarin.Forms.GoogleMaps.Position(
                double.Parse(latitudine.Replace(',', '.'), CultureInfo.InvariantCulture),
                double.Parse(longitudine.Replace(',', '.'), CultureInfo.InvariantCulture));
            map.Pins.Add(new Pin { Label = titolo, Position = posizione });

            Content = map;
        }
    }
}
