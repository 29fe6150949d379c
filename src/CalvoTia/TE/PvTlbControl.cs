/*
 * Builds a toolbar control holding one preview button, whose caption and click handler come from
 * the constructor argument.
 */
using System;
using System.Windows.Forms;

namespace CalvoTia.TE {
  internal class PvTlbControl : Control {
    internal Button PvPages;
    Tern e;
    internal PvTlbControl(Tern ctl) {
      e = ctl;
      PvPages = new Button();
      PvPages.Parent = this;
      PvPages.Top = 4; PvPages.Left = 150; PvPages.Height = 26; PvPages.Width = 70;
      // The caption names the other mode: one preview page gives "Two Page", any other count gives
      // "One Page".
      PvPages.Text = e.TotalPreviewPages == 1 ? "Two Page" : "One Page";
      PvPages.Click += new EventHandler(e.prt.PvTlbPvPagesClick);
    }
  }
}
