using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.ui
{
    public partial class PageAppointment : ContentPage, IDisposable
    {
        private void CheckToolbarItem()
        {
            // The snapshot is taken before clearing, so every item that was in the toolbar is
            // examined once and kept only if its rule allows it.
            listToolbarItems = new List<ToolbarItem>(ToolbarItems);
            ToolbarItems.Clear();

            foreach(ToolbarItem item in listToolbarItems)
            { 

                switch (item.StyleId)
                {
                    case "tiPhone":
                        ToolbarItems.Add(item);
                        break;
                    case "tiDataInsured":
                        ToolbarItems.Add(item);
                        break;
                    case "tiDelete":
                        if (!Appointment.isLocal)
                            break;
                        ToolbarItems.Add(item);
                        break;
                    case "tiUpdate":
                        // Update shows on UWP always, and on WPF only for appointments that exist
                        // on the server; every other platform skips it.
                        if (Device.RuntimePlatform != "UWP" && (Device.RuntimePlatform != "WPF" || Appointment.isLocal))
                            break;
                        ToolbarItems.Add(item);
                        break;
                    case "tiShare":
                        if (Device.RuntimePlatform == "WPF")
                            break;
                        ToolbarItems.Add(item);
                        break;
                    case "tiReject":
                        if (Appointment.isLocal)
                            break;
                        ToolbarItems.Add(item);
                        break;
                    case "tiVehicle":
                        if (Appointment.isLocal)
                            break;
                        ToolbarItems.Add(item);
                        break;
                    case "tiListBudgets":
                        if (Device.RuntimePlatform != "WPF")
                        {
                            if (option_ActivateBudget)
                            {
                                ToolbarItems.Add(item);
                                // The handler is attached each time this method keeps the budgets
                                // item, so repeated calls add it again.
                                tiListBudgets.Clicked += TiListBudget_Clicked;
                            }
                        }
                        else
                            ToolbarItems.Remove(item);
                        break;

                    // Any item whose StyleId matches no case is dropped from the toolbar.
                    default:
                        break;
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // The flag only records disposal; nothing else is released here.
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }


}
