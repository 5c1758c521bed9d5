// Stand-in for the host (ZwCAD's managed API, ZwSoft.ZwCAD.DatabaseServices): an in-memory drawing
// with its symbol tables, dictionaries, objects and transactions, written from GarreBex's calls.
// The drawing's "current" properties are system variables: they read and write the same values
// as Application.Get/SetSystemVariable and raise the same event while the drawing is the working one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.Runtime;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    public struct ObjectId : IEquatable<ObjectId>
    {
        public static readonly ObjectId Null = new ObjectId();

        readonly Database database;
        readonly long handle;

        internal ObjectId(Database database, long handle)
        {
            this.database = database;
            this.handle = handle;
        }

        public Database Database { get { return database; } }
        internal long Handle { get { return handle; } }
        public bool IsNull { get { return database == null; } }
        public bool IsValid { get { return database != null && database.Contains(handle); } }

        public DBObject Open(OpenMode mode)
        {
            if (IsNull)
            {
                throw new Runtime.Exception(ErrorStatus.NullObjectId);
            }
            return database.Open(this, mode, false);
        }

        public bool Equals(ObjectId other)
        {
            return database == other.database && handle == other.handle;
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectId && Equals((ObjectId)obj);
        }

        public override int GetHashCode()
        {
            return handle.GetHashCode();
        }

        public override string ToString()
        {
            return "(" + handle + ")";
        }

        public static bool operator ==(ObjectId a, ObjectId b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(ObjectId a, ObjectId b)
        {
            return !a.Equals(b);
        }
    }

    public class ObjectIdCollection : IEnumerable<ObjectId>
    {
        readonly List<ObjectId> ids = new List<ObjectId>();

        public int Count { get { return ids.Count; } }
        public ObjectId this[int index] { get { return ids[index]; } }

        public int Add(ObjectId id)
        {
            ids.Add(id);
            return ids.Count - 1;
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            return ids.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    // The host's buffers hold native memory; the stand-in's hold nothing to free.
    public class ResultBuffer : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public abstract class DBObject
    {
        readonly Dictionary<string, ResultBuffer> xData = new Dictionary<string, ResultBuffer>(StringComparer.OrdinalIgnoreCase);

        public ObjectId ObjectId { get; internal set; }
        public ObjectId Id { get { return ObjectId; } }
        public Database Database { get { return ObjectId.Database; } }

        // Set once the object has been opened for write.
        public bool IsModified { get; internal set; }

        // Each Open opens the object once more; closing it more often than that fails, as in the host.
        internal int OpenCount;

        public void Close()
        {
            if (OpenCount == 0)
            {
                throw new Runtime.Exception(ErrorStatus.NotOpen);
            }
            OpenCount--;
        }

        public RXClass GetRXClass()
        {
            // The class name here is the .NET type name (for example "Line"), unlike the host,
            // whose RXClass names are the native class names.
            return new RXClass(GetType().Name);
        }

        public ResultBuffer GetXDataForApplication(string applicationName)
        {
            ResultBuffer buffer;
            return xData.TryGetValue(applicationName, out buffer) ? buffer : null;
        }

        public void SetXDataForApplication(string applicationName, ResultBuffer buffer)
        {
            xData[applicationName] = buffer;
        }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }

        // Records of external references are named "xref|name".
        public bool IsDependent { get { return Name != null && Name.Contains("|"); } }
    }

    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        readonly List<ObjectId> ids = new List<ObjectId>();

        public ObjectId this[string name]
        {
            get
            {
                foreach (ObjectId id in ids)
                {
                    if (string.Compare(((SymbolTableRecord)id.Open(OpenMode.ForRead)).Name, name, true) == 0)
                    {
                        return id;
                    }
                }
                throw new Runtime.Exception(ErrorStatus.KeyNotFound);
            }
        }

        public bool Has(string name)
        {
            foreach (ObjectId id in ids)
            {
                if (string.Compare(((SymbolTableRecord)id.Open(OpenMode.ForRead)).Name, name, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        public ObjectId Add(SymbolTableRecord record)
        {
            // This stub neither checks for a record of the same name nor requires the table to be
            // open for write, unlike the host, which throws on a duplicate record name.
            ObjectId id = Database.AddObject(record);
            ids.Add(id);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            return ids.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class LayerTable : SymbolTable
    {
    }

    public class LayerViewportProperties
    {
        public Color Color { get; set; }
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        public LayerTableRecord()
        {
            Color = Color.FromColorIndex(ColorMethod.None, 7);
            LineWeight = LineWeight.ByLineWeightDefault;
            Transparency = new Transparency(255);
            ViewportOverrides = new Dictionary<ObjectId, LayerViewportProperties>();
        }

        public Color Color { get; set; }
        public bool IsOff { get; set; }
        public bool IsFrozen { get; set; }
        public bool IsLocked { get; set; }
        public ObjectId LinetypeObjectId { get; set; }
        public LineWeight LineWeight { get; set; }
        public Transparency Transparency { get; set; }

        // Per-viewport overrides, keyed by the viewport's id.
        public Dictionary<ObjectId, LayerViewportProperties> ViewportOverrides { get; private set; }

        public LayerViewportProperties GetViewportOverrides(ObjectId viewportId)
        {
            LayerViewportProperties properties;
            return ViewportOverrides.TryGetValue(viewportId, out properties) ? properties : new LayerViewportProperties { Color = Color };
        }

        public bool HasViewportOverrides(ObjectId viewportId)
        {
            return ViewportOverrides.ContainsKey(viewportId);
        }
    }

    public class LinetypeTable : SymbolTable
    {
    }

    public class LinetypeTableRecord : SymbolTableRecord
    {
    }

    public class TextStyleTable : SymbolTable
    {
    }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        public double TextSize { get; set; }
        public double PriorSize { get; set; }
        public bool IsShapeFile { get; set; }
    }

    public class DimStyleTable : SymbolTable
    {
    }

    public class DimStyleTableRecord : SymbolTableRecord
    {
    }

    public enum OrthographicView
    {
        NonOrthoView,
        TopView,
        BottomView,
        FrontView,
        BackView,
        LeftView,
        RightView
    }

    public class ViewTable : SymbolTable
    {
    }

    public class ViewTableRecord : SymbolTableRecord
    {
        public bool IsPaperspaceView { get; set; }
        public OrthographicView ViewOrthographic { get; set; }
    }

    public class UcsTable : SymbolTable
    {
    }

    public class UcsTableRecord : SymbolTableRecord
    {
    }

    public struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value)
            : this()
        {
            Key = key;
            Value = value;
        }

        public string Key { get; private set; }
        public ObjectId Value { get; private set; }

        public static implicit operator DictionaryEntry(DBDictionaryEntry entry)
        {
            return new DictionaryEntry(entry.Key, entry.Value);
        }
    }

    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        readonly List<DBDictionaryEntry> entries = new List<DBDictionaryEntry>();

        public ObjectId GetAt(string key)
        {
            int index = IndexOf(key);
            if (index < 0)
            {
                throw new Runtime.Exception(ErrorStatus.KeyNotFound);
            }
            return entries[index].Value;
        }

        public ObjectId SetAt(string key, DBObject value)
        {
            // A key that already exists is pointed at the new object, but the old object stays in
            // the drawing, unlike the host, where setting an existing key erases the object it
            // replaces.
            ObjectId id = Database.AddObject(value);
            int index = IndexOf(key);
            if (index < 0)
            {
                entries.Add(new DBDictionaryEntry(key, id));
            }
            else
            {
                entries[index] = new DBDictionaryEntry(key, id);
            }
            return id;
        }

        internal string KeyOf(ObjectId id)
        {
            return entries.Find(e => e.Value == id).Key;
        }

        int IndexOf(string key)
        {
            return entries.FindIndex(e => string.Compare(e.Key, key, true) == 0);
        }

        public IEnumerator<DBDictionaryEntry> GetEnumerator()
        {
            return entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class TableStyle : DBObject
    {
        public TableStyle()
        {
            CellStyles = new List<string> { "_TITLE", "_HEADER", "_DATA" };
        }

        public List<string> CellStyles { get; private set; }
    }

    public class MLeaderStyle : DBObject
    {
    }

    public class Transaction : IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return GetObject(id, mode, false, false);
        }

        /// <summary>
        /// openErased is ignored, since nothing in this stub is ever erased.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (id.IsNull)
            {
                throw new Runtime.Exception(ErrorStatus.NullObjectId);
            }
            return id.Database.Open(id, mode, forceOpenOnLockedLayer);
        }

        /// <summary>
        /// Changes made through GetObject already sit in the objects themselves, and the opened
        /// objects are not closed here, so Commit has nothing to do in this stub.
        /// </summary>
        public void Commit()
        {
        }

        /// <summary>
        /// Nothing is restored, so changes made before an abort stay in the drawing, unlike the
        /// host, where aborting a transaction undoes them.
        /// </summary>
        public void Abort()
        {
        }

        public void Dispose()
        {
        }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction()
        {
            return new Transaction();
        }
    }

    public static class HostApplicationServices
    {
        // The active document's drawing; null while no drawing is open.
        public static Database WorkingDatabase { get; set; }
    }

    public class Database
    {
        readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        long nextHandle = 1;
        ObjectId clayer, celtype, textstyle, dimstyle, tablestyle, mleaderstyle;
        Color cecolor = Color.FromColorIndex(ColorMethod.None, 256);
        LineWeight celweight = LineWeight.ByLayer;
        Transparency cetransparency;
        bool tileMode = true;

        // A new drawing: layer 0, the linetypes ByLayer, ByBlock and Continuous, and a Standard
        // text style, dimension style, table style and multileader style, all current.
        public Database()
        {
            // No block table or layouts are built, and AppendEntity keeps entities directly in the
            // drawing, unlike the host, where entities live in block table records.
            TransactionManager = new TransactionManager();
            LayerTableId = AddObject(new LayerTable());
            LinetypeTableId = AddObject(new LinetypeTable());
            TextStyleTableId = AddObject(new TextStyleTable());
            DimStyleTableId = AddObject(new DimStyleTable());
            ViewTableId = AddObject(new ViewTable());
            UcsTableId = AddObject(new UcsTable());
            TableStyleDictionaryId = AddObject(new DBDictionary());
            MLeaderStyleDictionaryId = AddObject(new DBDictionary());
            SymbolTable linetypes = (SymbolTable)LinetypeTableId.Open(OpenMode.ForWrite);
            ByLayerLinetype = linetypes.Add(new LinetypeTableRecord { Name = "ByLayer" });
            ByBlockLinetype = linetypes.Add(new LinetypeTableRecord { Name = "ByBlock" });
            ContinuousLinetype = linetypes.Add(new LinetypeTableRecord { Name = "Continuous" });
            clayer = LayerZero = ((SymbolTable)LayerTableId.Open(OpenMode.ForWrite)).Add(new LayerTableRecord { Name = "0", LinetypeObjectId = ContinuousLinetype });
            celtype = ByLayerLinetype;
            textstyle = ((SymbolTable)TextStyleTableId.Open(OpenMode.ForWrite)).Add(new TextStyleTableRecord { Name = "Standard", PriorSize = 2.5 });
            dimstyle = ((SymbolTable)DimStyleTableId.Open(OpenMode.ForWrite)).Add(new DimStyleTableRecord { Name = "Standard" });
            tablestyle = ((DBDictionary)TableStyleDictionaryId.Open(OpenMode.ForWrite)).SetAt("Standard", new TableStyle());
            mleaderstyle = ((DBDictionary)MLeaderStyleDictionaryId.Open(OpenMode.ForWrite)).SetAt("Standard", new MLeaderStyle());
            Filename = "";
        }

        public TransactionManager TransactionManager { get; private set; }
        public string Filename { get; internal set; }
        public ObjectId LayerTableId { get; private set; }
        public ObjectId LinetypeTableId { get; private set; }
        public ObjectId TextStyleTableId { get; private set; }
        public ObjectId DimStyleTableId { get; private set; }
        public ObjectId ViewTableId { get; private set; }
        public ObjectId UcsTableId { get; private set; }
        public ObjectId TableStyleDictionaryId { get; private set; }
        public ObjectId MLeaderStyleDictionaryId { get; private set; }
        public ObjectId LayerZero { get; private set; }
        public ObjectId ByLayerLinetype { get; private set; }
        public ObjectId ByBlockLinetype { get; private set; }
        public ObjectId ContinuousLinetype { get; private set; }
        /// <summary>
        /// A plain property that stays null until it is set in this stub, unlike the host, where it
        /// gives the current dimension style's values.
        /// </summary>
        public DimStyleTableRecord DimstyleData { get; set; }

        public ObjectId Clayer { get { return clayer; } set { clayer = value; Changed("CLAYER"); } }
        public ObjectId Celtype { get { return celtype; } set { celtype = value; Changed("CELTYPE"); } }
        public ObjectId Textstyle { get { return textstyle; } set { textstyle = value; Changed("TEXTSTYLE"); } }
        public ObjectId Dimstyle { get { return dimstyle; } set { dimstyle = value; Changed("DIMSTYLE"); } }
        public ObjectId Tablestyle { get { return tablestyle; } set { tablestyle = value; Changed("CTABLESTYLE"); } }
        public ObjectId MLeaderstyle { get { return mleaderstyle; } set { mleaderstyle = value; Changed("CMLEADERSTYLE"); } }
        public Color Cecolor { get { return cecolor; } set { cecolor = value; Changed("CECOLOR"); } }
        public LineWeight Celweight { get { return celweight; } set { celweight = value; Changed("CELWEIGHT"); } }
        public Transparency Cetransparency { get { return cetransparency; } set { cetransparency = value; Changed("CETRANSPARENCY"); } }
        public bool TileMode { get { return tileMode; } set { tileMode = value; Changed("TILEMODE"); } }

        // Adds an entity to the drawing, on layer 0 with linetype ByLayer unless it names its own.
        public ObjectId AppendEntity(Entity entity)
        {
            if (entity.LayerId.IsNull)
            {
                entity.LayerId = LayerZero;
            }
            if (entity.LinetypeId.IsNull)
            {
                entity.LinetypeId = ByLayerLinetype;
            }
            return AddObject(entity);
        }

        public ObjectId GetDimensionStyleParentId(ObjectId childId)
        {
            string name = ((SymbolTableRecord)childId.Open(OpenMode.ForRead)).Name;
            int index = name.IndexOf('$');
            return index < 0 ? childId : ((SymbolTable)DimStyleTableId.Open(OpenMode.ForRead))[name.Substring(0, index)];
        }

        // A child style is named "parent$class"; without one the parent serves.
        public ObjectId GetDimensionStyleChildId(RXClass dimensionClass, ObjectId parentId)
        {
            SymbolTable styles = (SymbolTable)DimStyleTableId.Open(OpenMode.ForRead);
            string name = ((SymbolTableRecord)parentId.Open(OpenMode.ForRead)).Name + "$" + dimensionClass.Name;
            return styles.Has(name) ? styles[name] : parentId;
        }

        internal IEnumerable<Entity> Entities { get { return objects.Values.OfType<Entity>(); } }

        internal bool Contains(long handle)
        {
            return objects.ContainsKey(handle);
        }

        internal ObjectId AddObject(DBObject obj)
        {
            obj.ObjectId = new ObjectId(this, nextHandle++);
            objects.Add(nextHandle - 1, obj);
            return obj.ObjectId;
        }

        internal DBObject Open(ObjectId id, OpenMode mode, bool forceOpenOnLockedLayer)
        {
            DBObject obj;
            if (id.Database != this || !objects.TryGetValue(id.Handle, out obj))
            {
                throw new Runtime.Exception(ErrorStatus.WrongDatabase);
            }
            if (mode == OpenMode.ForWrite)
            {
                Entity entity = obj as Entity;
                if (entity != null && !forceOpenOnLockedLayer && ((LayerTableRecord)entity.LayerId.Open(OpenMode.ForRead)).IsLocked)
                {
                    throw new Runtime.Exception(ErrorStatus.OnLockedLayer);
                }
                obj.IsModified = true;
            }
            obj.OpenCount++;
            return obj;
        }

        void Changed(string name)
        {
            if (HostApplicationServices.WorkingDatabase == this)
            {
                Application.OnSystemVariableChanged(name);
            }
        }

        string NameOf(ObjectId id)
        {
            return id.IsNull ? "" : ((SymbolTableRecord)id.Open(OpenMode.ForRead)).Name;
        }

        internal bool TryGetSystemVariable(string name, out object value)
        {
            switch (name.ToUpperInvariant())
            {
                case "CLAYER": value = NameOf(clayer); break;
                case "CELTYPE": value = NameOf(celtype); break;
                case "TEXTSTYLE": value = NameOf(textstyle); break;
                case "DIMSTYLE": value = NameOf(dimstyle); break;
                case "CTABLESTYLE": value = ((DBDictionary)TableStyleDictionaryId.Open(OpenMode.ForRead)).KeyOf(tablestyle); break;
                case "CMLEADERSTYLE": value = ((DBDictionary)MLeaderStyleDictionaryId.Open(OpenMode.ForRead)).KeyOf(mleaderstyle); break;
                case "CECOLOR": value = Utilities.ZcCmColorToString(cecolor); break;
                case "CELWEIGHT": value = (short)celweight; break;
                case "TILEMODE": value = (short)(tileMode ? 1 : 0); break;
                // ByLayer "-1", ByBlock "-2", else the transparency in percent
                case "CETRANSPARENCY":
                    value = cetransparency.IsByLayer ? "-1" : cetransparency.IsByBlock ? "-2" : Convert.ToString((int)(100.0 - cetransparency.Alpha * 100.0 / 255.0));
                    break;
                default: value = null; return false;
            }
            return true;
        }

        internal bool TrySetSystemVariable(string name, object value)
        {
            string text = Convert.ToString(value);
            switch (name.ToUpperInvariant())
            {
                case "CLAYER": Clayer = ((SymbolTable)LayerTableId.Open(OpenMode.ForRead))[text]; break;
                case "CELTYPE": Celtype = ((SymbolTable)LinetypeTableId.Open(OpenMode.ForRead))[text]; break;
                case "TEXTSTYLE": Textstyle = ((SymbolTable)TextStyleTableId.Open(OpenMode.ForRead))[text]; break;
                case "DIMSTYLE": Dimstyle = ((SymbolTable)DimStyleTableId.Open(OpenMode.ForRead))[text]; break;
                case "CTABLESTYLE": Tablestyle = ((DBDictionary)TableStyleDictionaryId.Open(OpenMode.ForRead)).GetAt(text); break;
                case "CMLEADERSTYLE": MLeaderstyle = ((DBDictionary)MLeaderStyleDictionaryId.Open(OpenMode.ForRead)).GetAt(text); break;
                case "CECOLOR": Cecolor = Utilities.StringToZcCmColorEx(text); break;
                case "CELWEIGHT": Celweight = (LineWeight)Convert.ToInt32(value); break;
                case "TILEMODE": TileMode = Convert.ToInt32(value) != 0; break;
                case "CETRANSPARENCY":
                    Transparency transparency = new Transparency();
                    if (text == "-2")
                    {
                        transparency.SetMethod(TransparencyMethod.ByBlock);
                    }
                    else if (text != "-1")
                    {
                        transparency.SetAlpha((byte)((100 - Convert.ToInt32(text)) * 255 / 100));
                    }
                    Cetransparency = transparency;
                    break;
                default: return false;
            }
            return true;
        }
    }
}
