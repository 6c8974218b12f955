/*
 * Holds shared UI helpers. buildFrame wraps a view in a StackLayout inside a rounded Frame and
 * places the background colour per platform. DecimalEntry_TextChanged is meant for
 * Entry.TextChanged: it turns a typed "." into the comma decimal separator and reverts any text
 * that ValidateDecimal rejects. Both methods share a lazily created es-ES culture, so the accepted
 * separator is ",".
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.ui;
using es.talsaro.utils.debug;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.ui
{
    class Utils
    {
        /// <summary>
        /// On iOS and Android the Frame itself carries the background colour. On UWP and "WPF" the
        /// colour goes on the inner StackLayout instead. Any other platform gets null.
        /// </summary>
        public static Frame buildFrame(FrameConfig config)
        {
            try
            {
                Frame frame = null;
                StackLayout sl = new StackLayout();
                sl.Children.Add(config.View);
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        frame = new Frame
                        {
                            Margin = config.Margin,
                            CornerRadius = 10,
                            BorderColor = config.Color,
                            BackgroundColor = config.Color,
                            Padding = config.Padding,
                            Content = sl
                        };
                        break;
                    case Device.Android:
                        frame = new Frame
                        {
                            Margin = config.Margin,
                            CornerRadius = 10,
                            BorderColor = config.Color,
                            BackgroundColor = config.Color,
                            Padding = config.Padding,
                            Content = sl
                        };
                        break;
                    case Device.UWP:
                        sl.BackgroundColor = config.Color;
                        frame = new Frame
                        {
                            Margin = config.Margin,
                            CornerRadius = 10,
                            BorderColor = config.Color,
                            Padding = config.Padding,
                            Content = sl
                        };
                        break;
                    case "WPF":
                        sl.BackgroundColor = config.Color;
                        frame = new Frame
                        {
                            Margin = config.Margin,
                            CornerRadius = 10,
                            BorderColor = config.Color,
                            Padding = config.Padding,
                            Content = sl
                        };
                        break;

                    default:
                        break;
                }
                return frame;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Created on first use by either method; useUserOverride false keeps the separator
        /// independent of device settings.
        /// </summary>
        static CultureInfo Culture { get; set; }
        /// <summary>
        /// Sender must be an Entry, or the cast throws and is only logged. Setting entry.Text
        /// inside the handler raises TextChanged again, so each rewrite is validated on a second
        /// pass.
        /// </summary>
        public static void DecimalEntry_TextChanged(object sender, TextChangedEventArgs e)
        {

            if (Culture == null)
            {
                Culture = new CultureInfo("es-ES", false);
            }

            try
            {

                Entry entry = (Entry)sender;

                if (string.IsNullOrEmpty(entry.Text)) return;
                // A lone separator becomes "0,", which ValidateDecimal accepts, while "," by
                // itself would not match.
                if (entry.Text.Equals(Culture.NumberFormat.NumberDecimalSeparator))
                {
                    entry.Text = "0" + Culture.NumberFormat.NumberDecimalSeparator;
                    return;
                }

                String texto = entry.Text;

                if (Culture.NumberFormat.NumberDecimalSeparator.Equals(","))
                {
                    string res = "";
                    if (string.IsNullOrWhiteSpace(e.OldTextValue))
                    {
                        res = e.NewTextValue;
                    }
                    else
                    {
                        // This isolates the typed character only when the old text appears intact
                        // in the new text. For example, old "12" and new "12." give "." here.
                        // Inserting in the middle, old "12" and new "1.2", leaves "1.2". That
                        // value falls through to validation, which rejects it and reverts the
                        // entry.
                        res = e.NewTextValue.Replace(e.OldTextValue == null ? "" : e.OldTextValue, "");
                    }

                    // A typed "." becomes the separator only if no comma exists yet. For example,
                    // "12." becomes "12,", while "12,5." drops the dot and becomes "12,5".
                    if (res.Equals("."))
                    {
                        if (!texto.Contains(","))
                        {
                            texto = texto.Replace(".", ",");
                        }
                        else
                        {
                            texto = texto.Replace(".", "");
                        }

                        entry.Text = texto;
                        return;

                    }
                }

                // Rejected text reverts to the previous value, so the keystroke has no effect.
                if (!ValidateDecimal(texto))
                {
                    entry.Text = e.OldTextValue;
                }

            }
            catch (Exception ea)
            {
                Log.Write(es.talsaro.utils.debug.ETypeLog.ERROR, "ui.Utils", ea.Message, true);
            }

        }

        /// <summary>
        /// The regex allows an optional minus sign, at least one digit, an optional single
        /// separator and trailing digits. "-12,5" and "12," match. ",5", "-" and "1,2,3" do not, so
        /// typing a lone leading minus is reverted. Regex errors are logged and count as invalid.
        /// </summary>
        public static Boolean ValidateDecimal(String stringToDecimal)
        {

            if (Culture == null)
            {
                Culture = new CultureInfo("es-ES", false);
            }

            try
            {

                // The separator is placed in a character class, with "." escaped when the culture
                // uses a dot.
                Regex onlyNumbersRegex = new Regex(@"^(-?[0-9]+[" + (Culture.NumberFormat.CurrencyDecimalSeparator.Equals(".") ? @"\." : Culture.NumberFormat.CurrencyDecimalSeparator) + "]?[0-9]*)$");
                return onlyNumbersRegex.IsMatch(stringToDecimal);
            }
            catch (Exception e)
            {
                Log.Write(es.talsaro.utils.debug.ETypeLog.ERROR, "ui.Utils", e.Message, true);
                return false;
            }
        }

        public static async Task EvaluateModeOffLine(Page p)
        {
          
        }

        /// <summary>
        /// Defaults are a white colour, a margin of 5 on every side and no padding.
        /// </summary>
        internal class FrameConfig
        {
            public View View { get; set; }
            public Color Color { get; set; } = Color.White;
            public Thickness Margin { get; set; } = new Thickness(5, 5, 5, 5);
            public Thickness Padding { get; set; } = 0;
        }
    }
}
