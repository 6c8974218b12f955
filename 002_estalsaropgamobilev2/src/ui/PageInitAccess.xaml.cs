/*
 * Entry screen whose two buttons each push a new page, registration or login, onto the navigation
 * stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageInitAccess : ContentPage
    {
        public PageInitAccess()
        {
            // Must precede the handler wiring below, because btPageLogin and btPageRegister come
            // from the compiled XAML and stay null until it runs.
            InitializeComponent();
            btPageLogin.Clicked += BtPageLogin_Clicked; ;
            btPageRegister.Clicked += BtPageRegister_Clicked; ;
        }

        private void BtPageRegister_Clicked(object sender, EventArgs e)
        {
            PageRegister pageRegister = new PageRegister();
            Navigation.PushAsync(pageRegister);
        }


        private void BtPageLogin_Clicked(object sender, EventArgs e)
        {
            PageLogin pageLogin = new PageLogin(null, null);
            Navigation.PushAsync(pageLogin);
        }

        
    }
}
