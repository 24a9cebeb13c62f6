/*
 * Builds the side menu's entries in a fixed order. Three browsing pages come first, then account
 * entries chosen from the user_logged flag stored in Application.Current.Properties, then Info.
 * The list is filled once in the constructor, so it reflects the login state at the moment it is
 * created.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace Associazioni
{
    public class MenuListData : List<MenuItem>
    {
        public MenuListData()
        {
            Add(new MenuItem()
            {
                Title = "Associazioni",
                IconSource = "contacts.png",
                TargetType = typeof(AssociazioniPage),
                isLogout = false
            });

            Add(new MenuItem()
            {
                Title = "Eventi",
                IconSource = "contacts.png",
                TargetType = typeof(EventiPage),
                isLogout = false
            });

            Add(new MenuItem()
            {
                Title = "Messaggi",
                IconSource = "leads.png",
                TargetType = typeof(MessaggiPage),
                isLogout = false
            });

            // A missing key is treated like a false flag, and in both cases only a Login entry is
            // added.
            if (Application.Current.Properties.ContainsKey("user_logged"))
            {
                // Convert.ToBoolean accepts a stored bool or a "True"/"False" string, and a null
                // value counts as false.
                if (Convert.ToBoolean(Application.Current.Properties["user_logged"]))
                {
                    Add(new MenuItem()
                    {
                        Title = "Profilo",
                        IconSource = "accounts.png",
                        TargetType = typeof(ProfiloPage),
                        isLogout = false
                    });

                    // This is the only entry with isLogout set to true.
                    Add(new MenuItem()
                    {
                        Title = "Logout",
                        IconSource = "opportunities.png",
                        TargetType = typeof(LogoutPage),
                        isLogout = true
                    });
                }
                else
                {
                    Add(new MenuItem()
                    {
                        Title = "Login",
                        IconSource = "accounts.png",
                        TargetType = typeof(LoginPage),
                        isLogout = false
                    });
                }
            } else
            {
                Add(new MenuItem()
                {
                    Title = "Login",
                    IconSource = "accounts.png",
                    TargetType = typeof(LoginPage),
                    isLogout = false
                });
            }

            // Info is always last, so a logged-in user gets six entries and anyone else gets five.
            Add(new MenuItem()
            {
                Title = "Info",
                IconSource = "opportunities.png",
                TargetType = typeof(InfoPage),
                isLogout = false
            });
        }
    }
}
