/*
 * A list cell that shows a ctrlStechuhrItem and, whenever its binding context changes, rebuilds
 * the long-press context menu to fit the bound ZeitstrahlItem. Each menu command runs its work
 * through Konstanten.JoinableTaskFactory, reads the cell's BindingContext at the moment it runs,
 * and then changes the shared Stechuhr.Instanz entry list. The entry and order removal commands
 * ask for confirmation and then persist through Speichern, while the day-start command calls Reset
 * instead.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Serilog;
using Xamarin.Forms;

namespace JallaTia.Forms.Stechuhr
{
    class ctrlStechuhrItemView : ViewCell
    {
        /// <summary>
        /// One static logger is shared by every cell instance.
        /// </summary>
        private static readonly ILogger log = Log.ForContext<ctrlStechuhrItemView>();

        public ctrlStechuhrItemView()
        {
            View = new ctrlStechuhrItem();
        }


        /// <summary>
        /// Context actions are rebuilt on every binding change for the bound item's type.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            try
            {
                // Clearing first stops actions from a previously bound item from adding up when
                // the cell is bound again.
                ContextActions.Clear();
                if (BindingContext != null)
                {
                    Klassen.Stechuhr.ZeitstrahlItem itm = BindingContext as Klassen.Stechuhr.ZeitstrahlItem;
                    if (itm != null)
                    {
                        // Order entries get a delete and a change-number action. Other entries are
                        // checked by text before type, so an entry whose text equals the start
                        // label gets the day-start command even if its type is Pause. Non-order
                        // entries that match none of the three checks get no actions.
                        if (itm.Typ == Klassen.Stechuhr.ZeitstrahlItem.eTyp.Auftrag)
                        {
                            ContextActions.Add(new MenuItem() { Text = Konstanten.Texte.MenueItem_AuftragLöschen, IsDestructive = false, Command = cmdAuftragLöschen });
                            ContextActions.Add(new MenuItem() { Text = Konstanten.Texte.MenueItem_AufNrÄndern, IsDestructive = false, Command = cmdAuftragsnummerÄndern });
                        }
                        else
                        {
                            if (itm.Text == Klassen.Stechuhr.Stechuhr.constStartBezeichnung)
                            {
                                ContextActions.Add(new MenuItem() { Text = Konstanten.Texte.MenueItem_EintragLöschen, IsDestructive = false, Command = cmdTagesStartLöschen });
                            }
                            else if (itm.Text == Klassen.Stechuhr.Stechuhr.constEndeBezeichnung)
                            {
                                ContextActions.Add(new MenuItem() { Text = Konstanten.Texte.MenueItem_EintragLöschen, IsDestructive = false, Command = cmdEintragEntfernen });
                            }
                            else if (itm.Typ == Klassen.Stechuhr.ZeitstrahlItem.eTyp.Pause)
                            {
                                ContextActions.Add(new MenuItem() { Text = Konstanten.Texte.MenueItem_EintragLöschen, IsDestructive = false, Command = cmdEintragEntfernen });
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The exception is logged and swallowed, so the cell keeps any actions added
                // before the failure.
                log.Error(ex, "ctrlStechuhrItemView.OnBindingContextChanged)()");
            }
        }

        /// <summary>
        /// The expression-bodied property builds a new Command on every read, so each MenuItem gets
        /// its own instance.
        /// </summary>
        private ICommand cmdAuftragsnummerÄndern => new Command(() =>
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                if (BindingContext is Klassen.Stechuhr.ZeitstrahlItem item)
                {
                    var Auftrag = item.GetAuftrag();
                    if (Auftrag != null)
                    {
                        // The entry's position in the shared list goes to the edit form together
                        // with the order.
                        int indx = Klassen.Stechuhr.Stechuhr.Instanz.StechuhrEinträge.IndexOf(item);
                        await Shell.Current.Navigation.PushAsync(new JallaTia.Forms.Stechuhr.Auftrag.frmManuellerNeuerAuftrag(Auftrag, true, indx));
                    }
                }
            });
        });



        private ICommand cmdTagesStartLöschen => new Command(() =>
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                // The start can only be removed while it is the sole entry. With a start and one
                // pause (count 2), the command does nothing and shows no message.
                if (Klassen.Stechuhr.Stechuhr.Instanz.StechuhrEinträge.Count == 1)
                {
                    if (await Application.Current.MainPage.DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_EintragEntfernen, Konstanten.Texte.Dialoge_Ja, Konstanten.Texte.Dialoge_Nein))
                    {
                        Klassen.Stechuhr.Stechuhr.Instanz.Reset();
                    }
                }
            });
        });

        private ICommand cmdEintragEntfernen => new Command(() =>
        {

            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                if (await Application.Current.MainPage.DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_EintragEntfernen, Konstanten.Texte.Dialoge_Ja, Konstanten.Texte.Dialoge_Nein))
                {
                    // Removes the bound entry (an end or pause entry).
                    Klassen.Stechuhr.Stechuhr.Instanz.StechuhrEinträge.Remove(BindingContext as Klassen.Stechuhr.ZeitstrahlItem);
                    // The removal is persisted right away.
                    Klassen.Stechuhr.Stechuhr.Instanz.Speichern();
                }
            });
        });


        private ICommand cmdAuftragLöschen => new Command(() =>
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                if (BindingContext is Klassen.Stechuhr.ZeitstrahlItem itm)
                {
                    var Auftrag = itm.GetAuftrag();
                    if (await Application.Current.MainPage.DisplayAlert("", string.Format(Konstanten.Texte.Dialoge_Nachricht_AuftragLöschen, itm.Beschreibung), Konstanten.Texte.Dialoge_Ja, Konstanten.Texte.Dialoge_Nein))
                    {
                        ctrlStechuhrItemView.log.Information(string.Format(Konstanten.Texte.Dialoge_Nachricht_AuftragLöschen, itm.Beschreibung));
                        Klassen.Stechuhr.Stechuhr.Instanz.StechuhrEinträge.Remove(itm);
                        // The entry is removed before this check, so the check only sees the
                        // remaining entries. If two entries share an order number, deleting one
                        // keeps the order. Deleting the last one sends the order to the trash.
                        if (!Klassen.Stechuhr.Stechuhr.Instanz.StechuhrEinträge.Where(x => x.AuftragsnummerIntern == itm.AuftragsnummerIntern).Any())
                        {
                            // Auftrag was fetched before the dialog. The trash move and the
                            // removal from alleAufträge run off the calling thread and are awaited
                            // before saving.
                            await Task.Run(() => { Auftrag.PapierkorbVerschieben(); Data.DATEN.alleAufträge.Remove(Auftrag); });
                        }
                        // The save runs whether or not the order itself was discarded.
                        Klassen.Stechuhr.Stechuhr.Instanz.Speichern();
                    }
                }
            });
        }, () => { return true; });
    }
}
