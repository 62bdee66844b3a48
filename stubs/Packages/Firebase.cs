// Stand-in for FirebaseDatabase.net (not served here): the members that MainPage calls, writing
// through the Firebase Realtime Database REST API.
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Firebase.Database.Query;
using Newtonsoft.Json;

namespace Firebase.Database
{
    public class FirebaseClient
    {
        readonly string baseUrl;

        public FirebaseClient(string baseUrl)
        {
            this.baseUrl = baseUrl;
        }

        public ChildQuery Child(string name) => new ChildQuery(baseUrl + name);
    }
}

namespace Firebase.Database.Query
{
    public class ChildQuery
    {
        static readonly HttpClient http = new HttpClient();
        readonly string url;

        internal ChildQuery(string url)
        {
            this.url = url;
        }

        public ChildQuery Child(string name) => new ChildQuery(url + "/" + name);

        public async Task PutAsync(object obj)
        {
            // A failed request throws HttpRequestException here, whereas FirebaseDatabase.net
            // wraps failures in a FirebaseException.
            var body = new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
            (await http.PutAsync(url + ".json", body)).EnsureSuccessStatusCode();
        }
    }
}
