/*
 * Builds the day-by-day appointment cards for this page from the intervention list held in the app
 * view model's mapaState, and binds them to AppointmentStackView. ItemsForPlanificationView walks
 * forward one calendar day at a time from the first intervention's date. Each day with
 * interventions gets one card showing the client name and the earliest and latest times. Each
 * skipped day gets a "No hay intervenciones" card. The finished list is reversed, so the newest
 * day is shown first.
 */
using es.talsaro.pgamobile.v2.dao;
using es.talsaro.pgamobile.v2.service;
using es.talsaro.pgamobile.v2.utils;
using FFImageLoading.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace es.talsaro.pgamobile.v2.ui
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAppointment : ContentPage, IDisposable
    {
        public PageAppointment()
        {
            InitializeComponent();

            // The cards are computed once, when the page is built; later changes to the view model
            // are not picked up by this call.
            BindableLayout.SetItemsSource(AppointmentStackView,ItemsForPlanificationView());
            
            
        }

        public List<AppointmentView> ItemsForPlanificationView()
        {

            // If mapaState is null, the list is treated as missing and the page shows no cards.
            List<InterventionDao> listInterventions =((App.Current as App).viewModel.mapaState != null) ? (App.Current as App).viewModel.mapaState.AppointmentList : null;
            List<AppointmentView> viewList = new List<AppointmentView>();


            // time is the day cursor, set to 06:00 of a day, but only its date part is ever
            // compared. firsttime and lasttime hold the current day's earliest and latest times as
            // short time strings.
            DateTime time;
            string firsttime = String.Empty;
            string lasttime = String.Empty;


            if (listInterventions == null || listInterventions.Count == 0)
            {
                return viewList;
            }

            foreach (var i in listInterventions)
            {
                Debug.WriteLine("Intevention date [" + i.InterventionDate + "]");
            }

            // The cursor starts on the first intervention's day. Because it only moves forward,
            // the interventions must be in ascending date order.
            DateTime timestart = new DateTime(listInterventions[0].InterventionDate.Value.Year,
                                    listInterventions[0].InterventionDate.Value.Month,
                                    listInterventions[0].InterventionDate.Value.Day, 0, 0, 0);

            time = timestart.Date.AddHours(6);
            // Holds the last intervention of the day being accumulated. That day's card uses its
            // client name.
            InterventionDao previous = null;
            foreach (var l in listInterventions)
            {
                Debug.WriteLine("time " + time + "equals interventionDate [" + l.InterventionDate + "]");
                // Days are compared through their long date strings, so the time of day is
                // ignored.
                if (l.InterventionDate.Value.Date.ToLongDateString() ==
                    time.Date.ToLongDateString())
                {
                    Debug.WriteLine("times equal");
                    if (firsttime == String.Empty)
                    {
                        firsttime = l.InterventionDate.Value.ToShortTimeString();
                    }
                    else if (l.InterventionDate.Value.TimeOfDay < DateTime.Parse(firsttime).TimeOfDay)
                    {
                        firsttime = l.InterventionDate.Value.ToShortTimeString();
                    }

                    if (lasttime == String.Empty)
                    {
                        lasttime = l.InterventionDate.Value.ToShortTimeString();
                    }
                    else if (l.InterventionDate.Value.TimeOfDay > DateTime.Parse(lasttime).TimeOfDay)
                    {
                        lasttime = l.InterventionDate.Value.ToShortTimeString();
                    }
                }
                else
                {
                    Debug.WriteLine("times not equal");
                    // A new date closes the current day. With items Mon 09:00, Mon 11:00 and Wed
                    // 10:00, this adds Mon "09:00-11:00" and moves the cursor to Tue.
                    if (!String.IsNullOrEmpty(firsttime) && !String.IsNullOrEmpty(lasttime))
                    {
                        viewList.Add(new AppointmentView()
                        {
                            Color = Color.SlateGray,
                            BorderColor = Color.LightGray,
                            MessageString = previous.ClientCodeNavigation.ClientName,
                            IconType = "FontAwesome.fa-cog",
                            LabelVisible = time.Date.ToLongDateString() + "\n" + firsttime +"-"+ lasttime,
                            ImageVisible = previous.ImageUri
                        });
                        time = time.Date.AddDays(1);
                        time = time.AddHours(6);
                    }

                    // Fills the gap days up to the new item's date. In the example, Tue gets a
                    // placeholder that uses Wed's image, and the cursor stops at Wed.
                    while (l.InterventionDate.Value.Date.ToLongDateString() !=
                        time.Date.ToLongDateString())
                    {
                        viewList.Add(new AppointmentView()
                        {
                            Color = Color.SlateGray,
                            BorderColor = Color.LightGray,
                            MessageString = "No hay intervenciones",
                            IconType = "FontAwesome.fa-cog",
                            LabelVisible = time.Date.ToLongDateString(),
                            ImageVisible = l.ImageUri

                        });
                        time = time.Date.AddDays(1);
                        time = time.AddHours(6);
                    }
                    // The new day starts with this item as both its first and last time. In the
                    // example, Wed becomes "10:00-10:00".
                    firsttime = l.InterventionDate.Value.ToShortTimeString();
                    lasttime = l.InterventionDate.Value.ToShortTimeString();

                }
                previous = l;
            }

            // The last day is never closed inside the loop, so its card is added here from the
            // final intervention.
            viewList.Add(new AppointmentView()
            {
                Color = Color.SlateGray,
                BorderColor = Color.LightGray,
                MessageString = listInterventions[listInterventions.Count - 1].ClientCodeNavigation.ClientName,
                IconType = "FontAwesome.fa-cog",
                LabelVisible = time.Date.ToLongDateString() + "\n" + firsttime +"-"+ lasttime,
                ImageVisible = listInterventions[listInterventions.Count - 1].ImageUri

            });

            //Invierto los elementos de la lista
            List<AppointmentView> appointments2 = new List<AppointmentView>();

            // Copies the cards in reverse. The example gives the order Wed, Tue, Mon.
            for (var j = (viewList.Count - 1); j >= 0; j--)
            {
                appointments2.Add(viewList[j]);
            }

            return appointments2;
        }
    }
}
