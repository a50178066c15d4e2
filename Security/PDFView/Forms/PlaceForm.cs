/*
 * A small tool window whose two buttons raise events for its owner: 选位置 raises
 * Slave2MainDelegateEnd and 盖章 raises Slave2MainDelegateSign.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PDFView.Forms
{
    /// <summary>
    /// Same shape as EventHandler; the clicked button is passed as the sender.
    /// </summary>
    public delegate void Slave2MainDelegate(object sender, EventArgs e);

    /// <summary>The floating panel beside the viewer: choose a position, or sign.</summary>
    public class PlaceForm : Form
    {
        public event Slave2MainDelegate Slave2MainDelegateEnd;
        public event Slave2MainDelegate Slave2MainDelegateSign;

        public PlaceForm()
        {
            Text = "盖章";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            ClientSize = new Size(180, 40);
            Button place = new Button { Text = "选位置", Location = new Point(5, 5), Size = new Size(80, 30), Name = "place" };
            Button sign = new Button { Text = "盖章", Location = new Point(95, 5), Size = new Size(80, 30), Name = "sign" };
            // With no subscriber, ?.Invoke makes the click do nothing.
            place.Click += (s, e) => Slave2MainDelegateEnd?.Invoke(s, e);
            sign.Click += (s, e) => Slave2MainDelegateSign?.Invoke(s, e);
            Controls.Add(place);
            Controls.Add(sign);
        }
    }
}
