/*
 * Holds the widget fields of MessageWindow; its Build method creates each one, places it in fixed1
 * and attaches its event handlers.
 */
namespace ConfigAdvisor {
    public partial class MessageWindow {
        private global::Gtk.Fixed fixed1;

        private global::Gtk.Label label2;

        private global::Gtk.Label label1;

        private global::Gtk.ComboBox comboRadios;

        private global::Gtk.Entry entryMessage;

        private global::Gtk.Label label3;

        private global::Gtk.Entry entryPort;

        /// <summary>
        /// Sits at the same spot as comboRadios, and BuildScreen makes only one of the two visible.
        /// </summary>
        private global::Gtk.Entry entryGroupID;

        private global::Gtk.HSeparator hseparator1;

        private global::Gtk.Button button2;

        private global::Gtk.Button button1;

        private global::Gtk.Image image23;

        private global::Gtk.EventBox eventbox2;

        private global::Gtk.Label label4;
    }
}
