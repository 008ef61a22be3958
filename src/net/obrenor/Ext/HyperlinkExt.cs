/*
 * Defines a boolean attached property for Hyperlink elements. Setting it to true subscribes a
 * RequestNavigate handler that opens the link's URI through the operating system shell and marks
 * the event handled. Setting it to false unsubscribes that handler. The change callback casts its
 * target to Hyperlink, so attaching the property to any other element type throws.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Diagnostics;
using System.Windows.Navigation;

namespace net.obrenor.Ext
{
    public static class HyperlinkExt
    {
        #region cProcessStartUri_bProperty

        /// <summary>
        /// Registered as "cProcessStartUri_b", matching the Get/Set accessor names XAML looks for.
        /// </summary>
        public static readonly DependencyProperty cProcessStartUri_bProperty = DependencyProperty.RegisterAttached("cProcessStartUri_b",
            typeof(bool), typeof(HyperlinkExt),
            new PropertyMetadata(false, (d, e) =>
            {
                // The callback fires only when the stored value changes, so true adds exactly one
                // subscription and a later false removes it.
                if ((bool)e.NewValue)
                {
                    ((Hyperlink)d).RequestNavigate += cProcessStartUri_b;
                } else {
                    ((Hyperlink)d).RequestNavigate -= cProcessStartUri_b;
                }
            }));

        public static bool GetcProcessStartUri_b(DependencyObject ùdo)
        {
            return (bool)ùdo.GetValue(cProcessStartUri_bProperty);
        }

        public static void SetcProcessStartUri_b(DependencyObject ùdo, bool value)
        {
            // Returning early avoids writing the same value again.
            if (value == GetcProcessStartUri_b(ùdo)) {
                return;
            }

            ùdo.SetValue(cProcessStartUri_bProperty, value);
        }

        private static void cProcessStartUri_b(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute hands the URI to the default shell handler instead of treating it as
            // a path to an executable.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            // Marking the event handled stops the Hyperlink's own navigation from also acting on
            // it.
            e.Handled = true;
        }

        #endregion
    }
}
