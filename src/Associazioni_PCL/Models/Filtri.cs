// The items of the filter panels and of the category list (they notify their changes), and what Realm keeps.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Realms;

namespace Associazioni_PCL
{
	public class Notificante : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
		{
			field = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}

	public class FilterItem : Notificante
	{
		string text;
		bool check;
		public string Text { get { return text; } set { Set(ref text, value); } }
		public int sezione { get; set; }
		public int id { get; set; }
		public bool isChecked { get { return check; } set { Set(ref check, value); } }
	}

	public class CategorieListItem : Notificante
	{
		string titolo, numero, immagine;
		public int id { get; set; }
		public string title { get { return titolo; } set { Set(ref titolo, value); } }
		public string eventsNum { get { return numero; } set { Set(ref numero, value); } }
		public string checkImg { get { return immagine; } set { Set(ref immagine, value); } }
		public bool isSelected { get; set; }
		public string imageUrl { get; set; }
	}

	public class EventoCategory : RealmObject
	{
		public int ID { get; set; }
		public int? ParentID { get; set; }
		public string Name { get; set; }
		public string Image { get; set; }
		public int EventNumber { get; set; }
	}

	public class FiltriUtente : RealmObject
	{
		public string CategorieAssociazioni { get; set; }
		public string OrdineAssociazioni { get; set; }
		public bool CategorieEventiPreferite { get; set; }
		public string CategorieEventi { get; set; }
		public string OrdineEventi { get; set; }
	}
}
