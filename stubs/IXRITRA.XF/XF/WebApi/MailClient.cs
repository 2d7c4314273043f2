// Stand-in for the maker's IXRITRA.Funktionen.WebApi.MailClient (IXRITRA library): sending a mail through the
// maker's web service. The stand-in device's outbox is the folder Postausgang/ of the device storage: each
// mail sent becomes a folder there holding "Mail.txt" (recipient, subject, text) and its attachments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace IXRITRA.Funktionen.WebApi
{
    public class MailClient
    {
        /// <summary>Eine E-Mail-Adresse.</summary>
        public class MailAddress
        {
            public MailAddress(string address)
            {
                // Prüft die Schreibweise wie System.Net.Mail.
                Address = new System.Net.Mail.MailAddress(address).Address;
            }

            public string Address { get; }
        }

        /// <summary>Der Ordner, in dem gesendete Mails landen.</summary>
        public static string Postausgang => Gerätespeicher.Ordner("Postausgang");

        /// <summary>Sendet eine Mail mit Anhängen; gibt den Ordner der gesendeten Mail zurück.</summary>
        public async Task<string> SendenAsync(MailAddress empfänger, string betreff, string text, IEnumerable<string> anhänge)
        {
            if (empfänger == null)
                throw new ArgumentNullException(nameof(empfänger));
            string ordner = Path.Combine(Postausgang, $"{DateTime.Now:yyyyMMdd_HHmmss_fff}_{Guid.NewGuid().ToString("N").Substring(0, 6)}");
            Directory.CreateDirectory(ordner);
            StringBuilder mail = new StringBuilder();
            mail.AppendLine("An: " + empfänger.Address);
            mail.AppendLine("Betreff: " + betreff);
            mail.AppendLine("Datum: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            foreach (string anhang in anhänge ?? new string[0])
            {
                string ziel = Path.Combine(ordner, Path.GetFileName(anhang));
                await Task.Run(() => File.Copy(anhang, ziel, true));
                mail.AppendLine("Anhang: " + Path.GetFileName(anhang));
            }
            mail.AppendLine();
            mail.AppendLine(text);
            await File.WriteAllTextAsync(Path.Combine(ordner, "Mail.txt"), mail.ToString());
            Console.WriteLine($"[Gerät] Mail gesendet: {empfänger.Address} \"{betreff}\" -> {ordner}");
            return ordner;
        }
    }
}
