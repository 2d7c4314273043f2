/*
 * Keeps a sliding window of filtered order results in a bindable collection, so a list view shows
 * only part of the full result list around a chosen order. The full list is passed once to the
 * constructor. The window is either rebuilt around an order or grown at either end by lazy loads,
 * which take items from the full list by position. StartOfList, EndOfList, LazyLoadTop and
 * LazyLoadBottom are shared state: a load returns early while a rebuild or another load of the
 * same end is running, or when that end is marked as reached.
 */
using Xamarin.Forms;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Serilog;
using Xamarin.Essentials;
using IXRITRA.Funktionen.MVVM;
using JallaTia.Data.Datenhaltung.DORRENIX_Filter;

namespace JallaTia.Manager
{
	public class DORRENIXAuftragsFilterListeManager : gsBindableBase
	{
		private ILogger log { get; } = Log.ForContext<DORRENIXAuftragsFilterListeManager>();

		/// <summary>
		/// Full ordered result list. Window positions are computed with IndexOf on it, so items in
		/// the window must be findable here.
		/// </summary>
		public List<DORRENIX_Filter_Ergebnis> FilterErgebnis { get; }


		private ObservableCollection<DORRENIX_Filter_Ergebnis> _AuftragsFilterListe = new ObservableCollection<DORRENIX_Filter_Ergebnis>();
		public DORRENIXAuftragsFilterListeManager(List<DORRENIX_Filter_Ergebnis> FilterErgebnis)
		{
			this.FilterErgebnis = FilterErgebnis;
		}
		public ObservableCollection<DORRENIX_Filter_Ergebnis> AuftragsFilterListe
		{
			get { return _AuftragsFilterListe; }
			set { SetProperty(ref _AuftragsFilterListe, value); }
		}

		private bool _IsLoading;
		public bool IsLoading
		{
			get { return _IsLoading; }
			set { SetProperty(ref _IsLoading, value); }
		}

		/// <summary>
		/// Picks the order to show: the given ID, else the current project order, else the first
		/// result. If that order is already in a window of more than one item, it only tops up the
		/// ends and scrolls; otherwise the window is rebuilt around it.
		/// </summary>
		public async Task NeuAufbauenWennIDNichtEnthaltenAsync(ListView view, int AuftragID = -1, int LoadCount = 50)
		{
			log.Debug("Start");
			IsLoading = true;
			if (AuftragID < 0)
			{
				if (DORRENIXAuftragsprojektmanager.Instanz.Auftrag != null)
				{
					AuftragID = DORRENIXAuftragsprojektmanager.Instanz.Auftrag.AufId;
				}
				else if (FilterErgebnis.Any())
				{
					AuftragID = FilterErgebnis[0].ID;
				}
			}

			if (AuftragID < 0)
			{
				AuftragsFilterListe.Clear();
				IsLoading = false;
				return;
			}

			IEnumerable<DORRENIX_Filter_Ergebnis> treffer = AuftragsFilterListe.Where(x => x.ID.Equals(AuftragID));
			if (treffer.Any() && AuftragsFilterListe.Count > 1)
			{
				int istIndex = AuftragsFilterListe.IndexOf(treffer.First());
				int letzterIndex = AuftragsFilterListe.Count - 1;
				double halbeLadeMenge = LoadCount / 2;
				// With LoadCount 50 this is 25, so an order fewer than 24 places from either end
				// triggers loading 25 more items on that side.
				int mindestAbstand = (int)Math.Floor(halbeLadeMenge);
				if (istIndex < mindestAbstand - 1)
				{
					await LoadTopAsync(view, 25);
				}

				if (letzterIndex - istIndex < mindestAbstand - 1)
				{
					await LoadBottomAsync(25);
				}

				IsLoading = false;
				CenterElementInList(view, treffer.FirstOrDefault());
			}
			else
			{
				await NeuAufbauenAsync(view, AuftragID, LoadCount);
				log.Debug("End");
			}
		}

		private async Task NeuAufbauenAsync(ListView view, int AuftragID = -1, int LoadCount = 50)
		{
			IsLoading = true;
			if (AuftragID < 0)
			{
				if (DORRENIXAuftragsprojektmanager.Instanz.Auftrag == null)
				{
					IsLoading = false;
					return;
				}

				AuftragID = DORRENIXAuftragsprojektmanager.Instanz.Auftrag.AufId;
			}

			if (AuftragID < 0)
			{
				IsLoading = false;
				return;
			}

			AuftragsFilterListe.Clear();
			// The window below starts at the first result only if the order is within half a
			// load of it.
			StartOfList = FilterErgebnis.FindIndex(x => x.ID == AuftragID) <= LoadCount / 2;
			EndOfList = FilterErgebnis.Count <= LoadCount;
			// Both lazy-load flags stay set during the rebuild, so LoadTopAsync and
			// LoadBottomAsync return early until the new window is bound.
			LazyLoadTop = true;
			LazyLoadBottom = true;

			// The new list is built in the background and bound on the calling (main) thread.
			AuftragsFilterListe = await Task.Run(() =>
			{
				// If the ID is not found, the index is -1, and the negative skip below starts the
				// window at the first result.
				int indexOfAuftragID = FilterErgebnis.IndexOf(FilterErgebnis.Where(x => x.ID == AuftragID).FirstOrDefault());
				// Example: an order at index 100 with LoadCount 50 skips 75 and takes 50, giving
				// positions 75 to 124.
				return new ObservableCollection<DORRENIX_Filter_Ergebnis>(FilterErgebnis.Skip(indexOfAuftragID - (LoadCount / 2)).Take(LoadCount));
			});

			LazyLoadTop = false;
			LazyLoadBottom = false;
			IsLoading = false;
		}

		private bool _StartOfList;
		public bool StartOfList
		{
			get { return _StartOfList; }
			set { SetProperty(ref _StartOfList, value); }
		}

		private bool _LazyLoadTop = false;
		public bool LazyLoadTop
		{
			get { return _LazyLoadTop; }
			set { SetProperty(ref _LazyLoadTop, value); }
		}

		public async Task LoadTopAsync(ListView view, int LoadCount = 50)
		{
			// Prevents overlapping top loads and stops once the window already begins at the first
			// result.
			if (LazyLoadTop || StartOfList)
			{
				return;
			}

			LazyLoadTop = true;
			log.Debug("Aufträge oben nachladen.");
			DORRENIX_Filter_Ergebnis ErsterAuftrag = AuftragsFilterListe.FirstOrDefault();
			await Task.Run(async () =>
			{
				if (ErsterAuftrag == null) return;
				int IndexErsterAuftrag = FilterErgebnis.IndexOf(ErsterAuftrag);
				// Example: first shown item at position 30 with LoadCount 25 gives start 5, so
				// positions 5 to 29 are taken.
				int IndexStart = IndexErsterAuftrag - LoadCount;
				if (IndexStart < 0) IndexStart = 0;
				IEnumerable<DORRENIX_Filter_Ergebnis> nachladen = FilterErgebnis.Skip(IndexStart).Take(IndexErsterAuftrag - IndexStart);
				// Each item is inserted at index 0, which reverses the order again, so after the
				// loop the items keep their original order above the old first item.
				nachladen = nachladen.Reverse();
				foreach (DORRENIX_Filter_Ergebnis nl in nachladen)
				{
					// The bound list is changed on the main thread only.
					await MainThread.InvokeOnMainThreadAsync(() => AuftragsFilterListe.Insert(0, nl));
				}

				return;
			});

			MainThread.BeginInvokeOnMainThread(() =>
			{
				// Scrolling back to the former first item keeps the visible rows in place after
				// the insertions above it.
				view.ScrollTo(ErsterAuftrag, ScrollToPosition.Start, false);
			});
			LazyLoadTop = false;
		}

		private bool _EndOfList = false;
		public bool EndOfList
		{
			get { return _EndOfList; }
			set { SetProperty(ref _EndOfList, value); }
		}

		public async Task LoadBottomAsync(int LoadCount = 50)
		{
			if (LazyLoadBottom || EndOfList)
			{
				return;
			}

			LazyLoadBottom = true;
			await Task.Run(async () =>
			{
				DORRENIX_Filter_Ergebnis letzterAuftrag = AuftragsFilterListe.LastOrDefault();
				if (letzterAuftrag == null) return;
				// Takes up to LoadCount results that follow the last shown item in the full list.
				IEnumerable<DORRENIX_Filter_Ergebnis> nachladen = FilterErgebnis.Skip(FilterErgebnis.IndexOf(letzterAuftrag) + 1).Take(LoadCount);
				foreach (DORRENIX_Filter_Ergebnis nl in nachladen)
				{
					await MainThread.InvokeOnMainThreadAsync(() => AuftragsFilterListe.Add(nl));
				}

				return;
			});
			LazyLoadBottom = false;
			EndOfList = AuftragsFilterListe.Count <= LoadCount;
		}

		private bool _LazyLoadBottom = false;
		public bool LazyLoadBottom
		{
			get { return _LazyLoadBottom; }
			set { SetProperty(ref _LazyLoadBottom, value); }
		}

		public void CenterElementInList(ListView view, DORRENIX_Filter_Ergebnis item)
		{
			int index = AuftragsFilterListe.IndexOf(item);
			// Scrolls so the item appears two rows below the top, clamped to the first row. An
			// item not in the list gives index 0.
			index = index - 2;
			if (index < 0)
				index = 0;

			MainThread.BeginInvokeOnMainThread(() =>
			{
				view.ScrollTo(AuftragsFilterListe[index], ScrollToPosition.Start, false);
			});
		}
	}
}
