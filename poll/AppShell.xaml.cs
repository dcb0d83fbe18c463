/*
 * Sets up the app's navigation shell, which binds to itself and, during construction, registers
 * every route in its dictionary with Xamarin.Forms routing.
 */
using System;
using System.Collections.Generic;
using poll.Views;
using Xamarin.Forms;

namespace poll
{
    public partial class AppShell : Xamarin.Forms.Shell
    {
        public Dictionary<string, Type> Routes { get { return routes; } }
        private Dictionary<string, Type> routes = new Dictionary<string, Type>();

        public AppShell()
        {
            InitializeComponent();
            // Binding to itself lets the XAML bind to members such as Routes.
            BindingContext = this;
            RegisterRoutes();
        }

        private void Current_Navigating(object sender, ShellNavigatingEventArgs e)
        {
        }

        /// <summary>
        /// Only entries already in routes when this runs get registered, so entries added
        /// afterwards are not navigable by this method.
        /// </summary>
        private void RegisterRoutes()
        {
            foreach (KeyValuePair<string, Type> item in routes)
            {
                Routing.RegisterRoute(item.Key, item.Value);
            }
        }
    }
}
