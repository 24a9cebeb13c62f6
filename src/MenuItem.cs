/*
 * Data for one menu entry: its label, icon file, target page type, and whether it is the logout
 * entry.
 */
using System;
using Xamarin.Forms;

namespace Associazioni
{
    public class MenuItem
    {
        public string Title { get; set; }
        public string IconSource { get; set; }
        public Type TargetType { get; set; }
        public bool isLogout { get; set; }
    }
}
