/*
 * Runs a dialog that shows and edits three network routes for one radio: a private row, a row
 * whose prefix is one above the private network number, and a group row. On startup it loads the
 * radio's existing routes from RouteController and fills each row. The rows keep the first octet
 * fixed from the radio's network numbers, so the user types only the rest of the address and a
 * mask. Every edit re-checks all six values and turns the Ok button on or off. On Ok the rows are
 * packed into the shared route list and passed to the system. The dialog closes only if the routes
 * are added and confirmed for the radio.
 */
using System;
using System.Collections.Generic;
using Garlevik;

namespace ConfigAdvisor
{
public partial class AddRouteDlg: Gtk.Dialog
{
    /// <summary>
    /// Radio whose network numbers set the fixed first octet of each row, and whose routes are read
    /// and confirmed.
    /// </summary>
    RadioInfo           ri;
    /// <summary>
    /// Routes read from the system when the dialog opens; they are reused as the existing routes
    /// only when exactly three came back.
    /// </summary>
    List<Route>         curRoute;

    /// <summary>
    /// Build must run first because FillScreen and EnableButtonOk write to its widgets; the Invoke
    /// defers both until the GTK main loop runs, after the constructor has returned.
    /// </summary>
    public AddRouteDlg(RadioInfo r)
    {
        this.ri = r;
        this.Build();
        Gtk.Application.Invoke(delegate(object a, EventArgs b)
        {
            FillScreen();
            EnableButtonOk();
        });
    }

    private void SplitIP(string ip, out string netIP, out string ip1)
    {
        int aux = ip.IndexOf(".") + 1;
        netIP = ip.Substring(0, aux);
        ip1 = ip.Substring(aux, ip.Length - aux);
    }

    /// <summary>
    /// Fills the three rows the same way, either from the stored routes at index 0, 1 and 2 or with
    /// empty entries and the radio's local address as the second address.
    /// </summary>
    private void FillScreen()
    {
        string      netIP;
        string      ip1;
        string      mask;
        string      ip2;    // Expected device IP
        RouteController rc = new RouteController();
        curRoute = rc.GetRoutes(ri);
        // Exactly three stored routes are needed to prefill; any other count, including zero,
        // leaves every row empty.
        bool        exists = (curRoute.Count == 3);

        // Private routes
        if (exists)
        {
            SplitIP(curRoute[0].ip1, out netIP, out ip1);

            // The prefix from SplitIP is replaced here, so the label always shows the radio's
            // network number, such as "10.", even when the stored route began with another octet.
            netIP = ri.CaiNetworkID.ToString() + ".";
            mask = curRoute[0].mask;
            ip2 = curRoute[0].ip2;
        }
        else
        {
            netIP = ri.CaiNetworkID.ToString() + ".";
            ip1 = String.Empty;
            mask = String.Empty;
            // With no local address known, the second-address label is left empty.
            ip2 = ri.LocalIPAddress != null ? ri.LocalIPAddress.ToString () : String.Empty;
        }

        labelNetIP1.LabelProp = netIP;
        this.entryIP1.Text = ip1;
        this.entryMask1.Text = mask;
        labelNetIP2.LabelProp = ip2;

        // Private routes
        if (exists)
        {
            SplitIP(curRoute[1].ip1, out netIP, out ip1);

            // The second row's prefix is one above the private network number: a CaiNetworkID of
            // 10 shows "11.".
            netIP = (ri.CaiNetworkID + 1).ToString() + ".";
            mask = curRoute[1].mask;
            ip2 = curRoute[1].ip2;
        }
        else
        {
            netIP = (ri.CaiNetworkID + 1).ToString() + ".";
            ip1 = String.Empty;
            mask = String.Empty;
            ip2 = ri.LocalIPAddress != null ? ri.LocalIPAddress.ToString () : String.Empty;
        }

        labelPerNetIP1.LabelProp = netIP;
        this.entryPerIP1.Text = ip1;
        this.entryMask2.Text = mask;
        labelPerNetIP2.LabelProp = ip2;

        // Group routes
        if (exists)
        {
            SplitIP(curRoute[2].ip1, out netIP, out ip1);

            // The group row takes its prefix from the radio's group network number, not from the
            // private one.
            netIP = ri.CaiGroupNetworkID.ToString() + ".";
            mask = curRoute[2].mask;
            ip2 = curRoute[2].ip2;
        }
        else
        {
            netIP = ri.CaiGroupNetworkID.ToString() + ".";
            ip1 = String.Empty;
            mask = String.Empty;
            ip2 = ri.LocalIPAddress != null ? ri.LocalIPAddress.ToString () : String.Empty;
        }

        labelGrpNetIP1.LabelProp = netIP;
        this.entryGrpIP1.Text = ip1;
        this.entryMask3.Text = mask;
        labelGrpNetIP2.LabelProp = ip2;
    }

    /// <summary>
    /// Hands AddRoute the list built by OnButtonOkClicked, the persistent check box state and, when
    /// three routes were loaded at startup, those routes; otherwise it passes null for them.
    /// </summary>
    private void ReadRoutes(out List<Route> newRoute, out List<Route> curRoute, out bool persistent)
    {
        newRoute = route;
        persistent = this.checkPersistentRoute.Active;

        if (this.curRoute.Count == 3)
            curRoute = this.curRoute;
        else
            curRoute = null;
    }

    /// <summary>
    /// Shared between OnButtonOkClicked, which fills it, and ReadRoutes, which passes it on; it
    /// holds valid routes only after an Ok click.
    /// </summary>
    List<Route> route = new List<Route>();
    RouteController rc = new RouteController();

    /// <summary>
    /// Error widgets are hidden at the start of each attempt so that a message from an earlier
    /// attempt does not stay up after a retry.
    /// </summary>
    protected virtual void OnButtonOkClicked(object sender, System.EventArgs e)
    {
        bool        noErr;
        Route       r;

        // Clearing first keeps the list at exactly three routes, in row order, however many times
        // Ok is pressed.
        route.Clear();
        this.imageError.Visible = false;
        this.eventbox3.Visible = this.imageError.Visible;
        this.label4.Visible = this.imageError.Visible;

        r = new Route();
        r.ip1 = labelNetIP1.LabelProp + entryIP1.Text;
        r.mask = this.entryMask1.Text;
        r.ip2 = labelNetIP2.LabelProp;
        route.Add(r);

        r = new Route();
        r.ip1 = labelPerNetIP1.LabelProp + entryPerIP1.Text;
        r.mask = this.entryMask2.Text;
        r.ip2 = labelPerNetIP2.LabelProp;
        route.Add(r);

        r = new Route();
        r.ip1 = labelGrpNetIP1.LabelProp + entryGrpIP1.Text;
        r.mask = this.entryMask3.Text;
        r.ip2 = labelGrpNetIP2.LabelProp;
        route.Add(r);

        // Respond is called only on success; on failure the dialog stays open with the error row
        // shown, so the user can correct the values and try again.
        noErr = AddRoute();
        if (noErr)
            Respond(Gtk.ResponseType.Ok);
    }

    /// <summary>
    /// All three mask entries send their Changed events here (see Build), so any mask edit
    /// re-checks the whole form.
    /// </summary>
    protected virtual void OnEntryMask1Changed(object sender, System.EventArgs e)
    {
        EnableButtonOk();
    }

    /// <summary>
    /// All three address entries send their Changed events here, so any address edit re-checks the
    /// whole form.
    /// </summary>
    protected virtual void OnEntryIP1Changed(object sender, System.EventArgs e)
    {
        EnableButtonOk();
    }

    // Control strings being edit. Can enter only .
    private string ControlEdits(string str, int numBunches)
    {
        // If the text is not a valid partial address with numBunches groups, only the last
        // character is removed; an empty string comes back unchanged.
        string newStr = str;

        if (!Util.ValidPartialIP (str, numBunches))
        {
            if (str.Length > 0)
                newStr = str.Substring(0, str.Length - 1);
        }
        return newStr;
    }

    /// <summary>
    /// Ok becomes active only when all three full addresses and all three masks pass Util.ValidIP;
    /// one bad or empty field disables it.
    /// </summary>
    private void EnableButtonOk()
    {
        bool        validNet1;
        bool        validMask1;
        bool        validNet2;
        bool        validMask2;
        bool        validNet3;
        bool        validMask3;

        validNet1 = Util.ValidIP(labelNetIP1.LabelProp + this.entryIP1.Text);
        validMask1 = Util.ValidIP (this.entryMask1.Text);

        validNet2 = Util.ValidIP(labelPerNetIP1.LabelProp + this.entryPerIP1.Text);
        validMask2 = Util.ValidIP (this.entryMask2.Text);

        validNet3 = Util.ValidIP(labelGrpNetIP1.LabelProp + this.entryGrpIP1.Text);
        validMask3 = Util.ValidIP (this.entryMask3.Text);

        this.buttonOk.Sensitive = validNet1 && validMask1 && validNet2 && validMask2 && validNet3 && validMask3;
    }

    protected virtual void OnEventbox3ButtonPressEvent(object o, Gtk.ButtonPressEventArgs args)
    {
        // Deferred through Invoke so the modal help dialog runs after the click handler has
        // returned.
        Gtk.Application.Invoke(delegate(object a, EventArgs b)
        {
            string      whyText = "In order to add the route for a radio, please make sure:\n\n" +
                "1. The application is running with the administrator privilegies." +
                "\n2. The route must be a valid route. Check both the network addresses and the masks.";
            WhatIsWrongDlg      _whatIsWrongDlg = new WhatIsWrongDlg (whyText);

            // Run blocks until the help dialog is closed, after which it is destroyed.
            _whatIsWrongDlg.Run();
            _whatIsWrongDlg.Destroy ();
        });
    }

    /// <summary>
    /// Shows a hand cursor over the link-styled "What's wrong?" text; the leave handler puts the
    /// arrow back.
    /// </summary>
    protected virtual void OnEventbox3EnterNotifyEvent(object o, Gtk.EnterNotifyEventArgs args)
    {
        this.GdkWindow.Cursor = new Gdk.Cursor (Gdk.CursorType.Hand1);
    }

    protected virtual void OnEventbox3LeaveNotifyEvent(object o, Gtk.LeaveNotifyEventArgs args)
    {
        this.GdkWindow.Cursor = new Gdk.Cursor (Gdk.CursorType.Arrow);
    }

    // Add routes to the system.
    private bool AddRoute()
    {
        // Success needs two steps in order: AddRouteToSystem must return 0, and only then is
        // RouteAddedForRadio asked to confirm the radio; any other return code counts as failure.
        List<Route>     r = new List<Route>();
        List<Route>     curR;
        bool            persistent = false;
        bool            ret = false;
        int             retRoute = 0;

        ReadRoutes(out r, out curR, out persistent);

        retRoute = rc.AddRouteToSystem (r, curR, persistent);
        if (retRoute == 0)
            ret = rc.RouteAddedForRadio (ri);

        // The error icon, the error text and the "What's wrong?" link are shown or hidden
        // together, following the result.
        this.imageError.Visible = !ret;
        this.eventbox3.Visible = this.imageError.Visible;
        this.label4.Visible = this.imageError.Visible;

        return ret;
    }

    protected virtual void OnEntryIP1FocusOutEvent(object o, Gtk.FocusOutEventArgs args)
    {
        string        message;
        string        fullIP = labelNetIP1.LabelProp + this.entryIP1.Text;

        // An empty entry raises no message on leaving it; only non-empty text that makes an
        // invalid full address does.
        if (!String.IsNullOrEmpty(entryIP1.Text) && !Util.ValidIP(fullIP))
        {
            message = fullIP + " is not a valid IP.";

            Message.ShowMessage (Gtk.MessageType.Error,
                "Wrong IP number",
                 Gtk.ButtonsType.Ok, message);
        }
    }

    protected virtual void OnEntryPerIP1FocusOutEvent(object o, Gtk.FocusOutEventArgs args)
    {
        string        message;
        string        fullIP = labelPerNetIP1.LabelProp + this.entryPerIP1.Text;

        if (!String.IsNullOrEmpty(entryPerIP1.Text) && !Util.ValidIP(fullIP))
        {
            message = fullIP + " is not a valid IP.";

            Message.ShowMessage (Gtk.MessageType.Error,
                "Wrong IP number",
                 Gtk.ButtonsType.Ok, message);
        }
    }

    protected virtual void OnEntryGrpIP1FocusOutEvent(object o, Gtk.FocusOutEventArgs args)
    {
        string        message;
        string        fullIP = labelGrpNetIP1.LabelProp + this.entryGrpIP1.Text;

        if (!String.IsNullOrEmpty(entryGrpIP1.Text) && !Util.ValidIP(fullIP))
        {
            message = fullIP + " is not a valid IP.";

            Message.ShowMessage (Gtk.MessageType.Error,
                "Wrong IP number",
                 Gtk.ButtonsType.Ok, message);
        }
    }

    /// <summary>
    /// Shared by all three mask entries, so it reads the entry from the sender instead of naming
    /// one field.
    /// </summary>
    protected virtual void OnEntryMask1FocusOutEvent(object o, Gtk.FocusOutEventArgs args)
    {
        string          message;
        Gtk.Entry       en = (Gtk.Entry)o;
        string          fullIP = en.Text;

        if (!String.IsNullOrEmpty(en.Text) && !Util.ValidIP(fullIP))
        {
            message = fullIP + " is not a valid mask.";

            Message.ShowMessage (Gtk.MessageType.Error,
                "Wrong mask number",
                 Gtk.ButtonsType.Ok, message);
        }
    }
}
}
