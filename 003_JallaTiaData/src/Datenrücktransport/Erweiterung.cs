/*
 * JSON helpers for HttpClient built on Newtonsoft.Json. ReadAsAsync reads the whole body as a
 * string and deserializes it to T. PostAsJsonAsync and PutAsJsonAsync serialize the item and send
 * it as UTF-8 text labelled application/json.
 */
using Newtonsoft.Json;

using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace JallaTia.Data.Datenrücktransport
{
    public static class Erweiterung
    {
        public static async Task<T> ReadAsAsync<T>(this HttpContent Content)
        {
            return JsonConvert.DeserializeObject<T>(await Content.ReadAsStringAsync());
        }
        public static async Task<HttpResponseMessage> PostAsJsonAsync<T>(this HttpClient Client, string Pfad, T Itm)
        {
            // Same body construction as PutAsJsonAsync; only the HTTP verb differs.
            var Content = new StringContent(
                        JsonConvert.SerializeObject(Itm), System.Text.Encoding.UTF8, "application/json");

            return await Client.PostAsync(Pfad, Content);
        }
        public static async Task<HttpResponseMessage> PutAsJsonAsync<T>(this HttpClient Client, string Pfad, T Itm)
        {
            var Content = new StringContent(
                        JsonConvert.SerializeObject(Itm), System.Text.Encoding.UTF8, "application/json");

            return await Client.PutAsync(Pfad, Content);
        }
    }
}
