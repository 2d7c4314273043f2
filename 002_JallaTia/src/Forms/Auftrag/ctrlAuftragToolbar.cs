/*
 * Builds and manages the toolbar and Shell search handler of an order page, and runs each toolbar
 * action asynchronously against the server and the shared order manager. SetToolbarItems creates
 * the items and attaches a search handler once. The two Clear methods strip items and detach the
 * handler again. The current order lives in the DORRENIXAuftragsprojektmanager singleton, which
 * the refresh, maps and new-order actions read and refresh overwrites. The full-text filter caches
 * its last query and result in fields so a repeated tap with the same text skips the server call.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xamarin.Forms;
using JallaTia.Klassen;
using Serilog;
using IXRITRA.XF.Forms.Progress;
using JallaTia.Klassen.Stechuhr;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Manager;
using JallaTia.Data.Datenhaltung.DORRENIX_Filter;
using System.Linq;
using JallaTia.CompilerErweiterung;
using System.Diagnostics;
using JallaTia.Forms.Stechuhr.Auftrag.Zeiterfassung;

namespace JallaTia.Forms.Auftrag
{
	public class ctrlAuftragToolbar
	{
		/// <summary>
		/// One logger shared by all instances, tagged with this class as its source context.
		/// </summary>
		private static readonly ILogger log = Serilog.Log.ForContext<ctrlAuftragToolbar>();
		
		/// <summary>
		/// Null until SetToolbarItems or ResetSearchHandler creates it; the QR action and the
		/// filter action read and write its Query.
		/// </summary>
		public AuftragSuchHandler txtSuchHandler;

		private ContentPage Parent;

		
		/// <summary>
		/// Query of the last full-text filter run; compared with the current query to decide
		/// whether the cached list can be reused.
		/// </summary>
		private string letzteVolltextFilter = String.Empty;
		private List<DORRENIX_Filter_Ergebnis> lstVolltextFilterSuchergebnis;
		
		#region Toolbaritems

		internal ToolbarItem btnAktualisieren;

		internal ToolbarItem btnFilterlisteAnzeigen;
		#endregion

		/// <summary>
		/// Raised by the refresh action after the order has been reloaded from the server, with the
		/// reloaded order as argument.
		/// </summary>
		public event EventHandler<DORRENIX_Auftrag> AuftragAktualisiert;

		public ctrlAuftragToolbar(ContentPage Parent)
		{
			// Only stores the page; no toolbar item or search handler exists until SetToolbarItems
			// runs.
			this.Parent = Parent;

		}

		void Einstellungen_NumerischeTastaturBeiAuftragsnummernsucheUpdatedEvent(bool e)
		{
			if(txtSuchHandler != null)
			{
				txtSuchHandler.Keyboard = Keyboard.Default;
			}
		}
    
		/// <summary>
		/// A null or empty query leaves the current handler and its state untouched.
		/// </summary>
		public void ResetSearchHandlerIfNotEmpty()
        {
			if (txtSuchHandler.Query != null && txtSuchHandler.Query != "")
            {
				ResetSearchHandler();
			}
        }

		public void ResetSearchHandler()
		{
			try
            {
				Shell.SetSearchHandler(Parent, null);

				// A new handler instance starts with an empty query, so this both clears the
				// search text and re-registers the handler on the page.
				txtSuchHandler = new AuftragSuchHandler(Parent);
				Shell.SetSearchHandler(Parent, txtSuchHandler);
				
			}
			catch(Exception ex)
            { }
		}

		/// <summary>
		/// Clears the page's items before adding new ones, so repeated calls do not duplicate them;
		/// every action hands its work to RunAsync so the tap callback returns at once.
		/// </summary>
		public void SetToolbarItems()
		{
			Parent.ToolbarItems.Clear();

			#region Aktualisieren
			btnAktualisieren = new ToolbarItem(Konstanten.Texte.TBI_Aktualisieren, Konstanten.Icons.Syncronisieren.Hell, () =>
			{				
				// The same token source is passed to the progress dialog and to every server call,
				// so one token governs the whole refresh.
				Konstanten.JoinableTaskFactory.RunAsync(async () =>
				{
					using (var tokenSource = new CancellationTokenSource())
                    {
						using (var frmp = new frmProgress(tokenSource))
						{
							frmp.Titel = Konstanten.Texte.Dialoge_Fortschritt_WartenVerbinde;

							log.Information("Sende PING");
							if (await Konstanten.GeorgRS.IstVerbundenAsync(tokenSource))
							{
								log.Information("Empfange PONG");

								log.Information("IstAuthentifiziertAsync = TRUE");

								// Reload runs only for a loaded order with a positive id;
								// otherwise the user is told there is no order.
								if (DORRENIXAuftragsprojektmanager.Instanz.Auftrag != null && DORRENIXAuftragsprojektmanager.Instanz.Auftrag.AufId > 0)
								{
									frmp.Titel = Konstanten.Texte.Dialoge_Fortschritt_WartenLadeAuftrag;

									// The reloaded order replaces the manager's instance before
									// the event fires, so handlers see the new object in both
									// places.
									DORRENIXAuftragsprojektmanager.Instanz.Auftrag = await Konstanten.GeorgRS.Auftragsverwaltung.GetGeorgAuftragAsync(DORRENIXAuftragsprojektmanager.Instanz.Auftrag.AufId, tokenSource);								

									AuftragAktualisiert?.Invoke(this, DORRENIXAuftragsprojektmanager.Instanz.Auftrag);
								}
								else
                                {									
									frmp.Close();

									await Parent.DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_KeinAuftragVorhanden, Konstanten.Texte.Dialoge_OK);
								}
							}
							else
							{
								// When the token was already cancelled, the failed connection ends
								// without an alert.
								if (!tokenSource.Token.IsCancellationRequested)
								{
									frmp.Close();

									await Parent.DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_ServerNichtErreichbar, Konstanten.Texte.Dialoge_OK);
								}
							}
						}
					}
				});

				
			});
			#endregion

			#region QR CODE

			ToolbarItem tbiQrCode = new ToolbarItem(Konstanten.Texte.TBI_QrCodeScannen, Konstanten.Icons.QrCodeAuftrag.Farbig, () =>
			{
				Konstanten.JoinableTaskFactory.RunAsync(async () =>
				{
					var qrCodeScanner = new QrCodeScanner();
					var result = await qrCodeScanner.ScanGEORGAuftrag();

					// A missing scan result or missing inner result does nothing; otherwise the
					// scanned order number is written into the search field and searched.
					if (result != null && result.Result != null)
					{
						txtSuchHandler.Query = result.Result.Auftragsnummer;
						await txtSuchHandler.StarteSucheAsync(txtSuchHandler.Query);
					}
				});
			});
			#endregion

			#region Google Maps
			ToolbarItem tbiAddressOnMaps = new ToolbarItem(Konstanten.Texte.TBI_Navigation, Konstanten.Icons.Navigation.Farbig, () =>
			{
				Konstanten.JoinableTaskFactory.RunAsync(async () =>
				{
					if(DORRENIXAuftragsprojektmanager.Instanz.Auftrag != null)
					{
						await KonstantenUndFunktionen.InGoogleMapsAnzeigenAsync(DORRENIXAuftragsprojektmanager.Instanz.Auftrag);
					}    
				
				});
			});
			#endregion
						
			#region Auftrag neu anlegen
			// Needs a loaded order; after saving it closes the flyout and switches to the
			// timesheet tab whatever the save returned.
			ToolbarItem tbiAuftragNeu = new ToolbarItem(Konstanten.Texte.TBI_AuftragInStechuhr, Konstanten.Icons.AddAuftrag.Farbig, () =>
			{				
				Konstanten.JoinableTaskFactory.RunAsync(async () =>
				{
					if (DORRENIXAuftragsprojektmanager.Instanz.Auftrag != null)
					{
						// Starting an order is allowed only if the time clock currently offers the
						// action that starts a new order.
						if (JallaTia.Klassen.Stechuhr.Stechuhr.Instanz.GetMöglicheAktionen().Where(x => x.Text == JallaTia.Klassen.Stechuhr.Stechuhr.constAuftragScannenUndÖffen).Any())
						{
							// The third argument is true unless the time clock runs in its mode
							// without time recording.
							var neuerAuftragGestartet = await KonstantenUndFunktionen.NeuerAuftragSpeichernAsync(DORRENIXAuftragsprojektmanager.Instanz.Auftrag, false, !JallaTia.Klassen.Stechuhr.Stechuhr.Instanz.IstModusOhneZeiterfassung());
							Shell.Current.FlyoutIsPresented = false;

							AppShell.Instanz.TabFensterZeigen("//Stundenzettel");

							if(neuerAuftragGestartet)
                            {
								// The times page is pushed only when the save reports that a new
								// order was started.
								await Application.Current.MainPage.Navigation.PushAsync(new frmZeiten());
							}
						}
						else
						{
							await Parent.DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_AuftragAnlegenNichtMöglich, Konstanten.Texte.Dialoge_OK);
						}
					}
				});
			});
			#endregion

			#region Volltext Filter anzeigen
			btnFilterlisteAnzeigen = new ToolbarItem(Konstanten.Texte.TBI_AuftragsfilterListe, Konstanten.Icons.Filter.Farbig, () =>
			{
				Konstanten.JoinableTaskFactory.RunAsync(async () =>
				{
					log.Debug("Volltext Filter Liste anzeigen");

					try
					{
						using (var tokenSource = new CancellationTokenSource())
						{
							// When the server is not reachable this branch is skipped and the tap
							// shows nothing.
							if (await Konstanten.GeorgRS.IstVerbundenAsync(tokenSource))
							{								
								//nur, wenn GeorgRS die entsprechende Version hat...
								if ((await Konstanten.GeorgRS.VersionAsync(tokenSource)) >= new Version(20, 11, 16, 001))
								{
									// The query is this page's own search text.
									var Query = txtSuchHandler.Query;

									// The query needs at least four characters: "abcd" passes,
									// "abc" gets the no-search-term alert.
									if (Query != null && Query.Length > 3)
									{
										//Nur Auswählen, wenn der suchbegriff ungleich der letzte Auswahl ist oder noch kein ergebnis vorhanden ist...
										if (letzteVolltextFilter != Query || lstVolltextFilterSuchergebnis == null)
										{
											//sucheHandler Txt löschen
											await txtSuchHandler.OnQueryConfirmedExernAsync();

											// The query is stored before the server call and the old
											// list dropped, so a failed call makes the next tap run
											// the filter again.
											letzteVolltextFilter = Query;
											lstVolltextFilterSuchergebnis = null;

											using (var frmp = new frmProgress())
											{
												frmp.Titel = Konstanten.Texte.Dialoge_Nachricht_FilterWirdAusgeführt;

												log.Debug($"execute Filter '{letzteVolltextFilter}'");
												lstVolltextFilterSuchergebnis = await Konstanten.GeorgRS.Auftragsverwaltung.Filter.VolltextfilterAsync(Query, 0);
											}
										}
										else
                                        {
											log.Debug("Filter muss nicht erneut ausgeführt werden; Verwende letztes Ergebnis");
										}

										// Reached with either a fresh result or the cached one for
										// an unchanged query; an empty list gives the no-orders
										// alert.
										if (lstVolltextFilterSuchergebnis.Any())
                                        {											
											log.Debug("Starte frmAuftragsfilterListe");
											// The list page receives the stored query and results,
											// animated.
											await Shell.Current.Navigation.PushAsync(new frmAuftragsfilterListe(letzteVolltextFilter, lstVolltextFilterSuchergebnis), true);
										} 
										else
										{												
											await Parent.DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_KeineAufträgeGefunden, Konstanten.Texte.Dialoge_OK);
										}
									}
									else
									{
										await Parent.DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_KeinSuchbegriff, Konstanten.Texte.Dialoge_OK);
									}									
								}
								else
								{
									// A server below the required version gets a version notice
									// instead of the list.
									await Parent.DisplayAlert("", Konstanten.Texte.Version_Auftragsfilterliste, Konstanten.Texte.Dialoge_OK);
								}																
							}
						}
					}
					catch (Exception ex)
					{
						// Any exception in the filter action is only logged; the user sees no
						// message.
						log.Error(ex, "Volltextfilter-Liste anzeigen");
					};
				});
			});
			#endregion

			#region Texte aktualisieren

			// Only the filter button is placed in the visible bar; the rest go to the secondary
			// menu.
			btnAktualisieren.Order = ToolbarItemOrder.Secondary;
			tbiQrCode.Order = ToolbarItemOrder.Secondary;
			tbiAddressOnMaps.Order = ToolbarItemOrder.Secondary;
						
			tbiAuftragNeu.Order = ToolbarItemOrder.Secondary;
			btnFilterlisteAnzeigen.Order = ToolbarItemOrder.Primary;
						
			#endregion
						
			// Addition order sets the display order, with the filter button added before the
			// new-order item.
			Parent.ToolbarItems.Add(btnAktualisieren);
			Parent.ToolbarItems.Add(tbiQrCode);
			Parent.ToolbarItems.Add(tbiAddressOnMaps);
						
			Parent.ToolbarItems.Add(btnFilterlisteAnzeigen);
			Parent.ToolbarItems.Add(tbiAuftragNeu);
			
			// Created only once, so repeated SetToolbarItems calls keep the existing handler and
			// its query.
			if (txtSuchHandler == null)
			{
				txtSuchHandler = new AuftragSuchHandler(Parent);

				Shell.SetSearchHandler(Parent, txtSuchHandler);
			}
		}

		public void ClearToolbarItems()
		{
			Parent.ToolbarItems.Clear();
			// The txtSuchHandler field stays set, so a later SetToolbarItems does not attach it
			// again; ResetSearchHandler attaches a new one.
			Shell.SetSearchHandler(Parent, null);
		}

		public void ClearToolbarItemsDokEx()
		{
			// The items are copied to an array first, because removing from the collection while
			// enumerating it would break the loop.
			var arr = Parent.ToolbarItems.ToArray();

			foreach (var item in arr)
			{
				// Reference comparison keeps only the refresh button; if SetToolbarItems never
				// ran, btnAktualisieren is null and every item is removed.
				if (item != btnAktualisieren)
					Parent.ToolbarItems.Remove(item);
			}

			Shell.SetSearchHandler(Parent, null);
		}
	}
}
