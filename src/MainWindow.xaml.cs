using System.Collections.Generic;
using System.Windows;

namespace App.Printing
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // When startup is not ready, only a status line is shown and the details are skipped.
            if (!StartupGuard.IsReady())
            {
                statusText.Text = PackedStrings.ReadPackedString(223);
                return;
            }
            Dictionary<string, string> info = StartupGuard.GetInfo();
            // Built from fixed text and three info values. A missing key throws
            // KeyNotFoundException.
            statusText.Text = PackedStrings.ReadPackedString(314)
                + info[PackedStrings.ReadPackedString(341)]
                + PackedStrings.ReadPackedString(360)
                + info[PackedStrings.ReadPackedString(365)]
                + PackedStrings.ReadPackedString(386)
                + info[PackedStrings.ReadPackedString(391)]
                + PackedStrings.ReadPackedString(414);
        }
    }
}
