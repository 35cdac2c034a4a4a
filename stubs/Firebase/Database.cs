// Stand-in for the Firebase Realtime Database SDK: one JSON tree kept in a file that every run shares like a server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        static FirebaseDatabase instance;

        public static FirebaseDatabase DefaultInstance
        {
            get
            {
                if (instance == null)
                    instance = new FirebaseDatabase();
                return instance;
            }
        }

        public DatabaseReference RootReference
        {
            get { return new DatabaseReference(new string[0]); }
        }

        static string FilePath()
        {
            string path = Environment.GetEnvironmentVariable("GAME_FIREBASE_DB");
            return string.IsNullOrEmpty(path) ? Path.Combine(UnityEngine.Application.persistentDataPath, "firebase-db.json") : path;
        }

        internal static JsonNode Load()
        {
            string path = FilePath();
            string text = File.Exists(path) ? File.ReadAllText(path) : "";
            return text.Trim().Length > 0 ? JsonNode.Parse(text) : null;
        }

        internal static void Save(JsonNode root)
        {
            string path = Path.GetFullPath(FilePath());
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, root == null ? "{}" : root.ToJsonString());
        }

        internal static string[] Split(string path)
        {
            return path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    public class Query
    {
        internal readonly string[] path;
        bool byValue;
        JsonNode start, end;
        int? first, last;

        internal Query(string[] path)
        {
            this.path = path;
        }

        Query Copy()
        {
            return new Query(path) { byValue = byValue, start = start, end = end, first = first, last = last };
        }

        public Query OrderByValue()
        {
            Query q = Copy();
            q.byValue = true;
            return q;
        }

        public Query StartAt(double value)
        {
            Query q = Copy();
            q.start = JsonValue.Create(value);
            return q;
        }

        public Query EndAt(double value)
        {
            Query q = Copy();
            q.end = JsonValue.Create(value);
            return q;
        }

        public Query LimitToFirst(int limit)
        {
            Query q = Copy();
            q.first = limit;
            return q;
        }

        public Query LimitToLast(int limit)
        {
            Query q = Copy();
            q.last = limit;
            return q;
        }

        /// <summary>
        /// Nothing is awaited, so the task is already complete on return and continuations can run
        /// at once, unlike the SDK's, which waits on the server.
        /// </summary>
        public async Task<DataSnapshot> GetValueAsync()
        {
            JsonNode node = FirebaseDatabase.Load();
            foreach (string key in path)
                node = (node as JsonObject)?[key];
            return new DataSnapshot(path.Length > 0 ? path[path.Length - 1] : null, node, this);
        }

        // The children in this query's order (by key, or by value then key), filtered and limited.
        internal List<KeyValuePair<string, JsonNode>> Select(JsonObject node)
        {
            List<KeyValuePair<string, JsonNode>> list = node.ToList();
            list.Sort((a, b) =>
            {
                int c = byValue ? CompareValues(a.Value, b.Value) : 0;
                return c != 0 ? c : CompareKeys(a.Key, b.Key);
            });
            list = list.Where(p => (start == null || CompareValues(p.Value, start) >= 0)
                && (end == null || CompareValues(p.Value, end) <= 0)).ToList();
            if (first != null)
                list = list.Take(first.Value).ToList();
            // Both limits apply here in turn, first then last, where the SDK rejects a second
            // limit on one query.
            if (last != null)
                list = list.Skip(Math.Max(0, list.Count - last.Value)).ToList();
            return list;
        }

        // Null, then booleans, numbers, strings, and nodes last.
        static int Rank(JsonNode n)
        {
            if (n == null)
                return 0;
            switch (n.GetValueKind())
            {
                case JsonValueKind.False:
                case JsonValueKind.True:
                    return 1;
                case JsonValueKind.Number:
                    return 2;
                case JsonValueKind.String:
                    return 3;
                default:
                    return 4;
            }
        }

        static int CompareValues(JsonNode a, JsonNode b)
        {
            int c = Rank(a).CompareTo(Rank(b));
            if (c != 0)
                return c;
            switch (Rank(a))
            {
                case 1:
                    return a.GetValue<bool>().CompareTo(b.GetValue<bool>());
                case 2:
                    return a.GetValue<double>().CompareTo(b.GetValue<double>());
                case 3:
                    return string.CompareOrdinal(a.GetValue<string>(), b.GetValue<string>());
                default:
                    return 0;
            }
        }

        // Integer keys first, in numeric order, then the others as strings.
        static int CompareKeys(string a, string b)
        {
            long la, lb;
            // Any key that long.TryParse accepts counts as an integer here, such as "007", " 5" or
            // one beyond 32 bits, while Firebase sorts first only keys that read as 32-bit
            // integers.
            bool ia = long.TryParse(a, out la), ib = long.TryParse(b, out lb);
            if (ia && ib)
                return la.CompareTo(lb);
            if (ia != ib)
                return ia ? -1 : 1;
            return string.CompareOrdinal(a, b);
        }
    }

    public class DatabaseReference : Query
    {
        internal DatabaseReference(string[] path) : base(path)
        {
        }

        public DatabaseReference Child(string pathString)
        {
            return new DatabaseReference(path.Concat(FirebaseDatabase.Split(pathString)).ToArray());
        }

        public async Task UpdateChildrenAsync(IDictionary<string, object> update)
        {
            JsonNode root = FirebaseDatabase.Load();
            foreach (KeyValuePair<string, object> p in update)
                root = Put(root, path.Concat(FirebaseDatabase.Split(p.Key)).ToArray(), 0, ToNode(p.Value));
            FirebaseDatabase.Save(root);
        }

        public async Task RemoveValueAsync()
        {
            FirebaseDatabase.Save(Put(FirebaseDatabase.Load(), path, 0, null));
        }

        // Sets keys[i..] under node to value (null removes) and drops the nodes left empty.
        static JsonNode Put(JsonNode node, string[] keys, int i, JsonNode value)
        {
            if (i == keys.Length)
                return value;
            JsonObject obj = node as JsonObject;
            if (obj == null)
            {
                if (value == null)
                    return node;
                obj = new JsonObject();
            }
            JsonNode child = obj[keys[i]];
            JsonNode updated = Put(child, keys, i + 1, value);
            if (updated == null)
                obj.Remove(keys[i]);
            else if (updated != child)
                obj[keys[i]] = updated;
            return obj.Count > 0 ? obj : null;
        }

        static JsonNode ToNode(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case IDictionary<string, object> map:
                    JsonObject obj = new JsonObject();
                    foreach (KeyValuePair<string, object> p in map)
                    {
                        JsonNode n = ToNode(p.Value);
                        if (n != null)
                            obj[p.Key] = n;
                    }
                    return obj.Count > 0 ? obj : null;
                case string s:
                    return JsonValue.Create(s);
                case bool b:
                    return JsonValue.Create(b);
                case float or double or decimal:
                    return JsonValue.Create(Convert.ToDouble(value));
                default:
                    // A list reaches Convert.ToInt64 here and throws, while the SDK stores a list
                    // as children keyed 0, 1, 2 and so on.
                    return JsonValue.Create(Convert.ToInt64(value));
            }
        }
    }

    public class DataSnapshot
    {
        readonly JsonNode node;
        readonly List<DataSnapshot> children = new List<DataSnapshot>();

        internal DataSnapshot(string key, JsonNode node, Query query)
        {
            Key = key;
            this.node = node;
            if (node is JsonObject obj)
            {
                foreach (KeyValuePair<string, JsonNode> p in (query ?? new Query(new string[0])).Select(obj))
                    children.Add(new DataSnapshot(p.Key, p.Value, null));
            }
        }

        public string Key { get; private set; }

        public object Value
        {
            get
            {
                if (node == null)
                    return null;
                switch (node.GetValueKind())
                {
                    // Objects always come back as dictionaries here; the SDK returns a
                    // List<object> when the keys are mostly integers from 0, as for a stored list.
                    case JsonValueKind.Object:
                        if (children.Count == 0)
                            return null;
                        Dictionary<string, object> map = new Dictionary<string, object>();
                        foreach (DataSnapshot c in children)
                            map[c.Key] = c.Value;
                        return map;
                    case JsonValueKind.String:
                        return node.GetValue<string>();
                    case JsonValueKind.True:
                        return true;
                    case JsonValueKind.False:
                        return false;
                    case JsonValueKind.Number:
                        long l;
                        return node.AsValue().TryGetValue(out l) ? (object)l : node.GetValue<double>();
                    default:
                        return null;
                }
            }
        }

        public bool Exists
        {
            get { return Value != null; }
        }

        public IEnumerable<DataSnapshot> Children
        {
            get { return children; }
        }

        public long ChildrenCount
        {
            get { return children.Count; }
        }

        public DataSnapshot Child(string path)
        {
            string[] keys = FirebaseDatabase.Split(path);
            JsonNode n = node;
            foreach (string key in keys)
                n = (n as JsonObject)?[key];
            return new DataSnapshot(keys.Length > 0 ? keys[keys.Length - 1] : Key, n, null);
        }
    }
}
