// Stands in for RaptorDB's RaptorDBClient (the client of a RaptorDB server). No RaptorDB server runs here:
// each document is kept as a JSON file in a folder per server (host and port), under the folder named by the
// environment variable RAPTORDB_STUB_DIR, or else under the system temp folder. User and password are kept
// but not checked.
using System.Text.Json;
using RaptorDB.Common;

namespace RaptorDB
{
    public class RaptorDBClient : IRaptorDB
    {
        private static readonly object _lock = new object();

        private readonly string _folder;

        public RaptorDBClient(string server, int port, string username, string password)
            : this(server, port, username, password, AuthMode.Default)
        {
        }

        public RaptorDBClient(string server, int port, string username, string password, AuthMode mode)
        {
            Server = server;
            Port = port;
            Username = username;
            Password = password;
            Mode = mode;

            string root = Environment.GetEnvironmentVariable("RAPTORDB_STUB_DIR");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Path.GetTempPath(), "raptordb-stub");
            _folder = Path.Combine(root, $"{Sanitize(server)}_{port}");
        }

        public string Server { get; }
        public int Port { get; }
        public string Username { get; }
        public string Password { get; }
        public AuthMode Mode { get; }

        public bool Save<T>(Guid docID, T document)
        {
            string json = JsonSerializer.Serialize(document);
            lock (_lock)
            {
                Directory.CreateDirectory(_folder);
                File.WriteAllText(PathOf(docID), json);
            }
            return true;
        }

        public T Fetch<T>(Guid docID)
        {
            string json;
            lock (_lock)
            {
                string path = PathOf(docID);
                if (!File.Exists(path))
                    return default;
                json = File.ReadAllText(path);
            }
            return JsonSerializer.Deserialize<T>(json);
        }

        private string PathOf(Guid docID) => Path.Combine(_folder, docID.ToString("N") + ".json");

        private static string Sanitize(string name)
        {
            if (string.IsNullOrEmpty(name))
                return "_";
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name;
        }
    }
}
