/*
 * Splits the dashboard's appointments into the two on-screen lists, searches them by address and
 * handles the toolbar, refresh and tap events. fillList rebuilds both lists and the locations list
 * from a source sequence. The search and reset paths both call it, passing the cached _list either
 * filtered or whole. Dispose removes the page's "refresh" subscription on the shared Parameters
 * instance.
 */
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.pgamobile.v2.interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace es.talsaro.pgamobile.v2.ui
{
    public partial class PageDashboard : TabbedPage, IDisposable
    {
        /// <summary>
        /// Clears all three collections first, so each call fully replaces their contents.
        /// Appointments whose LocalStatus is not InProgress are skipped entirely.
        /// </summary>
        private void fillList(IEnumerable<IDTOAppointment> listIDTOAppointment)
        {
            Appointments.Clear(); AppointmentsNoDate.Clear();
            listIDTO_Locations.Clear();
            foreach (var reg in listIDTOAppointment)
            {
                if (reg.LocalStatus == EAppointmentState.InProgress)
                {

                    // An appointment with no provider UID is treated as local. Local ones never
                    // appear in the no-date list.
                    if (string.IsNullOrWhiteSpace(reg.UIDProvider))
                        reg.isLocal = true;
                    else
                        reg.isLocal = false;

                    DateTime dt, df;
                    // Only appointments without an agreed time that are not local go to
                    // AppointmentsNoDate, filtered by that list's own picker.
                    if (!reg.AgreedAppointment && !reg.isLocal)
                    {
                        if (pkSeePartBySelecctionNoDate.SelectedItem.ToString() == "Partes para hoy")
                        {
                            dt = DateTime.Now; df = DateTime.Now.AddDays(1);
                            // The window runs from today's midnight to the midnight N days ahead,
                            // both inclusive. For "today", an appointment at 09:00 today is kept,
                            // and so is one at exactly 00:00 tomorrow. Any unrecognised picker
                            // text keeps everything.
                            if (reg.FromDateTime >= dt.Date && reg.FromDateTime <= df.Date)
                                AppointmentsNoDate.Add(reg);
                        }
                        else if (pkSeePartBySelecctionNoDate.SelectedItem.ToString() == "Partes de los próximos 7 días")
                        {
                            dt = DateTime.Now; df = DateTime.Now.AddDays(7);
                            if (reg.FromDateTime >= dt.Date && reg.FromDateTime <= df.Date)
                                AppointmentsNoDate.Add(reg);
                        }
                        else if (pkSeePartBySelecctionNoDate.SelectedItem.ToString() == "Partes de los próximos 30 días")
                        {
                            dt = DateTime.Now; df = DateTime.Now.AddDays(30);
                            if (reg.FromDateTime >= dt.Date && reg.FromDateTime <= df.Date)
                                AppointmentsNoDate.Add(reg);
                        }
                        else
                            AppointmentsNoDate.Add(reg);
                    }
                    // The main list applies its own picker to every in-progress appointment,
                    // including those also added to the no-date list.
                    if (pkSeePartBySelecction.SelectedItem.ToString() == "Partes para hoy")
                    {
                        dt = DateTime.Now; df = DateTime.Now.AddDays(1);
                        if (reg.FromDateTime >= dt.Date && reg.FromDateTime <= df.Date)
                            Appointments.Add(reg);
                    }
                    else if (pkSeePartBySelecction.SelectedItem.ToString() == "Partes de los próximos 7 días")
                    {
                        dt = DateTime.Now; df = DateTime.Now.AddDays(7);
                        if (reg.FromDateTime >= dt.Date && reg.FromDateTime <= df.Date)
                            Appointments.Add(reg);
                    }
                    else if (pkSeePartBySelecction.SelectedItem.ToString() == "Partes de los próximos 30 días")
                    {
                        dt = DateTime.Now; df = DateTime.Now.AddDays(30);
                        if (reg.FromDateTime >= dt.Date && reg.FromDateTime <= df.Date)
                            Appointments.Add(reg);
                    }
                    else
                        Appointments.Add(reg);
                    // Locations collect every in-progress appointment, whatever either picker
                    // filters out.
                    listIDTO_Locations.Add(reg);
                }
            }
            // Reselects the previously tapped appointment by IDRemote after the rebuild. If it is
            // no longer listed, FirstOrDefault yields null and the selection is cleared.
            if (idtoa_selected != null)
            {
                var dtoapp = Appointments.Where(reg => reg.IDRemote == idtoa_selected.IDRemote).FirstOrDefault();
                lstAppointments.SelectedItem = dtoapp;
            }
        }
        void LstAppointments_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Only DTOAppointment items are handled. The tapped item is remembered so fillList can
            // reselect it.
            if(e.Item is DTOAppointment item)
            {
                idtoa_selected = item;
                // Disabling the list blocks further taps from it while the appointment page is
                // pushed.
                lstAppointments.IsEnabled = false;
                Navigation.PushAsync(new PageAppointment(item));
            }
        }

        void TiNewAppointment_Clicked(object sender, EventArgs e)
        {
            var pba = new PageNewAppointment();
            Navigation.PushAsync(pba);
        }
        async void SbSearchAppointment_SearchButtonPressed(object sender, EventArgs e)
        {
            try
            {
                // Acts only when the event arguments are TextChangedEventArgs. Any other arguments
                // do nothing.
                if (e is TextChangedEventArgs sb)
                {
                    searchFinal(sb.NewTextValue);
                }
            }
            catch (Exception ex)
            {
                // Failures are reported to the manager using the current user's credentials rather
                // than being shown on screen.
                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido un problema al buscar en los partes: " + ex.Message);
            }
        }

        private void searchFinal(string SearchText)
        {
            // A blank or whitespace search restores the full cached list.
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                fillList(_list);
                return;
            }

            // Comparing upper-cased strings makes the match case-insensitive, so "mayor" matches
            // "Calle Mayor". The query is lazy and runs inside fillList's loop.
            var list = _list.Where(
            r => r.AddressComplete.ToUpper().Contains(SearchText.ToUpper()));

            fillList(list);
        }

        void TiAbout_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new PageAbout());
        }

        void TiSettings_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new PageSettings());
        }

        async void BtRefreshAppointmentsNoDate_Clicked(object sender, EventArgs e)
        {
            // Both refresh buttons share ExecuteFetchAndFill, so either one reloads both lists.
            await ExecuteFetchAndFill();
        }
        async void BtRefreshAppointments_Clicked(object sender, EventArgs e)
        {
            await ExecuteFetchAndFill();
        }

        void TiUser_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new PageUsers());
        }

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            // The disposedValue flag makes repeated Dispose calls no-ops.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Unsubscribing stops "refresh" messages from reaching this page once it is
                    // disposed.
                    MessagingCenter.Unsubscribe<Parameters>(Parameters.get(), "refresh");
                }

                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
