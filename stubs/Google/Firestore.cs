// Stand-in for Firebase (Firebase.FirebaseApp, Firebase.Firestore), which needs Google's servers:
// an in-process document store with collections, sub-collections and generated ids; Set, Update
// (which fails on a missing document) and Get; queries with WhereEqualTo (on a field or the document
// id), OrderBy, StartAfter and Limit, ordered as Firestore orders them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Tasks;
using Java.Util;

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        public static FirebaseApp Instance { get; private set; }

        public Context ApplicationContext { get; private set; }

        public static FirebaseApp InitializeApp(Context context)
        {
            Instance = new FirebaseApp { ApplicationContext = context };
            return Instance;
        }
    }
}

namespace Firebase.Firestore
{
    public class FirebaseFirestore : Java.Lang.Object
    {
        public static FirebaseFirestore Instance { get; } = new FirebaseFirestore();

        // collection path -> document id -> fields
        internal readonly Dictionary<string, Dictionary<string, Dictionary<string, object>>> Collections = new Dictionary<string, Dictionary<string, Dictionary<string, object>>>();

        public CollectionReference Collection(string collectionPath)
        {
            return new CollectionReference(this, collectionPath);
        }

        internal Dictionary<string, Dictionary<string, object>> Documents(string collectionPath)
        {
            if (!Collections.TryGetValue(collectionPath, out var documents))
            {
                documents = Collections[collectionPath] = new Dictionary<string, Dictionary<string, object>>();
            }
            return documents;
        }
    }

    public class FieldPath : Java.Lang.Object
    {
        internal const string DocumentIdName = "__name__";

        public static FieldPath DocumentId()
        {
            return new FieldPath();
        }
    }

    public class Timestamp : Java.Lang.Object, IComparable
    {
        public Timestamp(long seconds, int nanoseconds)
        {
            Seconds = seconds;
            Nanoseconds = nanoseconds;
        }

        public long Seconds { get; }
        public int Nanoseconds { get; }

        public static Timestamp Now()
        {
            long ticks = DateTime.UtcNow.Ticks - DateTime.UnixEpoch.Ticks;
            return new Timestamp(ticks / TimeSpan.TicksPerSecond, (int)(ticks % TimeSpan.TicksPerSecond * 100));
        }

        public int CompareTo(object obj)
        {
            var other = (Timestamp)obj;
            return Seconds != other.Seconds ? Seconds.CompareTo(other.Seconds) : Nanoseconds.CompareTo(other.Nanoseconds);
        }
    }

    public class Query : Java.Lang.Object
    {
        internal readonly FirebaseFirestore Store;
        internal readonly string CollectionPath;
        readonly List<(string Field, object Value)> _Filters = new List<(string, object)>();
        readonly List<(string Field, Direction Direction)> _Orders = new List<(string, Direction)>();
        DocumentSnapshot _StartAfter;
        long _Limit = -1;

        internal Query(FirebaseFirestore store, string collectionPath)
        {
            Store = store;
            CollectionPath = collectionPath;
        }

        Query With(Action<Query> change)
        {
            var query = new Query(Store, CollectionPath) { _StartAfter = _StartAfter, _Limit = _Limit };
            query._Filters.AddRange(_Filters);
            query._Orders.AddRange(_Orders);
            change(query);
            return query;
        }

        public Query WhereEqualTo(string field, Java.Lang.Object value)
        {
            return With(q => q._Filters.Add((field, Java.Lang.Object.ToNet(value))));
        }

        public Query WhereEqualTo(FieldPath fieldPath, Java.Lang.Object value)
        {
            return WhereEqualTo(FieldPath.DocumentIdName, value);
        }

        public Query OrderBy(string field, Direction direction)
        {
            return With(q => q._Orders.Add((field, direction)));
        }

        public Query StartAfter(DocumentSnapshot snapshot)
        {
            return With(q => q._StartAfter = snapshot);
        }

        /// <summary>
        /// A limit of zero gives no documents here, and a negative one means no limit. Firestore's
        /// Android client throws for a limit that is not positive.
        /// </summary>
        public Query Limit(long limit)
        {
            return With(q => q._Limit = limit);
        }

        /// <summary>
        /// The query runs during this call, and the returned Task has already finished. Firestore
        /// answers later, from its server or cache, and needs a composite index for some filter and
        /// order pairs, which this stub never asks for.
        /// </summary>
        public Task Get()
        {
            lock (Store)
            {
                var documents = Store.Documents(CollectionPath)
                    .Select(d => new DocumentSnapshot(d.Key, new Dictionary<string, object>(d.Value)))
                    .Where(d => _Filters.All(f => Equals(Value(d, f.Field), f.Value)))
                    .Where(d => _Orders.All(o => Value(d, o.Field) != null))
                    .ToList();
                documents.Sort(Compare);
                if (_StartAfter != null)
                {
                    documents = documents.Where(d => Compare(d, _StartAfter) > 0).ToList();
                }
                if (_Limit >= 0)
                {
                    documents = documents.Take((int)_Limit).ToList();
                }
                return Task.FromResult(new QuerySnapshot(documents));
            }
        }

        static object Value(DocumentSnapshot document, string field)
        {
            return field == FieldPath.DocumentIdName ? document.Id : document.Data.TryGetValue(field, out object value) ? value : null;
        }

        // Firestore orders by each OrderBy field, then by document id in the last field's direction.
        int Compare(DocumentSnapshot a, DocumentSnapshot b)
        {
            Direction last = Direction.Ascending;
            foreach (var order in _Orders)
            {
                int result = CompareValues(Value(a, order.Field), Value(b, order.Field));
                if (result != 0)
                {
                    return order.Direction == Direction.Descending ? -result : result;
                }
                last = order.Direction;
            }
            int byId = string.CompareOrdinal(a.Id, b.Id);
            return last == Direction.Descending ? -byId : byId;
        }

        static int CompareValues(object a, object b)
        {
            if (a == null || b == null)
            {
                return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            }
            if (a is IConvertible && !(a is string) && b is IConvertible && !(b is string))
            {
                return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            }
            // Strings are compared by culture here. Values of different non-numeric types, such as
            // a string and a Timestamp, make this throw. Firestore orders values by type first and
            // strings by their UTF-8 bytes.
            return Comparer<object>.Default.Compare(a, b);
        }

        public sealed class Direction : Java.Lang.Object
        {
            public static readonly Direction Ascending = new Direction();
            public static readonly Direction Descending = new Direction();
        }
    }

    public class CollectionReference : Query
    {
        internal CollectionReference(FirebaseFirestore store, string collectionPath) : base(store, collectionPath)
        {
        }

        // A new document with an id made here, as Firestore's clients make them.
        public DocumentReference Document()
        {
            return Document(RandomId(20));
        }

        internal static string RandomId(int length)
        {
            const string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var random = new Random();
            return new string(Enumerable.Range(0, length).Select(_ => letters[random.Next(letters.Length)]).ToArray());
        }

        public DocumentReference Document(string documentPath)
        {
            return new DocumentReference(Store, CollectionPath, documentPath);
        }
    }

    public class DocumentReference : Java.Lang.Object
    {
        readonly FirebaseFirestore _Store;
        readonly string _CollectionPath;

        internal DocumentReference(FirebaseFirestore store, string collectionPath, string id)
        {
            _Store = store;
            _CollectionPath = collectionPath;
            Id = id;
        }

        public string Id { get; }

        public CollectionReference Collection(string collectionPath)
        {
            return new CollectionReference(_Store, _CollectionPath + "/" + Id + "/" + collectionPath);
        }

        public Task Set(Java.Lang.Object data)
        {
            // Only a HashMap is accepted here, and other data throws InvalidCastException.
            // Firestore also accepts other maps and plain objects.
            var map = (HashMap)data;
            lock (_Store)
            {
                _Store.Documents(_CollectionPath)[Id] = map.KeySet().ToDictionary(k => k, k => Java.Lang.Object.ToNet(map.Get(k)));
            }
            return Task.FromResult(null);
        }

        public Task Update(string field, Java.Lang.Object value)
        {
            lock (_Store)
            {
                if (!_Store.Documents(_CollectionPath).TryGetValue(Id, out var fields))
                {
                    return Task.FromException(new InvalidOperationException("NOT_FOUND: No document to update: " + _CollectionPath + "/" + Id));
                }
                // The whole field name is used as one key here. Firestore reads dots in it as a
                // path into nested maps.
                fields[field] = Java.Lang.Object.ToNet(value);
                return Task.FromResult(null);
            }
        }
    }

    public class DocumentSnapshot : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Data;

        internal DocumentSnapshot(string id, Dictionary<string, object> data)
        {
            Id = id;
            Data = data;
        }

        public string Id { get; }

        public Java.Lang.Object Get(string field)
        {
            // Only a top-level key is looked up here. Firestore reads dots in the field name as a
            // path into nested maps.
            return Data.TryGetValue(field, out object value) ? Java.Lang.Object.FromNet(value) : null;
        }

        public Timestamp GetTimestamp(string field)
        {
            return Get(field) as Timestamp;
        }
    }

    public class QuerySnapshot : Java.Lang.Object
    {
        internal QuerySnapshot(IList<DocumentSnapshot> documents)
        {
            Documents = documents;
        }

        public IList<DocumentSnapshot> Documents { get; }
    }
}
