// Stands in for the screen and touch of the device (the renderers of Xamarin.Forms' Android platform), as text:
// commands from standard input, one a line, handled on the main loop:
//   show               prints the current page: "Seite: <Title> [<Type>]", then "  Reiter: A* | B" (Shell tabs, * = current),
//                      "  Unterreiter: ...", "  Symbolleiste: <text>", "  Suche: "<query>" (<placeholder>)", and each visible
//                      element as "<Type> #<x:Name>: <text>", inputs as '<Type> #<name>: "<value>" (<placeholder>)',
//                      switches as "<Type> = an|aus", lists as "<Type> #<name>" with rows "- a | b",
//                      a row's context menu as "Kontextmenü: <text>", tappable groups as "<Type>: a | b [tippbar]";
//                      for a Shell: "Flyout-Kopf" with its elements and "Flyout: A* | B | C"
//   go //Route         navigates the Shell
//   tap NAME|TEXT      taps a button, cell, toolbar item, list row, gesture, tab, flyout item or the flyout header;
//                      found by x:Name, then text (whole, then part), then type; "tap A > B" = B within A's row or group
//   type NAME TEXT     fills an entry, editor, picker, date/time picker (or "Suche": the Shell's search) and
//                      completes it; NAME may be quoted ("type \"A > B\" 5")
//   swipe NAME|TEXT links|rechts   swipes the element (or its nearest parent with a swipe recognizer)
//   back               the Android back button
//   quit               ends the program (so does the end of input)
// An open dialog is printed at once ("Dialog: <Title>", message lines, "  [n] <button>");
// the next line answers it: a button's text or number.
// After each line has been handled and the loop has gone quiet, "#fertig <n>" is printed (n counts the lines;
// "#fertig 0" once the app has started). Errors of a command: "[Bildschirm] ...", exceptions on the loop: "[Fehler] ...".
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class Textbildschirm
    {
        public const string Marke = "#fertig";

        readonly Hauptschleife _Schleife;
        readonly BlockingCollection<string> _Zeilen = new BlockingCollection<string>();
        readonly bool _Echo;
        volatile bool _EingabeEnde;
        bool _Gestartet, _Läuft;
        int _Zähler;
        DateTime _BefehlSeit = DateTime.UtcNow;
        Plattform _Angemeldet;

        static readonly ConditionalWeakTable<object, Dictionary<object, (DataTemplate, View)>> ZeilenAnsichten = new ConditionalWeakTable<object, Dictionary<object, (DataTemplate, View)>>();

        public Textbildschirm(Hauptschleife schleife)
        {
            _Schleife = schleife;
            _Echo = Console.IsInputRedirected;
            schleife.Leerlauf = Leerlauf;
        }

        /// <summary>Reads standard input on its own thread; the end of input ends the program.</summary>
        public void EingabeLesen()
        {
            var t = new Thread(() =>
            {
                string zeile;
                while ((zeile = Console.In.ReadLine()) != null)
                    _Zeilen.Add(zeile);
                _EingabeEnde = true;
            }) { IsBackground = true, Name = "Eingabe" };
            t.Start();
        }

        static Plattform P => Plattform.Aktuelle;

        bool Leerlauf()
        {
            var p = P;
            if (p != null && _Angemeldet != p)
            {
                _Angemeldet = p;
                p.DialogGeöffnet += DialogZeigen;
                // A dialog opened before this first idle tick is printed now.
                if (p.OffenerDialog != null)
                    DialogZeigen(p.OffenerDialog);
            }
            p?.Aktualisieren();
            double seitBefehl = (DateTime.UtcNow - _BefehlSeit).TotalMilliseconds;
            if (!_Gestartet || _Läuft)
            {
                bool ruhig = _Schleife.RuheSeit >= 150 && seitBefehl >= 150;
                if (!_Gestartet && p == null && seitBefehl < 20000)
                    ruhig = false;
                if (!ruhig && seitBefehl < 5000)
                    return false;
                Console.WriteLine($"{Marke} {_Zähler}");
                _Gestartet = true;
                _Läuft = false;
            }
            if (_Zeilen.TryTake(out string zeile))
            {
                _Zähler++;
                _Läuft = true;
                if (_Echo)
                    Console.WriteLine("> " + zeile);
                try { Behandeln(zeile); }
                catch (Exception ex) { Hauptschleife.Melden(ex); }
                _BefehlSeit = DateTime.UtcNow;
                return true;
            }
            if (_EingabeEnde && _Zeilen.Count == 0)
                _Schleife.Beenden();
            return false;
        }

        void DialogZeigen(OffenerDialog d)
        {
            Console.WriteLine("Dialog: " + d.Titel);
            if (!string.IsNullOrEmpty(d.Nachricht))
                foreach (var z in d.Nachricht.Replace("\r", "").Split('\n'))
                    Console.WriteLine("  " + z);
            for (int i = 0; i < d.Knöpfe.Count; i++)
                Console.WriteLine($"  [{i + 1}] {d.Knöpfe[i]}");
        }

        void Behandeln(string zeile)
        {
            var p = P;
            if (p == null)
            {
                Fehler("die App ist nicht geladen");
                return;
            }
            if (p.OffenerDialog != null)
            {
                if (!p.DialogBeantworten(zeile))
                    Fehler("keine Antwort des Dialogs: " + zeile.Trim());
                return;
            }
            zeile = zeile.Trim();
            if (zeile.Length == 0)
                return;
            int leer = zeile.IndexOf(' ');
            string befehl = (leer < 0 ? zeile : zeile.Substring(0, leer)).ToLowerInvariant();
            string rest = leer < 0 ? "" : zeile.Substring(leer + 1).Trim();
            switch (befehl)
            {
                case "show":
                    Zeigen(p);
                    break;
                case "go":
                    if (p.App.MainPage is Shell shell)
                        _ = Ausführen(shell.GoToAsync(rest));
                    else
                        Fehler("keine Shell");
                    break;
                case "tap":
                    Tippen(p, Unquote(rest));
                    break;
                case "type":
                    var (name, text) = NameUndText(rest);
                    Eintippen(p, name, text);
                    break;
                case "swipe":
                    Wischen(p, rest);
                    break;
                case "back":
                    if (global::Android.App.Aktivitäten.Aktuelle != null)
                        global::Android.App.Aktivitäten.Aktuelle.ZurückGedrückt();
                    else
                        _ = Ausführen(p.Zurück());
                    break;
                case "quit":
                    _Schleife.Beenden();
                    break;
                default:
                    Fehler("unbekannter Befehl: " + befehl);
                    break;
            }
        }

        static async System.Threading.Tasks.Task Ausführen(System.Threading.Tasks.Task t)
        {
            try { await t; }
            catch (Exception ex) { Hauptschleife.Melden(ex); }
        }

        static void Fehler(string text) => Console.WriteLine("[Bildschirm] " + text);

        static string Unquote(string s)
        {
            s = s.Trim();
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
                return s.Substring(1, s.Length - 2);
            return s;
        }

        static (string, string) NameUndText(string rest)
        {
            if (rest.StartsWith("\""))
            {
                int ende = rest.IndexOf('"', 1);
                if (ende > 0)
                    return (rest.Substring(1, ende - 1), rest.Substring(ende + 1).TrimStart());
            }
            int leer = rest.IndexOf(' ');
            return leer < 0 ? (rest, "") : (rest.Substring(0, leer), rest.Substring(leer + 1));
        }

        // ---------------------------------------------------------------- the screen model

        /// <summary>One line of the screen: an element (or row, tab, flyout entry) with what it shows and what it does.</summary>
        sealed class Knoten
        {
            public object Ding;
            public string Typ;
            public string Name;
            public string Text;
            public string Wert;
            public bool Zusammenfassung;   // a row or tappable group: prints its texts in one line
            public bool Bedienbar;
            public Action Tippen;
            public Action<string> Eintippen;
            public Knoten Eltern;
            public readonly List<Knoten> Kinder = new List<Knoten>();

            public Knoten Add(Knoten k)
            {
                k.Eltern = this;
                Kinder.Add(k);
                return k;
            }

            public IEnumerable<Knoten> Alle() => new[] { this }.Concat(Kinder.SelectMany(k => k.Alle()));
        }

        sealed class Namen
        {
            readonly Dictionary<object, string> _Namen = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
            static readonly FieldInfo Werte = typeof(NameScope).GetField("_values", BindingFlags.Instance | BindingFlags.NonPublic);

            public string Von(object o) => o != null && _Namen.TryGetValue(o, out var n) ? n : null;

            /// <summary>Learns the x:Names of the element's name scope and the element fields of its own class.</summary>
            public void Lernen(Element e)
            {
                if (NameScope.GetNameScope(e) is NameScope scope && Werte?.GetValue(scope) is Dictionary<object, string> werte)
                    foreach (var p in werte)
                        _Namen.TryAdd(p.Key, p.Value);
                for (var t = e.GetType(); t != null && t.Assembly != typeof(Element).Assembly; t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!typeof(BindableObject).IsAssignableFrom(f.FieldType) || f.Name.Contains('<'))
                            continue;
                        try
                        {
                            if (f.GetValue(e) is object wert && wert != e)
                                _Namen.TryAdd(wert, f.Name);
                        }
                        catch (Exception) { }
                    }
                }
            }
        }

        Knoten Modell(Plattform p, out Page seite)
        {
            seite = p.AktuelleSeite;
            var namen = new Namen();
            var wurzel = new Knoten { Typ = "Seite" };
            if (seite == null)
                return wurzel;
            for (Element e = seite; e != null; e = e.Parent)
                namen.Lernen(e);
            wurzel.Ding = seite;
            wurzel.Text = Titel(seite);
            wurzel.Name = seite.GetType().Name;

            foreach (var t in Werkzeuge(seite))
            {
                var item = t;
                wurzel.Add(new Knoten { Ding = item, Typ = "Symbolleiste", Text = item.Text, Name = namen.Von(item), Bedienbar = true, Tippen = () => ((IMenuItemController)item).Activate() });
            }
            Reiter(p, wurzel);
            var suche = Shell.GetSearchHandler(seite);
            if (suche != null && suche.SearchBoxVisibility != SearchBoxVisibility.Hidden)
            {
                wurzel.Add(new Knoten
                {
                    Ding = suche, Typ = "Suche", Wert = suche.Query ?? "", Text = suche.Placeholder, Bedienbar = true,
                    Eintippen = s =>
                    {
                        suche.Query = s;
                        ((ISearchHandlerController)suche).QueryConfirmed();
                    },
                });
            }
            Gehen((seite as ContentPage)?.Content, wurzel, namen, false);
            if (p.ModalStack.Count == 0 && p.App.MainPage is Shell shell && shell.FlyoutBehavior != FlyoutBehavior.Disabled)
                Flyout(shell, wurzel, namen);
            return wurzel;
        }

        static string Titel(Page seite)
        {
            if (!string.IsNullOrEmpty(seite.Title))
                return seite.Title;
            if (seite.Parent is ShellContent sc)
                return sc.Title;
            return "";
        }

        static IEnumerable<ToolbarItem> Werkzeuge(Page seite)
        {
            var liste = new List<ToolbarItem>();
            for (Element e = seite; e is Page s; e = e.Parent)
                liste.AddRange(s.ToolbarItems.Where(t => !liste.Contains(t)));
            return liste;
        }

        static void Reiter(Plattform p, Knoten wurzel)
        {
            if (p.ModalStack.Count > 0 || !(p.App.MainPage is Shell shell) || shell.CurrentItem == null)
                return;
            var abschnitte = shell.CurrentItem.Items.Where(i => i.IsVisible).ToList();
            if (abschnitte.Count > 1)
                foreach (var a in abschnitte)
                {
                    var ziel = a;
                    wurzel.Add(new Knoten { Ding = a, Typ = "Reiter", Text = a.Title, Wert = a == shell.CurrentItem.CurrentItem ? "gewählt" : null, Bedienbar = true, Tippen = () => shell.CurrentItem.CurrentItem = ziel });
                }
            var abschnitt = shell.CurrentItem.CurrentItem;
            var inhalte = abschnitt?.Items.Where(i => i.IsVisible).ToList();
            if (inhalte != null && inhalte.Count > 1)
                foreach (var c in inhalte)
                {
                    var ziel = c;
                    wurzel.Add(new Knoten { Ding = c, Typ = "Unterreiter", Text = c.Title, Wert = c == abschnitt.CurrentItem ? "gewählt" : null, Bedienbar = true, Tippen = () => abschnitt.CurrentItem = ziel });
                }
        }

        void Flyout(Shell shell, Knoten wurzel, Namen namen)
        {
            if (shell.FlyoutHeaderTemplate != null)
            {
                var kopfAnsicht = ZeilenAnsicht(shell, shell.FlyoutHeaderTemplate, shell.BindingContext);
                var k = wurzel.Add(new Knoten { Ding = kopfAnsicht, Typ = "Flyout-Kopf", Zusammenfassung = true, Bedienbar = true });
                namen.Lernen(kopfAnsicht);
                Gehen(kopfAnsicht, k, namen, true);
                var gesten = Gesten(kopfAnsicht);
                if (gesten != null)
                    k.Tippen = gesten;
                else
                    k.Tippen = k.Alle().FirstOrDefault(x => x != k && x.Tippen != null)?.Tippen;
            }
            var gruppen = ((IShellController)shell).GenerateFlyoutGrouping();
            var flyout = wurzel.Add(new Knoten { Typ = "Flyout" });
            foreach (var eintrag in gruppen.SelectMany(g => g))
            {
                var ziel = eintrag;
                string text = eintrag is BaseShellItem b ? b.Title : eintrag is MenuItem m ? m.Text : eintrag.ToString();
                bool aktuell = eintrag == shell.CurrentItem || eintrag == shell.CurrentItem?.CurrentItem || eintrag == shell.CurrentItem?.CurrentItem?.CurrentItem;
                flyout.Add(new Knoten
                {
                    Ding = eintrag, Typ = "Flyout", Text = text, Wert = aktuell ? "gewählt" : null, Bedienbar = true,
                    Tippen = () => _ = Ausführen(((IShellController)shell).OnFlyoutItemSelectedAsync(ziel)),
                });
            }
        }

        static View ZeilenAnsicht(Element liste, DataTemplate vorlage, object item)
        {
            var cache = ZeilenAnsichten.GetOrCreateValue(liste);
            object schlüssel = item ?? liste;
            if (cache.TryGetValue(schlüssel, out var alt) && alt.Item1 == vorlage)
                return alt.Item2;
            var ansicht = (View)vorlage.CreateContent();
            ansicht.BindingContext = item;
            ansicht.Parent = liste;
            cache[schlüssel] = (vorlage, ansicht);
            return ansicht;
        }

        static Action Gesten(View v)
        {
            var tap = v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap != null)
                return () => tap.SendTapped(v);
            return null;
        }

        /// <summary>Walks the visible tree below e; inRow: inside a row or tappable group (only controls get lines).</summary>
        void Gehen(Element e, Knoten eltern, Namen namen, bool inGruppe)
        {
            if (e == null)
                return;
            if (e is VisualElement ve && !ve.IsVisible)
                return;
            namen.Lernen(e);
            Knoten k = null;
            try { k = Beschreiben(e, namen); }
            catch (Exception ex) { k = new Knoten { Ding = e, Typ = e.GetType().Name, Text = "(" + ex.GetType().Name + ")" }; }
            if (k != null)
            {
                if (inGruppe && !k.Bedienbar && !k.Zusammenfassung && k.Kinder.Count == 0)
                    k.Typ = null;   // shown in the group's line only
                eltern.Add(k);
            }
            var ziel = k ?? eltern;
            bool gruppe = inGruppe || (k?.Zusammenfassung ?? false);

            try
            {
                if (Listen(e, ziel, namen))
                    return;
                foreach (var kind in ((IElementController)e).LogicalChildren.ToList())
                    Gehen(kind, ziel, namen, gruppe);
            }
            catch (Exception ex)
            {
                ziel.Add(new Knoten { Typ = "Fehler", Text = ex.GetType().Name + ": " + ex.Message });
            }
        }

        Knoten Beschreiben(Element e, Namen namen)
        {
            string name = namen.Von(e);
            Knoten k = null;
            string typ = e.GetType().Name;
            bool aktiv = !(e is VisualElement v) || v.IsEnabled;
            switch (e)
            {
                case Label l:
                    k = new Knoten { Text = l.Text };
                    break;
                case Button b:
                    k = new Knoten { Text = b.Text, Bedienbar = true, Tippen = () => b.SendClicked() };
                    break;
                case ImageButton ib:
                    k = new Knoten { Text = Quelle(ib.Source), Bedienbar = true, Tippen = () => ib.SendClicked() };
                    break;
                case Entry en:
                    k = new Knoten { Wert = en.IsPassword && !string.IsNullOrEmpty(en.Text) ? new string('*', en.Text.Length) : en.Text ?? "", Text = en.Placeholder, Bedienbar = true, Eintippen = s => Füllen(en, s, () => en.SendCompleted()) };
                    break;
                case Editor ed:
                    k = new Knoten { Wert = ed.Text ?? "", Text = ed.Placeholder, Bedienbar = true, Eintippen = s => Füllen(ed, s, () => ed.SendCompleted()) };
                    break;
                case Switch sw:
                    k = new Knoten { Wert = sw.IsToggled ? "an" : "aus", Bedienbar = true, Tippen = () => sw.IsToggled = !sw.IsToggled };
                    break;
                case Picker pk:
                    k = new Knoten { Text = pk.Title, Wert = pk.SelectedIndex >= 0 && pk.SelectedIndex < pk.Items.Count ? pk.Items[pk.SelectedIndex] : "", Bedienbar = true };
                    k.Eintippen = s => Wählen(pk, s);
                    k.Tippen = () => PickerDialog(pk);
                    break;
                case DatePicker dp:
                    k = new Knoten { Wert = dp.Date.ToString(string.IsNullOrEmpty(dp.Format) ? "d" : dp.Format, CultureInfo.CurrentCulture), Bedienbar = true, Eintippen = s => dp.Date = DateTime.Parse(s, CultureInfo.CurrentCulture) };
                    break;
                case TimePicker tp:
                    k = new Knoten { Wert = DateTime.Today.Add(tp.Time).ToString(string.IsNullOrEmpty(tp.Format) ? "t" : tp.Format, CultureInfo.CurrentCulture), Bedienbar = true, Eintippen = s => tp.Time = TimeSpan.Parse(s, CultureInfo.CurrentCulture) };
                    break;
                case ActivityIndicator ai:
                    if (ai.IsRunning)
                        k = new Knoten { Text = "läuft" };
                    break;
                case Image img:
                    if (name != null)
                        k = new Knoten { Text = Quelle(img.Source) };
                    break;
                case ListView _:
                case TableView _:
                case ItemsView _:
                    k = new Knoten();
                    break;
            }
            if (k == null && e.GetType().GetMethod("SimulateTap", new[] { typeof(object) }) != null)
                k = new Knoten();
            if (k == null && !(e.GetType().Assembly == typeof(Element).Assembly))
            {
                // A control of another library (stand-ins): its Text and its Clicked/SimulateTap, if it has them.
                var textEig = e.GetType().GetProperty("Text", BindingFlags.Instance | BindingFlags.Public);
                if (textEig != null && textEig.PropertyType == typeof(string) && !(e is Layout))
                {
                    k = new Knoten { Text = textEig.GetValue(e) as string };
                    if (textEig.CanWrite && e.GetType().GetProperty("Placeholder") != null)
                    {
                        k.Bedienbar = true;
                        k.Eintippen = s => textEig.SetValue(e, s);
                    }
                    var klick = e.GetType().GetMethod("SendClicked", Type.EmptyTypes);
                    if (klick != null)
                    {
                        k.Bedienbar = true;
                        k.Tippen = () => klick.Invoke(e, null);
                    }
                }
            }
            if (e is View view && Gesten(view) is Action geste)
            {
                if (k == null)
                    k = new Knoten { Zusammenfassung = true };
                k.Tippen ??= geste;
                k.Bedienbar = true;
            }
            if (k == null)
                return null;
            k.Ding = e;
            k.Typ = typ;
            k.Name = name;
            // A disabled control answers a tap or input with a "gesperrt" error line in this stub,
            // where on a device the touch is silently ignored.
            if (!aktiv && k.Bedienbar)
            {
                k.Wert = (k.Wert != null ? k.Wert + " " : "") + "(gesperrt)";
                k.Tippen = k.Tippen == null ? null : (Action)(() => Fehler("gesperrt"));
                k.Eintippen = k.Eintippen == null ? null : (Action<string>)(_ => Fehler("gesperrt"));
            }
            return k;
        }

        static string Quelle(ImageSource s) => s switch
        {
            FileImageSource f => f.File,
            null => null,
            _ => s.GetType().Name,
        };

        static void Füllen(InputView ansicht, string text, Action fertig)
        {
            ((IVisualElementController)ansicht).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            if (ansicht.MaxLength >= 0 && text.Length > ansicht.MaxLength)
                text = text.Substring(0, ansicht.MaxLength);
            // The text is assigned in one step, so TextChanged fires once with the whole text, and
            // Completed always follows; on a device typing raises TextChanged per keystroke and
            // Completed only on the return key.
            ansicht.Text = text;
            fertig();
            ((IVisualElementController)ansicht).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        static void Wählen(Picker pk, string text)
        {
            int i = pk.Items.IndexOf(text);
            if (i < 0)
                i = pk.Items.ToList().FindIndex(x => string.Equals(x, text, StringComparison.OrdinalIgnoreCase));
            if (i < 0 && int.TryParse(text, out int nr) && nr >= 1 && nr <= pk.Items.Count)
                i = nr - 1;
            if (i < 0)
                Fehler("nicht in der Auswahl: " + text);
            else
            {
                // As the picker's dialog does: focused while it is open, unfocused when it closes.
                ((IVisualElementController)pk).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                pk.SelectedIndex = i;
                ((IVisualElementController)pk).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }
        }

        static void PickerDialog(Picker pk)
        {
            var seite = pk.Parent;
            while (seite != null && !(seite is Page))
                seite = seite.Parent;
            if (seite is Page p)
                _ = Ausführen(WählenAsync(p, pk));
        }

        static async System.Threading.Tasks.Task WählenAsync(Page p, Picker pk)
        {
            string wahl = await p.DisplayActionSheet(pk.Title ?? "", "Abbrechen", null, pk.Items.ToArray());
            if (wahl != null && wahl != "Abbrechen")
                pk.SelectedIndex = pk.Items.IndexOf(wahl);
        }

        /// <summary>List views: rows from their items (through the item template), each tappable.</summary>
        bool Listen(Element e, Knoten k, Namen namen)
        {
            var simulieren = e.GetType().GetMethod("SimulateTap", new[] { typeof(object) });
            var quelle = e.GetType().GetProperty("ItemsSource", BindingFlags.Instance | BindingFlags.Public, null, typeof(IEnumerable), Type.EmptyTypes, null);
            if (simulieren != null && quelle != null)
            {
                var vorlage = e.GetType().GetProperty("ItemTemplate")?.GetValue(e) as DataTemplate;
                Zeilen(k, quelle.GetValue(e) as IEnumerable, item => simulieren.Invoke(e, new[] { item }), e, vorlage, namen);
                return true;
            }
            switch (e)
            {
                case ListView lv:
                    var vorlagen = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
                    for (int i = 0; i < vorlagen.Count; i++)
                    {
                        int ii = i;
                        var zelle = vorlagen[i];
                        Zelle(k, zelle, () => lv.NotifyRowTapped(ii, zelle), namen);
                    }
                    return true;
                case TableView tv:
                    foreach (var abschnitt in tv.Root)
                    {
                        if (!string.IsNullOrEmpty(abschnitt.Title))
                            k.Add(new Knoten { Ding = abschnitt, Typ = "Abschnitt", Text = abschnitt.Title });
                        foreach (var zelle in abschnitt)
                        {
                            var z = zelle;
                            Zelle(k, z, () => ZelleGetippt(z), namen);
                        }
                    }
                    return true;
                case ItemsView iv:
                    Zeilen(k, iv.ItemsSource, item => Auswählen(iv, item), iv, iv.ItemTemplate, namen);
                    return true;
            }
            return false;
        }

        static void Auswählen(ItemsView iv, object item)
        {
            if (iv is SelectableItemsView sv)
            {
                // Only single selection takes the tapped item here; None and Multiple are both
                // refused with an error, while on a device a tap in Multiple mode adds the item to
                // SelectedItems and in None mode does nothing.
                if (sv.SelectionMode == SelectionMode.Single)
                    sv.SelectedItem = item;
                else
                    Fehler("Zeile nicht auswählbar");
            }
        }

        static void ZelleGetippt(Cell zelle)
        {
            typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.Invoke(zelle, null);
        }

        void Zelle(Knoten k, Cell zelle, Action tippen, Namen namen)
        {
            if (zelle == null)
                return;
            var zeile = k.Add(new Knoten { Ding = zelle, Typ = "Zeile", Name = namen.Von(zelle), Zusammenfassung = true, Bedienbar = true, Tippen = zelle.IsEnabled ? tippen : () => Fehler("gesperrt") });
            switch (zelle)
            {
                case ViewCell vc:
                    namen.Lernen(vc);
                    if (vc.View != null)
                    {
                        namen.Lernen(vc.View);
                        Gehen(vc.View, zeile, namen, true);
                    }
                    break;
                case TextCell tc:
                    zeile.Text = string.IsNullOrEmpty(tc.Detail) ? tc.Text : tc.Text + " | " + tc.Detail;
                    break;
            }
            // The cell's context menu (a long press on Android).
            foreach (var m in zelle.ContextActions.ToList())
            {
                var menü = m;
                zeile.Add(new Knoten { Ding = m, Typ = "Kontextmenü", Text = m.Text, Bedienbar = true, Tippen = () => ((IMenuItemController)menü).Activate() });
            }
        }

        void Zeilen(Knoten k, IEnumerable items, Action<object> tippen, Element liste, DataTemplate vorlage, Namen namen)
        {
            if (items == null)
                return;
            foreach (var item in items.Cast<object>().ToList())
            {
                var it = item;
                var zeile = k.Add(new Knoten { Ding = item, Typ = "Zeile", Zusammenfassung = true, Bedienbar = true, Tippen = () => tippen(it) });
                if (vorlage == null)
                {
                    zeile.Text = Einfach(item);
                    continue;
                }
                var ansicht = ZeilenAnsicht(liste, vorlage, item);
                namen.Lernen(ansicht);
                Gehen(ansicht, zeile, namen, true);
            }
        }

        /// <summary>An item without a template: its text, or its simple properties.</summary>
        static string Einfach(object item)
        {
            if (item == null)
                return "";
            var t = item.GetType();
            if (t.IsPrimitive || item is string || item is decimal || item is DateTime || t.IsEnum)
                return Convert.ToString(item, CultureInfo.CurrentCulture);
            var text = item.ToString();
            if (text != t.FullName)
                return text;
            var teile = t.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.GetIndexParameters().Length == 0 && (p.PropertyType.IsPrimitive || p.PropertyType == typeof(string) || p.PropertyType == typeof(DateTime) || p.PropertyType == typeof(decimal)))
                .Take(6)
                .Select(p => { try { return p.Name + "=" + Convert.ToString(p.GetValue(item), CultureInfo.CurrentCulture); } catch { return null; } })
                .Where(s => s != null);
            return string.Join(", ", teile);
        }

        // ---------------------------------------------------------------- commands

        void Zeigen(Plattform p)
        {
            Knoten wurzel;
            try { wurzel = Modell(p, out _); }
            catch (Exception ex)
            {
                Console.WriteLine("Seite: " + (p.AktuelleSeite?.Title ?? "") + " [" + p.AktuelleSeite?.GetType().Name + "]");
                Fehler("Anzeige unvollständig: " + ex.GetType().Name + ": " + ex.Message);
                return;
            }
            Console.WriteLine($"Seite: {wurzel.Text} [{wurzel.Name}]");
            var flyout = new List<string>();
            foreach (var art in new[] { "Reiter", "Unterreiter" })
            {
                var reiter = wurzel.Kinder.Where(k => k.Typ == art).Select(f => f.Text + (f.Wert != null ? "*" : "")).ToList();
                if (reiter.Count > 0)
                    Console.WriteLine("  " + art + ": " + string.Join(" | ", reiter));
            }
            foreach (var k in wurzel.Kinder)
            {
                if (k.Typ == "Flyout")
                {
                    flyout.AddRange(k.Kinder.Select(f => f.Text + (f.Wert != null ? "*" : "")));
                    continue;
                }
                if (k.Typ == "Reiter" || k.Typ == "Unterreiter")
                    continue;
                Drucken(k, 1);
            }
            if (flyout.Count > 0)
                Console.WriteLine("Flyout: " + string.Join(" | ", flyout));
            if (p.IstBeschäftigt)
                Console.WriteLine("  (beschäftigt)");
        }

        static void Drucken(Knoten k, int tiefe)
        {
            if (k.Typ == null)
                return;
            var einzug = new string(' ', tiefe * 2);
            string zeile;
            if (k.Zusammenfassung)
            {
                var texte = k.Alle().Skip(1).Where(x => !x.Bedienbar && !x.Zusammenfassung && !string.IsNullOrEmpty(x.Text) && !HatZusammenfassungDazwischen(x, k)).Select(x => x.Text);
                string inhalt = string.Join(" | ", new[] { k.Text }.Where(t => !string.IsNullOrEmpty(t)).Concat(texte));
                if (k.Typ == "Zeile")
                    zeile = ("- " + inhalt).TrimEnd() + (k.Wert != null ? " = " + k.Wert : "");
                else
                    zeile = k.Typ + (k.Name != null ? " #" + k.Name : "") + (inhalt.Length > 0 ? ": " + inhalt : "") + (k.Tippen != null && k.Typ != "Flyout-Kopf" ? " [tippbar]" : "");
                Console.WriteLine(einzug + zeile.Replace("\n", " ").Replace("\r", ""));
                foreach (var kind in k.Kinder)
                    DruckenInGruppe(kind, tiefe + 1, k);
                return;
            }
            zeile = k.Typ + (k.Name != null ? " #" + k.Name : "");
            if (k.Eintippen != null)
            {
                zeile += ": \"" + (k.Wert ?? "") + "\"";
                if (!string.IsNullOrEmpty(k.Text))
                    zeile += " (" + k.Text + ")";
            }
            else
            {
                if (k.Text != null)
                    zeile += ": " + k.Text;
                if (k.Wert != null)
                    zeile += " = " + k.Wert;
                if (k.Tippen != null && k.Ding is Label)
                    zeile += " [tippbar]";
            }
            Console.WriteLine(einzug + zeile.Replace("\r", "").Replace("\n", " "));
            foreach (var kind in k.Kinder)
                Drucken(kind, tiefe + 1);
        }

        static bool HatZusammenfassungDazwischen(Knoten x, Knoten oben)
        {
            for (var e = x.Eltern; e != null && e != oben; e = e.Eltern)
                if (e.Zusammenfassung || e.Bedienbar)
                    return true;
            return false;
        }

        /// <summary>Inside a row or group only the controls and nested groups get their own lines.</summary>
        static void DruckenInGruppe(Knoten k, int tiefe, Knoten gruppe)
        {
            if (k.Bedienbar || k.Zusammenfassung)
            {
                if (k.Typ == null)
                    k.Typ = k.Ding?.GetType().Name ?? "Element";
                Drucken(k, tiefe);
                return;
            }
            foreach (var kind in k.Kinder)
                DruckenInGruppe(kind, tiefe, gruppe);
        }

        static string GruppenText(Knoten k)
            => string.Join(" | ", k.Alle().Where(x => !string.IsNullOrEmpty(x.Text)).Select(x => x.Text));

        /// <summary>Finds what NAME|TEXT names: by x:Name, then by exact text, then by text part; flyout last.</summary>
        static Knoten Finden(Knoten wurzel, string was, Func<Knoten, bool> passt)
        {
            // "A > B": B within A (or within the row or group that holds A).
            int pfeil = was.IndexOf(" > ", StringComparison.Ordinal);
            if (pfeil > 0)
            {
                var außen = Finden(wurzel, was.Substring(0, pfeil).Trim(), _ => true);
                if (außen == null)
                    return null;
                while (außen.Eltern != null && !außen.Zusammenfassung && außen.Kinder.Count == 0)
                    außen = außen.Eltern;
                var bereich = new Knoten();
                bereich.Kinder.AddRange(außen.Kinder);
                var treffer = Finden(bereich, was.Substring(pfeil + 3).Trim(), passt);
                return treffer;
            }
            var alle = wurzel.Alle().Skip(1).ToList();
            var seite = alle.Where(k => !ImFlyout(k)).ToList();
            var flyout = alle.Where(ImFlyout).ToList();
            foreach (var menge in new[] { seite, flyout })
            {
                var treffer = menge.FirstOrDefault(k => k.Name == was && passt(k))
                    ?? menge.FirstOrDefault(k => k.Text == was && passt(k))
                    ?? menge.FirstOrDefault(k => k.Wert == was && passt(k))
                    ?? menge.FirstOrDefault(k => string.Equals(k.Text, was, StringComparison.OrdinalIgnoreCase) && passt(k))
                    ?? menge.FirstOrDefault(k => k.Zusammenfassung && GruppenText(k).Split(" | ").Any(t => string.Equals(t.Trim(), was, StringComparison.OrdinalIgnoreCase)) && passt(k))
                    ?? menge.FirstOrDefault(k => k.Text != null && k.Text.IndexOf(was, StringComparison.OrdinalIgnoreCase) >= 0 && passt(k))
                    ?? menge.FirstOrDefault(k => k.Zusammenfassung && GruppenText(k).IndexOf(was, StringComparison.OrdinalIgnoreCase) >= 0 && passt(k))
                    ?? menge.FirstOrDefault(k => k.Typ == was && passt(k));
                if (treffer != null)
                    return treffer;
            }
            return null;
        }

        /// <summary>k itself or its nearest parent that passes, else null.</summary>
        static Knoten Vorfahr(Knoten k, Func<Knoten, bool> passt)
        {
            for (var e = k; e != null; e = e.Eltern)
                if (passt(e))
                    return e;
            return null;
        }

        static bool ImFlyout(Knoten k) => Vorfahr(k, e => e.Typ == "Flyout" || e.Typ == "Flyout-Kopf") != null;

        static Action Tippbar(Knoten k) => Vorfahr(k, e => e.Tippen != null)?.Tippen;

        void Tippen(Plattform p, string was)
        {
            var wurzel = Modell(p, out _);
            var k = Finden(wurzel, was, x => Tippbar(x) != null);
            if (k == null)
            {
                // A control made of parts (e.g. a label beside its switch): its one tappable part.
                var teil = Finden(wurzel, was, _ => true)?.Alle().Skip(1).Where(x => x.Tippen != null).ToList();
                if (teil != null && teil.Count == 1)
                    k = teil[0];
            }
            if (k == null)
            {
                Fehler("nicht gefunden: " + was);
                return;
            }
            Tippbar(k)();
        }

        /// <summary>"swipe NAME|TEXT links|rechts": the element's (or its nearest parent's) swipe recognizer of that direction.</summary>
        void Wischen(Plattform p, string rest)
        {
            rest = rest.Trim();
            int leer = rest.LastIndexOf(' ');
            string richtungText = leer < 0 ? "" : rest.Substring(leer + 1).ToLowerInvariant();
            SwipeDirection? richtung = richtungText switch
            {
                "links" => SwipeDirection.Left,
                "rechts" => SwipeDirection.Right,
                _ => null,
            };
            if (richtung == null)
            {
                Fehler("Richtung fehlt: swipe NAME|TEXT links|rechts");
                return;
            }
            string was = Unquote(rest.Substring(0, leer));
            var wurzel = Modell(p, out _);
            var k = Finden(wurzel, was, x => WischZiel(x, richtung.Value).Item1 != null);
            if (k == null)
            {
                Fehler("nicht gefunden: " + was);
                return;
            }
            var (ansicht, erkenner) = WischZiel(k, richtung.Value);
            erkenner.SendSwiped(ansicht, richtung.Value);
        }

        static (View, SwipeGestureRecognizer) WischZiel(Knoten k, SwipeDirection richtung)
        {
            for (var kn = k; kn != null; kn = kn.Eltern)
            {
                for (var e = kn.Ding as Element; e != null; e = e.Parent)
                {
                    if (e is View v)
                    {
                        var erkenner = v.GestureRecognizers.OfType<SwipeGestureRecognizer>().FirstOrDefault(g => (g.Direction & richtung) != 0);
                        if (erkenner != null)
                            return (v, erkenner);
                    }
                    if (e is Page)
                        break;
                }
            }
            return (null, null);
        }

        void Eintippen(Plattform p, string name, string text)
        {
            var wurzel = Modell(p, out _);
            var k = Finden(wurzel, name, x => x.Eintippen != null);
            if (k == null && string.Equals(name, "Suche", StringComparison.OrdinalIgnoreCase))
                k = wurzel.Alle().FirstOrDefault(x => x.Typ == "Suche");
            if (k == null)
            {
                Fehler("kein Eingabefeld: " + name);
                return;
            }
            k.Eintippen(text);
        }
    }
}
