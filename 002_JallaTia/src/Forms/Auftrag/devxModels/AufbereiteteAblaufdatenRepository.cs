/*
 * Flattens task pages into one bindable list of rows. Within each page, a column is used when at
 * least one of its tasks has a non-blank Feld1 or Feld2 value, and each such task becomes a row
 * labelled with a running number and the column name. An exception stops the fill and is only
 * logged, keeping the rows added so far.
 */
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag.DORRENIX_Ablaufdaten;
using JallaTia.Data.Datenrücktransport;
using Serilog;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace JallaTia.Forms.Auftrag.devxModels
{
    public class AufbereiteteAblaufdatenRepository
    {
        private static readonly ILogger log = Serilog.Log.ForContext<AufbereiteteAblaufdatenRepository>();
        private ILogger logger;

        private readonly BindingList<ModelAblaufdatenZeile> _ablaufdaten = new BindingList<ModelAblaufdatenZeile>();
        public BindingList<ModelAblaufdatenZeile> Ablaufdaten => _ablaufdaten;

        public AufbereiteteAblaufdatenRepository(System.Collections.Generic.List<DORRENIX_Ablaufdaten_Seite> ablaufdatenSeiten)
        {
            logger = log.ForContext<AufbereiteteAblaufdatenRepository>();
            logger.Debug("Ablaufdaten.Clear");
            Ablaufdaten.Clear();
            // Null or empty input leaves the list empty without logging an error.
            if (ablaufdatenSeiten == null || !ablaufdatenSeiten.Any())
                return;
            try
            {
                // Counts used columns across all pages, not pages; columns whose tasks all have
                // blank fields don't advance it.
                int AblaufdatenSeite = 0;
                foreach (DORRENIX_Ablaufdaten_Seite seite in ablaufdatenSeiten)
                {
                    IEnumerable<DORRENIX_Ablaufdaten_Spalte> relevanteSpalten = seite.Spalten.Where(x => x.Aufgaben.Any());
                    foreach (DORRENIX_Ablaufdaten_Spalte aufgabenSpalte in relevanteSpalten)
                    {
                        // A task is kept when Feld1 or Feld2 exists and its Wert is not null,
                        // empty or whitespace.
                        IEnumerable<DORRENIX_Ablaufdaten_Aufgabe> relevanteKarten = aufgabenSpalte.Aufgaben.Where(x => (x.Feld1 != null && !string.IsNullOrWhiteSpace(x.Feld1.Wert)) || (x.Feld2 != null && !string.IsNullOrWhiteSpace(x.Feld2.Wert)));
                        if (relevanteKarten.Any())
                        {
                            AblaufdatenSeite++;
                            foreach (DORRENIX_Ablaufdaten_Aufgabe item in relevanteKarten)
                            {
                                logger.Verbose("Aufgabe {0} Gefunden.", item.Überschrift);
                                // Label example: the third used column named Aufmaß gives "03
                                // Aufmaß"; D2 pads to two digits, and 100 or more prints in full.
                                ModelAblaufdatenZeile neu = new ModelAblaufdatenZeile
                                {
                                    Index = item.Index,
                                    Feld1 = item.Feld1,
                                    Feld2 = item.Feld2,
                                    Seite = AblaufdatenSeite.ToString("D2") + " " + aufgabenSpalte.Bezeichnung
                                };
                                Ablaufdaten.Add(neu);
                                logger.Verbose("Aufgabe {0} zu BindingList hinzugefügt.", item.Überschrift);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                logger.Error(ex, "Fehler beim laden der Ablaufdaten.");
            }
        }
    }

    /// <summary>
    /// Row type that adds the Seite label to a task; the repository sets only Index, Feld1, Feld2
    /// and Seite.
    /// </summary>
    public class ModelAblaufdatenZeile : DORRENIX_Ablaufdaten_Aufgabe
    {
        public string Seite { get; set; }
    }
}
