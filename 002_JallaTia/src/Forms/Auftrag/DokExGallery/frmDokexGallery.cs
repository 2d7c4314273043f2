/*
 * Shows preview images of a list of DORRENIX_DokEx photos as rows of a ListView, with the tapped
 * photo at the top. The constructor fixes the order and binds the list to an observable
 * collection. The first Appearing starts one background task that caches each preview in turn and
 * adds a row for each success, so the list fills while the task runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using JallaTia.CompilerErweiterung;
using JallaTia.Data.Datenhaltung.DORRENIX_DokEx;

using Serilog;

using Xamarin.Forms;

namespace JallaTia.Forms.Auftrag.DokExGallery
{
    /// <summary>
    /// Photos of a DokEx folder. Each photo is fetched into the cache (preview) and listed; the
    /// tapped photo comes first.
    /// </summary>
    public class frmDokexGallery : ContentPage
    {
        private ILogger log { get; } = Serilog.Log.ForContext<frmDokexGallery>();

        /// <summary>
        /// One row of the list. The constructor's template binds Pfad to the image and Name to the
        /// text by nameof, so the bindings follow a rename of either property.
        /// </summary>
        public class GalerieBild
        {
            public string Name { get; set; }
            public string Pfad { get; set; }
        }

        private readonly List<DORRENIX_DokEx> Fotos;
        /// <summary>
        /// This is the ItemsSource of the list, so each Add shows up as a new row.
        /// </summary>
        private readonly ObservableCollection<GalerieBild> Bilder = new ObservableCollection<GalerieBild>();
        /// <summary>
        /// Set on the first Appearing. Without it, a page that appears again after navigating back
        /// would load a second time and list every photo twice.
        /// </summary>
        private bool Geladen;

        public frmDokexGallery(List<DORRENIX_DokEx> fotos, DORRENIX_DokEx Startfoto)
        {
            // Startfoto must not be null, because its Name is read here for the title.
            Title = Startfoto.Name;
            // The tapped photo first, then the others in their order.
            Fotos = new List<DORRENIX_DokEx> { Startfoto };
            // Example: fotos A, B, C with Startfoto B gives B, A, C. Only entries that compare
            // unequal to Startfoto via != are copied, so a Startfoto that is missing from fotos
            // still appears once, at the top.
            foreach (var foto in fotos)
                if (foto != Startfoto)
                    Fotos.Add(foto);

            var lst = new ListView
            {
                ItemsSource = Bilder,
                ItemTemplate = new DataTemplate(() =>
                {
                    // ImageCell derives from TextCell, so binding TextCell.TextProperty on it sets
                    // the row's text.
                    var cell = new ImageCell();
                    cell.SetBinding(ImageCell.ImageSourceProperty, nameof(GalerieBild.Pfad));
                    cell.SetBinding(TextCell.TextProperty, nameof(GalerieBild.Name));
                    return cell;
                })
            };
            Content = lst;
            Appearing += FrmDokexGallery_Appearing;
        }

        private void FrmDokexGallery_Appearing(object sender, EventArgs e)
        {
            if (Geladen)
                return;
            Geladen = true;
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                foreach (var foto in Fotos)
                {
                    try
                    {
                        // Previews load one after another in Fotos order. A failing photo is
                        // logged and left out, so the list can end shorter than Fotos, and later
                        // photos still load.
                        string pfad = await foto.CachePreview(false);
                        Bilder.Add(new GalerieBild { Name = foto.Name, Pfad = pfad });
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex, "Vorschau " + foto.Name);
                    }
                }
            });
        }
    }
}
