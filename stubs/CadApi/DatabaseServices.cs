// Stand-in for the CAD host's drawing database (Autodesk.AutoCAD.DatabaseServices); not the real API.
// A Database holds the objects of one drawing in memory, keyed by ObjectId.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead }

    public struct ObjectId : IEquatable<ObjectId>
    {
        private readonly long handle;
        internal ObjectId(long handle) { this.handle = handle; }

        public bool Equals(ObjectId other) => handle == other.handle;
        public override bool Equals(object obj) => obj is ObjectId other && Equals(other);
        public override int GetHashCode() => handle.GetHashCode();
        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
    }

    public class ObjectIdCollection : List<ObjectId>
    {
        internal ObjectIdCollection(IEnumerable<ObjectId> ids) : base(ids) { }
    }

    public abstract class DBObject
    {
        public ObjectId ObjectId { get; internal set; }
    }

    public class Database
    {
        // Os handles seguem um contador único, para que ids de desenhos diferentes nunca coincidam
        private static long proximoHandle = 1;
        private readonly Dictionary<ObjectId, DBObject> objetos = new Dictionary<ObjectId, DBObject>();
        internal readonly List<ObjectId> Alinhamentos = new List<ObjectId>();
        internal readonly List<ObjectId> Superficies = new List<ObjectId>();
        internal readonly List<ObjectId> Corredores = new List<ObjectId>();

        internal Database() { TransactionManager = new TransactionManager(this); }

        public TransactionManager TransactionManager { get; }
        public ObjectId NamedObjectsDictionaryId { get; internal set; }

        internal ObjectId Adicionar(DBObject objeto)
        {
            objeto.ObjectId = new ObjectId(proximoHandle++);
            objetos.Add(objeto.ObjectId, objeto);
            return objeto.ObjectId;
        }

        internal DBObject Obter(ObjectId id) => objetos[id];
    }

    public class TransactionManager
    {
        private readonly Database database;
        internal TransactionManager(Database database) { this.database = database; }

        // Nothing is written back, so transactions may nest freely
        public Transaction StartTransaction() => new Transaction(database);
    }

    public class Transaction : IDisposable
    {
        private readonly Database database;
        internal Transaction(Database database) { this.database = database; }

        /// <summary>
        /// The open mode is ignored and the same stored instance is returned on every call; in
        /// AutoCAD, an object opened ForRead throws if it is modified.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode) => database.Obter(id);
        /// <summary>
        /// Commit and Dispose do nothing here; in AutoCAD, disposing a transaction that was not
        /// committed aborts the changes made in it.
        /// </summary>
        public void Commit() { }
        public void Dispose() { }
    }

    public class DBDictionary : DBObject
    {
        internal readonly Dictionary<string, ObjectId> Entradas = new Dictionary<string, ObjectId>();

        public bool Contains(string entryName) => Entradas.ContainsKey(entryName);
        public ObjectId GetAt(string entryName) => Entradas[entryName];
    }

    public class Xrecord : DBObject
    {
        public ResultBuffer Data { get; internal set; }
    }

    public class ResultBuffer
    {
        private readonly TypedValue[] valores;
        internal ResultBuffer(TypedValue[] valores) { this.valores = valores; }

        public TypedValue[] AsArray() => (TypedValue[])valores.Clone();
    }

    public struct TypedValue
    {
        internal TypedValue(object value) { Value = value; }
        public object Value { get; }
    }
}
