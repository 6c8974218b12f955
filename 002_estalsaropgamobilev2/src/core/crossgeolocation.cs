/*
 * Wraps device location services behind methods that return null instead of throwing. Two methods
 * read a position from Plugin.Geolocator with a 100 m accuracy target, and one of them turns it
 * into an address through WebServiceGoogle. The others use Xamarin.Essentials Geolocation for the
 * current Location and the Xamarin.Forms.Maps Geocoder for addresses at a Location. Caught
 * exceptions are logged as errors tagged Crossgeolocation and answered with null; disabled or
 * unavailable geolocation also yields null, without a log entry, so callers must check for null.
 */
using es.talsaro.pgamobile.v2.dataaccess;
using Plugin.Geolocator.Abstractions;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.utils.debug;
using Plugin.Geolocator;

namespace es.talsaro.pgamobile.v2.core
{
    public class crossgeolocation
    {
        public async Task<string> GetDataGoogleGeoCode()
        {
            try
            {
                String adress_string = null;
                IGeolocator locator = CrossGeolocator.Current;
                // Accuracy target is 100 metres; CrossGeolocator.Current is a shared instance, so
                // this setting also applies to its other users.
                locator.DesiredAccuracy = 100;
                if (locator.IsGeolocationEnabled && locator.IsGeolocationAvailable)
                {
                    // Waits up to 10 seconds, with no cancellation token, and asks for heading
                    // too.
                    Position position = await locator.GetPositionAsync(TimeSpan.FromSeconds(10), null, true);

                    if (position != null)
                    {
                        DTOGoogleGeoCode info = new DTOGoogleGeoCode();
                        WebServiceGoogle helper_google = new WebServiceGoogle();
                        // The coordinates are turned into text with ToString under the invariant
                        // culture.
                        info = await helper_google.MapURL(position.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture), position.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        // The second entry of the geocoding results supplies the address; with
                        // fewer than two results the indexer throws, and the general catch below
                        // logs it and returns null.
                        adress_string = info.results[1].formatted_address;
                    }
                }
                else
                {
                    return null;
                }

                // Still null when the position lookup returned null.
                return adress_string;
            }
            catch (GeolocationException e)
            {
                // GeolocationException is caught first only to log the same message as the general
                // handler.
                await Log.WriteAsync(es.talsaro.utils.debug.ETypeLog.A_ERROR, "Crossgeolocation", "Ha ocurrido un error al obtener la dirección a partir de Google: " + e.Message);
                return null;
            } catch (Exception ex) {
                await Log.WriteAsync(es.talsaro.utils.debug.ETypeLog.A_ERROR, "Crossgeolocation", "Ha ocurrido un error al obtener la dirección a partir de Google: " + ex.Message);
                return null;
            }
        }

        public async Task<Position> PositionData()
        {
            try
            {
                IGeolocator locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 100;
                if (locator.IsGeolocationEnabled && locator.IsGeolocationAvailable)
                {
                    // Same locator setup as GetDataGoogleGeoCode but with a 60-second timeout,
                    // returning the raw Position.
                    Position position = await locator.GetPositionAsync(TimeSpan.FromSeconds(60), null, true);
                    if (position != null) return position;
                    else return null;
                } else return null;
            } catch (Exception ex) {
                await Log.WriteAsync(es.talsaro.utils.debug.ETypeLog.A_ERROR, "Crossgeolocation", "Ha ocurrido un error al obtener un Position: " + ex.Message);
                return null;
            }
        }

        public async Task<System.Collections.Generic.IEnumerable<string>> AddressFromPosition(Xamarin.Essentials.Location location)
        {
            try
            {
                // Converts the Essentials Location into a Maps Position because the Maps Geocoder
                // takes its own Position type; a null location throws here and ends in the catch,
                // which returns null.
                Xamarin.Forms.Maps.Geocoder geoCoder = new Xamarin.Forms.Maps.Geocoder();
                Xamarin.Forms.Maps.Position position = new Xamarin.Forms.Maps.Position(location.Latitude, location.Longitude);

                return await geoCoder.GetAddressesForPositionAsync(position);
            }
            catch (Exception ex)
            {
                await Log.WriteAsync(es.talsaro.utils.debug.ETypeLog.A_ERROR, "Crossgeolocation", "Ha ocurrido un error al obtener la dirección a partir de location: " + ex.Message);
                return null;
            }
        }

        public async Task<Xamarin.Essentials.Location> GetCurrentLocation()
        {
            try
            {
                // Default accuracy request; each platform failure type below is logged with the
                // same message and mapped to null.
                return await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Default));
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                await Log.WriteAsync(es.talsaro.utils.debug.ETypeLog.A_ERROR, "Crossgeolocation", "Ha ocurrido un error al obtener la geolocalización: " + fnsEx.Message);
                return null;
            }
            catch (FeatureNotEnabledException fneEx)
            {
                await Log.WriteAsync(es.talsaro.utils.debug.ETypeLog.A_ERROR, "Crossgeolocation", "Ha ocurrido un error al obtener la geolocalización: " + fneEx.Message);
                return null;
            }
            catch (PermissionException pEx)
            {
                await Log.WriteAsync(es.talsaro.utils.debug.ETypeLog.A_ERROR, "Crossgeolocation", "Ha ocurrido un error al obtener la geolocalización: " + pEx.Message);
                return null;
            }
            catch (Exception ex)
            {
                await Log.WriteAsync(es.talsaro.utils.debug.ETypeLog.A_ERROR, "Crossgeolocation", "Ha ocurrido un error al obtener la geolocalización: " + ex.Message);
                return null;
            }
        }
    }
}
