using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Klassen;
using JallaTia.Manager;

using IXRITRA.XF.Funktionen;

using Serilog;

using Xamarin.Forms;

namespace JallaTia.Forms.Stechuhr.Auftrag.Fotos
{
    /// <summary>
    /// Photos of the current time clock order. Lists the photos in the order's photo folder, takes
    /// new ones with the camera, starts Office Lens, imports files (ImportFoto) into that folder and
    /// moves a deleted photo into its Papierkorb.
    /// </summary>
    public class frmGalleryEssentials : ContentPage
    {
        private ILogger log { get; } = Serilog.Log.ForContext<frmGalleryEssentials>();

        /// <summary>
        /// Photos handed over before the page is pushed.
        /// </summary>
        public static IEnumerable<DORRENIX_Auftrags_Foto> FotoItms { get; set; }

        private ListView lstFotos;

        public frmGalleryEssentials()
        {
            Title = Konstanten.Texte.Beschriftung_Fotos;
            ToolbarItems.Add(new ToolbarItem(Konstanten.Texte.Beschriftung_Foto, Konstanten.Icons.Kamera.Hell, () =>
            {
                Konstanten.JoinableTaskFactory.RunAsync(async () => await FotoAufnehmenAsync());
            }));
            ToolbarItems.Add(new ToolbarItem(Konstanten.Texte.TBI_OfficeLens, null, () => OfficeLensImporter.Current.OfficeLensStarten()));

            lstFotos = new ListView
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    var cell = new ImageCell();
                    cell.SetBinding(ImageCell.ImageSourceProperty, nameof(DORRENIX_Auftrags_Foto.Pfad));
                    cell.SetBinding(TextCell.TextProperty, nameof(DORRENIX_Auftrags_Foto.Name));
                    var löschen = new MenuItem { Text = Konstanten.Texte.TBI_Löschen, IsDestructive = true };
                    löschen.Clicked += (s, e) =>
                    {
                        ((DORRENIX_Auftrags_Foto)löschen.BindingContext).InDenPapierkorbVerschieben();
                        FotosZeigen();
                    };
                    cell.ContextActions.Add(löschen);
                    return cell;
                })
            };
            lstFotos.ItemsSource = FotoItms?.ToList();
            Content = lstFotos;
        }

        private async System.Threading.Tasks.Task FotoAufnehmenAsync()
        {
            var auflösung = Einstellungen.FotosVerkleinern ? Kamera.eAuflösung.HD : Kamera.eAuflösung.Original;
            var foto = await Kamera.FotoAufnehmenAsync(auflösung, Kamera.eJpgQualität.Hoch);
            if (foto == null)
                return;
            ImportFoto(new List<string> { foto.FullPath });
        }

        /// <summary>
        /// Copies the files into the order's photo folder, each under the next free name, and shows
        /// the new list.
        /// </summary>
        public void ImportFoto(List<string> Dateien)
        {
            var auftrag = DORRENIXStechuhrmanager.AktuellerAuftrag;
            Directory.CreateDirectory(auftrag.FotoPfad);
            foreach (string datei in Dateien)
            {
                string ziel = auftrag.GetNächsterFreierFotoDateinamen();
                log.Information("Foto importieren {0} -> {1}", datei, ziel);
                File.Copy(datei, ziel);
            }
            FotosZeigen();
        }

        private void FotosZeigen()
        {
            FotoItms = DORRENIXStechuhrmanager.AktuellerAuftrag.GetFotos(false);
            lstFotos.ItemsSource = FotoItms.ToList();
            GridButtonListe.Instanz?.FotosZählen();
        }
    }
}
