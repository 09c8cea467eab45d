// Stand-in for the Cloud Firestore client (Google.Cloud.Firestore), which is not served here and
// whose server can't be had. It holds only the members that MideRia calls. A collection is a
// folder of JSON files, one a document, named <id>.json, under <root>/<projectId>/<collection>/;
// the root comes from the environment variable FIRESTORE_ROOT, default a folder named firestore in
// the current folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace Google.Cloud.Firestore
{
    public class FirestoreDb
    {
        private readonly string folder;

        private FirestoreDb(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// Reads the service-account file named by GOOGLE_APPLICATION_CREDENTIALS, as the real
        /// client does; throws when it is missing or isn't valid JSON.
        /// </summary>
        public static FirestoreDb Create(string projectId)
        {
            string credentials = Environment.GetEnvironmentVariable("GOOGLE_APPLICATION_CREDENTIALS");
            if (string.IsNullOrEmpty(credentials) || !File.Exists(credentials))
            {
                throw new InvalidOperationException("The service-account file was not found: " + credentials);
            }
            new JavaScriptSerializer().DeserializeObject(File.ReadAllText(credentials));

            string root = Environment.GetEnvironmentVariable("FIRESTORE_ROOT") ?? "firestore";
            return new FirestoreDb(Path.Combine(root, projectId));
        }

        public CollectionReference Collection(string path)
        {
            string collection = Path.Combine(folder, path);
            Directory.CreateDirectory(collection);
            return new CollectionReference(collection);
        }
    }

    public class CollectionReference
    {
        private readonly string folder;

        internal CollectionReference(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// Polls the folder about every half second on a background thread. The first snapshot
        /// comes at once with every document as Added; later ones only when something changed.
        /// </summary>
        public FirestoreChangeListener Listen(Action<QuerySnapshot> callback)
        {
            var thread = new Thread(() =>
            {
                SortedDictionary<string, DocumentSnapshot> seen = null;
                while (true)
                {
                    var now = Read();
                    var changes = new List<DocumentChange>();
                    foreach (var doc in now.Values)
                    {
                        DocumentSnapshot before = null;
                        if (seen == null || !seen.TryGetValue(doc.Id, out before))
                        {
                            changes.Add(new DocumentChange(DocumentChange.Type.Added, doc));
                        }
                        else if (before.Json != doc.Json)
                        {
                            changes.Add(new DocumentChange(DocumentChange.Type.Modified, doc));
                        }
                    }
                    if (seen != null)
                    {
                        changes.AddRange(seen.Values.Where(doc => !now.ContainsKey(doc.Id))
                            .Select(doc => new DocumentChange(DocumentChange.Type.Removed, doc)));
                    }
                    if (seen == null || changes.Count > 0)
                    {
                        callback(new QuerySnapshot(now.Values.ToList(), changes));
                    }
                    seen = now;
                    Thread.Sleep(500);
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return new FirestoreChangeListener();
        }

        /// <summary>
        /// The documents now in the folder, by id; a file that isn't (yet) a whole JSON object is
        /// passed over until it is.
        /// </summary>
        private SortedDictionary<string, DocumentSnapshot> Read()
        {
            var documents = new SortedDictionary<string, DocumentSnapshot>(StringComparer.Ordinal);
            foreach (string file in Directory.GetFiles(folder, "*.json"))
            {
                try
                {
                    string json = File.ReadAllText(file);
                    var data = new JavaScriptSerializer().DeserializeObject(json) as Dictionary<string, object>;
                    if (data != null)
                    {
                        var reference = new DocumentReference(file);
                        documents[reference.Id] = new DocumentSnapshot(reference, json, data);
                    }
                }
                catch (Exception)
                {
                    // Removed or half written since the listing: seen on a later poll.
                }
            }
            return documents;
        }
    }

    /// <summary>
    /// The handle of a running listener; its thread polls for as long as the program runs.
    /// </summary>
    public class FirestoreChangeListener
    {
    }

    public class QuerySnapshot
    {
        public IReadOnlyList<DocumentSnapshot> Documents { get; private set; }
        public IReadOnlyList<DocumentChange> Changes { get; private set; }

        internal QuerySnapshot(IReadOnlyList<DocumentSnapshot> documents, IReadOnlyList<DocumentChange> changes)
        {
            Documents = documents;
            Changes = changes;
        }
    }

    public class DocumentChange
    {
        public enum Type { Added, Removed, Modified }

        public Type ChangeType { get; private set; }
        public DocumentSnapshot Document { get; private set; }

        internal DocumentChange(Type changeType, DocumentSnapshot document)
        {
            ChangeType = changeType;
            Document = document;
        }
    }

    public class DocumentSnapshot
    {
        private readonly Dictionary<string, object> data;
        internal string Json { get; private set; }

        public DocumentReference Reference { get; private set; }
        public string Id { get { return Reference.Id; } }

        internal DocumentSnapshot(DocumentReference reference, string json, Dictionary<string, object> data)
        {
            Reference = reference;
            Json = json;
            this.data = data;
        }

        public Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>(data);
        }
    }

    public class DocumentReference
    {
        private readonly string file;

        public string Id { get { return Path.GetFileNameWithoutExtension(file); } }

        internal DocumentReference(string file)
        {
            this.file = file;
        }

        public Task DeleteAsync()
        {
            File.Delete(file);
            return Task.FromResult(0);
        }
    }
}
